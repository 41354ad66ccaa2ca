/*
 * Lets the user build a FileNamingScheme for scanned pages from one name source (fixed prefix,
 * barcode, OCR or, in premium mode, form), an optional date/time stamp and an optional page
 * counter, with a live preview in fileNameText. The FileNameScheme setter pushes a scheme's items
 * into the controls while lockUpdate is set. After that, any control change calls UpdateFileName,
 * which rebuilds fileNameScheme from the controls through CreateFileNameScheme and refreshes the
 * preview. The barcode, OCR, form and job-separation buttons open dialogs on copies and take the
 * results back only on OK. The caller sets the properties after construction, because the
 * constructor resets the barcode, OCR and form settings, and reads them back once the dialog
 * closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DocumentCapture.Properties;
using DocumentCaptureCore;
using WiaAppUtils;

namespace DocumentCapture
{
    /// <summary>
    /// ファイル名設定フォームクラス
    /// </summary>
    internal class FileNameSettingForm : Form
    {
        #region --- member variable

        /// <summary>
        /// 設定ファイル名作成構築
        /// </summary>
        private FileNamingScheme fileNameScheme = new FileNamingScheme();

        /// <summary>
        /// ご使用中のスキャナ情報
        /// </summary>        
        private DeviceInfo _deviceInfo = null;

        /// <summary>
        /// The getter returns this copy, so the check box state and the job-separation dialog's OK
        /// result reach the caller through JobSeparationSettings, not through the object it passed
        /// in.
        /// </summary>
        private JobSeparationSetting _jobSeparationSettings = null;  //大元の設定を書き換えないように内部変数に保持

        private JobSeparationSetting jobSeparationSettings = new JobSeparationSetting();

        /// <summary>
        /// True only while the FileNameScheme setter loads controls; see UpdateFileName.
        /// </summary>
        bool lockUpdate = false;

        /// <summary>
        /// 参照する画像格納データベース
        /// </summary>
        private IImageDatabase _imageDatabase = null;

        /// <summary>
        /// バーコード検出設定
        /// </summary>
        private BarcodeSetting barcodeSetting = null;

        /// <summary>
        /// OCR検出設定
        /// </summary>
        private OcrSetting ocrSetting = null;

        /// <summary>
        /// フォーム検出設定
        /// </summary>
        private FormSetting formSetting = null;

        #endregion

        #region --- public method

        /// <summary>
        /// Hidden from the designer's property grid; the caller sets it in code.
        /// </summary>
        [Browsable(false)]
        public JobSeparationSetting JobSeparationSettings
        {
            // Returns the internal copy, which may have been replaced by jobSeparationButton_Click
            // or changed by jobSeparationCheck_CheckedChanged since it was set.
            get
            {
                return _jobSeparationSettings;
            }
            set
            {
                // The copy constructor builds the internal object. A null value stays null, and
                // the check box is then left as it is.
                _jobSeparationSettings = (value != null) ? new JobSeparationSetting(value) : null;
                if (_jobSeparationSettings != null)
                {
                    // Checked raises CheckedChanged only when it actually changes. That handler
                    // enables the settings button and writes the flag back into this same object.
                    jobSeparationCheck.Checked = _jobSeparationSettings.UseJobSeparation;
                }
            }
        }

        /// <summary>
        /// Passed unchanged to JobSeparationSettingForm when the job-separation button is clicked;
        /// this form does not read it otherwise.
        /// </summary>
        [Browsable(false)]
        public bool IsJobEditMode { get; set; }

        /// <summary>
        /// Like IsJobEditMode, this is only forwarded to JobSeparationSettingForm.
        /// </summary>
        [Browsable(false)]
        public bool IsDuplexScan { get; set; }

        /// <summary>
        /// Handed to JobSeparationSettingForm and replaced by that dialog's scheme on OK. This form
        /// does not use it to build the file name.
        /// </summary>
        [Browsable(false)]
        public FileNamingScheme FolderNamingScheme { get; set; }

        /// <summary>
        /// OCRのプロパティ
        /// </summary>
        public OcrSetting OcrSettings
        {
            // CreateFileNameScheme reads this through the property and attaches it to a new OCR
            // item.
            get { return ocrSetting; }
            // Assigning does not rebuild the preview; UpdateFileName or a control change does
            // that.
            set { ocrSetting = value; }
        }

        /// <summary>
        /// バーコードのプロパティ
        /// </summary>
        public BarcodeSetting BarcodeSettings
        {
            // CreateFileNameScheme attaches this to a new barcode item when the Barcode source is
            // selected.
            get { return barcodeSetting; }
            set { barcodeSetting = value; }
        }

        /// <summary>
        /// Used only when the Form source is selected. The constructor sets a new FormSetting, and
        /// UpdateFormData or the form-manager dialog replaces it.
        /// </summary>
        public FormSetting FormSettings
        {
            get { return formSetting; }
            set { formSetting = value; }
        }

        /// <summary>
        /// Returns the scheme last built by UpdateFileName or the one last assigned, whichever came
        /// later.
        /// </summary>
        public FileNamingScheme FileNameScheme
        {
            get { return fileNameScheme; }
            set
            {
                // A null value is ignored, leaving the current scheme and controls as they are.
                if (value != null)
                {
                    // The caller's own instance is kept, and SetFormNameItem is called on it. It
                    // stays the current scheme until a control change makes UpdateFileName build a
                    // new one.
                    fileNameScheme = value;

                    // Runs on the incoming scheme before its text is shown, in the same order
                    // UpdateFileName uses.
                    SetFormNameItem(fileNameScheme);

                    // The preview shows the loaded scheme as given, before the controls have been
                    // adjusted to it.
                    fileNameText.Text = fileNameScheme.ToString();

                    try
                    {
                        // While set, UpdateFileName returns at once. Setting the combo, check
                        // boxes and numeric boxes below fires their change handlers, which would
                        // otherwise rebuild fileNameScheme from half-loaded controls in the middle
                        // of this loop and replace the scheme being read.
                        this.lockUpdate = true;
                        // The item count is read once; the loop does not add to or remove from the
                        // scheme.
                        int count = fileNameScheme.Count;

                        //インスタンスを作っておかないとTypeIdの取得に失敗にして正しく定義できない
                        DateTimeCharacterNamingItem dateTimeCount = new DateTimeCharacterNamingItem();
                        FixedStringCharacterNamingItem stringCount = new FixedStringCharacterNamingItem();
                        BarcodeCharacterNamingItem barcodeCount = new BarcodeCharacterNamingItem();
                        OcrCharacterNamingItem ocrCount = new OcrCharacterNamingItem();
                        CounterCharacterNamingItem pageCounterCount = new CounterCharacterNamingItem();
                        // The six probe objects exist only to supply TypeId values for the
                        // comparisons below.
                        FormCharacterNamingItem formCount = new FormCharacterNamingItem();

                        // Both boxes are cleared first because the loop only ever checks them, so
                        // a scheme without a date/time or counter item leaves them off.
                        useTimestampCheck.Checked = false;
                        // Unchecking raises the check boxes' CheckedChanged handlers, which
                        // disable their combos or numeric boxes. The UpdateFileName calls in those
                        // handlers return at once under the lock.
                        useStartPageCounterCheck.Checked = false;

                        //1つしか設定できないようになっているが連結してそのとおりに保存できるようになっている
                        for (int i = 0; i < count; i++)
                        {
                            // Each item is matched by TypeId and then cast to its concrete type in
                            // the Update* method. A matching TypeId is what makes those casts
                            // valid.
                            INamingSchemeItem item = fileNameScheme.GetItem(i);

                            // Directory items are skipped; only file-name items set controls here.
                            if (item.IsDirectory) continue;

                            // These checks are independent ifs. When a scheme has more than one
                            // name-source item, the last one processed decides the combo selection
                            // and the settings kept.
                            if (item.TypeId == dateTimeCount.TypeId)
                            {
                                // Checks the timestamp box and selects the stored date and time
                                // formats.
                                UpdateTimeData(item);
                            }

                            if (item.TypeId == stringCount.TypeId)
                            {
                                UpdateStringData(item);
                            }

                            if (item.TypeId == barcodeCount.TypeId)
                            {
                                UpdateBarcodeData(item);
                            }
                            if (item.TypeId == ocrCount.TypeId)
                            {
                                UpdateOCRData(item);
                            }

                            if (item.TypeId == pageCounterCount.TypeId)
                            {
                                // Checks the counter box and loads its digit count and start
                                // number.
                                UpdateCounterData(item);
                            }

                            if (item.TypeId == formCount.TypeId)
                            {
                                UpdateFormData(item);
                            }
                        }
                    }
                    finally
                    {
                        // Reset in finally so that an exception while loading does not leave every
                        // later UpdateFileName call skipped. No rebuild follows the loop, so
                        // fileNameScheme is still the caller's instance here.
                        this.lockUpdate = false;
                    }
                }
            }
        }

        /// <summary>
        /// 新しいインスタンスを生成
        /// </summary>
        public FileNameSettingForm(IImageDatabase imageDatabase, DeviceInfo deviceInfo)
        {
            // Controls must exist before the layout below reads RightToLeftLayout and moves them.
            InitializeComponent();

            // The three boxes are mirrored only when the form's RightToLeftLayout resource value
            // is true.
            try
            {
                // Mirrors the children of the three group boxes for right-to-left layouts. Any
                // failure here is swallowed and the designed left-to-right positions stay.
                if (RightToLeftLayout)
                {
                    AdjustLayout(this.groupBox1);
                    AdjustLayout(this.groupBox3);
                    AdjustLayout(this.groupBox4);
                }
            }
            catch { }
            // Kept for the preview, form-manager and job-separation dialogs opened from the
            // buttons.
            this._imageDatabase = imageDatabase;
            this._deviceInfo = deviceInfo;

            // ファイル名種類のコンボボックスにNameTypeを登録する
            this.fileNameAssignmentCombo.Items.Add(NameType.FixedName);
            // The combo holds boxed NameType values. fileNameAssignmentCombo_Format turns them
            // into localised text, and the casts in CreateFileNameScheme read them back.
            this.fileNameAssignmentCombo.Items.Add(NameType.Barcode);
            this.fileNameAssignmentCombo.Items.Add(NameType.OCR);
            // The Form name source is offered only in premium mode.
            if (DocumentCaptureCore.AppEnvironment.IsPremiumMode)
            {
                // Without premium mode, a loaded scheme with a form item cannot find NameType.Form
                // in this combo.
                this.fileNameAssignmentCombo.Items.Add(NameType.Form);
            }
            // Selecting an item fires fileNameAssignmentCombo_SelectedIndexChanged, which already
            // builds a first preview. The timestamp box is still unchecked, so the empty date and
            // time combos are not read.
            this.fileNameAssignmentCombo.SelectedItem = NameType.FixedName;

            // 日付時刻コンボボックスに項目追加
            InitTimeStampCombo();

            // 初期選択
            this.dateFormatCombo.SelectedIndex = 0;
            // Index 0 is the first item added by InitTimeStampCombo: YYYYMMDD for the date and
            // None for the time. These selections also raise the change handlers, which rebuild
            // the preview.
            this.timeFormatCombo.SelectedIndex = 0;

            // All three settings are reset to new defaults here, so values supplied before
            // construction do not survive; the FileNameScheme setter or the dialogs replace them
            // later.
            BarcodeSettings = new BarcodeSetting();
            OcrSettings = new OcrSetting();
            FormSettings = new FormSetting();
            // Builds the preview again now that barcode, OCR and form settings exist.
            UpdateFileName();
        }
        /// <summary>
        /// Mirrors each direct child horizontally inside the group box. With a width of 300, a
        /// child at Left 20 and 100 wide moves to Left 180, so its right edge keeps the distance
        /// from the right border that its left edge had from the left. Nested controls are not
        /// moved.
        /// </summary>
        private static void AdjustLayout(System.Windows.Forms.GroupBox groupBox)
        {
            // Only the group box's own Controls collection is walked, so controls inside nested
            // panels keep their positions relative to their panel.
            for (int i = 0; i < groupBox.Controls.Count; i++)
            {
                // The new Left is the old gap between the child's right edge and the box's right
                // border.
                groupBox.Controls[i].Left = groupBox.Width - (groupBox.Controls[i].Left + groupBox.Controls[i].Width);
            }
        }
        /// <summary>
        /// 年月日、時分秒コンボボックスの初期設定
        /// </summary>
        private void InitTimeStampCombo()
        {
            // 年月日コンボ
            this.dateFormatCombo.Items.Add(DateFormat.YYYYMMDD);
            // The order of adding fixes the indexes used by the constructor's SelectedIndex = 0.
            // Loading a scheme matches by enum value through SelectItem, so it does not depend on
            // this order.
            this.dateFormatCombo.Items.Add(DateFormat.YYYY_MM_DD);
            this.dateFormatCombo.Items.Add(DateFormat.YY_MM_DD);
            this.dateFormatCombo.Items.Add(DateFormat.YY);
            this.dateFormatCombo.Items.Add(DateFormat.YYYY_MM);
            this.dateFormatCombo.Items.Add(DateFormat.YYYY);

            // 時分秒コンボ
            this.timeFormatCombo.Items.Add(TimeFormat.None);
            this.timeFormatCombo.Items.Add(TimeFormat.HHMMSS);
            this.timeFormatCombo.Items.Add(TimeFormat.HH_MM_SS);
            this.timeFormatCombo.Items.Add(TimeFormat.HH_MM);
        }

        /// <summary>
        /// Called from the FileNameScheme setter while lockUpdate is set, so the handlers raised by
        /// the assignments below do not rebuild the scheme.
        /// </summary>
        private void UpdateCounterData(INamingSchemeItem item)
        {
            // Checking the box enables startDigitNumber and startNumber through
            // useStartPageCounterCheck_CheckedChanged.
            useStartPageCounterCheck.Checked = true;

            CounterCharacterNamingItem counter = (CounterCharacterNamingItem)item;
            // The digit count must be set before the start number. Its ValueChanged handler first
            // raises startNumber.Maximum to 10^digits - 1, so with 5 digits a stored 12345 fits
            // under 99999 instead of exceeding the designer's 999, which NumericUpDown rejects
            // with an exception.
            this.startDigitNumber.Value = counter.NumberOfDigit;
            // A stored counter below startDigitNumber.Minimum (1 in the designer) is lifted to it
            // before assignment.
            this.startNumber.Value = Math.Max(startDigitNumber.Minimum, counter.Counter);
        }

        /// <summary>
        /// Selecting OCR runs fileNameAssignmentCombo_SelectedIndexChanged, which shows only the
        /// OCR button. Its UpdateFileName call is skipped under the lock.
        /// </summary>
        private void UpdateOCRData(INamingSchemeItem item)
        {
            this.fileNameAssignmentCombo.SelectedItem = NameType.OCR;

            // The item's setting object becomes this form's OCR setting. The OCR dialog later
            // edits a clone of it and replaces it only on OK.
            this.OcrSettings = ((OcrCharacterNamingItem)item).OcrSettings;
        }

        private void UpdateBarcodeData(INamingSchemeItem item)
        {
            this.fileNameAssignmentCombo.SelectedItem = NameType.Barcode;

            // As for OCR, the barcode item's setting object becomes the form's barcode setting.
            this.BarcodeSettings = ((BarcodeCharacterNamingItem)item).BarcodeSettings;
        }

        private void UpdateFormData(INamingSchemeItem item)
        {
            // If Form was not added to the combo because premium mode is off, Form cannot be
            // selected here.
            this.fileNameAssignmentCombo.SelectedItem = NameType.Form;

            this.FormSettings = ((FormCharacterNamingItem)item).FormSettings;
        }

        private void UpdateStringData(INamingSchemeItem item)
        {
            this.fileNameAssignmentCombo.SelectedItem = NameType.FixedName;

            FixedStringCharacterNamingItem stringNaming = (FixedStringCharacterNamingItem)item;
            // Setting Text raises prefixText_TextChanged, which still runs GetValidFileName under
            // the lock and may rewrite the text. Only its UpdateFileName call is skipped.
            this.prefixText.Text = stringNaming.NameString;
        }

        private void UpdateTimeData(INamingSchemeItem item)
        {
            this.useTimestampCheck.Checked = true;

            DateTimeCharacterNamingItem timeNaming = (DateTimeCharacterNamingItem)item;

            // GetBaseFormatValue returns the item's DateFormat unchanged.
            DateFormat dateFormat = GetBaseFormatValue(timeNaming);
            // The fallback 0 is compared with each item's numeric enum value, not used as an
            // index. If no item has value 0, the previous selection stays.
            SelectItem(this.dateFormatCombo, (int)dateFormat, 0);

            // A stored time format not in timeFormatCombo falls back to the item whose TimeFormat
            // value is 0.
            SelectItem(this.timeFormatCombo, (int)timeNaming.TimeFormat, 0);
        }

        /// <summary>
        /// 接頭語入力TextのValidating時の処理
        /// </summary>
        private void prefixText_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // An empty prefix is replaced by "img". Cancel keeps focus in the box, so the user
            // sees the substituted value before leaving.
            if (this.prefixText.Text.Length == 0)
            {
                // 空の場合はデフォルトの「img」をセット
                this.prefixText.Text = "img";
                // Cancel applies only to an empty prefix. Non-empty text that merely needs
                // correcting is rewritten below without keeping focus.
                e.Cancel = true;
            }

            // Setting Text here raises TextChanged, which also refreshes the preview.
            ValidatePrefixText();
            this.UpdateFileName();
        }

        /// <summary>
        /// Same correction as prefixText_TextChanged, used when focus leaves the box.
        /// </summary>
        private void ValidatePrefixText()
        {
            string fileName = prefixText.Text;
            fileName = DocumentCapture.ProjectUtility.GetValidFileName(fileName);
            // Text is assigned only when GetValidFileName changed it, which avoids raising
            // TextChanged again for text that is already valid.
            if (prefixText.Text != fileName)
            {
                prefixText.Text = fileName;
            }
        }

        /// <summary>
        /// ページ開始番号進数コンボのValueChanged時の処理
        /// </summary>
        private void pageDigitNumber_ValueChanged(object sender, System.EventArgs e)
        {
            // The designer's minimum of 1 keeps Value above 0, so Maximum is recomputed on every
            // change within that range.
            if (this.startDigitNumber.Value > 0)
            {
                // Gives the largest number that fits in the chosen digits: 3 digits give 999, 5
                // give 99999. Lowering the digit count clamps a larger start number down, e.g.
                // 12345 becomes 99 at 2 digits, which also fires startNumber_ValueChanged.
                this.startNumber.Maximum = ((int)Math.Pow(10, (double)this.startDigitNumber.Value)) - 1;
            }
            // Rebuilds the preview with the new digit count, which CreateFileNameScheme passes to
            // the counter item.
            this.UpdateFileName();
        }

        /// <summary>
        /// useTimeStampCheckのCheckedChang時の処理
        /// </summary>
        private void useTimestampCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            // The combos keep their selection while disabled. CreateFileNameScheme reads them only
            // when the box is checked.
            this.timeFormatCombo.Enabled = this.useTimestampCheck.Checked;
            this.dateFormatCombo.Enabled = this.useTimestampCheck.Checked;

            this.UpdateFileName();
        }

        /// <summary>
        /// uestStartPageCounterCheckのCheckedChanged時の処理
        /// </summary>
        private void useStartPageCounterCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            // Disabled numeric boxes keep their values for the next time the counter is turned on.
            bool enabled = this.useStartPageCounterCheck.Checked;
            this.startDigitNumber.Enabled = enabled;
            this.startNumber.Enabled = enabled;
            this.UpdateFileName();
        }

        /// <summary>
        /// createSubFolderCheckのCheckedChanged時の処理
        /// </summary>
        private void createSubFolderCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            this.UpdateFileName();
        }

        /// <summary>
        /// ファイル名検索分析チェック時間まで使用か
        /// </summary>
        private void useTimeStampWithHourCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            this.UpdateFileName();
        }

        /// <summary>
        /// 時間用ファイル名ComboBoxのSelectedIndexChange時の処理
        /// </summary>
        private void timeFormatCombo_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // InitializeComponent attaches this handler to dateFormatCombo, so a change of date
            // format rebuilds the preview.
            this.UpdateFileName();
        }

        /// <summary>
        /// OCR解析設定ボタンのClick時の処理
        /// </summary>
        private void ocrSettingButton_Click(object sender, System.EventArgs e)
        {
            // The dialog is opened in OCR mode with the image database and device given to the
            // constructor, and disposed when the using block ends.
            using (PreviewDialog form = new PreviewDialog(
                PreviewSettingMode.Ocr, this._imageDatabase,
                _deviceInfo)
                )
            {

                // A missing setting is created so the dialog always gets something to clone.
                if (this.ocrSetting == null)
                {
                    this.ocrSetting = new OcrSetting();
                }

                // The dialog works on a clone, so Cancel leaves this form's OCR setting untouched.
                // Only OK replaces it and rebuilds the scheme.
                form.OcrSetting = (OcrSetting)this.ocrSetting.Clone();

                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    // The dialog's object replaces the form's setting, so the scheme built next
                    // attaches the edited OCR setting to its OCR item.
                    this.ocrSetting = form.OcrSetting;
                    this.fileNameScheme = this.CreateFileNameScheme();
                }
            }
        }

        /// <summary>
        /// バーコード設定ボタンのClick時の処理
        /// </summary>
        private void barcodeSettingButton_Click(object sender, System.EventArgs e)
        {
            using (PreviewDialog form = new PreviewDialog(
                PreviewSettingMode.Barcode, this._imageDatabase,
                _deviceInfo)
                )
            {
                // Creating a default here lets Clone below run on a first visit.
                if (this.barcodeSetting == null)
                {
                    this.barcodeSetting = new BarcodeSetting();
                }

                // As for OCR, the clone is discarded on Cancel.
                form.BarcodeSetting = (BarcodeSetting)this.barcodeSetting.Clone();
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    this.barcodeSetting = form.BarcodeSetting;
                    // Builds the scheme with the new barcode setting. The UpdateFileName below
                    // then rebuilds it again and refreshes the preview.
                    this.fileNameScheme = this.CreateFileNameScheme();
                }
            }

            // Runs after OK and after Cancel, so the preview text is refreshed either way.
            UpdateFileName();
        }

        private void fileNameFormSettingButton_Click(object sender, EventArgs e)
        {
            // FormManagerForm receives the device info given to this form's constructor.
            using (DocumentCapture.FormManagerForm form = new DocumentCapture.FormManagerForm(_deviceInfo))
            {
                if (formSetting == null)
                {
                    formSetting = new FormSetting();
                }
                FormFilterSetting tmo = new FormFilterSetting();
                tmo.FormSettings = formSetting;
                // A clone is given to the dialog; this form's setting is replaced only on OK.
                form.FormSettings = (FormSetting)formSetting.Clone();
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    // The form setting is not put into fileNameScheme here; UpdateFileName below
                    // builds a scheme that includes it.
                    this.formSetting = form.FormSettings;
                }
            }

            // Runs whatever the dialog result, refreshing the scheme and the preview.
            UpdateFileName();
        }

        /// <summary>
        /// ファイル名設定の画面表示を更新
        /// </summary>
        private void UpdateFileNameUI()
        {
            this.prefixText.Visible = (NameType)this.fileNameAssignmentCombo.SelectedItem == NameType.FixedName; // 接頭辞
            this.fileNameBarcodeSettingButton.Visible = (NameType)this.fileNameAssignmentCombo.SelectedItem == NameType.Barcode; // バーコード

            this.fileNameOcrSettingButton.Enabled = (NameType)this.fileNameAssignmentCombo.SelectedItem == NameType.OCR;
        }

        /// <summary>
        /// ファイル名設定 接頭辞ラジオボタンCheckedChanged時の処理
        /// </summary>
        private void prefixFileNameRadio_CheckedChanged(object sender, System.EventArgs e)
        {
            this.UpdateFileName();
            this.UpdateFileNameUI();
        }

        /// <summary>
        /// ファイル名設定 バーコード入力チェックボックスのCheckedChanged時の処理
        /// </summary>
        private void barcodeFileNameCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            this.UpdateFileName();
            this.UpdateFileNameUI();
        }

        /// <summary>
        /// ファイル名設定 OCR文字検索分析ラジオボタンCheckedChanged時の処理
        /// </summary>
        private void ocrFileNameRadio_CheckedChanged(object sender, System.EventArgs e)
        {
            this.UpdateFileName();
            this.UpdateFileNameUI();
        }

        /// <summary>
        /// 名戸コンボボックスの対象項目を指定する。対象項目が無い場合は指定値を選択する
        /// </summary>
        private static void SelectItem(ComboBox comboBox, int value, int defaultValue)
        {
            // Items are boxed enum values, which unbox to int, so this compares their numeric
            // values. If neither value nor defaultValue is found, the selection is left unchanged.
            for (int i = 0; i < comboBox.Items.Count; i++)
            {
                // Unboxing a boxed enum to int works because the enums' underlying type is int, so
                // this compares numeric values.
                if ((int)comboBox.Items[i] == value)
                {
                    comboBox.SelectedIndex = i;
                    return;
                }
            }

            // The fallback pass runs only when no item has the requested value.
            for (int i = 0; i < comboBox.Items.Count; i++)
            {
                if ((int)comboBox.Items[i] == defaultValue)
                {
                    comboBox.SelectedIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// ファイル名を更新する
        /// </summary>
        private void UpdateFileName()
        {
            // Skips rebuilding while a scheme is being loaded into the controls.
            if (this.lockUpdate)
            {
                return;
            }

            // The scheme is rebuilt entirely from the controls, so directory items and any second
            // name item of a loaded scheme are not carried over once any control changes.
            this.fileNameScheme = this.CreateFileNameScheme();

            // The same call the FileNameScheme setter makes, so a built scheme and a loaded scheme
            // both pass through SetFormNameItem before their text is shown.
            SetFormNameItem(fileNameScheme);

            // fileNameText uses AutoEllipsis, so a long preview is cut off with an ellipsis rather
            // than wrapped.
            this.fileNameText.Text = this.fileNameScheme.ToString();
        }

        private static void SetFormNameItem(FileNamingScheme scheme)
        {
            // CreateFileNameScheme always returns a new scheme, so the guard matters only for
            // other callers.
            if (scheme != null)
            {
                scheme.SetFormNameItem();
            }
        }

        /// <summary>
        /// 画面からファイル名作成規約を作成
        /// </summary>
        private FileNamingScheme CreateFileNameScheme()
        {
            // Items are added in a fixed order: one name source, then the date/time stamp if
            // checked, then the page counter if checked.
            FileNamingScheme scheme = new FileNamingScheme();

            // Unboxing fails if nothing is selected. The constructor selects FixedName before the
            // other selections, and the designer attaches startDigitNumber.ValueChanged only after
            // assigning its initial 3, so no earlier handler reaches this cast.
            NameType nameType = (NameType)this.fileNameAssignmentCombo.SelectedItem;

            // Date has no case, so selecting it would add no name-source item and the scheme would
            // start with the stamp or counter.
            switch (nameType)
            {
                case NameType.FixedName:
                    INamingSchemeItem stringNaming = new FixedStringCharacterNamingItem(this.prefixText.Text, false);
                    scheme.Add(stringNaming);
                    break;
                case NameType.Barcode:
                    {
                        BarcodeCharacterNamingItem barcodeNaming = new BarcodeCharacterNamingItem();
                        // With a null setting, the new item keeps whatever
                        // BarcodeCharacterNamingItem's constructor gave it.
                        if (this.BarcodeSettings != null)
                        {
                            barcodeNaming.BarcodeSettings = this.BarcodeSettings;
                        }

                        scheme.Add(barcodeNaming);
                        break;
                    }
                case NameType.OCR:
                    {
                        OcrCharacterNamingItem ocrNaming = new OcrCharacterNamingItem();
                        if (this.OcrSettings != null)
                        {
                            ocrNaming.OcrSettings = this.OcrSettings;
                        }

                        scheme.Add(ocrNaming);
                        break;
                    }
                case NameType.Form:
                    {
                        FormCharacterNamingItem formNaming = new FormCharacterNamingItem();
                        if (this.FormSettings != null)
                        {
                            formNaming.FormSettings = this.FormSettings;
                        }
                        scheme.Add(formNaming);
                        break;
                    }
            }

            // The checked state alone decides inclusion; the combos being enabled is not read.
            if (this.useTimestampCheck.Checked)
            {
                INamingSchemeItem timestampNaming = null;

                // The constructor selects index 0 in both combos, so this branch runs after
                // construction. The time combo's selection is cast directly and must also be set.
                if (dateFormatCombo.SelectedItem != null)
                {
                    // DateTime.Now is taken when the scheme is built, so the preview shows the
                    // current time in the chosen formats.
                    timestampNaming = new DateTimeCharacterNamingItem(DateTime.Now, (DateFormat)this.dateFormatCombo.SelectedItem, (TimeFormat)this.timeFormatCombo.SelectedItem);
                }
                else
                {
                    // Without a date selection the item is built from the current time alone.
                    timestampNaming = new DateTimeCharacterNamingItem(DateTime.Now);
                }

                scheme.Add(timestampNaming);
            }

            // With 3 digits and a start of 7, the counter item is built as (3, 7).
            if (this.useStartPageCounterCheck.Checked)
            {
                // Both values are bounded by their NumericUpDown ranges: 1 to 5 digits, and 1 to
                // 10^digits - 1.
                INamingSchemeItem counterNaming = new CounterCharacterNamingItem((int)this.startDigitNumber.Value, (int)this.startNumber.Value);
                scheme.Add(counterNaming);
            }

            return scheme;
        }

        /// <summary>
        /// 日時ファイル名パターンから年月日、時分秒の分解した値を取得します。
        /// </summary>
        private static DateFormat GetBaseFormatValue(DateTimeCharacterNamingItem dateNaming)
        {
            // Returns the stored DateFormat as it is. UpdateTimeData uses it to select the date
            // combo.
            return dateNaming.DateFormat;
        }

        #endregion

        /// <summary>
        /// ページ開始番号のValueChange時の処理
        /// </summary>
        private void startNumber_ValueChanged(object sender, System.EventArgs e)
        {
            // Also fires when pageDigitNumber_ValueChanged lowers Maximum below the current value
            // and the value is clamped.
            this.UpdateFileName();
        }


        private void barcodeFolderCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            this.UpdateFileName();
        }

        private void ocrFolderCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            this.UpdateFileName();
        }

        private void folderStartNumber_ValueChanged(object sender, System.EventArgs e)
        {
            this.UpdateFileName();
        }

        /// <summary>
        /// Raised by typing, by the Validating handler's replacement, and by UpdateStringData while
        /// a scheme loads.
        /// </summary>
        private void prefixText_TextChanged(object sender, EventArgs e)
        {
            // Text is run through GetValidFileName on every keystroke; the Validating handler
            // repeats this when focus leaves.
            string fileName = DocumentCapture.ProjectUtility.GetValidFileName(prefixText.Text);
            if (fileName != prefixText.Text)
            {
                // This assignment raises TextChanged again, so the handler runs once more on the
                // corrected text before continuing here.
                prefixText.Text = fileName;
                // Assigning Text puts the caret at the start. Moving it to the end lets typing
                // continue after the corrected text.
                prefixText.SelectionStart = fileName.Length;
            }

            // When the text was corrected, the nested call above has already rebuilt the preview,
            // so UpdateFileName runs twice for that keystroke.
            this.UpdateFileName();
        }

        /// <summary>
        /// InitializeComponent attaches this handler to dateFormatCombo.Format. For example, the
        /// item YYYY_MM_DD is shown as YYYY-MM-DD.
        /// </summary>
        private void timeFormatCombo_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.DesiredType == typeof(string))
            {
                string name = e.ListItem.ToString();
                // Display only: underscores in the enum name appear as hyphens.
                name = name.Replace('_', '-');
                e.Value = name;
            }
        }

        /// <summary>
        /// okButton closes the dialog through its DialogResult of OK. The caller then reads
        /// FileNameScheme and the other properties, which are kept current as the controls change.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {

        }

        private void folderTimeFormatCombo_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.DesiredType == typeof(string))
            {
                string name = e.ListItem.ToString();
                name = name.Replace('_', '-');
                e.Value = name;
            }
        }

        private void folderTimeFormatCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.UpdateFileName();
        }

        /// <summary>
        /// Attached to timeFormatCombo.Format; only string conversions are changed.
        /// </summary>
        private void timeFormatCombo_Format_1(object sender, ListControlConvertEventArgs e)
        {
            if (e.DesiredType == typeof(string))
            {
                GetTimeFormatString(e);
            }
        }

        /// <summary>
        /// フォーマットの文字列を取得する
        /// </summary>
        private static void GetTimeFormatString(ListControlConvertEventArgs e)
        {
            // None is shown as a localised word. Other time formats show underscores as hyphens
            // and "dot" as ".". Only the displayed text changes; the items stay TimeFormat values
            // for SelectItem and the casts.
            if ((TimeFormat)e.ListItem == TimeFormat.None)
            {
                // The text comes from the localised resources, not from the enum name.
                e.Value = Resources.String_Option_None;
            }
            else
            {
                // For example, HH_MM_SS is shown as HH-MM-SS.
                string name = e.ListItem.ToString();
                name = name.Replace('_', '-');
                name = name.Replace(("dot"), ("."));
                e.Value = name;
            }
        }

        /// <summary>
        /// Attached to timeFormatCombo.SelectedIndexChanged, so a change of time format rebuilds
        /// the preview.
        /// </summary>
        private void timeFormatCombo_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            this.UpdateFileName();
        }

        private void folderTimeFormatCombo_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            this.UpdateFileName();
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            // Opens the help topic with this form as the owner.
            HelpUtility.ShowHelp(this, 16640);
        }

        private void jobSeparationCheck_CheckedChanged(object sender, EventArgs e)
        {
            // The settings button is usable only while job separation is checked.
            jobSeparationButton.Enabled = jobSeparationCheck.Checked;
            // Only writes when the caller supplied a settings object.
            if (_jobSeparationSettings != null)
            {
                _jobSeparationSettings.UseJobSeparation = jobSeparationCheck.Checked;
            }
            // Job separation is not part of the file name scheme; this call only rebuilds the
            // scheme and the preview.
            UpdateFileName();
        }

        private void jobSeparationButton_Click(object sender, EventArgs e)
        {
            // The dialog gets a new JobSeparationSetting built from the current one. Results are
            // taken back only on OK.
            using (JobSeparationSettingForm form = new JobSeparationSettingForm(new JobSeparationSetting(JobSeparationSettings), _imageDatabase, IsJobEditMode, IsDuplexScan, _deviceInfo))
            {
                // The folder scheme is handed over as it is, and only the OK branch takes the
                // dialog's scheme back.
                form.FolderNamingScheme = this.FolderNamingScheme;
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    // Going through the property also syncs jobSeparationCheck.
                    JobSeparationSettings = form.Settings;
                    // Replaced together with the settings, so both properties reflect the same
                    // dialog session.
                    FolderNamingScheme = form.FolderNamingScheme;
                    UpdateFileName();
                }
            }
        }

        private void fileNameAssignmentCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Every source control is hidden first, so exactly one of them is visible for the
            // selected NameType.
            this.fileNameBarcodeSettingButton.Visible = false;
            this.fileNameOcrSettingButton.Visible = false;
            this.prefixText.Visible = false;
            // fileNameOcrSettingButton is hidden here, while UpdateFileNameUI changes only its
            // Enabled state.
            this.fileNameFormSettingButton.Visible = false;
            switch ((NameType)fileNameAssignmentCombo.SelectedItem)
            {
                case NameType.Barcode:
                    this.fileNameBarcodeSettingButton.Visible = true;
                    break;
                case NameType.OCR:
                    this.fileNameOcrSettingButton.Visible = true;
                    break;
                case NameType.FixedName:
                    this.prefixText.Visible = true;
                    // The prefix box is re-enabled each time the fixed-name source is chosen; no
                    // code shown here disables it.
                    this.prefixText.Enabled = true;
                    break;
                case NameType.Form:
                    this.fileNameFormSettingButton.Visible = true;
                    break;
                default:
                    break;
            }

            // Switching the source rebuilds the scheme with a different first item. The timestamp
            // and counter items follow it unchanged.
            this.UpdateFileName();
        }

        private void fileNameAssignmentCombo_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.DesiredType == typeof(string))
            {
                // Each NameType item is shown with its localised label; the item itself stays a
                // NameType for the casts in CreateFileNameScheme.
                switch ((NameType)e.ListItem)
                {
                    case NameType.Barcode:
                        e.Value = Resources.String_BarcodeFileName;
                        break;
                    case NameType.OCR:
                        e.Value = Resources.String_OCRFileName;
                        break;
                    case NameType.FixedName:
                        e.Value = Resources.String_PrefixFileName;
                        break;
                    case NameType.Form:
                        e.Value = Resources.String_FormFileName;
                        break;
                    // Date is never added to the combo, so it keeps the default text.
                    case NameType.Date:
                    default:
                        break;
                }
            }
        }

        #region --- designer

        /// <summary>
        /// Disposed in Dispose when disposing; the designer adds no components to it in
        /// InitializeComponent.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox prefixText;
        private System.Windows.Forms.Label label6;
        /// <summary>
        /// The start number bounds are changed at run time by pageDigitNumber_ValueChanged to fit
        /// the chosen digit count.
        /// </summary>
        private System.Windows.Forms.NumericUpDown startNumber;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown startDigitNumber;
        private System.Windows.Forms.CheckBox useStartPageCounterCheck;
        private System.Windows.Forms.CheckBox useTimestampCheck;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button fileNameBarcodeSettingButton;
        private System.Windows.Forms.Button fileNameOcrSettingButton;
        private System.Windows.Forms.ComboBox dateFormatCombo;
        private System.Windows.Forms.ComboBox timeFormatCombo;
        private System.Windows.Forms.Button helpButton;
        /// <summary>
        /// The preview label written by UpdateFileName and the FileNameScheme setter.
        /// </summary>
        private System.Windows.Forms.Label fileNameText;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button jobSeparationButton;
        private System.Windows.Forms.CheckBox jobSeparationCheck;
        /// <summary>
        /// Holds NameType values added by the constructor; DropDownList style prevents typed
        /// entries.
        /// </summary>
        private System.Windows.Forms.ComboBox fileNameAssignmentCombo;
        private System.Windows.Forms.Button fileNameFormSettingButton;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.Panel panel1;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the components container is disposed here; base.Dispose takes care of the
            // form's controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// startNumber's designed range of 1 to 999 matches the default of 3 digits. okButton and
        /// cancelButton close the dialog through their DialogResult values.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileNameSettingForm));
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.startNumber = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.startDigitNumber = new System.Windows.Forms.NumericUpDown();
            this.useStartPageCounterCheck = new System.Windows.Forms.CheckBox();
            this.useTimestampCheck = new System.Windows.Forms.CheckBox();
            this.prefixText = new System.Windows.Forms.TextBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.fileNameAssignmentCombo = new System.Windows.Forms.ComboBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.fileNameFormSettingButton = new System.Windows.Forms.Button();
            this.fileNameBarcodeSettingButton = new System.Windows.Forms.Button();
            this.fileNameOcrSettingButton = new System.Windows.Forms.Button();
            this.timeFormatCombo = new System.Windows.Forms.ComboBox();
            this.dateFormatCombo = new System.Windows.Forms.ComboBox();
            this.helpButton = new System.Windows.Forms.Button();
            this.fileNameText = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.jobSeparationCheck = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.jobSeparationButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.startNumber)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.startDigitNumber)).BeginInit();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // startNumber
            // 
            resources.ApplyResources(this.startNumber, "startNumber");
            this.startNumber.Maximum = new decimal(new int[] { 999, 0, 0, 0 });
            this.startNumber.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.startNumber.Name = "startNumber";
            this.startNumber.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.startNumber.ValueChanged += new System.EventHandler(this.startNumber_ValueChanged);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // startDigitNumber
            // 
            resources.ApplyResources(this.startDigitNumber, "startDigitNumber");
            this.startDigitNumber.Maximum = new decimal(new int[] { 5, 0, 0, 0 });
            this.startDigitNumber.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.startDigitNumber.Name = "startDigitNumber";
            this.startDigitNumber.Value = new decimal(new int[] { 3, 0, 0, 0 });
            this.startDigitNumber.ValueChanged += new System.EventHandler(this.pageDigitNumber_ValueChanged);
            // 
            // useStartPageCounterCheck
            // 
            resources.ApplyResources(this.useStartPageCounterCheck, "useStartPageCounterCheck");
            this.useStartPageCounterCheck.Name = "useStartPageCounterCheck";
            this.useStartPageCounterCheck.UseVisualStyleBackColor = true;
            this.useStartPageCounterCheck.CheckedChanged += new System.EventHandler(this.useStartPageCounterCheck_CheckedChanged);
            // 
            // useTimestampCheck
            // 
            resources.ApplyResources(this.useTimestampCheck, "useTimestampCheck");
            this.useTimestampCheck.Name = "useTimestampCheck";
            this.useTimestampCheck.UseVisualStyleBackColor = true;
            this.useTimestampCheck.CheckedChanged += new System.EventHandler(this.useTimestampCheck_CheckedChanged);
            // 
            // prefixText
            // 
            resources.ApplyResources(this.prefixText, "prefixText");
            this.prefixText.Name = "prefixText";
            this.prefixText.TextChanged += new System.EventHandler(this.prefixText_TextChanged);
            this.prefixText.Validating += new System.ComponentModel.CancelEventHandler(this.prefixText_Validating);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.label6);
            this.groupBox4.Controls.Add(this.useStartPageCounterCheck);
            this.groupBox4.Controls.Add(this.startNumber);
            this.groupBox4.Controls.Add(this.startDigitNumber);
            this.groupBox4.Controls.Add(this.label5);
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.useTimestampCheck);
            this.groupBox3.Controls.Add(this.tableLayoutPanel3);
            this.groupBox3.Controls.Add(this.timeFormatCombo);
            this.groupBox3.Controls.Add(this.dateFormatCombo);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.fileNameAssignmentCombo, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.panel1, 1, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // fileNameAssignmentCombo
            // 
            resources.ApplyResources(this.fileNameAssignmentCombo, "fileNameAssignmentCombo");
            this.fileNameAssignmentCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.fileNameAssignmentCombo.FormattingEnabled = true;
            this.fileNameAssignmentCombo.Name = "fileNameAssignmentCombo";
            this.fileNameAssignmentCombo.SelectedIndexChanged += new System.EventHandler(this.fileNameAssignmentCombo_SelectedIndexChanged);
            this.fileNameAssignmentCombo.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.fileNameAssignmentCombo_Format);
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.fileNameFormSettingButton);
            this.panel1.Controls.Add(this.fileNameBarcodeSettingButton);
            this.panel1.Controls.Add(this.fileNameOcrSettingButton);
            this.panel1.Controls.Add(this.prefixText);
            this.panel1.Name = "panel1";
            // 
            // fileNameFormSettingButton
            // 
            resources.ApplyResources(this.fileNameFormSettingButton, "fileNameFormSettingButton");
            this.fileNameFormSettingButton.Name = "fileNameFormSettingButton";
            this.fileNameFormSettingButton.UseVisualStyleBackColor = true;
            this.fileNameFormSettingButton.Click += new System.EventHandler(this.fileNameFormSettingButton_Click);
            // 
            // fileNameBarcodeSettingButton
            // 
            resources.ApplyResources(this.fileNameBarcodeSettingButton, "fileNameBarcodeSettingButton");
            this.fileNameBarcodeSettingButton.Name = "fileNameBarcodeSettingButton";
            this.fileNameBarcodeSettingButton.UseVisualStyleBackColor = true;
            this.fileNameBarcodeSettingButton.Click += new System.EventHandler(this.barcodeSettingButton_Click);
            // 
            // fileNameOcrSettingButton
            // 
            resources.ApplyResources(this.fileNameOcrSettingButton, "fileNameOcrSettingButton");
            this.fileNameOcrSettingButton.Name = "fileNameOcrSettingButton";
            this.fileNameOcrSettingButton.UseVisualStyleBackColor = true;
            this.fileNameOcrSettingButton.Click += new System.EventHandler(this.ocrSettingButton_Click);
            // 
            // timeFormatCombo
            // 
            this.timeFormatCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.timeFormatCombo, "timeFormatCombo");
            this.timeFormatCombo.FormattingEnabled = true;
            this.timeFormatCombo.Name = "timeFormatCombo";
            this.timeFormatCombo.SelectedIndexChanged += new System.EventHandler(this.timeFormatCombo_SelectedIndexChanged_1);
            this.timeFormatCombo.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.timeFormatCombo_Format_1);
            // 
            // dateFormatCombo
            // 
            this.dateFormatCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.dateFormatCombo, "dateFormatCombo");
            this.dateFormatCombo.FormattingEnabled = true;
            this.dateFormatCombo.Name = "dateFormatCombo";
            this.dateFormatCombo.SelectedIndexChanged += new System.EventHandler(this.timeFormatCombo_SelectedIndexChanged);
            this.dateFormatCombo.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.timeFormatCombo_Format);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // fileNameText
            // 
            this.fileNameText.AutoEllipsis = true;
            resources.ApplyResources(this.fileNameText, "fileNameText");
            this.fileNameText.Name = "fileNameText";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.jobSeparationCheck);
            this.groupBox1.Controls.Add(this.tableLayoutPanel1);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // jobSeparationCheck
            // 
            resources.ApplyResources(this.jobSeparationCheck, "jobSeparationCheck");
            this.jobSeparationCheck.Name = "jobSeparationCheck";
            this.jobSeparationCheck.UseVisualStyleBackColor = true;
            this.jobSeparationCheck.CheckedChanged += new System.EventHandler(this.jobSeparationCheck_CheckedChanged);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.jobSeparationButton, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // jobSeparationButton
            // 
            resources.ApplyResources(this.jobSeparationButton, "jobSeparationButton");
            this.jobSeparationButton.Name = "jobSeparationButton";
            this.jobSeparationButton.UseVisualStyleBackColor = true;
            this.jobSeparationButton.Click += new System.EventHandler(this.jobSeparationButton_Click);
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.helpButton, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.okButton, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.cancelButton, 2, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // FileNameSettingForm
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.tableLayoutPanel2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.fileNameText);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FileNameSettingForm";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.startNumber)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.startDigitNumber)).EndInit();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
