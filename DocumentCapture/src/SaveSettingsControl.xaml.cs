/*
 * Hosts the save-settings panel: output format, file naming, destination folder, job separation
 * and a second save destination, all read from and written back to a SaveSettingsControlViewModel.
 * The file-name text box is driven through ItemNameEditorHelper, and the updatingFileNameInputBox
 * flag stops text that the code itself writes from being parsed back into the naming scheme. Job
 * separation settings are recomputed through a JobSeparationSettingWindow whose view model
 * rebuilds the folder-name items. That happens when the control loads, when the separator changes,
 * and when the user confirms that window. Choosing an Office output format can start a
 * download-and-install flow for a plugin, and falls back to PDF when the needed OCR component is
 * absent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mivolix.Imaging.IO;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows.Interop;
using DocumentCaptureCore;
using System.Globalization;
using System.Diagnostics;

namespace DocumentCapture
{
    /// <summary>
    /// SaveSettingsControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SaveSettingsControl : UserControl
    {
        /// <summary>
        /// Fixed download address that DownloadAddon fetches; the query string is passed as-is.
        /// </summary>
        private const string OfficePluginUri = 
            "https://downloads.example/dsc/du/02/DriverDownloadInfo.do" +
            "?LG2=E2&CN2=US&CTI=61&PRN=Office%20Format%20Plugin&OSC=S64&DL";

        /// <summary>
        /// Keeps the editable file-name text in fileNameInputBox and converts it to naming items
        /// and back; it is created once in the constructor.
        /// </summary>
        private ItemNameEditorHelper editorHelper;
        /// <summary>
        /// True while the code itself rewrites the file-name box, so that
        /// fileNameInputBox_TextChanged does not turn that text back into a naming scheme.
        /// </summary>
        private bool updatingFileNameInputBox;

        public SaveSettingsControlViewModel ViewModel
        {
            get { return viewModel; }
            set
            {
                // The new view model also becomes the DataContext, so every binding in the XAML
                // switches to it.
                viewModel = value;
                this.DataContext = viewModel;

                // ファイル名編集用内部文字列をModelに合わせて再生成
                updatingFileNameInputBox = true;
                // Guarded by updatingFileNameInputBox so the TextChanged events raised by this
                // rewrite do not call UpdateNamingSchemeFromTB.
                editorHelper?.UpdateFileNameInputBox(viewModel.FileNameSetting);
                updatingFileNameInputBox = false;

                // プロパティ変更イベントをフック
                viewModel.PropertyChanged += ViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// モデルのプロパティ変更の通知を処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a full replacement of SaveSettings rebuilds the text box; changes to other
            // properties are ignored here.
            if (e.PropertyName == "SaveSettings")
            {
                // 設定モデルが更新された場合は
                // ファイル名編集用内部文字列をModelに合わせて再生成
                try
                {
                    updatingFileNameInputBox = true;
                    editorHelper?.UpdateFileNameInputBox(viewModel?.FileNameSetting);
                    // Falls back to true when there is no editor helper, whereas the TextChanged
                    // handler falls back to false.
                    ViewModel.CanAddNameItem = editorHelper?.CanAddNameItem ?? true;
                }
                catch // 通知がきたタイミングでスレッド排他作業してる場合例外が発生しうる
                {
                }
                // Cleared outside the try, so the flag is reset even when the rebuild throws and
                // the exception is swallowed.
                updatingFileNameInputBox = false;
            }
        }

        /// <summary>
        /// Default view model built with a null argument; field initializers run before the
        /// constructor body, so the subscription made there goes to this instance.
        /// </summary>
        private SaveSettingsControlViewModel viewModel = new SaveSettingsControlViewModel(null);

        public SaveSettingsControl()
        {
            // Subscribed before InitializeComponent. ChangeJobSeparation returns at once while
            // IsLoaded is false, so it must run again from Loaded.
            Loaded += SaveSettingsControl_Loaded;
            InitializeComponent();
            SetTextBoxSize();

            SetToolTip(barcodeItemMenu, Properties.Resources.String_Item_Barcode);
            SetToolTip(ocrItemMenu, Properties.Resources.String_Item_OCR);
            SetToolTip(formItemMenu, Properties.Resources.String_Item_Form);

            // 初期化パッケージの設定を反映
            viewModel.PropertyChanged += ViewModel_PropertyChanged;

            // ファイル名入力欄の初期化
            editorHelper = new ItemNameEditorHelper();
            // Binds the helper to the RichTextBox named fileNameInputBox; UpdateFileNameInputBox
            // and CreateNamingGroup depend on this call.
            editorHelper.Initilialize(fileNameInputBox);

            // ファイル名用Viewmodel以下を初期化
            // modelのビューを初期化
            DataContext = ViewModel;
        }

        private void SaveSettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Computes the job separation and folder name once the control is in the visual tree,
            // because ChangeJobSeparation needs IsLoaded and a parent window.
            ChangeJobSeparation();
        }

        //  右から左に表示する言語用の処理
        private void SetTextBoxSize()
        {
            // PageWidthを指定すると表示言語が左から右の大きさで折り返し位置が決まってしまうのを防ぐ処理
            // RichTextBoxの方の横スクロールバー（HorizontalScrollBarVisibility）表示を消さないと
            // ちらつく問題もあるので消してる。

            string currentLang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // Only Arabic and Hebrew UI cultures are matched, compared case-insensitively on the
            // two-letter ISO code.
            if ((string.Compare(currentLang, "ar", StringComparison.OrdinalIgnoreCase) == 0)||
                (string.Compare(currentLang, "he", StringComparison.OrdinalIgnoreCase) == 0))
            {
                // NaN makes the FlowDocument width follow the control instead of a fixed page
                // width.
                this.rtbFlowDoc.PageWidth = double.NaN;
            }
        }

        private void SetToolTip(MenuItem menuItem, string label)
        {
            // Fills the label into the "name setting required" resource text, for example the
            // barcode item name for barcodeItemMenu.
            menuItem.ToolTip = string.Format(CultureInfo.CurrentCulture,
                Properties.Resources.String_NameSettingRequired, label);
        }

        private void fileNameSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new NameItemSettingsWindow();
            var namingScheme = ViewModel.FileNameSetting;
            // The dialog gets the current scheme, its file-name items and the name types that are
            // allowed.
            window.ViewModel = new NameItemSettingsViewModel(
                namingScheme,
                NameItemHelper.GetFileNameSettings(namingScheme),
                ViewModel.AvailableNameTypes);
            window.jobNameSettings.JobName = ViewModel.JobName;
            window.Owner = Window.GetWindow(this);
            if (window.ShowDialog() == true)
            {
                // The settings are written back only when the dialog returns true; on cancel the
                // view model is left unchanged.
                ViewModel.ApplyFileNameSettings(window.ViewModel.NameSettings);
                // 更新後のBarcodeSettingsを引き継ぐ
                viewModel.Database = window.previewControlImpl.Database;
            }
        }

        private void fileOptionButton_Click(object sender, RoutedEventArgs e)
        {
            var format = ViewModel.SaveSettings.Format;
            // A null encoder UI means the selected format has no option dialog, so the button does
            // nothing.
            IFileEncoderUI encoderUi = new FileEncodeManager().CreateEncoderUI(format);
            if (encoderUi == null)
            {
                return;
            }
            // ファイルエンコーダのUIをViewModelから得た値ではじいた状態にして、
            FileEncodeManager.SyncToUI(ViewModel.SaveSettings, encoderUi);

            // ユーザに値を入れてもらってから
            if (encoderUi.ShowSetting(new WindowInteropHelper(Window.GetWindow(this)).Handle))
            {
                // 値を得たらViewModelに返す。
                FileEncodeManager.SyncFromUI(ViewModel.SaveSettings, encoderUi);
            }
        }

        private void jobSeparationSettingButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new JobSeparationSettingWindow();
            window.Owner = Window.GetWindow(this);
            // エディターで編集中の値を使うように差し替え
            var namingScheme = ViewModel.FolderName;
            // The dialog edits a copy built by the JobSeparationSetting copy constructor, so
            // cancelling leaves SaveSettings untouched. The folder items are taken from the scheme
            // that is being edited, not the saved one.
            JobSeparationSettingsViewModel jobSeparationSettingsViewModel = new JobSeparationSettingsViewModel(
                new JobSeparationSetting(ViewModel.SaveSettings.JobSeparationSettings),
                namingScheme,
                NameItemHelper.GetFolderNameSettings(ViewModel.SaveSettings.FileNamingScheme), viewModel.Device)
            {
                IsJobSettingsMode = viewModel.IsJobSettingsMode,
                HasBacksidePage = viewModel.HasBacksidePage,
                HasPageIndex = viewModel.HasPageIndex,
            };
            window.ViewModel = jobSeparationSettingsViewModel;
            window.previewControlImpl.SetImageData();

            //エリア枠表示の判別を追加
            if (ViewModel.SeparatorType.Value == BarcodeFilterSetting.GetTypeId())
            {
                // The detection area frame is shown only when the separator is the barcode filter;
                // any other separator hides it.
                window.previewControlImpl.VisibleDetectionArea(jobSeparationSettingsViewModel.BarcodeSettingsViewModel.DetectAllArea);
            }
            else
            {
                window.previewControlImpl.HiddenDetectionArea();
            }

            if (window.ShowDialog() == true)
            {
                // ジョブセパレート設定情報の差し替え
                ViewModel.SaveSettings.JobSeparationSettings = window.ViewModel.JobSeparationSettings;

                // ファイル名フォルダ名の差し替え
                bool hasFolderName = window.ViewModel.CreateFolder || window.ViewModel.FolderNameItems.Count() == 0;
                // hasFolderName is false only when CreateFolder is off and at least one item
                // exists. The first item is then dropped; for example, items [R, A, B] register
                // folder name [A, B].
                if (hasFolderName == false)
                {
                    // 先頭がランダム番号なので2つめ以降をフォルダ名に登録する
                    ViewModel.UpdateFolderName(window.ViewModel.FolderNameItems.Skip(1), jobSeparationSettingsViewModel.NameItemSettings);
                }
                else
                {
                    ViewModel.UpdateFolderName(window.ViewModel.FolderNameItems, jobSeparationSettingsViewModel.NameItemSettings);
                }
                // セパレーター情報の差し替え
                ViewModel.UpdateSeparatorType(window.ViewModel.SeparatorType);
            }
        }

        /// <summary>
        /// Reentrancy guard: while false, the next SelectionChanged only resets it to true.
        /// </summary>
        bool handleSelection = true;
        private void separatorCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (handleSelection)
            {
                // Rejects a change away from the item that is the current SeparatorInfo and
                // restores the old selection.
                if (e.RemovedItems != null &&
                    e.RemovedItems.Count > 0 &&
                    e.RemovedItems[0] == ViewModel.SeparatorInfo)
                {
                    var comboBox = (ComboBox)sender;
                    // Setting SelectedItem raises this handler again synchronously; with the flag
                    // off, that nested call does nothing except set it back to true.
                    handleSelection = false;
                    comboBox.SelectedItem = e.RemovedItems[0]; // 古いほう
                    comboBox.SelectedIndex =
                        ViewModel.AvailableSeparatorInfo.IndexOf((ItemInfo)e.RemovedItems[0]); // 古いほう
                    return;
                }

                // Any other change recomputes the job separation settings and folder name.
                ChangeJobSeparation();
            }
            handleSelection = true;
        }

        private void ChangeJobSeparation()
        {
            if (!IsLoaded)
            {
                return;
            }
            // The window is built but not shown. Its view model, initialised from a copy of the
            // current settings and the current SeparatorType, produces the updated settings that
            // are copied back below.
            var window = new JobSeparationSettingWindow();
            window.Owner = Window.GetWindow(this);
            // エディターで編集中の値を使うように差し替え
            var namingScheme = ViewModel.FolderName;
            var viewModel = new JobSeparationSettingsViewModel(
                new JobSeparationSetting(ViewModel.SaveSettings.JobSeparationSettings),
                namingScheme,
                NameItemHelper.GetFolderNameSettings(ViewModel.SaveSettings.FileNamingScheme), this.viewModel.Device)
            {
                UIService = window,
                IsJobSettingsMode = this.viewModel.IsJobSettingsMode,
                HasBacksidePage = this.viewModel.HasBacksidePage,
                HasPageIndex = this.viewModel.HasPageIndex,
                SeparatorType = this.viewModel.SeparatorType
            };

            window.ViewModel = viewModel;
            window.previewControlImpl.SetImageData();

            // ジョブセパレート設定情報の差し替え
            ViewModel.SaveSettings.JobSeparationSettings = window.ViewModel.JobSeparationSettings;

            // ファイル名フォルダ名の差し替え
            bool hasFolderName = window.ViewModel.CreateFolder || window.ViewModel.FolderNameItems.Count() == 0;
            // Same rule as the dialog path: without CreateFolder and with items present, the first
            // item is skipped.
            if (hasFolderName == false)
            {
                // 先頭がランダム番号なので2つめ以降をフォルダ名に登録する
                ViewModel.UpdateFolderName(window.ViewModel.FolderNameItems.Skip(1), viewModel.NameItemSettings);
            }
            else
            {
                ViewModel.UpdateFolderName(window.ViewModel.FolderNameItems, viewModel.NameItemSettings);
            }
        }

        private void fileTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var setting = ViewModel.SaveSettings;
            if (IsOfficeFormatSelected(setting))
            {
                // The plugin offer appears only when the Office feature flag is off and
                // IsOfficePluginConfirmationRequired holds.
                if ((!OcrEngineConfiguration.Instance.IsNuanceOfficeSupported) &&
                    (IsOfficePluginConfirmationRequired(setting)))
                {
                    ShowDownloadConfirmation(Window.GetWindow(this));
                }

                //  OCRがインストールされていること
                bool showerr = false;
                // No error if the component checked by IsSEC_OCRCompInstalled is present.
                // Otherwise any one failing check among OCR support, external OCR install or
                // Office support raises the error.
                if (!OcrEngineConfiguration.IsSEC_OCRCompInstalled())
                {
                    if (!OcrEngineConfiguration.Instance.IsNuanceOcrSupported)
                    {
                        showerr = true;
                    }
                    else if (!OcrEngineConfiguration.IsExternalOCRInstalled())
                    {
                        showerr = true;
                    }
                    else if (!OcrEngineConfiguration.Instance.IsNuanceOfficeSupported)
                    {
                        showerr = true;
                    }
                }

                if (showerr)
                {
                    System.Windows.MessageBox.Show(Properties.Resources.Message_OCRComp_NotInstalled,
                        Properties.Resources.String_AppName, MessageBoxButton.OK);
                    // Resets the format to PDF, which re-raises this handler with a non-Office
                    // format, so no further checks run.
                    ViewModel.SelectedFormat = EnumInfoEx.Find(ViewModel.AvailableSaveFormats, (int)SaveFormat.PDF);
                }
            }
        }

        private void fileNameCreationModeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (fileNameCreationModeCombo.SelectedItem is EnumInfo mode)
            {
                ViewModel.SaveSettings.FileNameCreationMode = (FileNameCreationMode)mode.Value;
            }
        }

        internal static void ShowDownloadConfirmation(Window parent)
        {
            var diag = new PluginDownloadConfirmationWindow();
            diag.Owner = parent;
            // Proceeds only when the dialog closes with true and its Result is Yes; any other
            // answer does nothing.
            if (diag.ShowDialog() == true)
            {
                if (diag.Result == MessageBoxResult.Yes)
                {
                    string downloadedFile = string.Empty;

                    try
                    {
                        // The progress dialog runs DownloadAddon, and the lambda stores the temp
                        // file path in downloadedFile for the install step.
                        var progressDialog =   
                            new ProgressDialog(() => downloadedFile = DownloadAddon())
                            {
                                Owner = parent
                            };

                        if (progressDialog.ShowDialog() == true)
                        {
                           // Installs, then calls VerifyOcrAddon so the OCR configuration can
                           // re-check the add-on state.
                           InstallOfficeAddon(downloadedFile);
                           OcrEngineConfiguration.Instance.VerifyOcrAddon();
                        }
                        else
                        {
                           MessageBox.Show(Properties.Resources.String_PluginDownloadError);
                        }
                    }
                    catch
                    {
                        MessageBox.Show(Properties.Resources.String_PluginDownloadError);
                        // Removes the partly written temp file; a failed delete is ignored so only
                        // the error message is shown.
                        try
                        {
                            File.Delete(downloadedFile);
                        }
                        catch
                        { }
                    }
                }
            }
        }

        internal static bool IsOfficePluginConfirmationRequired(SaveSetting setting)
        {
            // All four conditions must hold: an Office format, the notice setting enabled, OCR
            // support, and the external OCR installed.
            return IsOfficeFormatSelected(setting) &&
                AppGlobalSettings.Instance.ShowOfficeUpdateNotice &&
                OcrEngineConfiguration.Instance.IsNuanceOcrSupported &&
                OcrEngineConfiguration.IsExternalOCRInstalled();
        }

        internal static bool IsOfficeFormatSelected(SaveSetting setting)
        {
            // Office formats are exactly DOCX, PPTX and XLSX; any other format returns false.
            return (setting.Format == SaveFormat.DOCX ||
                    setting.Format == SaveFormat.PPTX ||
                    setting.Format == SaveFormat.XLSX);
        }

        private static string DownloadAddon()
        {
            // GetTempFileName creates an empty, uniquely named file; FileMode.Create then
            // truncates and writes into it.
            var tempFileName = Path.GetTempFileName();
            // UI スレッドからタスクスレッドをブロック
            using (var fileStream       = new FileStream(tempFileName, FileMode.Create))
            using (var httpClient       = new HttpClient())
            using (var responseStream   = httpClient.GetStreamAsync(OfficePluginUri).Result)
            {
                byte[] buffer = new byte[1024];
                int readByte;
                do
                {
                    // Copies in 1024-byte chunks until Read returns 0; the last Write then writes
                    // zero bytes and changes nothing.
                    readByte = responseStream.Read(buffer, 0, buffer.Length);
                    fileStream.Write(buffer, 0, readByte);
                } while (readByte > 0);
            }
            return tempFileName;
        }

        private static void InstallOfficeAddon(string downloadedFile)
        {
            try
            {
                var extractToPath = Path.Combine(Path.GetTempPath(), "EpDcpDL");
                if(Directory.Exists(extractToPath))
                {
                    // ExtractToDirectory throws when a file it would write already exists, so any
                    // earlier extraction folder is removed first.
                    Directory.Delete(extractToPath, true);
                }
                Directory.CreateDirectory(extractToPath);
                ZipFile.ExtractToDirectory(downloadedFile, extractToPath);

                var installerPath = Path.Combine(extractToPath, "Data\\Setup.exe");
                // Starts Setup.exe from the archive's Data folder and blocks until it exits. All
                // exceptions in this method are swallowed, so a failed install is silent.
                var process = Process.Start(installerPath);
                process.WaitForExit();
            }
            catch
            { }
        }

        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // CommonOpenFileDialog throws PlatformNotSupportedException on Windows versions
                // without the common item dialog; the catch below falls back to the WinForms
                // folder browser.
                var diag =  new CommonOpenFileDialog();
                diag.IsFolderPicker = true;
                diag.InitialDirectory = ViewModel.SaveSettings.GetSaveFolder();
                // DefaultFileName指定で、指定対象も初期表示する
                diag.DefaultFileName = ViewModel.SaveSettings.GetSaveFolder();

                if(diag.ShowDialog(Window.GetWindow(this)) == CommonFileDialogResult.Ok)
                {
                    // Assigned only on OK; on cancel TargetFolder keeps its value.
                    ViewModel.TargetFolder = diag.FileName;
                }
            }
            catch(PlatformNotSupportedException)
            {
                using(var diag = new System.Windows.Forms.FolderBrowserDialog())
                {
                    diag.SelectedPath = ViewModel.SaveSettings.GetSaveFolder();
                    if(diag.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        ViewModel.TargetFolder = diag.SelectedPath;
                    }
                }
            }
            
        }

        private void fileNameInputBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // ファイル名に使えない文字列の入力を禁止する
            var invalidFileNameChars = Path.GetInvalidFileNameChars();
            // Input is rejected if any typed character is invalid in a file name, for example a
            // pasted "a/b".
            foreach (char c in invalidFileNameChars)
            {
                if (e.Text.IndexOf(c) >= 0)
                {
                    e.Handled = true;
                    return;
                }
            }

            // A false result from CheckNameLength blocks further typing; when editorHelper is null
            // the result is null, not false, so input is allowed.
            if (editorHelper?.CheckNameLength() == false)
            {
                e.Handled = true;
            }
        }

        private void fileNameInputBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                // Runs before the flag check, so the "add item" state is refreshed even for text
                // that the code writes itself.
                ViewModel.CanAddNameItem = editorHelper?.CanAddNameItem ?? false;
            }

            if (updatingFileNameInputBox)
            {
                // 表示は更新中だし更新する必要もないので処理を抜ける
                return;
            }

            // Only user edits reach here; they rebuild the naming scheme from the box.
            UpdateNamingSchemeFromTB();
        }

        /* /////////// 保存先 ////////////// */
        private void save2SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new FileSaveWindow();
            // The nested window edits a copy of SaveSettings2, so the copy replaces the original
            // only when the dialog returns true.
            window.SaveSettings = new SaveSetting(viewModel.SaveSettings2);
            window.Owner = Window.GetWindow(this);
            // ジョブ設定か否かのフラグ情報
            window.saveSettingsControl.ViewModel.InitSave2Control(viewModel.Device);
            window.saveSettingsControl.ViewModel.IsJobSettingsMode = viewModel.IsJobSettingsMode;
            window.saveSettingsControl.ViewModel.JobName = viewModel.JobName;
            window.saveSettingsControl.ViewModel.HasBacksidePage = viewModel.HasBacksidePage;
            window.saveSettingsControl.ViewModel.HasPageIndex = viewModel.HasPageIndex;
            if (window.ShowDialog() == true)
            {
                viewModel.SaveSettings2 = window.SaveSettings;
            }
        }

        #region ファイル名入力欄に項目を追加する処理
        // ファイル名入力欄の「項目追加」ボタンより右に表示するためのボタン表示
        private void fileNameItemsButton_Click(object sender, RoutedEventArgs e)
        {
            // Shows the item menu anchored to the button on a normal click, not only on
            // right-click.
            fileNameItemsButton.ContextMenu.PlacementTarget = fileNameItemsButton;
            fileNameItemsButton.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// ファイル名入力欄の「項目追加」ボタンから各ファイル名項目が選ばれたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fileNameItemMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            try
            {
                // Each menu item's Tag must hold the Guid of a naming item. A cast failure or a
                // null sender lands in the catch and only writes a debug line.
                Guid guid = (Guid)menuItem.Tag;
                editorHelper.AppendItem(guid);
                fileNameInputBox.Focus();

                // AppendItem changes the box without the updating flag set, and the scheme is also
                // rebuilt here explicitly.
                UpdateNamingSchemeFromTB();
            }
            catch (Exception)
            {
                // UI部分なのでDebug限定で表示する
                Debug.WriteLine("save setting control fileNameItemMenu_Click is invalid");
                return;
            }
        }
        #endregion ファイル名入力欄に項目を追加する処理

        /// <summary>
        /// Builds the scheme in a fixed order: the non-language items, then the folder-name items,
        /// then the group parsed from the text box, which is appended last. ViewModel.NamingScheme
        /// is replaced only when that group is not null.
        /// </summary>
        private void UpdateNamingSchemeFromTB()
        {
            // ファイル名入力欄（言語以外）の文字列をファイル名に反映する
            var namingScheme = ViewModel.CreateNamingScheme();

            // 既存フォルダ名を保存先ファイル名に反映
            AppendFolderName(namingScheme);

            // ファイル名入力欄（言語）の文字列をファイル名に反映する
            var fileNameSetting = editorHelper?.CreateNamingGroup(NameItemHelper.GetFileNameSettings(ViewModel.SaveSettings.FileNamingScheme),  // 設定値をTBDで書き直すためにコピー側の値を入れています
                                                                  false                                                                   // まだジョブ情報は保持できていないので false
                                                                  );
            if (fileNameSetting != null)
            {
                namingScheme.Add(fileNameSetting);
                ViewModel.NamingScheme = namingScheme;
            }
        }
        /// <summary>
        /// フォルダ名以外の入力欄を更新する前にフォルダ名もいれるようにする
        /// </summary>
        /// <param name="fileNamingScheme">ファイル名設定</param>
        private void AppendFolderName(FileNamingScheme fileNamingScheme)
        {
            // A null folder list leaves the scheme unchanged.
            IReadOnlyList<INamingSchemeItem> folderNameSettings = ViewModel.FolderName;
            if (folderNameSettings != null)
            {
                foreach (var item in folderNameSettings)
                {
                    var namingGroup = (INamingSchemeItem)((ICloneable)item).Clone();
                    fileNamingScheme.Add(item);
                }
            }
        }
    }
}
