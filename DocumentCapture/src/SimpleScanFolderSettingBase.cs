/*
 * Backs a WPF window where the user picks a save format, file name and target folder for a scan
 * before it is sent. Update must run first: it builds the list of selectable formats from the
 * action manager, hides or flags the DOCX, PPTX and XLSX entries by device and license state, and
 * falls back to PDF when the stored format can't be used. It then stores the SaveSetting and
 * reduces its naming scheme to a fixed string, date and counter. Bindings and handlers then edit
 * that shared SaveSetting in place, and GetCurrentSaveSetting hands it back with any typed file
 * name folded in. Button handlers record a Status and close the window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.DataAnnotations;
using System.Windows.Documents;
using System.Windows.Interop;
using Microsoft.WindowsAPICodePack.Dialogs;
using DocumentCapture.Properties;
using Mivolix.Imaging.IO;
using DocumentCaptureCore;

namespace DocumentCapture
{
    public class SimpleScanFolderSettingBase : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared SaveSetting that every format, folder and naming member reads or writes in place;
        /// it stays null until Update assigns it, so Update must run before bindings or handlers
        /// touch those members.
        /// </summary>
        SaveSetting saveSetting;
        string originalFileTitle = "";

        bool isCopyLocal = false;
        public bool IsCopyLocal
        {
            get
            {
                return isCopyLocal;
            }
            set
            {
                isCopyLocal = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsCopyLocal"));
            }
        }
        /// <summary>
        /// Outcome read by the caller after the window closes: Back, Complete or Dispose, each set
        /// by its button handler just before closing.
        /// </summary>
        internal SimpleScanController.Result Status { get; set; }

        /// <summary>
        /// Read by every license and capability flag below; when it is null those flags all report
        /// false, so it has to be assigned before Update for the format list to reflect the device.
        /// </summary>
        public DeviceInfo Device { get; internal set; }

        /// <summary>
        /// ライセンス機能
        /// </summary>
        public DocumentCaptureCore.LicenseManager LicenseManagerInstance
        {
            get => DocumentCaptureCore.LicenseManager.Instance;
        }

        /// <summary>
        /// 販売対象機種判定
        /// アクションの表示判定：本体機能をPDF化のみに設定するライセンスにて対応
        /// PDFの表示判定　　　：使用する機能をPDF化のみに設定するライセンスにて対応
        /// </summary>
        public bool IsLicenseSaleTargetModel
        {
            get => Device != null && Device.IsLicenseSaleTargetModel;
        }

        /// <summary>
        /// 拡張アクション項目の表示抑制。
        /// 対象：ファイル名表示＆「OCRレイヤーを作成する」「編集可能なファイルにてPDFを作成する」の表示.
        /// </summary>
        public bool IsSupportEnhancedFunction
        {
            get
            {
                return (Device != null && (Device.IsSupportEnhancedOCR || Device.IsScanner));
            }
        }

        /// <summary>
        /// 内蔵office機能をサポートしているか
        /// 国内office機種A4機、国内office機種A3機：true
        /// 国内office機種LV機、米州office機種、北米office機種、車内office機種：false
        /// </summary>
        public bool IsInternalOfficeSupported
        {
            get => Device != null && Device.IsInternalOfficeSupported;
        }

        /// <summary>
        /// アクション項目ライセンス表示判定用フラグ
        /// </summary>
        public bool IsNeedActivate => IsLicenseSaleTargetModel && !IsInternalOfficeSupported && !LicenseManagerInstance.IsLicenseEnabled && !IsTrial;

        /// <summary>
        /// Same as IsNeedActivate but without the internal office condition; Update tests
        /// IsNeedActivate first, so reaching this flag there means the model has internal office
        /// support but no license or trial.
        /// </summary>
        public bool IsNeedActivate2 => IsLicenseSaleTargetModel && !LicenseManagerInstance.IsLicenseEnabled && !IsTrial;

        /// <summary>
        /// The resource text stores line breaks as the two characters backslash and n; they are
        /// turned into real newlines here.
        /// </summary>
        public string NeedActivateText => Properties.Resources.License_Available_Message.Replace("\\n", Environment.NewLine);

        public string NeedActivateText2 => Properties.Resources.License_Available_Message2.Replace("\\n", Environment.NewLine);

        public bool IsTrial
        {
            // True only on a sale-target model with no enabled license that is in trial and whose
            // IsTrialLimited is known and false; a null IsTrialLimited counts as not in trial.
            get => IsLicenseSaleTargetModel && !LicenseManagerInstance.IsLicenseEnabled && LicenseManagerInstance.IsInTrial
                && LicenseManagerInstance.IsTrialLimited.HasValue && !LicenseManagerInstance.IsTrialLimited.Value;
        }

        /// <summary>
        /// Fills the trial resource format string with the remaining trial days.
        /// </summary>
        public string TrialText => string.Format(Properties.Resources.License_Trial_Text, LicenseManagerInstance.TrialRemainDays);

        /// <summary>
        /// PDF用Activate判定
        /// </summary>
        public bool IsPDFNeedActivate => SelectedFormat.Value == (int)SaveFormat.PDF && IsNeedActivate2;

        public string PDFNeedActivateText => Properties.Resources.License_AvailablePDF_Message.Replace("\\n", Environment.NewLine);

        /// <summary>
        /// PDF用Trial判定
        /// </summary>
        public bool IsPDFTrial => SelectedFormat.Value == (int)SaveFormat.PDF && IsTrial;


        string saveFolder = "";

        public SimpleScanFolderSettingBase()
        {
        }

        public void Update(ActionManager actionManager, SaveSetting saveSetting)
        {
            // Each supported format becomes an entry unless the switch below skips it with
            // continue; the tooltip and icon stay empty and the entry stays selectable unless a
            // license branch sets them.
            SaveFormat[] list = actionManager.GetSupportedFileFormat();
            List<EnumInfoEx> formats = new List<EnumInfoEx>();

            foreach (SaveFormat info in list)
            {
                string ttip = string.Empty;
                string img = string.Empty;
                bool isSelectable = true;

                switch (info)
                {
                    case SaveFormat.DOCX:
                    case SaveFormat.PPTX:
                    case SaveFormat.XLSX:
                        // C/C2否判定
                        if (IsSupportEnhancedFunction)
                        {
                            // ライセンス無効
                            if (IsNeedActivate)
                            {
                                // Unlicensed model without internal office support and not in
                                // trial: the entry stays listed but is disabled and shows the
                                // license message.
                                ttip = Properties.Resources.License_Available_Message.Replace("\\n", Environment.NewLine);
                                img = "Resources/ico_license_state_dis.png";
                                isSelectable = false;
                            }
                            // Trial無しの場合、赤
                            else if (IsNeedActivate2)
                            {
                                // Here internal office support exists, so the format stays
                                // selectable and only shows the message with an info icon.
                                ttip = Properties.Resources.License_Available_Message2.Replace("\\n", Environment.NewLine);
                                img = "Resources/ico_license_state_info.png";
                            }
                            // トライアル中
                            else if (IsTrial)
                            {
                                ttip = TrialText;
                                img = "Resources/ico_license_state_trial.png";
                            }
                            else if (LicenseManagerInstance.IsLicenseEnabled == false && IsInternalOfficeSupported == false)
                            {
                                // ライセンスが無効な場合はOffice形式を表示しない
                                continue;
                            }
                        }
                        else if (!OcrEngineConfiguration.IsSEC_OCRCompInstalled())
                        {
                            // TC以外の機種ではOffice形式を表示しない
                            continue;
                        }
                        // Entries that reach here are added. The last license branch omits them
                        // only on a device outside the sale-target models that has neither an
                        // enabled license nor internal office support, because every other
                        // unlicensed case is caught by an earlier branch.
                        break;

                    default:
                        break;
                }

                // The label comes from PropertyFormatter, and the same icon path is passed for
                // both image arguments.
                formats.Add(new EnumInfoEx((int)info, PropertyFormatter.GetString(info), ttip, img, img, isSelectable));
            }

            // WindowsXPでは表示順を変更する
            SortAvailableSaveFormats(formats);
            // Read-only snapshot that SelectedFormat and the PDF fallbacks search by format value.
            AvailableSaveFormats = new ReadOnlyCollection<EnumInfoEx>(formats);

            // 保存設定の形式が利用できない場合はPDFに変更
            if (EnumInfoEx.Find(AvailableSaveFormats, (int)saveSetting.Format) == null)
            {
                // A stored format that was skipped above, for example DOCX on a device that hides
                // the Office entries, is replaced by PDF before the setting is kept.
                saveSetting.Format = SaveFormat.PDF;
            }

            if (saveSetting.Format == SaveFormat.DOCX ||
                saveSetting.Format == SaveFormat.PPTX ||
                saveSetting.Format == SaveFormat.XLSX)
            {
                // DOCX, PPTX and XLSX can pass the check above as disabled entries, so a stored
                // Office format on an unlicensed device is also forced to PDF here.
                if (IsNeedActivate)
                {
                    // ライセンス無効の為、保存設定を"pdf"に変更
                    saveSetting.Format = SaveFormat.PDF;
                }
            }

            // Stored only after the format fixes and before ValidateFileScheme and
            // CurrentFileTitle, which both read this field.
            this.saveSetting = saveSetting;

            saveFolder = saveSetting.GetSaveFolder();

            // 命名規則にリテラル以外が入っている場合は、リテラルに置き換える
            ValidateFileScheme();
            // FileName starts equal to the title built from the cleaned scheme, so
            // GetCurrentSaveSetting rewrites the scheme only if the user edits the box.
            originalFileTitle = CurrentFileTitle;
            FileName = CurrentFileName;

            // Bindings resolve against this window; it is set last so the first binding pass sees
            // the populated format list and file name.
            this.DataContext = this;
        }

        /// <summary>
        /// WindowsXPで内部展開でPDFがOFFになる回避策
        /// </summary>
        /// <param name="formats"></param>
        protected static void SortAvailableSaveFormats(List<EnumInfoEx> formats)
        {
            // Moves the PDF entry to sit directly after the JPEG entry when JPEG comes first. For
            // example, [JPEG, TIFF, PDF] gives need 0 and have 2, so PDF is removed and reinserted
            // at index 1, giving [JPEG, PDF, TIFF]. If either entry is missing or PDF already
            // comes before JPEG, the list is left as it is.
            EnumInfoEx searchable = EnumInfoEx.Find(formats, (int)SaveFormat.JPEG);
            EnumInfoEx pdf = EnumInfoEx.Find(formats, (int)SaveFormat.PDF);

            int need = formats.IndexOf(searchable);
            int have = formats.IndexOf(pdf);

            if (need != -1 && have != -1 && need < have)
            {
                formats.RemoveAt(have);
                formats.Insert(need + 1, pdf);
            }
        }

        protected void ValidateFileScheme()
        {
            // Keeps only the first non-directory fixed string, date and counter items, in that
            // order whatever their original positions, and drops everything else, including
            // directory items; without a fixed string item an "img" fixed string is used. Example:
            // [directory, counter, fixed "scan", date, fixed "x"] becomes [fixed "scan", date,
            // counter], and an empty scheme becomes just [fixed "img"].
            INamingSchemeItem fixedItem = null;
            INamingSchemeItem dateItem = null;
            INamingSchemeItem counterItem = null;

            var fixedItemGuid = FixedStringCharacterNamingItem.GetTypeId();
            var dateItemGuid = DateTimeCharacterNamingItem.GetTypeId();
            var counterItemGuid = CounterCharacterNamingItem.GetTypeId();

            // The null-conditional Count makes the comparison false when the setting or its scheme
            // is null, so each loop then runs zero times.
            for (int count = 0; count < saveSetting?.FileNamingScheme?.Count; count++)
            {
                INamingSchemeItem item = saveSetting?.FileNamingScheme?.GetItem(count);
                if (item != null && item.IsDirectory == false && item.TypeId == fixedItemGuid)
                {
                    fixedItem = item;
                    break;
                }
            }

            for (int count = 0; count < saveSetting?.FileNamingScheme?.Count; count++)
            {
                INamingSchemeItem item = saveSetting?.FileNamingScheme?.GetItem(count);
                if (item != null && item.IsDirectory == false && item.TypeId == dateItemGuid)
                {
                    dateItem = item;
                    break;
                }
            }

            for (int count = 0; count < saveSetting?.FileNamingScheme?.Count; count++)
            {
                INamingSchemeItem item = saveSetting?.FileNamingScheme?.GetItem(count);
                if (item != null && item.IsDirectory == false && item.TypeId == counterItemGuid)
                {
                    counterItem = item;
                    break;
                }
            }

            FileNamingScheme scheme = new FileNamingScheme();
            if (fixedItem != null)
            {
                scheme.Add(fixedItem);
            }
            else
            {
                scheme.Add(new FixedStringCharacterNamingItem("img", false));
            }

            if (dateItem != null)
            {
                scheme.Add(dateItem);
            }
            if (counterItem != null)
            {
                scheme.Add(counterItem);
            }

            // The rebuilt scheme replaces the setting's scheme outright, so the caller's
            // SaveSetting object is changed as soon as Update runs.
            saveSetting.FileNamingScheme = scheme;
        }

        internal static bool IsOfficeFormatSelected(SaveSetting setting) =>
            setting.Format == SaveFormat.DOCX
                || setting.Format == SaveFormat.XLSX
                || setting.Format == SaveFormat.PPTX;

        protected void fileTypeCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Works on the shared setting; a revert to PDF below goes through SelectedFormat,
            // which writes this same object, so the switch afterwards sees the reverted format.
            SaveSetting setting = this.saveSetting;

            if (IsOfficeFormatSelected(setting))
            {
                // プラグインインストール用ダイアログ
                if ((!OcrEngineConfiguration.Instance.IsNuanceOfficeSupported)
                    && SaveSettingsControl.IsOfficePluginConfirmationRequired(setting))
                {
                    SaveSettingsControl.ShowDownloadConfirmation(this);
                }
                // Officeファイル形式保存時に必要なmoduleがインストールされていなければエラー
                bool needOfficeModule = false;
                // A module is needed only when the SEC_OCRComp check fails and any one of the
                // three following checks also fails; for example, with that component absent and
                // external OCR installed but office support off, the third branch sets the flag.
                if (!OcrEngineConfiguration.IsSEC_OCRCompInstalled())
                {
                    if (!OcrEngineConfiguration.Instance.IsNuanceOcrSupported)
                    {
                        needOfficeModule = true;
                    }
                    else if (!OcrEngineConfiguration.IsExternalOCRInstalled())
                    {
                        needOfficeModule = true;
                    }
                    else if (!OcrEngineConfiguration.Instance.IsNuanceOfficeSupported)
                    {
                        needOfficeModule = true;
                    }
                }
                if (needOfficeModule)
                {
                    // After the message, assigning the PDF entry writes PDF into the setting and
                    // raises change notifications, so the combo box and the extension follow.
                    MessageBox.Show(Properties.Resources.Message_OCRComp_NotInstalled, Properties.Resources.String_AppName, MessageBoxButton.OK);
                    // PDFに戻す
                    SelectedFormat = EnumInfoEx.Find(AvailableSaveFormats, (int)SaveFormat.PDF);
                }
            }

            var format = setting.Format;
            switch (format)
            {
                case SaveFormat.TIFF:
                case SaveFormat.MultiTiff:
                case SaveFormat.JPEG:
                    try
                    {
                        // For TIFF, multi-page TIFF and JPEG the setting is pushed into a new
                        // encoder UI and read straight back without showing it; any exception is
                        // swallowed, so a failure here doesn't stop the selection change.
                        IFileEncoderUI ui = new FileEncodeManager().CreateEncoderUI(format);
                        if (ui != null)
                        {
                            FileEncodeManager.SyncToUI(setting, ui);
                            FileEncodeManager.SyncFromUI(setting, ui);
                        }
                    }
                    catch
                    {
                        // ここでのエラー処理は無視
                    }
                    break;

                default:
                    // それ以外のファイル保存形式では、何もしない
                    break;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region SelectedFormat
        public EnumInfoEx SelectedFormat
        {
            // Looks the stored format up in AvailableSaveFormats, so it returns null when that
            // format isn't listed.
            get => EnumInfoEx.Find(AvailableSaveFormats, (int)saveSetting?.Format);
            set
            {
                // Writes straight into the shared setting, then notifies the properties derived
                // from Format, along with FileName.
                saveSetting.Format = (SaveFormat)value.Value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedFormat"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsFormatSettingsAvailable"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileName"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileExtension"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsPDFNeedActivate"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsPDFTrial"));
            }
        }
        #endregion

        public ReadOnlyCollection<EnumInfoEx> AvailableSaveFormats { get; private set; }

        /// <summary>
        /// Text typed by the user; GetCurrentSaveSetting compares it with the current scheme title
        /// to decide whether to replace the scheme.
        /// </summary>
        public string FileName { get; set; }

        public string FileExtension
        {
            get
            {
                return GetCurrentExtension();
            }
            private set
            {
                // バインドエラーを抑止するだけ。何も行わない。
            }
        }

        protected string CurrentFileName => CurrentFileTitle;

        protected string GetCurrentExtension()
        {
            SaveFormatExtensionConverter converter = new SaveFormatExtensionConverter();
            // Prefixes a dot to the text the converter gives for the current format.
            return "." + converter.Convert(saveSetting.Format, null, null, System.Globalization.CultureInfo.CurrentUICulture) as string;
        }

        protected string CurrentFileTitle
        {
            get
            {
                // Builds a separate scheme from the non-directory items only, so folder parts
                // never appear in the displayed title; SetFormNameItem is applied to this copy,
                // not to the stored scheme.
                FileNamingScheme titleScheme = new FileNamingScheme();
                for (int count = 0; count < saveSetting?.FileNamingScheme?.Count; count++)
                {
                    INamingSchemeItem item = saveSetting?.FileNamingScheme?.GetItem(count);
                    if (item != null && item.IsDirectory == false)
                    {
                        titleScheme.Add(item);
                    }
                }

                titleScheme.SetFormNameItem();
                return titleScheme.ToString();
            }
        }

        /// <summary>
        /// ファイル形式オプション設定ボタンの可否
        /// </summary>
        public bool IsFormatSettingsAvailable
        {
            // The options button is enabled only when a module path is found for the current
            // format.
            get => !string.IsNullOrEmpty(SpecialPath.GetSavetFormatModulePath(saveSetting.Format));
        }

        public string TargetFolder
        {
            get => saveFolder;
            set
            {
                // A path that doesn't exist is ignored without error and the previous folder is
                // kept; an accepted path also marks the setting's folder choice as Custom. No
                // change notification is raised here, so callers raise TargetFolder themselves.
                if (Directory.Exists(value))
                {
                    saveFolder = value;
                    saveSetting.TargetFolder = value;
                    saveSetting.TargetFolderIndex = TargetFolderIndex.Custom;
                }
            }
        }

        protected void fileOptionButton_Click(object sender, RoutedEventArgs e)
        {
            SaveFormat format = saveSetting.Format;
            IFileEncoderUI ui = new FileEncodeManager().CreateEncoderUI(format);
            if (ui != null)
            {
                // Loads the setting into the encoder dialog, shows it owned by this window, and
                // copies the values back only when ShowSetting returns true, so cancelling leaves
                // the setting as it was.
                FileEncodeManager.SyncToUI(saveSetting, ui);
                if (ui.ShowSetting(new WindowInteropHelper(GetWindow(this)).Handle))
                {
                    FileEncodeManager.SyncFromUI(saveSetting, ui);
                }
            }
        }

        protected void browseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both the initial folder and the default name are the setting's current save
                // folder, so the picker opens there.
                CommonOpenFileDialog dlg = new CommonOpenFileDialog();
                dlg.IsFolderPicker = true;

                dlg.InitialDirectory = saveSetting.GetSaveFolder();
                dlg.DefaultFileName = saveSetting.GetSaveFolder();

                if (dlg.ShowDialog(GetWindow(this)) == CommonFileDialogResult.Ok)
                {
                    TargetFolder = dlg.FileName;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TargetFolder"));
                }
            }
            catch (PlatformNotSupportedException)
            {
                // Fallback for when the common file dialog reports the platform as unsupported:
                // the Windows Forms folder browser, seeded with the same folder, and its result is
                // applied the same way.
                using (System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog())
                {
                    dlg.SelectedPath = saveSetting.GetSaveFolder();
                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        TargetFolder = dlg.SelectedPath;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TargetFolder"));
                    }
                }
            }
        }

        protected void closeWindowButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing from the title bar goes through the discard confirmation, so the user is
            // asked before Status becomes Dispose.
            discardButton_Click(sender, e);
        }

        protected void minimizeButton_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        protected void maximizeButton_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        protected void restoreWindowButton_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }

        protected void helpButton_Click(object sender, RoutedEventArgs e)
        {
            HelpUtility.ShowHelpOnBrowser(1530);	// ［設定］画面（ジョブ）
        }

        protected void backButton_Click(object sender, RoutedEventArgs e)
        {
            // The caller reads Status after the window closes to decide whether to go back, send
            // or discard.
            Status = SimpleScanController.Result.Back;
            SystemCommands.CloseWindow(this);
        }

        protected void sendButton_Click(object sender, RoutedEventArgs e)
        {
            Status = SimpleScanController.Result.Complete;
            SystemCommands.CloseWindow(this);
        }

        protected void discardButton_Click(object sender, RoutedEventArgs e)
        {
            // Only a Yes answer sets Dispose and closes; No leaves the window open and Status
            // unchanged.
            if (MessageBox.Show(GetWindow(this), Properties.Resources.String_Preview_Cancel_Message, Properties.Resources.String_AppName,
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, ProjectUtility.GetMessageBoxOptions()) == MessageBoxResult.Yes)
            {
                Status = SimpleScanController.Result.Dispose;
                SystemCommands.CloseWindow(this);
            }
        }

        public SaveSetting GetCurrentSaveSetting()
        {
            // If the typed name differs from the current scheme's title, the whole scheme becomes
            // a single fixed string item holding the typed text, which drops any date or counter
            // items. For example, editing the box to "invoice" yields a scheme of just "invoice".
            // An unchanged name keeps the scheme as Update left it, and the returned object is the
            // one passed to Update.
            if (CurrentFileName != FileName)
            {
                FixedStringCharacterNamingItem fixedName = new FixedStringCharacterNamingItem(FileName, false);
                saveSetting.FileNamingScheme = new FileNamingScheme();
                saveSetting.FileNamingScheme.Add(fixedName);
            }
            return saveSetting;
        }

        /// <summary>
        /// Depends on the XAML defining a TextBox named fileNameTextBox, which receives focus once
        /// the window has loaded.
        /// </summary>
        protected void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (this.FindName("fileNameTextBox") as TextBox).Focus();
        }

        protected void FileNameTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            //ボックス内の文字すべてを選択した状態にするため遅延処理
            Action act = (this.FindName("fileNameTextBox") as TextBox).SelectAll;
            // BeginInvoke defers SelectAll until the dispatcher has finished handling the current
            // focus event.
            this.Dispatcher.BeginInvoke(act);
        }
    }
}
