/*
 * Edits a job separation setting: how scanned pages are split into jobs (blank page, barcode, OCR,
 * fixed page count, form or file size) and, optionally, how a subfolder is named for each job.
 * Stored values come in through the JobSeparationSettings setter, which copies them onto the
 * controls. They go out through its getter, which writes the controls back into the same held
 * object, adds any filter kind still missing, and marks the chosen kind. The separator combo
 * decides which sub-controls are visible and which folder name kinds are offered. Naming inputs
 * raise SettingChanged and refresh a preview label. Initialize must run before the Barcode, OCR or
 * Form buttons are used.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DocumentCapture.Properties;
using DocumentCaptureCore;
using ImageIO;

namespace DocumentCapture
{
    public partial class JobSeparationSettingControl : UserControl
    {
        /// <summary>
        /// The one setting object this control edits. The getter mutates and returns this instance,
        /// and the setter replaces it with the caller's instance, so the caller and the control
        /// share it from then on.
        /// </summary>
        JobSeparationSetting jobSeparationSettings = new JobSeparationSetting();
        /// <summary>
        /// Set only by Initialize and passed to the preview and form dialogs; null until Initialize
        /// runs.
        /// </summary>
        DeviceInfo _deviceInfo;
        IImageDatabase _imageDatabase;

        /// <summary>
        /// Raised by UpdateFolderName, so it fires on every naming input change and on every
        /// separator selection change, before the preview label is refreshed. It carries no data,
        /// so listeners must read the properties again.
        /// </summary>
        public event EventHandler SettingChanged;

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        /// <param name="db">db</param>
        /// <param name="deviceInfo">StillImageDevice</param>
        public void Initialize(IImageDatabase db, DeviceInfo deviceInfo)
        {
            _imageDatabase = db;
            _deviceInfo = deviceInfo;

            // Rebuilds the separator and name-type lists to what this build allows, replacing the
            // full lists the constructor added, and resets the selections to FixedPage and
            // FixedName.
            this.InitializeSeparationMode();
        }

        /// <summary>
        /// 書類分離方法のコンボボックスを初期化する
        /// </summary>
        private void InitializeSeparationMode()
        {
            bool isPremiumMode = false;
            // If reading the premium flag throws, the exception is swallowed and the shorter,
            // non-premium list is used.
            try
            {
                isPremiumMode = AppEnvironment.IsPremiumMode;
            }
            catch { }
            // The constructor has already filled this combo with all six kinds; without this clear
            // each kind would be listed twice.
            this.separatorCombo.Items.Clear();
            
            // 各種分離方法
            this.separatorCombo.Items.Add(SeparatorType.BlankPage);
            this.separatorCombo.Items.Add(SeparatorType.Barcode);
            this.separatorCombo.Items.Add(SeparatorType.OCR);
            this.separatorCombo.Items.Add(SeparatorType.FixedPage);
            // Form and Size are offered only in premium mode; otherwise the list holds four kinds.
            if (isPremiumMode)//プレミアム限定バージョン
            {
                this.separatorCombo.Items.Add(SeparatorType.Form);
                this.separatorCombo.Items.Add(SeparatorType.Size);
            }

            // A change of selection raises SelectedIndexChanged, which runs UpdateViewState and
            // UpdateFolderName, so the visible sub-controls and the folder name list follow this
            // choice.
            this.separatorCombo.SelectedItem = SeparatorType.FixedPage;

            // 日付項目は時間なしバージョンも利用可能とする
            this.folderNameTypeCombo.Items.Clear();
            // Only Date and FixedName are listed here; UpdateFolderNameSelectionList adds Barcode,
            // OCR or Form later, when a matching separator is chosen.
            this.folderNameTypeCombo.Items.Add(NameType.Date);
            this.folderNameTypeCombo.Items.Add(NameType.FixedName);
            this.folderNameTypeCombo.SelectedItem = NameType.FixedName;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public JobSeparationSettingControl()
        {
            this.InitializeComponent();
            // Mirroring runs straight after InitializeComponent, so it works from the designer
            // positions before items are added and before any DPI scaling.
            this.AdjustLayout();

            // The date and time combos must be filled before SelectItem below picks a date format,
            // because SelectItem searches only the items already present.
            InitTimeStampCombo();

            // 白紙検出レベル
            whitePageThreshold.Items.Add(BlankPageDetectionLevel.Low);
            whitePageThreshold.Items.Add(BlankPageDetectionLevel.Normal);
            whitePageThreshold.Items.Add(BlankPageDetectionLevel.High);
            // Index 0 is Low, the first level added above.
            whitePageThreshold.SelectedIndex = 0;

            // Selects the default date format if it is listed; otherwise it selects the item whose
            // enum value is 0, and if there is none the selection stays unset.
            SelectItem(folderDateFormatCombo, (int)DateTimeCharacterNamingItem.GetDefaultDateFormat(), 0);
            // Index 0 is TimeFormat.None, so a date folder name has no time part by default.
            folderTimeFormatCombo.SelectedIndex = 0;

            // 各種分離方法
            this.separatorCombo.Items.Add(SeparatorType.BlankPage);
            this.separatorCombo.Items.Add(SeparatorType.Barcode);
            this.separatorCombo.Items.Add(SeparatorType.OCR);
            this.separatorCombo.Items.Add(SeparatorType.FixedPage);
            this.separatorCombo.Items.Add(SeparatorType.Form);
            this.separatorCombo.Items.Add(SeparatorType.Size);
            // Selecting FixedPage raises SelectedIndexChanged, which shows the page-count spin box
            // and rebuilds the folder name list.
            this.separatorCombo.SelectedItem = SeparatorType.FixedPage;


            this.folderNameTypeCombo.Items.Add(NameType.Date);
            this.folderNameTypeCombo.Items.Add(NameType.Barcode);
            this.folderNameTypeCombo.Items.Add(NameType.OCR);
            this.folderNameTypeCombo.Items.Add(NameType.FixedName);
            this.folderNameTypeCombo.Items.Add(NameType.Form);
            // Selecting FixedName raises SelectedIndexChanged, which shows the prefix, digit and
            // start-number inputs and hides the date combos.
            this.folderNameTypeCombo.SelectedItem = NameType.FixedName;
            // Extra scaling is applied only when both auto-scale dimensions exceed 96. For
            // example, 144 x 144 gives a factor of 1.5 on each axis, and the Scale call then goes
            // through the ScaleControl override below.
            if (CurrentAutoScaleDimensions.Width > 96)
            {
                if (CurrentAutoScaleDimensions.Height > 96)
                {
                    this.Scale(new SizeF(CurrentAutoScaleDimensions.Width / 96f, CurrentAutoScaleDimensions.Height / 96f));
                }
            }
        }

        /// <summary>
        /// For right-to-left layouts, mirrors each child horizontally inside its container as new
        /// Left = container width − (old Left + old Width). For example, a child at Left 10 with
        /// width 100 in a 400-pixel control moves to Left 290. Top-level children are mirrored
        /// first, then the direct children of each listed panel. Any exception is swallowed, so the
        /// layout may be left only partly mirrored.
        /// </summary>
        private void AdjustLayout()
        {
            try
            {
                if (RightToLeft == RightToLeft.Yes)
                {
                    for (int i = 0; i < Controls.Count; ++i)
                    {
                        Controls[i].Left = Width - (Controls[i].Left + Controls[i].Width);
                    }

                    SetRtlLayout(this.custmoizingSettingPanel);
                    SetRtlLayout(this.dateSettingPanel);
                    SetRtlLayout(this.folderSettingPanel);
                    SetRtlLayout(this.folderHeaderPanel);
                    SetRtlLayout(this.deleteBackSidePanel);
                    SetRtlLayout(this.deleteSeprator);
                    SetRtlLayout(this.sizeNotePanel);
                    SetRtlLayout(this.applyFilterToBackSidePanel);
                    SetRtlLayout(this.separatorSettingsPanel);
                    SetRtlLayout(this.separatorHeaderPanel);
                    SetRtlLayout(this.panel1);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Mirrors only the direct children of the given control, within that control's own width.
        /// The two size controls are matched by their Name strings, so renaming either one in the
        /// designer would make it mirror as well.
        /// </summary>
        static private void SetRtlLayout(Control control)
        {
            for (int i = 0; i < control.Controls.Count; ++i)
            {
                if (control.Controls[i].Name != "sizeSeparatorKBLabel" && control.Controls[i].Name != "sizeSeparatorValue")//logical order
                {
                    control.Controls[i].Left = control.Width - (control.Controls[i].Left + control.Controls[i].Width);
                }
            }
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            // Panel heights are recorded before base scaling, so that afterwards the code can tell
            // which panels the base call left unscaled.
            int backsideHeight = this.applyFilterToBackSidePanel.Height;
            int customSettingHeight = this.custmoizingSettingPanel.Height;
            int dateSettingHeight = this.dateSettingPanel.Height;
            int deleteBackSideHeight = this.deleteBackSidePanel.Height;
            int folderHeaderHeigth = this.folderHeaderPanel.Height;
            int folderSettingHeight = this.folderSettingPanel.Height;
            int separatorHeaderHeight = this.separatorHeaderPanel.Height;
            int separatorSettingHeight = this.separatorSettingsPanel.Height;
            int sizeNoteHeight = this.sizeNotePanel.Height;
            base.ScaleControl(factor, specified);

            try
            {
                // Only enlargement is handled, and only the width component of the factor is
                // tested. A panel whose height did not change is scaled once here, together with
                // its children. For example, with a factor of 1.5, a 30-pixel panel still at 30
                // becomes 45, while one already at 45 is left as it is.
                if (factor.Width > 1)
                {
                    if (backsideHeight == this.applyFilterToBackSidePanel.Height)
                    {
                        this.applyFilterToBackSidePanel.Scale(factor);
                    }
                    if (customSettingHeight == this.custmoizingSettingPanel.Height)
                    {
                        this.custmoizingSettingPanel.Scale(factor);
                    }
                    if (dateSettingHeight == this.dateSettingPanel.Height)
                    {
                        this.dateSettingPanel.Scale(factor);
                    }
                    if (deleteBackSideHeight == this.deleteBackSidePanel.Height)
                    {
                        this.deleteBackSidePanel.Scale(factor);
                    }
                    if (folderHeaderHeigth == this.folderHeaderPanel.Height)
                    {
                        this.folderHeaderPanel.Scale(factor);
                    }
                    if (folderSettingHeight == this.folderSettingPanel.Height)
                    {
                        this.folderSettingPanel.Scale(factor);
                    }
                    if (separatorHeaderHeight == this.separatorHeaderPanel.Height)
                    {
                        this.separatorHeaderPanel.Scale(factor);
                    }
                    if (separatorSettingHeight == this.separatorSettingsPanel.Height)
                    {
                        this.separatorSettingsPanel.Scale(factor);
                    }
                    if (sizeNoteHeight == this.sizeNotePanel.Height)
                    {
                        this.sizeNotePanel.Scale(factor);
                    }
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Item order sets the display order. The time combo must hold None at index 0, because the
        /// constructor selects index 0 as the default.
        /// </summary>
        private void InitTimeStampCombo()
        {
            // 日付のみ
            folderDateFormatCombo.Items.Add(DateFormat.YYYYMMDD);
            folderDateFormatCombo.Items.Add(DateFormat.YYYY_MM_DD);
            folderDateFormatCombo.Items.Add(DateFormat.YYYYdotMMdotDD);
            folderDateFormatCombo.Items.Add(DateFormat.MMDDYYYY);
            folderDateFormatCombo.Items.Add(DateFormat.MM_DD_YYYY);
            folderDateFormatCombo.Items.Add(DateFormat.MMdotDDdotYYYY);

            // 時刻のみ
            folderTimeFormatCombo.Items.Add(TimeFormat.None);
            folderTimeFormatCombo.Items.Add(TimeFormat.HHMMSS);
            folderTimeFormatCombo.Items.Add(TimeFormat.HH_MM_SS);
            folderTimeFormatCombo.Items.Add(TimeFormat.HHMM);
        }

        /// <summary>
        /// Builds display text only when a string is requested. None shows a localized resource
        /// string. Other names have '_' turned into '-' and "dot" turned into '.', so HH_MM_SS is
        /// shown as "HH-MM-SS".
        /// </summary>
        private void folderTimeFormatCombo_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.DesiredType == typeof(String))
            {
                // 変換先の型は、文字列型か
                if ((TimeFormat)e.ListItem == TimeFormat.None)
                {
                    // Returning here skips the renaming below, which would otherwise show the raw
                    // enum name.
                    e.Value = Resources.String_Option_None;
                    return;
                }
                string text = e.ListItem.ToString();
                text = text.Replace('_', '-'); // ユーザーの分かりやすさ優先で変換
                text = text.Replace("dot", "."); // ユーザーの分かりやすさ優先で変換
                e.Value = text;
            }
        }

        /// <summary>
        /// Uses the same renaming as the time combo but without a DesiredType check. For example,
        /// YYYYdotMMdotDD is shown as "YYYY.MM.DD" and MM_DD_YYYY as "MM-DD-YYYY".
        /// </summary>
        private void folderDateFormatCombo_Format(object sender, ListControlConvertEventArgs e)
        {
            string text = e.ListItem.ToString();
            text = text.Replace('_', '-'); // ユーザーの分かりやすさ優先で変換
            text = text.Replace("dot", "."); // ユーザーの分かりやすさ優先で変換
            e.Value = text;
        }

        private void barcodeFolderCheck_CheckedChanged(object sender, EventArgs e)
        {
            UpdateFolderName();
        }

        private void ocrFolderCheck_CheckedChanged(object sender, EventArgs e)
        {
            UpdateFolderName();
        }

        private void folderStartNumber_ValueChanged(object sender, EventArgs e)
        {
            // The start number feeds the counter in a FixedName folder name, so the preview is
            // rebuilt.
            UpdateFolderName();
        }

        private void folderDigitNumber_ValueChanged(object sender, EventArgs e)
        {
            if (folderDigitNumber.Value > 0)
            {
                // 0を維持するために、Startの上限を制御
                folderStartNumber.Maximum = (int)Math.Pow(10, (double)folderDigitNumber.Value) - 1;
            }
            UpdateFolderName();
        }

        private void createSubFolderCheck_CheckedChanged(object sender, EventArgs e)
        {
            // Enabled states are updated before the preview. When the box is cleared,
            // FolderNamingScheme returns null and the preview label becomes empty.
            UpdateFolderCheckState();
            UpdateFolderName();
        }

        private void folderPrefixText_TextChanged(object sender, EventArgs e)
        {
            // When GetValidFileName returns different text, the box is rewritten and the caret is
            // moved to the end. Assigning Text re-enters this handler, and the nested call ends
            // once the text comes back unchanged. In that case UpdateFolderName runs twice.
            string text = ProjectUtility.GetValidFileName(folderPrefixText.Text);
            if (text != folderPrefixText.Text)
            {
                folderPrefixText.Text = text;
                folderPrefixText.SelectionStart = text.Length;
            }

            UpdateFolderName();
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool FolderJobSeparationEnabled
        {
            get
            {
                // Setting Checked raises CheckedChanged only when the value actually changes. That
                // is why code that loads settings calls UpdateFolderCheckState itself.
                return createSubFolderCheck.Checked;
            }
            set
            {
                createSubFolderCheck.Checked = value;
            }
        }

        private void UpdateFolderCheckState()
        {
            // Only the Enabled state follows the checkbox; which inputs are visible is decided by
            // the name-type selection handler.
            folderDigitNumber.Enabled = this.FolderJobSeparationEnabled;
            folderPrefixText.Enabled = this.FolderJobSeparationEnabled;
            folderStartNumber.Enabled = this.FolderJobSeparationEnabled;

            folderDateFormatCombo.Enabled = this.FolderJobSeparationEnabled;
            folderTimeFormatCombo.Enabled = this.FolderJobSeparationEnabled;

            folderNameTypeCombo.Enabled = this.FolderJobSeparationEnabled;

        }

        private void folderTimeFormatCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The designer wires both the date and the time format combos to this handler.
            UpdateFolderName();
        }

        private void timeFormatCombo_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            UpdateFolderName();
        }

        /// <summary>
        /// Raises SettingChanged first, then shows the ToString of a freshly built naming item. A
        /// null item, meaning subfolder creation is off or the name type is unknown, shows an empty
        /// label. A Date item uses DateTime.Now, so its preview shows the time of the latest
        /// change.
        /// </summary>
        private void UpdateFolderName()
        {
            if (this.SettingChanged != null)
            {
                this.SettingChanged(this, EventArgs.Empty);
            }

            if (this.FolderNamingScheme != null)
            {
                folderNameText.Text = this.FolderNamingScheme.ToString();
            }
            else
            {
                folderNameText.Text = string.Empty;
            }
        }

        private void folderTimeFormatCombo_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            UpdateFolderName();
        }

        private void separationBarcodeSettingButton_Click(object sender, EventArgs e)
        {
            // Finds or creates the single barcode filter in the held setting and gives the dialog
            // a clone of its settings. The clone is copied back only on OK. On Cancel the filter
            // keeps its old settings, but a filter created here stays in the list.
            using (PreviewDialog dlg = new PreviewDialog(PreviewSettingMode.Barcode, _imageDatabase, _deviceInfo))
            {
                // The TypeId of a fresh instance is used as the lookup key for that filter kind in
                // the held setting.
                Guid typeId = (new BarcodeFilterSetting()).TypeId;
                IImageFilterSetting filter = jobSeparationSettings.GetItem(typeId);
                BarcodeFilterSetting barcodeFilter = null;
                if (filter != null)
                {
                    barcodeFilter = (BarcodeFilterSetting)filter;
                }
                else
                {
                    barcodeFilter = new BarcodeFilterSetting();
                    jobSeparationSettings.AddFilter(barcodeFilter);
                }

                // The dialog edits a clone, so a cancelled dialog leaves the stored barcode
                // settings untouched.
                dlg.BarcodeSetting = (BarcodeSetting)(barcodeFilter.BarcodeSettings.Clone());

                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    barcodeFilter.BarcodeSettings = dlg.BarcodeSetting;
                }
            }
        }

        private void separationOcrSettingButton_Click(object sender, EventArgs e)
        {
            // Follows the same find-or-create, clone and copy-back-on-OK steps as the barcode
            // button, for the single OCR filter.
            using (PreviewDialog dlg = new PreviewDialog(PreviewSettingMode.Ocr, _imageDatabase, _deviceInfo))
            {
                Guid typeId = (new OcrFilterSetting()).TypeId;
                IImageFilterSetting filter = jobSeparationSettings.GetItem(typeId);
                OcrFilterSetting ocrFilter = null;
                if (filter != null)
                {
                    ocrFilter = (OcrFilterSetting)filter;
                }
                else
                {
                    ocrFilter = new OcrFilterSetting();
                    jobSeparationSettings.AddFilter(ocrFilter);
                }

                dlg.OcrSetting = (OcrSetting)(ocrFilter.OcrSettings.Clone());

                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    ocrFilter.OcrSettings = dlg.OcrSetting;
                }
            }

        }
        private void separationFormSettingButton_Click(object sender, EventArgs e)
        {
            // Follows the same find-or-create and clone steps for the form filter; this dialog
            // receives only the device info, not the image database.
            using (FormManagerForm dlg = new FormManagerForm(_deviceInfo))
            {
                Guid typeId = (new FormFilterSetting()).TypeId;
                IImageFilterSetting filter = jobSeparationSettings.GetItem(typeId);
                FormFilterSetting formFilter = null;
                if (filter != null)
                {
                    formFilter = (FormFilterSetting)filter;
                }
                else
                {
                    formFilter = new FormFilterSetting();
                    jobSeparationSettings.AddFilter(formFilter);
                }

                dlg.FormSettings = (FormSetting)(formFilter.FormSettings.Clone());

                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    formFilter.FormSettings = dlg.FormSettings;
                }
            }

        }


        /// <summary>
        /// Maps the combo selection to the TypeId of the matching filter class; the getter passes
        /// it to SelectFilter to mark the chosen kind. A value that matches no case yields
        /// Guid.Empty.
        /// </summary>
        private Guid GetSelectedFilterTypeId()
        {
            switch (this.SelectedSeparatorType)
            {
                // filtersettings
                case SeparatorType.Barcode:
                    return (new BarcodeFilterSetting()).TypeId;
                case SeparatorType.OCR:
                    return (new OcrFilterSetting()).TypeId;
                case SeparatorType.FixedPage:
                    FixedPageFilterSetting fixedPageFilterSetting = new FixedPageFilterSetting();
                    fixedPageFilterSetting.SeparationPageCount = (int)jobFixedPageNumber.Value;
                    return fixedPageFilterSetting.TypeId;

                case SeparatorType.BlankPage:
                    return (new BlankPageFilterSetting()).TypeId;
                case SeparatorType.Form:
                    return (new FormFilterSetting()).TypeId;
                case SeparatorType.Size:
                    return (new SizeFilterSetting()).TypeId;
                default:
                    return Guid.Empty;
            }
        }

        private void SyncOcrSeparationSettings()
        {
            // Makes sure an OCR filter exists so the dialog and the naming items can find it; an
            // existing filter is left as it is.
            OcrFilterSetting filter = new OcrFilterSetting();
            if (jobSeparationSettings.GetItem(filter.TypeId) == null)
            {
                jobSeparationSettings.AddFilter(filter);
            }
        }
        private void SyncFormSeparationSettings()
        {
            // Adds a form filter only when none exists; an existing one keeps its settings.
            FormFilterSetting filter = new FormFilterSetting();
            if (jobSeparationSettings.GetItem(filter.TypeId) == null)
            {
                jobSeparationSettings.AddFilter(filter);
            }
        }

        /// <summary>
        /// Barcode分離は複数もてるので、リストにあるかを判定する
        /// </summary>
        private void SyncBarcodeSeparationSettings()
        {
            // An existing barcode filter is left untouched; a default one is added only when none
            // is listed.
            BarcodeFilterSetting filter = new BarcodeFilterSetting();
            if (jobSeparationSettings.GetItem(filter.TypeId) == null)
            {
                jobSeparationSettings.AddFilter(filter);
            }
        }
        /// <summary>
        /// Creates or updates the blank-page filter from the threshold combo and the backside
        /// check. The threshold combo must have a selection, because its item is cast straight to
        /// the enum. An existing filter is changed in place rather than replaced.
        /// </summary>
        private void SyncBlankPageSeparationSettings()
        {
            BlankPageFilterSetting filter = new BlankPageFilterSetting();
            IImageFilterSetting baseItem;
            baseItem = jobSeparationSettings.GetItem(filter.TypeId);
            if (baseItem == null)
            {
                filter.DetectionLevel = (BlankPageDetectionLevel)whitePageThreshold.SelectedItem;
                filter.ApplyBacksideOfDuplex = applyBacksideWhitePageCheck.Checked;
                jobSeparationSettings.AddFilter(filter);
            }
            else
            {
                filter = (BlankPageFilterSetting)baseItem;
                filter.DetectionLevel = (BlankPageDetectionLevel)whitePageThreshold.SelectedItem;
                filter.ApplyBacksideOfDuplex = applyBacksideWhitePageCheck.Checked;
            }
        }

        private void SyncFixedPageSeparationSettings()
        {
            // Creates the fixed-page filter if it is missing, then writes the page count (1–999
            // from the spin box) into whichever filter instance is in the list.
            FixedPageFilterSetting filter = new FixedPageFilterSetting();
            IImageFilterSetting baseItem = jobSeparationSettings.GetItem(filter.TypeId);
            if (baseItem == null)
            {
                jobSeparationSettings.AddFilter(filter);
            }
            else
            {
                filter = (FixedPageFilterSetting)baseItem;
            }
            filter.SeparationPageCount = (int)this.jobFixedPageNumber.Value;
        }

        private void SyncSizeSeparationSettings()
        {
            SizeFilterSetting filter = new SizeFilterSetting();
            IImageFilterSetting baseItem = jobSeparationSettings.GetItem(filter.TypeId);
            if (baseItem == null)
            {
                jobSeparationSettings.AddFilter(filter);
            }
            else
            {
                filter = (SizeFilterSetting)baseItem;
            }
            // Converts the KB spin value by multiplying by 1024. For example, the default 1024
            // becomes 1,048,576, and the full range 50–20000 maps to 51,200–20,480,000, which fits
            // in an int.
            filter.Threshold = 1024 * (int)this.sizeSeparatorValue.Value;
        }

        /// <summary>
        /// 保存された設定を画面に反映する
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public JobSeparationSetting JobSeparationSettings
        {
            get
            {
                // Every read writes the controls into the held object: UseJobSeparation is forced
                // true, every filter kind is made present, and the chosen kind is marked. The
                // caller receives this same instance, not a copy.
                jobSeparationSettings.UseJobSeparation = true;
                jobSeparationSettings.DeleteSeparatorPage = deleteSeparatorCheck.Checked;
                jobSeparationSettings.DeleteBacksideOfSeparator = deleteBacksideOfPageCheck.Checked;

                // All filter kinds are added before SelectFilter runs, so the TypeId being
                // selected is already in the list.
                this.SyncFixedPageSeparationSettings();

                this.SyncBlankPageSeparationSettings();

                // Barcode分離は複数もてるので、リストにあるかを判定する
                this.SyncBarcodeSeparationSettings();

                // OCR
                this.SyncOcrSeparationSettings();

                // form
                this.SyncFormSeparationSettings();

                // Size
                this.SyncSizeSeparationSettings();

                //Active Serchが必要なものを選択する
                jobSeparationSettings.SelectFilter(this.GetSelectedFilterTypeId());

                return this.jobSeparationSettings;
            }
            set
            {
                // The caller's instance is kept as is, so later getter reads change that same
                // object.
                jobSeparationSettings = value;
                UpdateJobSeparationInfo();
            }
        }

        /// <summary>
        /// Sets the deletion checks from the stored flags, picks the separator kind from the first
        /// filter in the list, then loads the blank-page, fixed-page and size values. Filter kinds
        /// absent from the list leave their controls unchanged.
        /// </summary>
        private void UpdateJobSeparationInfo()
        {
            deleteBacksideOfPageCheck.Checked = jobSeparationSettings.DeleteBacksideOfSeparator;
            // Setting this check raises CheckedChanged, which runs
            // UpdateBacksideDeleteButtonState. That method clears the backside check again
            // whenever separator deletion is off or the scan is not duplex.
            deleteSeparatorCheck.Checked = jobSeparationSettings.DeleteSeparatorPage;

            // With an empty filter list, the current separator selection is kept.
            if (jobSeparationSettings.FilterCount > 0)
            {
                IImageFilterSetting filter = jobSeparationSettings.GetItem(0);
                this.SelectSeparationMode(filter);
            }

            this.SetBlankPageFilterSettings();
            this.SetFixedPageFilterSettings();
            this.SetSizeFilterSetting();
            
            // Refreshed explicitly because the subfolder checkbox is not touched here, so its
            // CheckedChanged handler does not run.
            UpdateFolderCheckState();
        }

        private void SetFixedPageFilterSettings()
        {
            FixedPageFilterSetting fixedFilter = (FixedPageFilterSetting)jobSeparationSettings.GetItem((new FixedPageFilterSetting().TypeId));
            if (fixedFilter != null)
            {
                // The stored count must lie within 1–999; NumericUpDown throws
                // ArgumentOutOfRangeException for values outside its range.
                jobFixedPageNumber.Value = fixedFilter.SeparationPageCount;
            }
        }

        private void SetSizeFilterSetting()
        {
            try
            {
                SizeFilterSetting sizeFilter = (SizeFilterSetting)jobSeparationSettings.GetItem((new SizeFilterSetting().TypeId));
                if (sizeFilter != null)
                {
                    // Integer division converts the stored value back to the KB spin value. For
                    // example, 1,048,576 / 1024 = 1024, while 1,500,000 / 1024 = 1464 with the
                    // remainder dropped. A result outside 50–20000 makes the setter throw; the
                    // exception is swallowed and the previous value stays.
                    this.sizeSeparatorValue.Value = sizeFilter.Threshold / 1024;
                }
            }
            catch { }
        }

        private void SetBlankPageFilterSettings()
        {
            BlankPageFilterSetting blankFilter = (BlankPageFilterSetting)jobSeparationSettings.GetItem((new BlankPageFilterSetting().TypeId));
            if (blankFilter != null)
            {
                // A stored level that is not listed falls back to Normal.
                SelectItem(whitePageThreshold, (int)blankFilter.DetectionLevel, (int)BlankPageDetectionLevel.Normal);
                // IsDuplexScan must be set before this runs, because otherwise the stored backside
                // flag is replaced by false. Setting IsDuplexScan to true afterwards does not
                // restore it.
                if (IsDuplexScan)
                {
                    applyBacksideWhitePageCheck.Checked = blankFilter.ApplyBacksideOfDuplex;
                }
                else
                {
                    applyBacksideWhitePageCheck.Checked = false;
                }
            }

        }

        /// <summary>
        /// Each test is independent, so when several match, the last one wins.
        /// </summary>
        private void SelectSeparationMode(IImageFilterSetting filter)
        {
            if (filter is BarcodeFilterSetting)
            {
                this.separatorCombo.SelectedItem = SeparatorType.Barcode;
            }
            if (filter is OcrFilterSetting)
            {
                this.separatorCombo.SelectedItem = SeparatorType.OCR;
            }
            if (filter is FixedPageFilterSetting)
            {
                this.separatorCombo.SelectedItem = SeparatorType.FixedPage;
            }
            if (filter is BlankPageFilterSetting)
            {
                separatorCombo.SelectedItem = SeparatorType.BlankPage;
            }
            if (filter is FormFilterSetting)
            {
                separatorCombo.SelectedItem = SeparatorType.Form;
            }
            if (filter is SizeFilterSetting)
            {
                separatorCombo.SelectedItem = SeparatorType.Size;
            }

        }

        /// <summary>
        /// Works in two passes over the items, comparing their int values. It selects the first
        /// item equal to value; failing that, the first item equal to defaultValue; if neither is
        /// found, the selection is left unchanged. The items must be boxed enums whose underlying
        /// type is int. A changed selection raises SelectedIndexChanged.
        /// </summary>
        static private void SelectItem(System.Windows.Forms.ComboBox comboBox, int value, int defaultValue)
        {
            for (int index = 0; index < comboBox.Items.Count; ++index)
            {
                if ((int)comboBox.Items[index] == value)
                {
                    comboBox.SelectedIndex = index;
                    return;
                }
            }

            for (int index = 0; index < comboBox.Items.Count; ++index)
            {
                if ((int)comboBox.Items[index] == defaultValue)
                {
                    comboBox.SelectedIndex = index;
                    return;
                }
            }
        }




        /// <summary>
        /// When this is set, both backside options are refreshed; setting it to false clears both
        /// backside checks.
        /// </summary>
        private bool isDuplexScan = false;
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsDuplexScan
        {
            get
            {
                return isDuplexScan;
            }
            set
            {
                isDuplexScan = value;
                UpdateBacksideDeleteButtonState();
                UpdateBacksideBlankPageState();
            }
        }

        /// <summary>
        /// Controls whether the backside options are visible at all; setting IsJobEditMode
        /// refreshes both of them.
        /// </summary>
        private bool isJobEditMode = false;

        /// <summary>
        /// 編集モード状態を取得または設定します。
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsJobEditMode
        {
            get
            {
                return isJobEditMode;
            }
            set
            {
                isJobEditMode = value;
                UpdateUIMode();
            }
        }


        private void UpdateUIMode()
        {
            // 編集モードによる変更
            UpdateBacksideBlankPageState();  // こいつだけ状態を制御しているので
            // Both backside options depend on edit mode, so both are refreshed whenever it
            // changes.
            UpdateBacksideDeleteButtonState();
        }

        /// <summary>
        /// 分離して作成するフォルダの名称をさくせいするプラグインのインスタンスを生成する
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public INamingSchemeItem FolderNamingScheme
        {
            get
            {
                // Every read builds a new naming item from the current controls. When the box is
                // checked, the name-type combo must have a selection, because its item is cast to
                // NameType.
                if (createSubFolderCheck.Checked == false)
                {
                    return null;
                }

                NameType nameType = (NameType)folderNameTypeCombo.SelectedItem;
                switch (nameType)
                {
                    case NameType.Date:
                        return CreateDateNamingItem();
                    case NameType.FixedName:
                        return CreateFixedStringNamingItem();
                    case NameType.Barcode:
                        return CreateBarcodeNamingItem();
                    case NameType.OCR:
                        return CreateOcrNamingItem();
                    case NameType.Form:
                        return CreateFormNamingItem();
                    default:
                        return null;
                }
            }
            // Compares the value's TypeId with the TypeId of each known naming item and loads the
            // matching controls; a type that matches none changes nothing. A null value throws
            // when its TypeId is read.
            set
            {
                DateTimeCharacterNamingItem timeStampScheme = new DateTimeCharacterNamingItem();
                FixedStringCharacterNamingItem fixedStringScheme = new FixedStringCharacterNamingItem();
                BarcodeCharacterNamingItem barcodeScheme = new BarcodeCharacterNamingItem();
                OcrCharacterNamingItem ocrScheme = new OcrCharacterNamingItem();
                CounterCharacterNamingItem counterItem = new CounterCharacterNamingItem();
                FormCharacterNamingItem formScheme = new FormCharacterNamingItem();

                if (value.TypeId == timeStampScheme.TypeId)
                {
                    folderNameTypeCombo.SelectedItem = NameType.Date;
                    SelectItem(folderDateFormatCombo, (int)((DateTimeCharacterNamingItem)value).DateFormat, (int)DateFormat.YYYYMMDD);
                    SelectItem(folderTimeFormatCombo, (int)((DateTimeCharacterNamingItem)value).TimeFormat, (int)TimeFormat.None);
                }
                if (value.TypeId == fixedStringScheme.TypeId)
                {
                    folderNameTypeCombo.SelectedItem = NameType.FixedName;
                    FixedStringCharacterNamingItem fixedString = (FixedStringCharacterNamingItem)value;
                    for (int index = 0; index < fixedString.Count; ++index)
                    {
                        if (fixedString.GetItem(index) is CounterCharacterNamingItem)
                        {
                            CounterCharacterNamingItem counterString = (CounterCharacterNamingItem)fixedString.GetItem(index);
                            // The digit count is set before the start number, so the cap on the
                            // start number already reflects it. The start number is then clamped
                            // to that range: with 2 digits, a stored 150 becomes 99 and a stored 0
                            // becomes 1.
                            folderDigitNumber.Value = counterString.NumberOfDigit;
                            folderStartNumber.Value = Math.Max(Math.Min(folderStartNumber.Maximum, counterString.Counter), folderStartNumber.Minimum);
                        }
                    }
                    // Assigning the prefix runs the TextChanged handler, so the stored name is
                    // filtered through GetValidFileName again.
                    folderPrefixText.Text = fixedString.NameString;
                }
                if (value.TypeId == barcodeScheme.TypeId)
                {
                    folderNameTypeCombo.SelectedItem = NameType.Barcode;
                }
                if (value.TypeId == ocrScheme.TypeId)
                {
                    folderNameTypeCombo.SelectedItem = NameType.OCR;
                }
                if (value.TypeId == formScheme.TypeId)
                {
                    folderNameTypeCombo.SelectedItem = NameType.Form;
                }
            }
        }

        /// <summary>
        /// Builds a form naming item with a new, empty FormSetting and the text "[Form]".
        /// Exceptions are swallowed and the item is returned as it stands.
        /// </summary>
        private static INamingSchemeItem CreateFormNamingItem()
        {
            FormCharacterNamingItem item = new FormCharacterNamingItem(true);
            try
            {
                new FormFilterSetting();
                item.FormSettings = new FormSetting(); 
                item.SetText("[Form]");
            }
            catch { }
            return item;
        }

        /// <summary>
        /// Copies MaxTextLength from the held OCR filter. If no OCR filter is listed yet, the cast
        /// yields null, and the NullReferenceException is swallowed, leaving the item's own default
        /// length.
        /// </summary>
        private INamingSchemeItem CreateOcrNamingItem()
        {
            OcrCharacterNamingItem item = new OcrCharacterNamingItem(true);
            try
            {
                OcrFilterSetting filterSetting = new OcrFilterSetting();
                item.OcrSettings.MaxTextLength = ((OcrFilterSetting)jobSeparationSettings.GetItem(filterSetting.TypeId)).OcrSettings.MaxTextLength;
            }
            catch { }
            return item;
        }

        /// <summary>
        /// Copies MaxTextLength from the held barcode filter. As with OCR, a missing filter leads
        /// to a swallowed NullReferenceException and the default length.
        /// </summary>
        private INamingSchemeItem CreateBarcodeNamingItem()
        {
            BarcodeCharacterNamingItem item = new BarcodeCharacterNamingItem(true);
            try
            {
                BarcodeFilterSetting filterSetting = new BarcodeFilterSetting();
                item.BarcodeSettings.MaxTextLength = ((BarcodeFilterSetting)jobSeparationSettings.GetItem(filterSetting.TypeId)).BarcodeSettings.MaxTextLength;
            }
            catch { }
            return item;
        }

        /// <summary>
        /// The name is made of the prefix text followed by a counter built from the digit count and
        /// the start number.
        /// </summary>
        private INamingSchemeItem CreateFixedStringNamingItem()
        {
            FixedStringCharacterNamingItem sch = new FixedStringCharacterNamingItem(folderPrefixText.Text, true);
            CounterCharacterNamingItem counter = new CounterCharacterNamingItem((int)folderDigitNumber.Value, (int)folderStartNumber.Value, true);
            sch.Add(counter);
            return sch;
        }

        /// <summary>
        /// The timestamp is taken at the moment of the call, so each preview shows the current date
        /// and time.
        /// </summary>
        private INamingSchemeItem CreateDateNamingItem()
        {
            return new DateTimeCharacterNamingItem(DateTime.Now, true, (DateFormat)folderDateFormatCombo.SelectedItem, (TimeFormat)folderTimeFormatCombo.SelectedItem);
        }

        private void whitePageThreshold_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.DesiredType == typeof(String))
            {
                // The display text comes from PropertyFormatter rather than the enum name.
                e.Value = PropertyFormatter.GetString((BlankPageDetectionLevel)e.ListItem);
            }
        }

        /// <summary>
        /// The backside-delete option is visible only in edit mode. It is enabled only when
        /// separator deletion is on, edit mode is on and the scan is duplex. It is cleared whenever
        /// separator deletion is off or the scan is not duplex, so the getter then reads false for
        /// DeleteBacksideOfSeparator.
        /// </summary>
        private void UpdateBacksideDeleteButtonState()
        {
            this.deleteBacksideOfPageCheck.Visible = this.IsJobEditMode;
            this.deleteBackSidePanel.Visible = this.IsJobEditMode;
            this.deleteBacksideOfPageCheck.Enabled = (this.deleteSeparatorCheck.Checked &&
                                                        this.IsJobEditMode &&
                                                        this.IsDuplexScan);
            if (this.deleteSeparatorCheck.Checked == false)
            {
                this.deleteBacksideOfPageCheck.Checked = false;
            }

            if (this.IsDuplexScan == false)
            {
                this.deleteBacksideOfPageCheck.Checked = false;
            }
        }

        private void deleteSeparatorCheck_CheckedChanged(object sender, EventArgs e)
        {
            UpdateBacksideDeleteButtonState();
        }

        private void UpdateBacksideBlankPageState()
        {
            // Requires a separator selection; the blank-page backside option applies only in
            // BlankPage mode. It is unchecked outside that mode or when the scan is not duplex.
            bool isCorrectMode = (this.SelectedSeparatorType == SeparatorType.BlankPage);
            this.applyBacksideWhitePageCheck.Visible = (this.IsJobEditMode & isCorrectMode);
            this.applyFilterToBackSidePanel.Visible = (this.IsJobEditMode & isCorrectMode);
            this.applyBacksideWhitePageCheck.Enabled = (isCorrectMode && this.IsJobEditMode && this.IsDuplexScan);
            if (isCorrectMode == false)
            {
                this.applyBacksideWhitePageCheck.Checked = false;
            }
            if (this.IsDuplexScan == false)
            {
                this.applyBacksideWhitePageCheck.Checked = false;
            }
        }

        /// <summary>
        /// These values serve only as combo items; the display order is set by the order of the Add
        /// calls, and the labels come from separatorCombo_Format.
        /// </summary>
        private enum SeparatorType
        {
            Barcode,
            OCR,
            BlankPage,
            FixedPage,
            Form,
            Size,
        }
        /// <summary>
        /// Maps each kind to a localized label; a value with no case keeps the default text.
        /// </summary>
        private void separatorCombo_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.DesiredType == typeof(String))
            {
                switch ((SeparatorType)e.ListItem)
                {
                    case SeparatorType.Barcode:
                        e.Value = Resources.Barcode_Label;
                        break;
                    case SeparatorType.OCR:
                        e.Value = Resources.OCR_Label;
                        break;
                    case SeparatorType.BlankPage:
                        e.Value = Resources.BlankPage_Label;
                        break;
                    case SeparatorType.FixedPage:
                        e.Value = Resources.FixedPage_Label;
                        break;
                    case SeparatorType.Form:
                        e.Value = Resources.Form_Label;
                        break;
                    case SeparatorType.Size:
                        e.Value = Resources.FileSize_Label;
                        break;
                    default:
                        break;
                }
            }
        }
        private void folderNameTypeCombo_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.DesiredType == typeof(String))
            {
                // Maps each name type to a localized label; a value with no case keeps the default
                // text.
                switch ((NameType)e.ListItem)
                {
                    case NameType.Barcode:
                        e.Value = Resources.String_BarcodeFileName;
                        break;
                    case NameType.OCR:
                        e.Value = Resources.String_OCRFileName;
                        break;
                    case NameType.Date:
                        e.Value = Resources.String_TimeStampFileName;
                        break;
                    case NameType.FixedName:
                        e.Value = Resources.String_CustomizingFileName;
                        break;
                    case NameType.Form:
                        e.Value = Resources.String_FormFileName;
                        break;
                    default:
                        break;
                }
            }
        }

        private void separatorCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The view state is updated first, so that the folder name list matches the new
            // separator before the preview is rebuilt.
            UpdateViewState();
            // 対象外項目選択時に、名称変更
            UpdateFolderName();
        }

        private SeparatorType SelectedSeparatorType
        {
            get
            {
                // Unboxing a null SelectedItem throws, so callers need a separator to be selected.
                return (SeparatorType)this.separatorCombo.SelectedItem;
            }
        }

        /// <summary>
        /// Hides every mode-specific control, then shows those of the selected kind. SuspendLayout
        /// and ResumeLayout batch the layout passes. Afterwards the folder name list is rebuilt,
        /// and separator deletion is disabled and cleared for FixedPage and Size.
        /// </summary>
        private void UpdateViewState()
        {
            this.SuspendLayout();
            this.separationBarcodeSettingButton.Visible = false;
            this.separationOcrSettingButton.Visible = false;
            this.whitePageThreshold.Visible = false;
            this.label7.Visible = false;
            this.jobFixedPageNumber.Visible = false;
            this.applyBacksideWhitePageCheck.Visible = false;
            this.separationFormSettingButton.Visible = false;
            this.applyFilterToBackSidePanel.Visible = false;
            this.sizeSeparatorKBLabel.Visible = false;
            this.sizeSeparatorValue.Visible = false;
            this.sizeNotePanel.Visible = false;

            this.UpdateBacksideBlankPageState();
            switch (this.SelectedSeparatorType)
            {
                case SeparatorType.Barcode:
                    this.separationBarcodeSettingButton.Visible = true;
                    break;
                case SeparatorType.BlankPage:
                    this.whitePageThreshold.Visible = true;
                    this.applyBacksideWhitePageCheck.Visible = true;
                    this.applyFilterToBackSidePanel.Visible = true;
                    break;
                case SeparatorType.OCR:
                    this.separationOcrSettingButton.Visible = true;
                    break;
                case SeparatorType.FixedPage:
                    this.label7.Visible = true;
                    this.jobFixedPageNumber.Visible = true;
                    break;
                case SeparatorType.Form:
                    this.separationFormSettingButton.Visible = true;
                    break;
                case SeparatorType.Size:
                    this.sizeSeparatorKBLabel.Visible = true;
                    this.sizeSeparatorValue.Visible = true;
                    this.sizeNotePanel.Visible = true;
                    break;
            }
            this.ResumeLayout();

            // 状態に応じたフォルダ名称コンボの初期化
            this.UpdateFolderNameSelectionList();

            SeparatorType currentType = this.SelectedSeparatorType;
            this.deleteSeparatorCheck.Enabled = (currentType != SeparatorType.FixedPage && currentType != SeparatorType.Size);
            if (currentType == SeparatorType.FixedPage || currentType == SeparatorType.Size)
            {
                this.deleteSeparatorCheck.Checked = false;
            }
        }

        /// <summary>
        /// ユーザーに選択させるフォルダ名称の項目を、今選択されているいる分離項目にふさわしいものに制御
        /// </summary>
        private void UpdateFolderNameSelectionList()
        {
            // Date and FixedName are always offered, while Barcode, OCR and Form are offered only
            // with the matching separator. The previous choice is kept if it is still listed;
            // otherwise FixedName is selected. For example, with Barcode naming chosen, switching
            // the separator to OCR drops Barcode, and FixedName is selected.
            var st = this.SelectedSeparatorType;

            // With no previous selection, Date is used as the choice to restore.
            NameType currentSelected = NameType.Date;
            if (this.folderNameTypeCombo.SelectedItem != null)
            {
                currentSelected = (NameType)this.folderNameTypeCombo.SelectedItem;
            }

            this.folderNameTypeCombo.Items.Clear();
            this.folderNameTypeCombo.Items.Add(NameType.Date);
            // 少し弱いが、この文字列がとれた指で判定
            if (st == SeparatorType.Barcode)
            {
                this.folderNameTypeCombo.Items.Add(NameType.Barcode);
            }
            if (st == SeparatorType.OCR)
            {
                this.folderNameTypeCombo.Items.Add(NameType.OCR);
            }
            if (st == SeparatorType.Form)
            {
                this.folderNameTypeCombo.Items.Add(NameType.Form);
            }
            this.folderNameTypeCombo.Items.Add(NameType.FixedName);

            // この判定を見ているのはユーザー操作のみのため、
            // このタイミング以外でここだけ呼ばれることはないだろう。しかし、念のため２段構えとする（１）
            SelectItem(this.folderNameTypeCombo, (int)currentSelected, (int)NameType.FixedName);
        }

        private void folderNameTypeCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The preview is rebuilt before visibility changes. Only Date and FixedName have extra
            // inputs; Barcode, OCR and Form leave every naming input hidden.
            UpdateFolderName();

            NameType nameType = (NameType)folderNameTypeCombo.SelectedItem;
            this.SuspendLayout();
            this.folderDateFormatCombo.Visible = false;
            this.folderTimeFormatCombo.Visible = false;
            this.folderDigitNumber.Visible = false;
            this.folderStartNumber.Visible = false;
            this.folderPrefixText.Visible = false;
            this.label10.Visible = false;
            this.label8.Visible = false;
            this.label9.Visible = false;
            this.dateSettingPanel.Visible = false;

            switch (nameType)
            {
                case NameType.Date:
                    folderDateFormatCombo.Visible = true;
                    folderTimeFormatCombo.Visible = true;
                    this.dateSettingPanel.Visible = true;
                    break;
                case NameType.FixedName:
                    folderDigitNumber.Visible = true;
                    folderStartNumber.Visible = true;
                    folderPrefixText.Visible = true;
                    this.label10.Visible = true;
                    this.label8.Visible = true;
                    this.label9.Visible = true;
                    break;
            }
            this.ResumeLayout();
        }
    }
}
