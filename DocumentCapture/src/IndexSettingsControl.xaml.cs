/*
 * A WPF user control that lists basic and user-defined index items and log output settings, and
 * opens modal dialogs to edit them, all through the view model set on it. Loading fills the view
 * model's lists in a fixed order: basic indexes, user indexes, then output settings, because the
 * output list is built from the first two. Each dialog gets a new settings object constructed from
 * the view model's current one. Only when the dialog returns true does the control write the
 * result back and rebuild the lists. The view model also derives a file name from the save
 * settings and exposes license state flags for binding.
 */
using DocumentCapture.Utility;
using DocumentCaptureCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#pragma warning disable CA1001 // Types that own disposable fields should be disposable

namespace DocumentCapture
{
    /// <summary>
    /// IndexSettingsControl.xaml の相互作用ロジック
    /// </summary>
    public partial class IndexSettingsControl : UserControl
    {
        /// <summary>
        /// Backing field for ViewModel; set it through the property so DataContext follows.
        /// </summary>
        private IndexSettingsControlViewModel viewModel;

        public IndexSettingsControlViewModel ViewModel
        {
            get => viewModel;
            set
            {
                viewModel = value;
                // Rebinding here means every XAML binding switches to the new model as soon as it
                // is assigned.
                DataContext = viewModel;
            }
        }

        public IndexSettingsControl()
        {
            InitializeComponent();
            // ViewModel is still null during construction, so DataContext stays null until a
            // caller assigns ViewModel.
            DataContext = ViewModel;
        }

        /// <summary>
        /// Order matters: InitializeLogOutputSettings may build the output list from BasicIndexList
        /// and UserIndexList, so both must be filled first. Nothing runs if no view model was
        /// assigned.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.InitializeIndexSettings();
            ViewModel?.InitializeUserIndexSettings();
            ViewModel?.InitializeLogOutputSettings();
        }

        private void basicIndexSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            BasicIndexSettingsWindow dlg = new()
            {
                LogSettings = new LogSetting(viewModel.LogSettings),
                Owner = Window.GetWindow(this)
            };

            // On cancel the view model keeps its old LogSettings untouched. On OK the basic list
            // is rebuilt before the output list is synced, because the sync reads BasicIndexList.
            if (dlg.ShowDialog() == true)
            {
                viewModel.LogSettings = dlg.LogSettings;
                viewModel.UpdateIndexSettings();
                viewModel.UpdateLogOutputSettings();
            }
        }

        private void userIndexSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // The previous cursor is kept so it can be restored at the end; the wait cursor stays
            // until the dialog closes.
            Cursor cursor = Cursor;
            Cursor = Cursors.Wait;

            UserIndexSettingsWindow dlg = new()
            {
                Owner = Window.GetWindow(this)
            };

            LogSetting logSettings = new LogSetting(viewModel.LogSettings);
            UserIndexSetting userIndexSettings = new UserIndexSetting(viewModel.SaveSettings.UserIndexSettings);
            UserIndexSettingsWindowViewModel userIndexSettingsModel = new UserIndexSettingsWindowViewModel(logSettings, userIndexSettings);
            dlg.ViewModel = userIndexSettingsModel;

            // The preview is prepared before the dialog is shown modally.
            dlg.previewControlImpl.HiddenDetectionArea();
            dlg.previewControlImpl.SetImageData();

            if (dlg.ShowDialog() == true)
            {
                // User index settings go into SaveSettings, but UpdateUserIndexSettings rebuilds
                // UserIndexList from LogSettings, so LogSettings must also be replaced before that
                // call.
                viewModel.SaveSettings.UserIndexSettings = dlg.ViewModel.UserIndexSettings;
                viewModel.LogSettings = dlg.ViewModel.LogSettings;
                viewModel.UpdateUserIndexSettings();
                viewModel.UpdateLogOutputSettings();
            }

            Cursor = cursor;
        }

        /// <summary>
        /// Only the output settings come back from this dialog; the index lists are not rebuilt,
        /// since this dialog does not change them.
        /// </summary>
        private void indexOutputSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            IndexOutputSettingsWindow dlg = new(ViewModel.Device)
            {
                JobName = ViewModel.JobName,
                FileName = ViewModel.FileName,
                IsAdvancedIndexFunctionSupported = ViewModel.IsAdvancedIndexFunctionSupported,
                LogOutputSettings = new LogOutputSetting(viewModel.LogOutputSettings),
                Owner = Window.GetWindow(this),
            };

            if (dlg.ShowDialog() == true)
            {
                viewModel.LogOutputSettings = dlg.LogOutputSettings;
            }
        }
    }


    /// <summary>
    /// Holds the log, log output and save settings, and mirrors them into two bindable lists. The
    /// Initialize methods append to the lists, while the Update methods clear them first and can be
    /// called again after a dialog edit.
    /// </summary>
    public class IndexSettingsControlViewModel : INotifyPropertyChanged
    {
        private bool isAdvancedIndexFunctionSupported = false;
        private LogSetting? logSettings = null;
        private LogOutputSetting? logOutputSettings = null;
        /// <summary>
        /// Starts as an empty instance so FileName and FileTitle have something to read before a
        /// caller assigns real settings.
        /// </summary>
        private SaveSetting saveSettings = new();

        public event PropertyChangedEventHandler? PropertyChanged;

        public ObservableCollection<IndexSettingInfo> BasicIndexList { get; private set; } = new();

        public ObservableCollection<IndexSettingInfo> UserIndexList { get; set; } = new();

        public IndexSettingsControlViewModel(DeviceInfo device)
        {
            Device = device;
        }

        /// <summary>
        /// Keeps only the LogSettings keys that also appear in IndexKeys for the current mode, in
        /// LogSettings order. For example, keys A, B, C with allowed keys C, A give A then C. Basic
        /// items carry empty category and element. IndexSize is computed, so its change is raised
        /// by hand.
        /// </summary>
        public void InitializeIndexSettings()
        {
            string[] keys = LogSettings.GetKeys();
            List<string> indexList = IndexKeys.GetKeys(AppEnvironment.IsPremiumMode).ToList();

            foreach (string key in keys)
            {
                if (indexList.FindIndex(a => a == key) >= 0)
                {
                    BasicIndexList.Add(new IndexSettingInfo(
                        key,
                        key.GetFriendlyName(),
                        string.Empty,
                        string.Empty));
                }
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IndexSize)));
        }

        /// <summary>
        /// Same filtering as InitializeIndexSettings, but clears the list first so repeated calls
        /// do not duplicate entries.
        /// </summary>
        public void UpdateIndexSettings()
        {
            BasicIndexList.Clear();

            string[] keys = LogSettings.GetKeys();
            List<string> indexList = IndexKeys.GetKeys(AppEnvironment.IsPremiumMode).ToList();

            foreach (string key in keys)
            {
                if (indexList.FindIndex(a => a == key) >= 0)
                {
                    BasicIndexList.Add(new IndexSettingInfo(
                        key,
                        key.GetFriendlyName(),
                        string.Empty,
                        string.Empty));
                }
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IndexSize)));
        }

        /// <summary>
        /// User items take their category from the key and keep their own name and element.
        /// </summary>
        public void InitializeUserIndexSettings()
        {
            List<IndexItem> indexList = LogSettings.GetUserIndexList();

            if (indexList.Count > 0)
            {
                foreach (var index in indexList)
                {
                    UserIndexList.Add(new IndexSettingInfo(
                    index.Key,
                    index.Name,
                    index.Key.GetIndexCategory(),
                    index.Element));
                }
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IndexSize)));
        }

        /// <summary>
        /// Clears and rebuilds UserIndexList from LogSettings; the count check of the initializer
        /// is not needed because an empty list simply adds nothing.
        /// </summary>
        public void UpdateUserIndexSettings()
        {
            UserIndexList.Clear();

            foreach (var index in LogSettings.GetUserIndexList())
            {
                UserIndexList.Add(
                    new IndexSettingInfo(
                        index.Key,
                        index.Name,
                        index.Key.GetIndexCategory(),
                        index.Element));
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IndexSize)));
        }

        /// <summary>
        /// An empty list returned by GetIndexList triggers creation. If the call returns null, the
        /// comparison is false and creation is skipped. A non-empty list is kept, and only its
        /// blank names are filled in.
        /// </summary>
        public void InitializeLogOutputSettings()
        {
            if (LogOutputSettings.GetIndexList()?.Count == 0)
            {
                CreateLogOutputList();
            }

            ConvertOutputList();
        }

        /// <summary>
        /// Rebuilds the output list from scratch, basic items first, then user items. Basic items
        /// get the key's friendly name, and user items keep their own name.
        /// </summary>
        public void CreateLogOutputList()
        {
            LogOutputSettings.GetIndexList().Clear();

            foreach (IndexSettingInfo item in BasicIndexList)
            {
                LogOutputSettings.AddIndex(item.Key, item.Key.GetFriendlyName(), LogHelper.ConvertColume(item.Key));
            }

            foreach (IndexSettingInfo item in UserIndexList)
            {
                LogOutputSettings.AddIndex(item.Key, item.Name, LogHelper.ConvertColume(item.Key));
            }
        }

        /// <summary>
        /// Fills in only blank names with the key's friendly name; names already set are left
        /// alone.
        /// </summary>
        public void ConvertOutputList()
        {
            foreach (IndexItem outputItem in logOutputSettings.GetIndexList())
            {
                if (string.IsNullOrEmpty(outputItem.Name))
                {
                    outputItem.Name = outputItem.Key.GetFriendlyName();
                }
            }
        }

        /// <summary>
        /// Syncs the output list with the two index lists while keeping existing entries and their
        /// positions. Basic items match on key alone, user items on key and name. Missing ones are
        /// appended, and entries matching neither list are removed. Example: output [A, (K,"X")],
        /// basic [A, B], user [(K,"Y")] gives [A, B, (K,"Y")].
        /// </summary>
        public void UpdateLogOutputSettings()
        {
            List<IndexItem> outputList = LogOutputSettings.GetIndexList();

            for (int i = 0; i < BasicIndexList.Count; ++i)
            {
                if (outputList.Find(a => a.Key == BasicIndexList[i].Key) is null)
                {
                    IndexSettingInfo item = BasicIndexList[i];
                    LogOutputSettings.AddIndex(item.Key, item.Name, LogHelper.ConvertColume(item.Key));
                }
            }

            for (int i = 0; i < UserIndexList.Count; ++i)
            {
                if (outputList.Find(a => (a.Key == UserIndexList[i].Key) && (a.Name == UserIndexList[i].Name)) is null)
                {
                    IndexSettingInfo item = UserIndexList[i];
                    LogOutputSettings.AddIndex(item.Key, item.Name, LogHelper.ConvertColume(item.Key));
                }
            }

            // Read again so the removal pass also checks the entries appended above.
            List<IndexItem> outputSetting = LogOutputSettings.GetIndexList();
            // Walks backward so that RemoveAt does not shift entries that have not been checked
            // yet.
            for (int i = outputSetting.Count - 1; i >= 0; --i)
            {
                if ((BasicIndexList.ToList().Find(a => a.Key == outputSetting[i].Key) is null) &&
                    (UserIndexList.ToList().Find(a => (a.Key == outputSetting[i].Key) && (a.Name == outputSetting[i].Name)) is null))
                {
                    outputSetting.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Joins FileTitle with the extension the converter gives for the save format, separated by
        /// a dot.
        /// </summary>
        public string FileName
        {
            get
            {
                SaveFormatExtensionConverter converter = new SaveFormatExtensionConverter();
                string fileExt = (string)converter.Convert(SaveSettings.Format, null!, null!, System.Globalization.CultureInfo.CurrentUICulture);
                return $"{FileTitle}.{fileExt}";
            }
        }

        public string FileTitle
        {
            get
            {
                FileNamingScheme fileName = new FileNamingScheme();

                // If SaveSettings or its naming scheme is null, the lifted comparison is false and
                // the loop adds nothing.
                for (int i = 0; i < SaveSettings?.FileNamingScheme?.Count; ++i)
                {
                    INamingSchemeItem? item = SaveSettings?.FileNamingScheme?.GetItem(i);
                    // Directory items are skipped, so the title holds only the file-name parts of
                    // the scheme.
                    if ((item is not null) && !item.IsDirectory)
                    {
                        fileName.Add(item);
                    }
                }

                fileName.SetFormNameItem();

                return fileName.ToString();
            }
        }

        /// <summary>
        /// Maps to LogSettings.CreateLog; reads false and ignores writes while LogSettings is null.
        /// </summary>
        public bool CreateLog
        {
            get
            {
                return logSettings?.CreateLog ?? false;
            }
            set
            {
                if (logSettings is not null)
                {
                    logSettings.CreateLog = value;
                    // Turning logging off also turns index output off, but turning it on leaves
                    // output as it was. Example: output true, set false gives output false, and
                    // setting true again keeps output false.
                    logOutputSettings.CreateLog = value && logOutputSettings.CreateLog;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CreateLog)));
                    // OutputIndex and IsEnabledIndexOutput depend on this value, so their bindings
                    // are refreshed too.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OutputIndex)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabledIndexOutput)));
                }
            }
        }

        /// <summary>
        /// Plain flag without change notification; it is only read when the output dialog opens.
        /// </summary>
        public bool IsAdvancedIndexFunctionSupported
        {
            get
            {
                return isAdvancedIndexFunctionSupported;
            }
            set
            {
                isAdvancedIndexFunctionSupported = value;
            }
        }

        /// <summary>
        /// Maps to LogOutputSettings.CreateLog; reads false while no output settings are assigned.
        /// </summary>
        public bool OutputIndex
        {
            get
            {
                return logOutputSettings?.CreateLog ?? false;
            }
            set
            {
                if (logOutputSettings is not null)
                {
                    logOutputSettings.CreateLog = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabledIndexOutput)));
                }
            }
        }

        /// <summary>
        /// True only when logging and index output are both on; setters of both inputs raise its
        /// change.
        /// </summary>
        public bool IsEnabledIndexOutput
        {
            get
            {
                return CreateLog && OutputIndex;
            }
        }

        /// <summary>
        /// These internal setters raise a change only for the property itself, not for dependent
        /// values such as CreateLog or OutputIndex.
        /// </summary>
        public LogSetting? LogSettings
        {
            get => logSettings;
            internal set
            {
                logSettings = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LogSettings)));
            }
        }

        public LogOutputSetting? LogOutputSettings
        {
            get => logOutputSettings;
            internal set
            {
                logOutputSettings = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LogOutputSettings)));
            }
        }

        public SaveSetting SaveSettings
        {
            get => saveSettings;
            internal set
            {
                saveSettings = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SaveSettings)));
            }
        }

        public string? JobName { get; internal set; }

        public DeviceInfo? Device { get; internal set; }

        /// <summary>
        /// Always returns the shared LicenseManager.Instance rather than a stored reference.
        /// </summary>
        public DocumentCaptureCore.LicenseManager LicenseManagerInstance { get => DocumentCaptureCore.LicenseManager.Instance; }

        /// <summary>
        /// &amp;&amp; binds tighter than ?:, so this is true exactly when a device is set and it is
        /// a license sale target model or a scanner.
        /// </summary>
        public bool IsSupportUserIndex
        {
            get
            {
                return Device is not null &&
                    (Device.IsLicenseSaleTargetModel || Device.IsScanner) ? true : false;
            }
        }

        public bool IsScanner
        {
            get
            {
                return Device is not null && Device.IsScanner;
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads: scanner, or licensed, or in a trial
        /// that is not limited.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                return (IsScanner
                        || LicenseManagerInstance.IsLicenseEnabled)
                    || LicenseManagerInstance.IsInTrial == true
                       && LicenseManagerInstance.IsTrialLimited == false;
            }
        }

        /// <summary>
        /// Works out to the exact negation of IsAvailable: not a scanner, not licensed, and no
        /// active unlimited trial.
        /// </summary>
        public bool IsNeedActivate
        {
            get
            {
                return !IsScanner
                       && !LicenseManagerInstance.IsLicenseEnabled
                       && !IsTrial;
            }
        }

        /// <summary>
        /// Turns literal backslash-n sequences in the resource text into real line breaks for the
        /// current platform.
        /// </summary>
        public string NeedActivateText
        {
            get
            {
                return Properties.Resources.License_Available_Message.Replace("\\n", Environment.NewLine);
            }
        }

        /// <summary>
        /// True only when the trial is the sole reason IsAvailable holds, since scanners and
        /// licensed installs are excluded.
        /// </summary>
        public bool IsTrial
        {
            get
            {
                return !IsScanner
                       && !LicenseManagerInstance.IsLicenseEnabled
                       && LicenseManagerInstance.IsInTrial == true
                       && LicenseManagerInstance.IsTrialLimited == false;
            }
        }

        /// <summary>
        /// Puts the remaining trial days into the resource format string.
        /// </summary>
        public string TrialText
        {
            get
            {
                return string.Format(Properties.Resources.License_Trial_Text, LicenseManagerInstance.TrialRemainDays);
            }
        }

        /// <summary>
        /// Derived, so every list change has to be followed by a manual IndexSize notification, as
        /// the list methods do.
        /// </summary>
        public int IndexSize => BasicIndexList.Count + UserIndexList.Count;
    }

    /// <summary>
    /// One row in the index lists. Key, name, category and element are fixed at construction; only
    /// IsSelected changes and notifies.
    /// </summary>
    public class IndexSettingInfo : INotifyPropertyChanged
    {
        private bool isSelected;

        public event PropertyChangedEventHandler? PropertyChanged;

        public string Key { get; private set; }

        public string Name { get; private set; }

        public string Category { get; private set; }

        public string Element { get; private set; }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        /// <summary>
        /// The first argument becomes Key; selection always starts cleared.
        /// </summary>
        public IndexSettingInfo(string value, string name, string category, string element)
        {
            Key = value;
            Name = name;
            Category = category;
            Element = element;
            isSelected = false;
        }

        /// <summary>
        /// Lets controls that show the item without a template display its name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
