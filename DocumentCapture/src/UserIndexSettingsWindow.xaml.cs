/*
 * Code-behind for the window that lists user-defined indexes. It turns list and button events into
 * calls on UserIndexSettingsWindowViewModel and keeps the preview control in step. Add and rename
 * open UserIndexEditWindow as a modal dialog, first limiting its type list and giving it the other
 * names to check against, then apply the result through the view model. Selecting an index
 * re-points the four per-type settings controls at the view model's current sub-view-models, shows
 * or hides the detection area by type, re-runs analysis and sets the preview tooltip. OK copies
 * the preview's image data into the view model before closing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using DocumentCapture.Properties;
using DocumentCaptureCore;

namespace DocumentCapture
{
    /// <summary>
    /// UserIndexSettingsWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class UserIndexSettingsWindow : Window
    {
        /// <summary>
        /// 利用者定義インデックス設定 ViewModel
        /// </summary>
        private UserIndexSettingsWindowViewModel viewModel;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UserIndexSettingsWindow()
        {
            this.InitializeComponent();
            ApplicationUtility.SetLayout(this);
        }

        /// <summary>
        /// 利用者定義インデックス設定 ViewModel
        /// </summary>
        public UserIndexSettingsWindowViewModel ViewModel
        {
            get { return this.viewModel; }
            set
            {
                this.viewModel = value;
                // Each per-type settings control gets its own sub-view-model, and a null view
                // model clears them all.
                this.barcodeSettings.ViewModel = this.viewModel?.BarcodeSettingsViewModel;
                this.ocrSettings.ViewModel = this.viewModel?.OcrSettingsViewModel;
                this.passportSettings.ViewModel = this.viewModel?.PassportSettingsViewModel;
                this.td1DocSettings.ViewModel = this.viewModel?.TD1DocSettingsViewModel;

                this.viewModel.PropertyChanged += (s, e) =>
                {
                };

                // The window binds to the view model itself, not to the sub-view-models.
                this.DataContext = value;
            }
        }

        /// <summary>
        /// 利用者定義インデックスがプルダウンで変わった場合
        /// </summary>
        /// <param name="sender">以下略</param>
        /// <param name="e">以下略</param>
        private void userIndex_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This runs for every selection change, including one that clears the selection, and
            // it runs before the selected item is checked.
            viewModel.InputKeysChanged(e);

            var hasPassport = false;
            var hasTD1Doc = false;

            if (this.UserIndex.SelectedItem != null)
            {
                // The view model is given a position, not an item. This handler and the ones below
                // index InputKeys with SelectedIndex, so the list and InputKeys are expected to be
                // in the same order.
                this.viewModel.SelectUserIndex(this.UserIndex.SelectedIndex);

                // SelectUserIndex内で新しいViewModelを作成しているため、各設定UserControlのViewModelを更新
                this.barcodeSettings.ViewModel = this.viewModel?.BarcodeSettingsViewModel;
                this.ocrSettings.ViewModel = this.viewModel?.OcrSettingsViewModel;
                this.passportSettings.ViewModel = this.viewModel?.PassportSettingsViewModel;
                this.td1DocSettings.ViewModel = this.viewModel?.TD1DocSettingsViewModel;

                // 検出エリアビューの表示・非表示の切り替え
                // IndexTypeが利用者定義OCRであれば 検出エリア消去
                if (viewModel.IndexType.Name == Properties.Resources.SeparatorType_OcrPage)
                {
                    this.previewControlImpl.HiddenDetectionArea();
                }

                // IndexTypeが利用者定義Barcodeであれば 検出エリア消去
                if (viewModel.IndexType.Name == Properties.Resources.SeparatorType_BarcodePage)
                {
                    this.previewControlImpl.HiddenDetectionArea();
                }

                // IndexTypeが利用者定義パスポートであれば 検出エリア代入
                if (viewModel.IndexType.Name == Properties.Resources.String_Passport)
                {
                    this.previewControlImpl.VisibleDetectionArea(this.passportSettings.ViewModel.DetectAllArea);
                    hasPassport = true;
                }

                // IndexTypeが利用者定義 TD1判読票であれば 検出エリア代入
                if (viewModel.IndexType.Name == Properties.Resources.String_TD1Doc)
                {
                    this.previewControlImpl.VisibleDetectionArea(this.td1DocSettings.ViewModel.DetectAllArea);
                    hasTD1Doc = true;
                }

                // Analysis runs once the detection area for the type is in place, and the tooltip
                // or reset below follows it.
                this.ReAnalyze();

                // Passport and TD1 tooltips take the selected entry's element; every other type
                // clears the analyzed text list instead.
                if (hasPassport)
                {
                    this.previewControlImpl.SetPassportToolTip(this.viewModel.InputKeys[this.UserIndex.SelectedIndex].Element);
                }
                else if (hasTD1Doc)
                {
                    this.previewControlImpl.SetTD1DocToolTip(this.viewModel.InputKeys[this.UserIndex.SelectedIndex].Element);
                }
                else
                {
                    this.previewControlImpl.ResetAnalyzedTextList();
                }
            }
        }

        /// <summary>
        /// 利用者定義インデックスがダブルクリックされた場合
        /// </summary>
        /// <param name="sender">以下略</param>
        /// <param name="e">以下略</param>
        private void userIndex_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.UserIndex.SelectedItem == null)
            {
                return;
            }

            // The position and the name are captured up front; the rename below uses the position.
            var structNum = this.UserIndex.SelectedIndex;
            var structName = this.UserIndex.SelectedItem.ToString();

            // At most one of these flags is true, so the dialog's type list shrinks to the current
            // type and a rename cannot change it. For passport, for example, positions 3, 1 and 0
            // are removed.
            var hasBarcode = this.viewModel.IndexType.Value == BarcodeFilterSetting.GetTypeId();
            var hasOcr = this.viewModel.IndexType.Value == OcrFilterSetting.GetTypeId();
            var hasPassport = this.viewModel.IndexType.Value == PassportFilterSetting.GetTypeId();
            var hasTD1Doc = this.viewModel.IndexType.Value == TD1DocFilterSetting.GetTypeId();

            // 名前変更対象の名称
            var userIndexName = structName;

            // ユーザ定義インデックスが現在持っている名称のリスト
            var names = new List<string>();
            foreach (var structToInfo in this.viewModel.InputKeys)
            {
                // 名前変更対象の元の名称はリストに足さない
                if (!structToInfo.Name.Equals(userIndexName))
                {
                    names.Add(structToInfo.Name);
                }
            }

            var dialog = new UserIndexEditWindow(userIndexName, names);
            dialog.InitializeIndexTypes(hasBarcode, hasOcr, hasPassport, hasTD1Doc);
            // The element is preset, trimmed, from the entry, so the dialog starts from it instead
            // of a default.
            dialog.InitializeIndexElement(this.viewModel.InputKeys[structNum].Element.Trim());
            dialog.Owner = GetWindow(this);

            // Add-all applies only when creating indexes, so it is turned off for a rename.
            dialog.AddAllElement.IsEnabled = false;
            if (dialog.ShowDialog() == true)
            {
                // A name that is blank after trimming leaves the entry unchanged.
                if (string.IsNullOrEmpty(dialog.UserIndexName.Trim()))
                {
                    return;
                }

                this.viewModel.RenameUserIndex(structNum, dialog.UserIndexName.Trim());

                // The element is replaced only when the dialog returns a non-empty one.
                if (!string.IsNullOrEmpty(dialog.UserElement))
                {
                    this.viewModel.ReSelectElementUserIndex(structNum, dialog.UserElement.Trim());
                }

                // The tooltip is refreshed from the renamed entry, which is still the selected
                // one.
                if (dialog.UserIndexType.Value == PassportFilterSetting.GetTypeId())
                {
                    this.previewControlImpl.SetPassportToolTip(this.viewModel.InputKeys[this.UserIndex.SelectedIndex].Element);
                }
                else if (dialog.UserIndexType.Value == TD1DocFilterSetting.GetTypeId())
                {
                    this.previewControlImpl.SetTD1DocToolTip(this.viewModel.InputKeys[this.UserIndex.SelectedIndex].Element);
                }
                else
                {
                    this.previewControlImpl.ResetAnalyzedTextList();
                }
            }

            // 作業終了時のため、プレビュー更新不要
        }

        /// <summary>
        /// 追加ボタンが押された場合
        /// </summary>
        /// <param name="sender">以下略</param>
        /// <param name="e">以下略</param>
        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            // Each flag says whether the view model allows another index of that type. A false
            // flag removes that type from the dialog's list.
            var canCreateBarcodeIndex = this.viewModel.CanCreateIndex(BarcodeFilterSetting.GetTypeId());
            var canCreateOcrIndex = this.viewModel.CanCreateIndex(OcrFilterSetting.GetTypeId());
            var canCreatePassportIndex = this.viewModel.CanCreateIndex(PassportFilterSetting.GetTypeId());
            var canCreateTD1DocIndex = this.viewModel.CanCreateIndex(TD1DocFilterSetting.GetTypeId());
            var defaultIndexName = this.viewModel.GetDefaultIndexName();

            // All current names go to the dialog, because a new index must not repeat any of them.
            var names = new List<string>();
            foreach (var structToInfo in this.viewModel.InputKeys)
            {
                names.Add(structToInfo.Name);
            }

            var dialog = new UserIndexEditWindow(defaultIndexName, names);
            dialog.InitializeIndexTypes(canCreateBarcodeIndex, canCreateOcrIndex, canCreatePassportIndex, canCreateTD1DocIndex);
            dialog.Owner = GetWindow(this);
            if (dialog.ShowDialog() == true)
            {
                // There are two paths: add one index from the dialog's name, type and element, or
                // hand the whole dialog to AddAllElements.
                if (!dialog.IsAddAllElement)
                {
                    if (string.IsNullOrEmpty(dialog.UserIndexName))
                    {
                        return;
                    }

                    // A missing element is stored as an empty string. The returned position
                    // becomes the selection, which raises SelectionChanged when the position
                    // changes.
                    var newIndex = this.viewModel.AddUserIndex(dialog.UserIndexName.Trim(), dialog.UserIndexType, dialog.UserElement?.Trim() ?? string.Empty);
                    this.UserIndex.SelectedIndex = newIndex;
                }
                else
                {
                    var newIndex = this.viewModel.AddAllElements(dialog);
                    this.UserIndex.SelectedIndex = newIndex;
                }

                this.UserIndex.ScrollIntoView(this.UserIndex.SelectedItem);
            }

            // 作業終了時のため、プレビュー更新不要
        }

        /// <summary>
        /// 削除ボタンが押された場合
        /// </summary>
        /// <param name="sender">以下略</param>
        /// <param name="e">以下略</param>
        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            var structNum = this.UserIndex.SelectedIndex;
            this.viewModel.DeleteUserIndex(structNum);
            // After any delete, the selection returns to the first entry, whichever entry was
            // removed.
            this.UserIndex.SelectedIndex = 0;

            this.UserIndex.ScrollIntoView(this.UserIndex.SelectedItem);

            // 設定項目がなくなった場合は、プレビューの選択文字列をクリアする
            if (this.viewModel.InputKeys.Count == 0)
            {
                this.previewControlImpl.ClearPreviewControl();
            }
        }

        /// <summary>
        /// 複製ボタンが押された場合
        /// </summary>
        /// <param name="sender">以下略</param>
        /// <param name="e">以下略</param>
        private void duplicateButton_Click(object sender, RoutedEventArgs e)
        {
            var structNum = this.UserIndex.SelectedIndex;
            var structName = this.UserIndex.SelectedItem.ToString();
            // A null element is passed on as an empty string, and the copy's returned position is
            // then selected.
            var structElement = this.viewModel.InputKeys[structNum].Element ?? string.Empty;
            var newIndex = this.viewModel.DuplicateUserIndex(structNum, structName, structElement);

            this.UserIndex.SelectedIndex = newIndex;
            this.UserIndex.ScrollIntoView(this.UserIndex.SelectedItem);

            // 作業終了時のため、プレビュー更新不要
        }

        /// <summary>
        /// 上へボタンが押された場合
        /// </summary>
        /// <param name="sender">以下略</param>
        /// <param name="e">以下略</param>
        private void upButton_Click(object sender, RoutedEventArgs e)
        {
            // The view model reorders the entries, and scrolling keeps the selection in view.
            this.viewModel.MoveUpKeys();

            this.UserIndex.ScrollIntoView(this.UserIndex.SelectedItem);

            // 作業終了時のため、プレビュー更新不要
        }

        /// <summary>
        /// 下へボタンが押された場合
        /// </summary>
        /// <param name="sender">以下略</param>
        /// <param name="e">以下略</param>
        private void downButton_Click(object sender, RoutedEventArgs e)
        {
            // As with moving up, the view model does the reordering and scrolling follows the
            // selection.
            this.viewModel.MoveDownKeys();

            this.UserIndex.ScrollIntoView(this.UserIndex.SelectedItem);

            // 作業終了時のため、プレビュー更新不要
        }

        /// <summary>
        /// OKボタンが押されたとき
        /// </summary>
        /// <param name="sender">イベント送信オブジェクト</param>
        /// <param name="e">イベント発生状態</param>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Database is null when there is no preview control, and it is passed to CopyImageData
            // as is.
            IImageDatabase database = this.previewControlImpl?.Database;

            // プレビューで使用中の画像データをコピー
            this.viewModel.CopyImageData(database);

            // Setting DialogResult on a modal window closes it, so the image data has to be copied
            // first.
            this.DialogResult = true;
        }

        /// <summary>
        /// キャンセルボタンが押された時
        /// </summary>
        /// <param name="sender">イベント送信オブジェクト</param>
        /// <param name="e">イベント発生状態</param>
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// ヘルプボタンが押された場合
        /// </summary>
        /// <param name="sender">以下略</param>
        /// <param name="e">以下略</param>
        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            HelpUtility.ShowHelpOnBrowser(2410);
        }

        /// <summary>
        /// 現在の設定で解析する
        /// </summary>
        public void ReAnalyze()
        {
            // A wait cursor is shown while the preview analyzes synchronously, and the previous
            // cursor is put back afterwards.
            var cursorBackup = this.Cursor;
            this.Cursor = System.Windows.Input.Cursors.Wait;

            this.previewControlImpl?.Analyze();

            this.Cursor = cursorBackup;
        }

        /// <summary>
        /// コンボボックスの選択肢を強制的に変更する
        /// </summary>
        /// <param name="num">選択する番号</param>
        public void ForceSelectIndex(int num)
        {
            // Setting SelectedIndex to a different position raises SelectionChanged, so the same
            // preview update as a user selection follows.
            this.UserIndex.SelectedIndex = num;

            this.UserIndex.ScrollIntoView(this.UserIndex.SelectedItem);
        }
    }
}
