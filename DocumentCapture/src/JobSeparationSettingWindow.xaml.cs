/*
 * Edits one level of job separation settings: the window hands sub-view-models to its embedded
 * settings controls, keeps the folder-name text box and the view model's FolderNamingScheme in
 * step, and can open a nested copy of itself for the child separation level. Two flags break the
 * loop between the two directions of that sync. Text box edits write a new scheme under
 * updatingNamingScheme, and scheme notifications rewrite the text box under updatingInputBox. The
 * window also acts as the view model's IUserInteractionService, but only message boxes and
 * re-analysis are supported. When the nested dialog closes with OK, its settings, folder-name
 * items and name-item settings are copied back into this window's view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DocumentCapture.Utility;
using DocumentCapture.Properties;
using DocumentCaptureCore;
using System.Windows.Controls.Primitives;
using System.Runtime.DesignerServices;

namespace DocumentCapture
{
    /// <summary>
    /// SeparationSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class JobSeparationSettingWindow : Window, IUserInteractionService
    {
        /// <summary>
        /// Set while UpdateNamingSchemeFromTB assigns the scheme, so ViewModel_PropertyChanged does
        /// not rewrite the text box from a change this window just made.
        /// </summary>
        volatile bool updatingNamingScheme; // フォルダ名のTextBoxが更新中であることを示す
        /// <summary>
        /// Set while editorHelper rewrites the text box from the scheme, so the TextChanged events
        /// raised by that rewrite return early in UpdateNamingSchemeFromTB instead of writing the
        /// scheme back.
        /// </summary>
        volatile bool updatingInputBox = false;
        private ItemNameEditorHelper editorHelper;

        public JobSeparationSettingWindow()
        {
            InitializeComponent();
            // Runs after InitializeComponent because rtbFlowDoc must already exist.
            SetTextBoxWidth();
            ApplicationUtility.SetLayout(this);
            // Created in the constructor, so it is already in place when an object initializer
            // assigns ViewModel; the setter relies on it to fill the text box.
            editorHelper = new ItemNameEditorHelper();
            editorHelper.Initilialize(folderNameInputBox);

        }

        void SetTextBoxWidth()
        {
            string currentLang = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // For Arabic or Hebrew UI cultures the page width becomes NaN, which lets the flow
            // document size itself; every other language keeps the width set in XAML.
            if (string.Compare(currentLang, "ar", System.StringComparison.OrdinalIgnoreCase) == 0 ||
                string.Compare(currentLang, "he", System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                rtbFlowDoc.PageWidth = double.NaN;
            }
        }

        /// <summary>
        /// セパレーター設定画面のビューモデル
        /// </summary>
        public JobSeparationSettingsViewModel ViewModel
        {
            get
            {
                return viewModel;
            }
            set
            {
                viewModel = value;
                // Lets the view model show message boxes and trigger ReAnalyze through this
                // window.
                viewModel.UIService = this;

                // Each embedded settings control receives its matching sub-view-model.
                barcodeSettings.ViewModel = viewModel?.BarcodeSettingsViewModel;
                ocrSettings.ViewModel = viewModel?.OcrSettingsViewModel;
                formSettings.ViewModel = viewModel?.FormSettingsViewModel;
                blankPageSettings.ViewModel = viewModel?.BlankPageSettingsViewModel;
                fixedPageSettings.ViewModel = viewModel?.FixedPageSettingsViewModel;
                sizeSettings.ViewModel = viewModel?.FileSizeSeparationSettingsViewModel;

                // The text box is filled from the scheme with updatingInputBox raised, so the
                // resulting TextChanged does not build a new scheme.
                updatingInputBox = true;
                try
                {
                    editorHelper?.UpdateFileNameInputBox(viewModel?.FolderNamingScheme);
                }
                finally
                {
                    updatingInputBox = false;
                }
                // Subscribed only after the initial fill, so that fill raises no notification
                // handling here.
                viewModel.PropertyChanged += ViewModel_PropertyChanged;

                // DataContext is assigned last, after the sub-controls and text box are prepared.
                DataContext = value;
            }
        }
        /// <summary>
        /// フォルダ名の構成要素メニューをクリックしたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void folderNameItemsButton_Click(object sender, RoutedEventArgs e)
        {
            // The context menu opens on a normal click, anchored to the button.
            folderNameItemsButton.ContextMenu.PlacementTarget = folderNameItemsButton;
            folderNameItemsButton.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// 構成要素メニュー項目を選択したときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void folderNameItemMenuClick(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            try
            {
                // Tag must hold the Guid of a naming item. A null or non-MenuItem sender or a
                // non-Guid tag throws, the catch swallows it, and the click then does nothing.
                Guid item = (Guid)menu.Tag;
                editorHelper.AppendItem(item);
                folderNameInputBox.Focus();
                // Rebuilds the scheme from the text box contents now that the item has been
                // appended.
                UpdateNamingSchemeFromTB();
            }
            catch (Exception)
            {
                // ignore
            }
        }

        /// <summary>
        /// セパレータ選択ドロップダウンが動的に表示非表示されてもウィンドウサイズを調整する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void separatorCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // リストの要素数によってコンボボックスの表示有無が切り替わるため、ウィンドウサイズを調整しないと表示がおかしい
            SizeToContent = SizeToContent.WidthAndHeight;
        }

        #region button event handlers

        /// <summary>
        /// OKボタンをクリックしたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// キャンセルボタンをクリックしたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// 分離の追加の歯車ボタンがクリックされたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void addSeparationSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // The child view model is built from this view model's Child setting. win.ViewModel is
            // this same object, which is why vm2 is updated after the dialog closes.
            JobSeparationSettingsViewModel vm2 = CreateSecondaryViewModel();
            JobSeparationSettingWindow win = new JobSeparationSettingWindow() {
                Owner = this,
                ViewModel = vm2
            };
            // The preview is prepared before the dialog opens. The detection area is shown only
            // when the additional separator type is barcode, using the barcode sub-view-model's
            // DetectAllArea.
            win.previewControlImpl.SetImageData();
            if (viewModel.AdditionalSeparatorType.Type.Value == BarcodeFilterSetting.GetTypeId())
            {
                win.previewControlImpl.VisibleDetectionArea(vm2.BarcodeSettingsViewModel.DetectAllArea);
            }
            else
            {
                win.previewControlImpl.HiddenDetectionArea();
            }
            if (win.ShowDialog() == true)
            {
                // Nothing is copied back unless the nested dialog closed with OK.
                viewModel.JobSeparationSettings.Child = win.ViewModel.JobSeparationSettings;

                // 子は作成しないときフォルダ名構成要素一覧に古い情報があると余計な構成要素が残り認識ミスの原因となる
                if (!win.ViewModel.CreateFolder && win.ViewModel.FolderNameItems.Count() > 0)
                {
                    // Example: with child items [A, B, C] and no child folder, [B, C] is passed.
                    // With an empty list the else branch passes it unchanged.
                    viewModel.UpdateFolderNameItems(win.ViewModel.FolderNameItems.Skip(1));
                }
                else
                {
                    viewModel.UpdateFolderNameItems(win.ViewModel.FolderNameItems);
                }

                // The child's name-item settings are merged into this view model's settings
                // through NameItemHelper.
                NameItemHelper.SetFolder2NameSettings(win.ViewModel.NameItemSettings, viewModel.NameItemSettings);

                // Carries the detection-area choice made in the nested preview back into the
                // barcode settings.
                vm2.BarcodeSettingsViewModel.DetectAllArea = win.previewControlImpl.DetectAllArea;
            }
        }

        /// <summary>
        /// フォルダ名生成規則の設定を作る
        /// </summary>
        private JobSeparationSettingsViewModel CreateSecondaryViewModel()
        {
            // Child is null when no child level has been configured yet.
            JobSeparationSetting setting = viewModel.JobSeparationSettings.Child;

            if (setting == null)
            {
                // 階層区切り分離を親で設定しているのに子は何も設定していない場合
                // Lineがデフォルト値になってしまうが、形式自体がデフォルトでセパレーター装置依存の設定なので問題ない
                setting = new JobSeparationSetting();
            }

            // 親ビューのフォルダ名生成規則から子ビューのフォルダ名生成規則固有の構成要素のみ抽出する
            List<INamingSchemeItem> nameItemSetting = viewModel.FolderNameItems.ToList();
            // The first item belongs to this level and is left out. For example, parent items [X,
            // Y, Z] give the child [Y, Z], and an empty list stays empty.
            if (nameItemSetting.Count() > 0)
            {
                nameItemSetting.RemoveAt(0);
            }

            // 空のフォルダ名生成規則から名前項目の設定を作る
            var types = NameItemHelper.GetFolderNameSettings(new FileNamingScheme());

            // The child is marked non-primary. Its separator type is the parent's additional
            // separator type with an empty display string, and it inherits the backside and
            // page-index flags.
            return new JobSeparationSettingsViewModel(new JobSeparationSetting(setting), nameItemSetting, types, viewModel.Device)
            {
                IsPrimaryJobSeparation = false,
                SeparatorType = new GuidInfo(viewModel.AdditionalSeparatorType.Type.Value, String.Empty),
                HasBacksidePage = viewModel.HasBacksidePage,
                HasPageIndex = viewModel.HasPageIndex
            };
        }

        /// <summary>
        /// フォルダ名の構成要素に入れる文字列チェック。主に禁止文字とフォルダ要素区切り文字が入力された場合にInputをキャンセルする。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // If any character of the typed text is an invalid file-name character, the whole
            // input is cancelled through Handled.
            char[] chars = System.IO.Path.GetInvalidFileNameChars();
            foreach (char ch in chars)
            {
                if (e.Text.IndexOf(ch) >= 0)
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            // 2300 is the topic used when the separator type matches none of the listed types;
            // each listed type has its own topic id passed to ShowHelpOnBrowser.
            int helpTopicId = 2300;
            if (ViewModel.SeparatorType.Value == FixedPageFilterSetting.GetTypeId())
            {
                helpTopicId = 2310;
            }
            else if (ViewModel.SeparatorType.Value == BlankPageFilterSetting.GetTypeId())
            {
                helpTopicId = 2320;
            }
            else if (ViewModel.SeparatorType.Value == BarcodeFilterSetting.GetTypeId())
            {
                helpTopicId = 2330;
            }
            else if (ViewModel.SeparatorType.Value == OcrFilterSetting.GetTypeId())
            {
                helpTopicId = 2340;
            }
            else if (ViewModel.SeparatorType.Value == FormFilterSetting.GetTypeId())
            {
                helpTopicId = 2350;
            }
            else if (ViewModel.SeparatorType.Value == SizeFilterSetting.GetTypeId())
            {
                helpTopicId = 2360;
            }
            else if (ViewModel.SeparatorType.Value == PatchCodeFilterSetting.GetTypeId())
            {
                helpTopicId = 2370;
            }
            DocumentCaptureCore.HelpUtility.ShowHelpOnBrowser(helpTopicId);
        }

        /// <summary>
        /// フォルダ名の構成要素文字列入力前に発生
        /// スペースと禁止文字とフォルダ要素区切り文字をチェックする
        /// 文字数のチェック処理などは TextChanged() に記載
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void folderNameInputBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            char[] chars = System.IO.Path.GetInvalidFileNameChars();
            foreach (char ch in chars)
            {
                if (e.Text.IndexOf(ch) >= 0)
                {
                    e.Handled = true;
                    return;
                }
            }

            // The length check runs only after the character check passes. If editorHelper is
            // null, null == false is false and the input is allowed.
            var result = editorHelper?.CheckNameLength() == false;
            if (result)
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// フォルダ名の構成要素文字列入力後に発生
        /// <para>入力可否と</para>
        /// <para>ボタン制御とフォルダ名の更新</para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void folderNameInputBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 区切り文字やNameTypeの個数制限をしたらTB->フォルダ名未満のデータになる可能性があるため、それを防ぐ
            if (ViewModel != null) ViewModel.CanAddNameItem = (editorHelper?.CanAddNameItem ?? false);

            // Runs on every text change, including the ones caused by the scheme-driven refresh,
            // which the method itself filters out.
            UpdateNamingSchemeFromTB();
        }

        private void UpdateNamingSchemeFromTB()
        {
            // Ignores text changes that come from filling the box from the scheme.
            if (updatingInputBox)
            {
                return;
            }
            updatingNamingScheme = true;
            try
            {
                // The new scheme holds a single group that editorHelper builds from the text box,
                // using name settings taken from the current scheme.
                FileNamingScheme folderNamingScheme = new FileNamingScheme();
                NamingGroupSchemeItem schemeItem = editorHelper?.CreateNamingGroup(NameItemHelper.GetFolderNameSettings(viewModel.FolderNamingScheme), true);
                folderNamingScheme.Add(schemeItem);
                // Assigned while updatingNamingScheme is raised, so the "FolderName" notification
                // this may cause leaves the text box alone.
                if (ViewModel != null) ViewModel.FolderNamingScheme = folderNamingScheme;
            }
            finally
            {
                updatingNamingScheme = false;
            }
        }

        #endregion

        private void folderNameSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // フォルダ名用の名前項目設定ウィンドウを開く
            FileNamingScheme settings = viewModel.FolderNamingScheme;
            // The shared name-item dialog opens in folder-name mode with detail settings turned
            // off.
            NameItemSettingsWindow settingWin = new NameItemSettingsWindow {
                ViewModel = new NameItemSettingsViewModel(settings, viewModel.NameItemSettings, viewModel.AvailableNameTypes) { IsDetailSettingsAvailable = false, IsFolderNameSettings = true },
                Owner = Window.GetWindow(this)
            };

            // The result is applied only when the dialog closes with OK; cancelling leaves the
            // scheme unchanged.
            if (settingWin.ShowDialog() == true)
            {
                // ビューモデルにOKで閉じられたらそれをセット
                viewModel.ApplyFolderNameSettings(settingWin.ViewModel.NameSettings);
            }
        }

        #region IUserInteractionService
        /// <summary>
        /// This window supports only message boxes and re-analysis; this call and the other
        /// unsupported service calls throw NotSupportedException.
        /// </summary>
        public MessageBoxResult ConfirmBeforeChanges()
        {
            throw new NotSupportedException();
        }

        public string[] ShowOpenFileDialog(string filter, bool multiSelect)
        {
            throw new NotSupportedException();
        }

        public MessageBoxResult ShowMessageBox(string messageBoxText, MessageBoxButton button, MessageBoxImage image, MessageBoxResult result, MessageBoxOptions options)
        {
            // The message box is owned by this window and titled with the application name
            // resource.
            return MessageBox.Show(this, messageBoxText, Properties.Resources.String_AppName, button, image, result, options);
        }

        public DialogServiceResult ShowDialog(string dialogKey, object arg)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 再解析
        /// </summary>
        public void ReAnalyze()
        {
            // The previous cursor is saved, the wait cursor is shown during Analyze, and then the
            // saved cursor is restored. A null previewControlImpl skips the analysis.
            Cursor beforeCusor = Cursor;

            Cursor = System.Windows.Input.Cursors.Wait;
            previewControlImpl?.Analyze();

            Cursor = beforeCusor;
        }
        #endregion

        #region - private fields -
        /// <summary>
        /// Backing field for ViewModel; several handlers use it directly instead of going through
        /// the property.
        /// </summary>
        JobSeparationSettingsViewModel viewModel;
        #endregion

        void ViewModel_PropertyChanged(object s, PropertyChangedEventArgs e)
        {
            // Only "FolderName" notifications refresh the text box; every other property name is
            // ignored.
            if (e.PropertyName == "FolderName")
            {
                if (updatingNamingScheme)
                {
                    return;
                }
                updatingInputBox = true;
                try
                {
                    editorHelper?.UpdateFileNameInputBox(viewModel?.FolderNamingScheme);
                }
                finally
                {
                    updatingInputBox = false;
                }
            }
        }
    }
}
