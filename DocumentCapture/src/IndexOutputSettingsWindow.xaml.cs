/*
 * Drives a WPF dialog that edits a LogOutputSetting: which index keys are written and in what
 * order, the save unit, format, overwrite mode, target folder and the log file-name pattern. The
 * window starts as its own DataContext. Assigning LogOutputSettings swaps in an
 * IndexOutputSettingsWindowViewModel that takes a snapshot of the window's license flags, and most
 * handlers then read or write through that view model. ItemNameEditorHelper keeps the file-name
 * text box and the view model's naming scheme in step in both directions, and a flag mutes the
 * text-change handler while the box is rewritten from code. Combo box choices are written to
 * LogOutputSettings as soon as they change, while the index list is rewritten only on OK.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.IO;
using System.Windows.Media;

namespace DocumentCapture
{
    /// <summary>
    /// IndexOutputSettingsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IndexOutputSettingsWindow : Window
    {
        /// <summary>
        /// Set while the helper rewrites the file-name box from code, so
        /// fileNameInputBox_TextChanged does not turn that rewrite back into a new naming scheme.
        /// </summary>
        private bool updatingFileNameInputBox = false;
        /// <summary>
        /// Bound to fileNameInputBox in the constructor; a null helper is treated throughout as
        /// "may add name items" (CanAddNameItem defaults to true).
        /// </summary>
        private ItemNameEditorHelper editorHelper;

        public IndexOutputSettingsWindow(DeviceInfo device)
        {
            // Device is set before anything reads IsSupportUserInfex or IsNeedActivate, which both
            // depend on it and are copied into the view model when LogOutputSettings is assigned.
            Device = device;
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            // The helper can only be bound after InitializeComponent, because fileNameInputBox
            // does not exist before then.
            editorHelper = new ItemNameEditorHelper();
            editorHelper.Initilialize(fileNameInputBox);
            // DataContext starts as the window itself, so the view-model casts in the handlers
            // yield null until LogOutputSettings is assigned; callers are expected to assign it
            // before the window loads.
            DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Builds the folder list on load because it reads LogOutputSettings and the view
            // model's IsJobUnit, and neither exists at construction time.
            LoadSaveFolder();
            if (DataContext is IndexOutputSettingsWindowViewModel indexInputSettingsWindowViewModel)
            {
                indexInputSettingsWindowViewModel.CanAddNameItem = editorHelper?.CanAddNameItem ?? true;
            }
        }

        /// <summary>
        /// 保存目标文件夹列表视图数据
        /// </summary>
        public CollectionViewSource Collection { get; set; }

        /// <summary>
        /// Backing list for SaveFolderComboBox; an item's position in it is the combo's
        /// SelectedIndex that the selection handlers switch on.
        /// </summary>
        private ObservableCollection<ComboBoxItem> SaveFolderList { get; set; }

        /// <summary>
        /// Maps a folder-combo position to the view model's intLogLocation. In job-unit mode,
        /// position 1 (the disabled separation folder) falls back to 0. In both modes, position 3
        /// (Other) is stored as 2 (the custom folder that browsing fills in). Example: IsJobUnit
        /// true and index 1 gives 0; IsJobUnit false and index 1 stays 1.
        /// </summary>
        private void SetupLogLocation_BySelectedIndex(int selectedIndex)
        {
            if ((DataContext as IndexOutputSettingsWindowViewModel).IsJobUnit)
            {
                if (selectedIndex == 1)
                {
                    (DataContext as IndexOutputSettingsWindowViewModel).intLogLocation = 0;
                }
                else if (selectedIndex == 3)
                {
                    (DataContext as IndexOutputSettingsWindowViewModel).intLogLocation = 2;
                }
                else
                {
                    (DataContext as IndexOutputSettingsWindowViewModel).intLogLocation = selectedIndex;
                }
            }
            else
            {
                if (selectedIndex == 3)
                {
                    (DataContext as IndexOutputSettingsWindowViewModel).intLogLocation = 2;
                }
                else
                {
                    (DataContext as IndexOutputSettingsWindowViewModel).intLogLocation = selectedIndex;
                }
            }
        }

        /// <summary>
        /// 加载保存文件夹到列表
        /// </summary>
        private void LoadSaveFolder()
        {
            // The current location is read before the list is rebuilt, and its enum value is used
            // as the combo position it corresponds to.
            int selectedIndex = (int)LogOutputSettings.LogLocation;
            SaveFolderList = new ObservableCollection<ComboBoxItem>();
            // Enum.GetValues returns the values ordered by numeric value, so the combo items
            // follow that order and line up with the 0 to 3 cases in
            // SaveFolderComboBox_SelectionChanged.
            List<LogOutputSetting.LogLocationIndex> LogLocationList = (typeof(LogOutputSetting.LogLocationIndex).GetEnumValues()).Cast<LogOutputSetting.LogLocationIndex>().ToList();
            Collection = new CollectionViewSource
            {
                Source = SaveFolderList
            };

            foreach (LogOutputSetting.LogLocationIndex index in LogLocationList)
            {
                if (index == LogOutputSetting.LogLocationIndex.ImageFolder)
                {
                    ComboBoxItem saveFolderItem = new ComboBoxItem()
                    {
                        Content = Properties.Resources.LogOutputSetting_Destination_ImageFolder_Text
                    };
                    SaveFolderList.Add(saveFolderItem);
                }
                else if (index == LogOutputSetting.LogLocationIndex.SeparationFolder)
                {
                    ComboBoxItem saveFolderItem = new ComboBoxItem();
                    // The separation folder is still added in job-unit mode, only disabled, so
                    // that later items keep their positions.
                    if ((DataContext as IndexOutputSettingsWindowViewModel).IsJobUnit)
                    {
                        saveFolderItem.Content = Properties.Resources.LogOutputSetting_Destination_SeparationFolder_Text;
                        saveFolderItem.IsEnabled = false;
                    }
                    else
                    {
                        saveFolderItem.Content = Properties.Resources.LogOutputSetting_Destination_SeparationFolder_Text;
                    }

                    // With no custom path the custom item is collapsed, so the separator line
                    // moves to the bottom of the separation item.
                    if (string.IsNullOrEmpty(LogOutputSettings.LogPath))
                    {
                        saveFolderItem.BorderBrush = Brushes.DarkGray;
                        saveFolderItem.BorderThickness = new Thickness(0, 0, 0, 1);
                    }
                    SaveFolderList.Add(saveFolderItem);
                }
                else if (index == LogOutputSetting.LogLocationIndex.CustomFolder)
                {
                    ComboBoxItem saveFolderItem = new ComboBoxItem();

                    // A non-empty LogPath becomes the visible text of the custom-folder entry,
                    // framed above and below to set it apart.
                    if (!string.IsNullOrEmpty(LogOutputSettings.LogPath))
                    {
                        saveFolderItem.Content = LogOutputSettings.LogPath;
                        saveFolderItem.BorderBrush = Brushes.DarkGray;
                        saveFolderItem.BorderThickness = new Thickness(0, 1, 0, 1);
                    }
                    else
                    {
                        // Hidden and disabled rather than left out, so the Other entry stays at
                        // its expected position.
                        saveFolderItem.Visibility = System.Windows.Visibility.Collapsed;
                        saveFolderItem.BorderBrush = Brushes.DarkGray;
                        saveFolderItem.BorderThickness = new Thickness(0, 0, 0, 1);
                        saveFolderItem.IsEnabled = false;
                    }
                    SaveFolderList.Add(saveFolderItem);
                }
                else if (index == LogOutputSetting.LogLocationIndex.Other)
                {
                    ComboBoxItem saveFolderItem = new ComboBoxItem()
                    {
                        Content = Properties.Resources.LogOutputSetting_Destination_Other_Text,
                        Margin = new Thickness(2)
                    };
                    SaveFolderList.Add(saveFolderItem);
                }
                else
                {
                    // Any enum value without its own branch is shown by its enum name.
                    ComboBoxItem saveFolderItem = new ComboBoxItem()
                    {
                        Content = index.ToString()
                    };
                    SaveFolderList.Add(saveFolderItem);
                }
            }

            // The view is rebuilt on every call, and the combo gets a new ItemsSource each time
            // the list is reloaded.
            Collection = new CollectionViewSource
            {
                Source = SaveFolderList
            };
            SaveFolderComboBox.ItemsSource = Collection.View;
            // Only the mapped intLogLocation is updated here; LogLocation itself is left as it
            // was.
            SetupLogLocation_BySelectedIndex(selectedIndex);
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = DataContext as IndexOutputSettingsWindowViewModel;
            // Reacts only to a swap of the whole setting object; other property changes leave the
            // text box alone.
            if (e.PropertyName == "LogOutputSettings")
            {
                try
                {
                    // The flag guards the helper's programmatic text update. Any exception is
                    // swallowed, and the flag is reset after the try so it never stays stuck on.
                    updatingFileNameInputBox = true;
                    editorHelper?.UpdateFileNameInputBox(vm.FileNameSetting);
                    (DataContext as IndexOutputSettingsWindowViewModel).CanAddNameItem = editorHelper?.CanAddNameItem ?? true;
                }
                catch { }
                updatingFileNameInputBox = false;
            }
        }

        public LogOutputSetting LogOutputSettings
        {
            get
            {
                return (DataContext as IndexOutputSettingsWindowViewModel)?.LogOutputSettings;
            }
            set
            {
                // A new view model is created on each assignment, and it copies the window's
                // license-derived flags at that moment; those flags are not recomputed later.
                DataContext = new IndexOutputSettingsWindowViewModel(value)
                {
                    IsAdvancedIndexFunctionSupported = this.IsAdvancedIndexFunctionSupported,
                    IsSupportUserInfex = this.IsSupportUserInfex,
                    IsAvailable = this.IsAvailable,
                    IsNeedActivate = this.IsNeedActivate,
                    NeedActivateText = this.NeedActivateText,
                    IsTrial = this.IsTrial,
                    TrialText = this.TrialText
                };
                // Fills the text box from the new setting without letting TextChanged rebuild the
                // naming scheme from half-updated text.
                updatingFileNameInputBox = true;
                editorHelper?.UpdateFileNameInputBox((DataContext as IndexOutputSettingsWindowViewModel)?.FileNameSetting);
                updatingFileNameInputBox = false;
                (DataContext as IndexOutputSettingsWindowViewModel).PropertyChanged += ViewModel_PropertyChanged;
            }
        }

        public bool IsAdvancedIndexFunctionSupported { get; set; }

        public string JobName { get; set; }

        public string FileName { get; set; }

        public DeviceInfo Device { get; internal set; }

        public DocumentCaptureCore.LicenseManager LicenseManagerInstance
        {
            get
            {
                return DocumentCaptureCore.LicenseManager.Instance;
            }
        }

        public bool IsSupportUserInfex
        {
            get
            {
                // The user-index feature applies only when a device is known and it is either a
                // license-sale target model or a scanner.
                return Device != null && (Device.IsLicenseSaleTargetModel || Device.IsScanner);
            }
        }

        public bool IsScanner
        {
            get
            {
                return Device != null ? Device.IsScanner : false;
            }
        }

        public bool IsAvailable
        {
            get
            {
                // True for a scanner, a licensed installation, or a trial that is not limited.
                // Example: a non-scanner with no license and a limited trial gives false.
                return IsScanner || LicenseManagerInstance.IsLicenseEnabled || (LicenseManagerInstance.IsInTrial && LicenseManagerInstance.IsTrialLimited == false);
            }
        }

        public bool IsNeedActivate
        {
            get
            {
                // Complements IsTrial for non-scanners. Unlicensed and not in an unlimited trial
                // means activation is needed; in the limited-trial example above this is true.
                return !IsScanner && !LicenseManagerInstance.IsLicenseEnabled && !IsTrial;
            }
        }

        public string NeedActivateText
        {
            get
            {
                // The resource stores line breaks as a literal backslash-n sequence, which is
                // replaced with real line breaks for display.
                return Properties.Resources.License_Available_Message.Replace("\\n", Environment.NewLine);
            }
        }

        public bool IsTrial
        {
            get
            {
                // The same unlimited-trial test as in IsAvailable, but restricted to unlicensed
                // non-scanners.
                return !IsScanner && !LicenseManagerInstance.IsLicenseEnabled && LicenseManagerInstance.IsInTrial && LicenseManagerInstance.IsTrialLimited == false;
            }
        }

        public string TrialText
        {
            get
            {
                return string.Format(Properties.Resources.License_Trial_Text, LicenseManagerInstance.TrialRemainDays);
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            //清空原來的
            LogOutputSettings.GetIndexList().Clear();
            //添加新的索引
            foreach (var item in (DataContext as IndexOutputSettingsWindowViewModel).OutputKeys)
            {
                // The index list is rebuilt in the current order of OutputKeys, so moving keys up
                // and down sets the column order. An empty column name falls back to one derived
                // from the key by LogHelper.ConvertColume.
                LogOutputSettings.AddIndex(item.Key, item.Name, string.IsNullOrEmpty(item.Colume) ? DocumentCaptureCore.LogHelper.ConvertColume(item.Key) : item.Colume, null);
            }
            // Setting DialogResult closes the modal dialog and reports acceptance to the caller of
            // ShowDialog.
            DialogResult = true;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void inputLogKeysList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as IndexOutputSettingsWindowViewModel).InputKeysChanged(e);
        }

        private void outputKeysList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as IndexOutputSettingsWindowViewModel).OutputKeysChanged(e);
        }

        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as IndexOutputSettingsWindowViewModel).ToOutputKeys();
        }

        private void removeButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as IndexOutputSettingsWindowViewModel).ToInputKeys();
        }

        private void upButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as IndexOutputSettingsWindowViewModel).MoveUpKeys();
            // Moving items in the view model can leave the ListBox selection out of step with the
            // items' IsSelected flags, so the selection is restored explicitly.
            SyncSelectionState();
        }

        private void downButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as IndexOutputSettingsWindowViewModel).MoveDownKeys();
            SyncSelectionState();
        }

        /// <summary>
        /// ViewModelの情報とGUIの選択状態を同期する
        /// </summary>
        private void SyncSelectionState()
        {
            // 選択状態にあるもの
            var listSelectedItem = new List<IndexOutputSettingsWindowViewModel.StringKeyToInfo>();
            // The selected items are copied into a separate list before the ListBox selection is
            // cleared, so selection events raised by Clear cannot change the set being restored.
            foreach (var item in (DataContext as IndexOutputSettingsWindowViewModel).OutputKeys)
            {
                if (item.IsSelected)
                {
                    listSelectedItem.Add(item);
                }
            }
            // 表示上の選択状態をクリア
            outputKeysList.SelectedItems.Clear();
            // 選択状態にあったものを選択状態にする
            foreach (var item in listSelectedItem)
            {
                // Items are added back one at a time, which raises selection changes that
                // outputKeysList_SelectionChanged forwards to the view model.
                outputKeysList.SelectedItems.Add(item);
            }
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            DocumentCaptureCore.HelpUtility.ShowHelp(this, 28672);
        }

        /// <summary>
        /// 英数字・ハイフン・アンダースコア以外の入力を受け入れない
        /// </summary>
        private void ColumeName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Sets Handled, which rejects the input, when the text contains none of the allowed
            // characters (ASCII letters, digits, hyphen, underscore). Example: typing "a" passes
            // and typing "#" is rejected.
            e.Handled = !new Regex(@"[a-zA-Z0-9-_]").IsMatch(e.Text);
        }
        /// <summary>
        /// スペースを入力できないようにする
        /// </summary>
        private void ColumeName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked at the key stage, independent of the text filter.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// コピペ入力を抑止
        /// </summary>
        private void ColumeName_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Pasted text does not pass through PreviewTextInput, so paste is cancelled to keep
            // the character filter from being bypassed.
            if (e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }
        private void SaveUnitComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Position 0 means per-job output and 1 per-document; any other value, including -1
            // for no selection, falls back to per-job.
            switch (SaveUnitComboBox.SelectedIndex)
            {
                case 0:
                    LogOutputSettings.LogUnit = LogOutputSetting.LogUnitIndex.Job;
                    break;
                case 1:
                    // Job units need a license or an unlimited trial. Resetting SelectedIndex to 0
                    // fires this handler again, and that pass stores the per-job unit.
                    if (IsSupportUserInfex && IsNeedActivate)
                    {
                        // The message shown is the same activation text as NeedActivateText.
                        MessageBox.Show(Properties.Resources.License_Available_Message.Replace("\\n", Environment.NewLine), Properties.Resources.String_AppName, MessageBoxButton.OK);
                        SaveUnitComboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        LogOutputSettings.LogUnit = LogOutputSetting.LogUnitIndex.Document;
                    }
                    break;
                default:
                    LogOutputSettings.LogUnit = LogOutputSetting.LogUnitIndex.Job;
                    break;
            }
            // The folder list is rebuilt after every unit change, because the separation-folder
            // item's enabled state depends on the view model's IsJobUnit.
            LoadSaveFolder();
        }

        /// <summary>
        /// 保存格式选择变更
        /// </summary>
        private void SaveFormatComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Positions 0 to 2 map to separate Excel, unified Excel and unified CSV; anything
            // else, such as -1, falls back to separate Excel.
            switch (SaveFormatComboBox.SelectedIndex)
            {
                case 0:
                    LogOutputSettings.LogFormat = LogOutputSetting.LogFormatIndex.SeparateExcel;
                    break;
                case 1:
                    LogOutputSettings.LogFormat = LogOutputSetting.LogFormatIndex.UnifyExcel;
                    break;
                case 2:
                    LogOutputSettings.LogFormat = LogOutputSetting.LogFormatIndex.UnifyCSV;
                    break;
                default:
                    LogOutputSettings.LogFormat = LogOutputSetting.LogFormatIndex.SeparateExcel;
                    break;
            }
            (DataContext as IndexOutputSettingsWindowViewModel).FileName = (DataContext as IndexOutputSettingsWindowViewModel).FileName;
        }

        /// <summary>
        /// 上書きの消息改变
        /// </summary>
        private void OverWriteComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only position 1 turns overwriting on; position 0, -1 and any other value leave it
            // off.
            switch (OverWriteComboBox.SelectedIndex)
            {
                case 0:
                    LogOutputSettings.OverwriteFile = false;
                    break;
                case 1:
                    LogOutputSettings.OverwriteFile = true;
                    break;
                default:
                    LogOutputSettings.OverwriteFile = false;
                    break;
            }
        }

        /// <summary>
        /// 保存目标文件夹
        /// </summary>
        private void SaveFolderComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The previous location is captured first so that a cancelled folder browse can
            // restore it.
            int lastSelectedIndex = (int)LogOutputSettings.LogLocation;

            switch (SaveFolderComboBox.SelectedIndex)
            {
                case 0:
                    LogOutputSettings.LogLocation = LogOutputSetting.LogLocationIndex.ImageFolder;
                    break;
                case 1:
                    LogOutputSettings.LogLocation = LogOutputSetting.LogLocationIndex.SeparationFolder;
                    break;
                case 2:
                    LogOutputSettings.LogLocation = LogOutputSetting.LogLocationIndex.CustomFolder;
                    break;
                case 3:
                    LogOutputSettings.LogLocation = LogOutputSetting.LogLocationIndex.Other;
                    // Other opens a folder browser. If it returns false, the earlier location is
                    // restored; for example, coming from ImageFolder and cancelling sets
                    // ImageFolder again.
                    if (!(DataContext as IndexOutputSettingsWindowViewModel).BrowseFolder(this))
                    {
                        LogOutputSettings.LogLocation = (LogOutputSetting.LogLocationIndex)lastSelectedIndex;
                    }
                    // The list is reloaded after browsing so the custom-folder entry shows the
                    // path just chosen, or stays hidden if none was set.
                    LoadSaveFolder();
                    break;
                default:
                    // Also reached with -1, when the combo has no selection, which resets the
                    // location to the image folder.
                    LogOutputSettings.LogLocation = LogOutputSetting.LogLocationIndex.ImageFolder;
                    break;
            }
        }

        /// <summary>
        /// 文件名称输入
        /// </summary>
        private void fileNameInputBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Skips edits made from code under the updatingFileNameInputBox flag, so only typing
            // rebuilds the scheme.
            if (updatingFileNameInputBox)
            {
                return;
            }
            // The scheme is rebuilt first, so the CanAddNameItem refresh below reflects the text
            // just entered.
            UpdateNamingSchemeFromTB();
            if (DataContext is IndexOutputSettingsWindowViewModel indexFileNameSettingsWindowViewModel)
            {
                indexFileNameSettingsWindowViewModel.CanAddNameItem = editorHelper?.CanAddNameItem ?? true;
            }
        }

        private void UpdateNamingSchemeFromTB()
        {
            // Builds the full scheme in three parts: a fresh scheme from the view model, then the
            // folder-name items, then one group parsed from the text box against the current
            // file-naming settings.
            FileNamingScheme newNameScheme = (DataContext as IndexOutputSettingsWindowViewModel)?.CreateNamingScheme();
            AppendFolderName(newNameScheme);
            var groupNaming = editorHelper?.CreateNamingGroup(NameItemHelper.GetFileNameSettings((DataContext as IndexOutputSettingsWindowViewModel)?.LogOutputSettings.FileNamingScheme), false);
            // With no helper, or when the helper returns no group, the view model's NamingScheme
            // is left unchanged.
            if (groupNaming != null)
            {
                newNameScheme.Add(groupNaming);
                (DataContext as IndexOutputSettingsWindowViewModel).NamingScheme = newNameScheme;
            }
        }
        private void AppendFolderName(FileNamingScheme fileNamingScheme)
        {
            var folders = (DataContext as IndexOutputSettingsWindowViewModel)?.FolderName;
            // A null FolderName adds nothing, and the scheme then holds only the text-box group.
            if (folders != null)
            {
                foreach (var item in folders)
                {
                    var folder = (INamingSchemeItem)((ICloneable)item).Clone();
                    // Folder items are added before the text-box group, so they come first in the
                    // resulting scheme.
                    fileNamingScheme.Add(item);
                }
            }
        }
        private void fileNameInputBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any typed text containing a character that Path.GetInvalidFileNameChars reports as
            // invalid for file names is rejected as a whole.
            var list = Path.GetInvalidFileNameChars();
            foreach (var item in list)
            {
                if (e.Text.IndexOf(item) >= 0)
                {
                    e.Handled = true;
                    return;
                }
            }
            // Input is rejected only when the helper reports false. With no helper the comparison
            // is null == false, which is not true, so input is allowed.
            if (editorHelper?.CheckNameLength() == false)
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// 添加文件名格式
        /// </summary>
        private void fileNameItemsButton_Click(object sender, RoutedEventArgs e)
        {
            // The menu is anchored to the button and opened on a normal click, since a context
            // menu otherwise opens only on right-click.
            fileNameItemsButton.ContextMenu.PlacementTarget = fileNameItemsButton;
            fileNameItemsButton.ContextMenu.IsOpen = true;
        }

        private void fileNameItemMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            try
            {
                // The menu item's Tag must hold a Guid. A missing or non-Guid tag throws here and
                // the catch drops the click, so no item is added.
                Guid id = (Guid)menuItem.Tag;
                editorHelper.AppendItem(id);
                // Focus goes back to the box after the insert, and the scheme is rebuilt
                // explicitly, without depending on a TextChanged event from AppendItem.
                fileNameInputBox.Focus();
                UpdateNamingSchemeFromTB();
            }
            catch (Exception)
            {
            }
        }

        private void fileNameSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            NameItemSettingsWindow fileNameSettingsWindow = new NameItemSettingsWindow();
            var namingScheme = (DataContext as IndexOutputSettingsWindowViewModel)?.FileNameSetting;
            // The settings dialog works on the current file-name setting, the name settings
            // derived from it, and the name types the view model allows.
            fileNameSettingsWindow.ViewModel = new NameItemSettingsViewModel(namingScheme, NameItemHelper.GetFileNameSettings(namingScheme), (DataContext as IndexOutputSettingsWindowViewModel)?.AvailableNameTypes);
            // Marks the counter settings as used for index output.
            fileNameSettingsWindow.ViewModel.CounterSettingsViewModel.IsIndex = true;
            fileNameSettingsWindow.jobNameSettings.JobName = JobName;
            // Only the base name is passed on; for example "scan.pdf" becomes "scan".
            fileNameSettingsWindow.fileNameSettings.FileName = System.IO.Path.GetFileNameWithoutExtension(FileName);
            fileNameSettingsWindow.Owner = Window.GetWindow(this);
            fileNameSettingsWindow.ShowDialog();
            // Nothing is applied unless the dialog returns true. On OK, both the name settings and
            // the preview's Database are copied into the view model.
            if (fileNameSettingsWindow.DialogResult == true)
            {
                (DataContext as IndexOutputSettingsWindowViewModel).ApplyFileNameSettings(fileNameSettingsWindow.ViewModel.NameSettings);
                (DataContext as IndexOutputSettingsWindowViewModel).Database = fileNameSettingsWindow.previewControlImpl.Database;
            }
        }
    }
}
