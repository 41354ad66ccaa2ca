/*
 * Backs a settings window for index and log output. It exposes one LogOutputSetting's format,
 * unit, location, overwrite flag and file naming scheme as bindable properties, and manages two
 * lists of index keys that the user moves items between. Nearly every property reads or writes the
 * LogOutputSettings object passed to the constructor, so only the bool getters that check for null
 * work without it. Selection reaches the keys from WPF SelectionChanged events through
 * InputKeysChanged and OutputKeysChanged, which set each item's IsSelected flag; the move methods
 * then read that flag. The naming-scheme members split the scheme into directory items and file
 * items, and ApplyFileNameSettings rebuilds the scheme from an edited settings dictionary.
 */
using DocumentCaptureCore;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net.NetworkInformation;
using DocumentCapture.Properties;
using System.Collections;

namespace DocumentCapture
{
    /// <summary>
    /// The radio-style bool properties, their int counterparts and the list builders all work on
    /// the same enum fields of LogOutputSettings. Each setter raises change events for every
    /// sibling name, so all bound controls in a group show the new choice.
    /// </summary>
    public class IndexOutputSettingsWindowViewModel : INotifyPropertyChanged
    {
        #region SubClass

        /// <summary>
        /// One index key shown in the input or output list. It carries its own IsSelected flag so
        /// that the move operations can find selected entries without asking the list controls.
        /// </summary>
        public class StringKeyToInfo : INotifyPropertyChanged
        {
            private bool isSelected;

            /// <summary>
            /// With this overload, Colume starts out equal to the display name.
            /// </summary>
            public StringKeyToInfo(string value, string name)
            {
                this.Key = value;
                this.Name = name;
                this.Colume = name;
                this.IsSelected = false;
            }

            /// <summary>
            /// Used when rebuilding keys from stored IndexItem entries, where the column can differ
            /// from the name.
            /// </summary>
            public StringKeyToInfo(string value, string name, string colume)
            {
                this.Key = value;
                this.Name = name;
                this.Colume = colume;
                this.IsSelected = false;
            }

            /// <summary>
            /// This is the only member of the key that raises PropertyChanged. Changing Colume is
            /// not announced to bindings.
            /// </summary>
            public bool IsSelected
            {
                get { return isSelected; }
                set
                {
                    isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }

            public string Key
            {
                get;
                private set;
            }

            public string Name
            {
                get;
                private set;
            }

            public string Colume
            {
                get;
                set;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Returning Name means any list that shows the object without a template displays the
            /// key's name.
            /// </summary>
            public override string ToString()
            {
                return this.Name;
            }
        }

        #endregion

        #region public variables

        private bool isAdvancedIndexFunctionSupported;
        /// <summary>
        /// This value is read each time AvailableNameTypes is enumerated, but setting it raises no
        /// change event. Bindings that already hold the type list are not refreshed.
        /// </summary>
        public bool IsAdvancedIndexFunctionSupported
        {
            get { return isAdvancedIndexFunctionSupported; }
            set
            {
                isAdvancedIndexFunctionSupported = value;
            }
        }
        /// <summary>
        /// These license and availability flags are plain auto-properties read by SaveUnitList. Set
        /// them before the list is first read, because changing them raises no event.
        /// </summary>
        public bool IsSupportUserInfex { get; set; }
        public bool IsAvailable { get; set; }
        public bool IsNeedActivate { get; set; }
        public string NeedActivateText { get; set; }
        public bool IsTrial { get; set; }
        public string TrialText { get; set; }

        /// <summary>
        /// Keys move between these two collections through ToOutputKeys and ToInputKeys. The
        /// constructor fills only OutputKeys, and InputKeys starts empty here.
        /// </summary>
        public ObservableCollection<StringKeyToInfo> InputKeys { get; private set; } = new ObservableCollection<StringKeyToInfo>();
        public ObservableCollection<StringKeyToInfo> OutputKeys { get; private set; } = new ObservableCollection<StringKeyToInfo>();

        #endregion

        #region private variables
        private SaveSetting saveSettings = new SaveSetting();
        /// <summary>
        /// Backing field for IsJobSettingsMode, defaulting to true. Writing the field directly
        /// skips the change notification that the property raises.
        /// </summary>
        public bool isJobSettingsMode = true;

        /// <summary>
        /// Backing field for CanAddNameItem, which starts enabled.
        /// </summary>
        private bool canAddNameItem = true;

        #endregion

        /// <summary>
        /// The settings object must not be null, because GetIndexList is called on it at once. Each
        /// stored index item becomes an output key, with its own column value and with selection
        /// cleared.
        /// </summary>
        public IndexOutputSettingsWindowViewModel(LogOutputSetting logOutputSettings)
        {
            this.LogOutputSettings = logOutputSettings;
            foreach (IndexItem item in logOutputSettings.GetIndexList())
            {
                OutputKeys.Add(new StringKeyToInfo(item.Key, item.Name, item.Colume));
            }
        }
        #region Properties

        public IImageDatabase Database
        {
            get;
            set;
        }

        /// <summary>
        /// True only when something is selected and the first output key is not. This guarantees
        /// that MoveUpKeys never swaps at index -1.
        /// </summary>
        public bool CanMoveUp
        {
            get
            {
                if (!HasSelectedOutput)
                    return false;

                return OutputKeys[0].IsSelected == false;
            }
        }

        /// <summary>
        /// This mirrors CanMoveUp for the last key, so MoveDownKeys never swaps past the end. With
        /// nothing selected the method returns before indexing, so an empty list is handled.
        /// </summary>
        public bool CanMoveDown
        {
            get
            {
                if (!HasSelectedOutput)
                    return false;

                return OutputKeys[OutputKeys.Count - 1].IsSelected == false;
            }
        }

        /// <summary>
        /// True when at least one input key has IsSelected set. InputKeysChanged and the move
        /// methods raise its change event.
        /// </summary>
        public bool HasSelectedInput
        {
            get
            {
                var selectedKeys = InputKeys.Where(key => key.IsSelected);
                if (selectedKeys == null)
                    return false;
                return selectedKeys.Count() > 0;
            }
        }
        public bool HasSelectedOutput
        {
            get
            {
                var selectedKeys = OutputKeys.Where(key => key.IsSelected);
                if (selectedKeys == null)
                    return false;

                return selectedKeys.Count() > 0;
            }
        }

        /// <summary>
        /// A setter given false does nothing, since the matching XML or TXT setter handles the
        /// switch. A setter given true writes the format and announces all three format flags.
        /// </summary>
        public bool IsCsvFormat
        {
            get
            {
                if (this.LogOutputSettings == null)
                    return false;

                return this.LogOutputSettings.LogFormat == LogOutputSetting.LogFormatIndex.CSV;
            }
            set
            {
                if (value)
                {
                    this.LogOutputSettings.LogFormat = LogOutputSetting.LogFormatIndex.CSV;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsCsvFormat"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsXmlFormat"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsTxtFormat"));
                }
            }
        }

        /// <summary>
        /// The three location flags share one enum field. Setting any of them true raises all three
        /// names so that only one radio button stays checked.
        /// </summary>
        public bool IsSaveInImageFolder
        {
            get
            {
                if (this.LogOutputSettings == null)
                    return false;

                return this.LogOutputSettings.LogLocation == LogOutputSetting.LogLocationIndex.ImageFolder;
            }
            set
            {
                if (value)
                {
                    this.LogOutputSettings.LogLocation = LogOutputSetting.LogLocationIndex.ImageFolder;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSaveInImageFolder"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSaveInSeparationFolder"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSaveInCustomFolder"));
                }
            }
        }
        public bool IsSaveInSeparationFolder
        {
            get
            {
                if (this.LogOutputSettings == null)
                    return false;

                return this.LogOutputSettings.LogLocation == LogOutputSetting.LogLocationIndex.SeparationFolder;
            }
            set
            {
                if (value)
                {
                    this.LogOutputSettings.LogLocation = LogOutputSetting.LogLocationIndex.SeparationFolder;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSaveInImageFolder"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSaveInSeparationFolder"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSaveInCustomFolder"));
                }
            }
        }
        public bool IsSaveInCustomFolder
        {
            get
            {
                if (this.LogOutputSettings == null)
                    return false;

                return this.LogOutputSettings.LogLocation == LogOutputSetting.LogLocationIndex.CustomFolder;
            }
            set
            {
                if (value)
                {
                    this.LogOutputSettings.LogLocation = LogOutputSetting.LogLocationIndex.CustomFolder;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSaveInImageFolder"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSaveInSeparationFolder"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSaveInCustomFolder"));
                }
            }
        }

        /// <summary>
        /// The getter does not return the stored LogFileName. It takes the first file item of
        /// GetFileName's scheme and calls ToString on it. The setter writes the stored field, so
        /// reading back may give a different string.
        /// </summary>
        public string LogFileName
        {
            get
            {
                return this.GetFileName(this.LogOutputSettings).GetItem(0).ToString();
            }
            set
            {
                this.LogOutputSettings.LogFileName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LogFileName"));
            }
        }
        /// <summary>
        /// The getter reads LogOutputSettings without a null check, so it needs the settings object
        /// to be present.
        /// </summary>
        public bool IsOverwriteFile
        {
            get
            {
                return this.LogOutputSettings.OverwriteFile;
            }
            set
            {
                this.LogOutputSettings.OverwriteFile = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsOverwriteFile"));
            }
        }
        /// <summary>
        /// Reading this property has a side effect. An empty or null LogPath is replaced by the
        /// user's Personal folder and saved into the settings, so SaveFolderList and any binding
        /// also fix that default.
        /// </summary>
        public string CustomLogFolder
        {
            get
            {
                if (string.IsNullOrEmpty(this.LogOutputSettings.LogPath))
                    this.LogOutputSettings.LogPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                return this.LogOutputSettings.LogPath;
            }
            set
            {
                this.LogOutputSettings.LogPath = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CustomLogFolder"));
            }
        }

        /// <summary>
        /// Maps a combo-box index to the format enum: 0 is CSV, 1 is XML and 2 is TXT, and any
        /// other value falls back to CSV. For example, 5 stores CSV. The getter returns the enum's
        /// numeric value.
        /// </summary>
        public int intSaveFormat
        {
            get
            {
                return (int)this.LogOutputSettings.LogFormat;
            }
            set
            {
                switch (value)
                {
                    case 0:
                        this.LogOutputSettings.LogFormat = LogOutputSetting.LogFormatIndex.CSV;
                        break;
                    case 1:
                        this.LogOutputSettings.LogFormat = LogOutputSetting.LogFormatIndex.XML;
                        break;
                    case 2:
                        this.LogOutputSettings.LogFormat = LogOutputSetting.LogFormatIndex.TXT;
                        break;
                    default:
                        this.LogOutputSettings.LogFormat = LogOutputSetting.LogFormatIndex.CSV;
                        break;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsCsvFormat"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsXmlFormat"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsTxtFormat"));
            }

        }
        public bool IsXmlFormat
        {
            get
            {
                if (this.LogOutputSettings == null)
                    return false;

                return this.LogOutputSettings.LogFormat == LogOutputSetting.LogFormatIndex.XML;
            }
            set
            {
                if (value)
                {
                    this.LogOutputSettings.LogFormat = LogOutputSetting.LogFormatIndex.XML;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsCsvFormat"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsXmlFormat"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsTxtFormat"));
                }
            }
        }
        public bool IsTxtFormat
        {
            get
            {
                if (this.LogOutputSettings == null)
                    return false;

                return this.LogOutputSettings.LogFormat == LogOutputSetting.LogFormatIndex.TXT;
            }
            set
            {
                if (value)
                {
                    this.LogOutputSettings.LogFormat = LogOutputSetting.LogFormatIndex.TXT;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsCsvFormat"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsXmlFormat"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsTxtFormat"));
                }
            }
        }



        /// <summary>
        /// Index 0 selects Job and index 1 selects Document, and anything else falls back to Job.
        /// Unlike intSaveFormat, this setter also raises its own name, so the combo box reads the
        /// value back after a fallback.
        /// </summary>
        public int intLogUnit
        {
            get
            {
                return (int)this.LogOutputSettings.LogUnit;
            }
            set
            {
                switch (value)
                {
                    case 0:
                        this.LogOutputSettings.LogUnit = LogOutputSetting.LogUnitIndex.Job;
                        break;
                    case 1:
                        this.LogOutputSettings.LogUnit = LogOutputSetting.LogUnitIndex.Document;
                        break;
                    default:
                        this.LogOutputSettings.LogUnit = LogOutputSetting.LogUnitIndex.Job;
                        break;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsJobUnit"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsDocumentUnit"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("intLogUnit"));
            }
        }
        /// <summary>
        /// This is the only setter that can choose Other (index 3), which has no matching bool
        /// flag. It also raises LogFileName so that the displayed name is read again after the
        /// location changes.
        /// </summary>
        public int intLogLocation
        {
            get
            {
                return (int)this.LogOutputSettings.LogLocation;
            }
            set
            {
                switch (value)
                {
                    case 0:
                        this.LogOutputSettings.LogLocation = LogOutputSetting.LogLocationIndex.ImageFolder;
                        break;
                    case 1:
                        this.LogOutputSettings.LogLocation = LogOutputSetting.LogLocationIndex.SeparationFolder;
                        break;
                    case 2:
                        this.LogOutputSettings.LogLocation = LogOutputSetting.LogLocationIndex.CustomFolder;
                        break;
                    case 3:
                        this.LogOutputSettings.LogLocation = LogOutputSetting.LogLocationIndex.Other;
                        break;
                    default:
                        this.LogOutputSettings.LogLocation = LogOutputSetting.LogLocationIndex.ImageFolder;
                        break;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSaveInImageFolder"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSaveInSeparationFolder"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSaveInCustomFolder"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LogFileName"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("intLogLocation"));
            }
        }
        /// <summary>
        /// Setting this false is ignored. Setting it true stores Job and refreshes both unit flags.
        /// </summary>
        public bool IsJobUnit
        {
            get
            {
                if (this.LogOutputSettings == null)
                    return false;

                return this.LogOutputSettings.LogUnit == LogOutputSetting.LogUnitIndex.Job;
            }
            set
            {
                if (value)
                {
                    this.LogOutputSettings.LogUnit = LogOutputSetting.LogUnitIndex.Job;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsJobUnit"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsDocumentUnit"));

                }
            }
        }
        public bool IsDocumentUnit
        {
            get
            {
                if (this.LogOutputSettings == null)
                    return false;

                return this.LogOutputSettings.LogUnit == LogOutputSetting.LogUnitIndex.Document;
            }
            set
            {
                if (value)
                {
                    this.LogOutputSettings.LogUnit = LogOutputSetting.LogUnitIndex.Document;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsJobUnit"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsDocumentUnit"));
                }
            }
        }
        /// <summary>
        /// Converts the overwrite bool to 0 or 1 for a combo box. Any value other than 1 stores
        /// false. This setter writes the settings directly and raises no event, not even
        /// IsOverwriteFile.
        /// </summary>
        public int intOverwriteFile
        {
            get
            {
                int returnValue = 0;
                if (IsOverwriteFile)
                    returnValue = 1;

                return returnValue;
            }
            set
            {
                switch (value)
                {
                    case 0:
                        this.LogOutputSettings.OverwriteFile = false;
                        break;
                    case 1:
                        this.LogOutputSettings.OverwriteFile = true;
                        break;
                    default:
                        this.LogOutputSettings.OverwriteFile = false;
                        break;
                }
            }
        }
        /// <summary>
        /// Builds a new list on every read, with one entry per LogUnitIndex value in the order
        /// Enum.GetValues returns them. Every value other than Document gets the Job label.
        /// Document is added only when IsSupportUserInfex is set, and then in one of three forms.
        /// </summary>
        public List<EnumInfoEx> SaveUnitList
        {
            get
            {
                List<EnumInfoEx> logUnitList = new List<EnumInfoEx>();
                var values = Enum.GetValues(typeof(LogOutputSetting.LogUnitIndex)).Cast<LogOutputSetting.LogUnitIndex>().ToList();
                foreach (var value in values)
                {
                    if (value.Equals(LogOutputSetting.LogUnitIndex.Document))
                    {
                        if (IsSupportUserInfex)
                        {
                            // Activation takes priority over trial. The needs-activation entry
                            // carries the activation text and a license icon, and it passes false
                            // as its final argument where the other two forms pass true.
                            if (IsNeedActivate)
                            {
                                string str = NeedActivateText;
                                string img = "Resources/ico_license_state_dis.png";
                                EnumInfoEx info = new EnumInfoEx((int)value, Resources.String_IndexSeparation_Document, str, img, img, false);
                                logUnitList.Add(info);
                            }
                            else if (IsTrial)
                            {
                                string str = TrialText;
                                string img = "Resources/ico_license_state_trial.png";
                                EnumInfoEx info = new EnumInfoEx((int)value, Resources.String_IndexSeparation_Document, str, img, img, true);
                                logUnitList.Add(info);
                            }
                            else
                            {
                                EnumInfoEx info = new EnumInfoEx((int)value, Resources.String_IndexSeparation_Document, string.Empty, string.Empty, string.Empty, true);
                                logUnitList.Add(info);
                            }
                        }
                    }
                    else
                    {
                        EnumInfoEx info = new EnumInfoEx((int)value, Resources.String_IndexSeparation_Job, string.Empty, string.Empty, string.Empty, true);
                        logUnitList.Add(info);
                    }
                }
                return logUnitList;
            }
        }
        /// <summary>
        /// Lists the format enum names sorted by underlying value, as Enum.GetValues returns them.
        /// The names are not localized, unlike the duplicate-setting list.
        /// </summary>
        public List<string> SaveFormatList
        {
            get
            {
                List<string> logFormatList = new List<string>();
                var values = Enum.GetValues(typeof(LogOutputSetting.LogFormatIndex)).Cast<LogOutputSetting.LogFormatIndex>().ToList();
                foreach (var value in values)
                {
                    logFormatList.Add(value.ToString());
                }
                return logFormatList;
            }
        }
        /// <summary>
        /// The match uses Contains rather than equality. Any enum name that includes "Append" or
        /// "Overwrite" gets the same localized text, and all other names appear raw.
        /// </summary>
        public List<string> DuplicateSettingList
        {
            get
            {
                List<string> logFormatList = new List<string>();
                var values = Enum.GetValues(typeof(LogOutputSetting.RepetitiveSettingIndex)).Cast<LogOutputSetting.RepetitiveSettingIndex>().ToList();
                foreach (var value in values)
                {
                    if (value.ToString().Contains(LogOutputSetting.RepetitiveSettingIndex.Append.ToString()))
                        logFormatList.Add(Properties.Resources.LogOutputSetting_Append_text);
                    else if (value.ToString().Contains(LogOutputSetting.RepetitiveSettingIndex.Overwrite.ToString()))
                        logFormatList.Add(Properties.Resources.LogOutputSetting_Overwrite_text);
                    else
                        logFormatList.Add(value.ToString());
                }
                return logFormatList;
            }
        }
        /// <summary>
        /// Every read returns a new collection, so BrowseFolder raises SaveFolderList to make
        /// bindings fetch it again. The CustomFolder slot holds the current custom path instead of
        /// the enum name.
        /// </summary>
        public ObservableCollection<string> SaveFolderList
        {
            get
            {
                ObservableCollection<string> logFormatList = new ObservableCollection<string>();
                var values = Enum.GetValues(typeof(LogOutputSetting.LogLocationIndex)).Cast<LogOutputSetting.LogLocationIndex>().ToList();
                foreach (var value in values)
                {
                    if (value == LogOutputSetting.LogLocationIndex.CustomFolder)
                    {
                        logFormatList.Add(CustomLogFolder);
                    }
                    else
                    {
                        logFormatList.Add(value.ToString());
                    }
                }
                return logFormatList;
            }
        }
        /// <summary>
        /// Starts from GetFileName's file-only scheme and then replaces each NameItemSettings entry
        /// with a clone. Every stored setting must implement ICloneable, or the cast throws
        /// InvalidCastException.
        /// </summary>
        internal FileNamingScheme FileNameSetting
        {
            get
            {
                var newName = new FileNamingScheme(GetFileName(LogOutputSettings));
                foreach (var key in LogOutputSettings.FileNamingScheme.NameItemSettings.Keys)
                {
                    newName.NameItemSettings[key] = (INamingSchemeItem)((ICloneable)LogOutputSettings.FileNamingScheme.NameItemSettings[key]).Clone();
                }
                return newName;
            }
        }
        /// <summary>
        /// The value is FileTitle plus a dot and the extension that SaveFormatExtensionConverter
        /// returns for the current format. The setter ignores its value and only raises FileName
        /// and FileTitle, so assigning to it just refreshes the display.
        /// </summary>
        public string FileName
        {
            get
            {
                SaveFormatExtensionConverter converter = new SaveFormatExtensionConverter();
                string value = $"{FileTitle}.{converter.Convert(LogOutputSettings.LogFormat, null, null, CultureInfo.CurrentUICulture)}";
                return value;
            }
            set
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileName"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileTitle"));
            }
        }

        /// <summary>
        /// Collects the scheme's non-directory items in order. When the settings or scheme is null,
        /// the lifted comparison with null is false, so the loop adds nothing. After
        /// SetFormNameItem runs, the getter also assigns the result to LogFileName, which writes
        /// the settings and raises a LogFileName change on every read.
        /// </summary>
        public string FileTitle
        {
            get
            {
                FileNamingScheme names = new FileNamingScheme();
                for (int i = 0; i < LogOutputSettings?.FileNamingScheme?.Count; i++)
                {
                    var item = LogOutputSettings?.FileNamingScheme?.GetItem(i);
                    if (item is object && !item.IsDirectory)
                    {
                        names.Add(item);
                    }
                }
                names.SetFormNameItem();
                LogFileName = names.ToString();
                return names.ToString();
            }
        }
        /// <summary>
        /// Returns the directory items only when the first scheme item is a directory. If the first
        /// item is a file item or is null, it returns null even when directory items appear later
        /// in the scheme.
        /// </summary>
        public IReadOnlyList<INamingSchemeItem> FolderName
        {
            get
            {
                if (LogOutputSettings.FileNamingScheme.GetItem(0)?.IsDirectory ?? false)
                {
                    var folders = new List<INamingSchemeItem>();
                    for (int i = 0; i < LogOutputSettings.FileNamingScheme.Count; i++)
                    {
                        var folder = LogOutputSettings.FileNamingScheme.GetItem(i);
                        if (folder.IsDirectory) folders.Add(folder);
                    }
                    return folders;
                }
                return null;
            }
            internal set
            {

            }
        }
        /// <summary>
        /// The new scheme takes the stored NameItemSettings dictionary, or an empty one when the
        /// settings or their scheme is null. It contains no items; callers add them.
        /// </summary>
        internal FileNamingScheme CreateNamingScheme()
        {
            return new FileNamingScheme() { NameItemSettings = LogOutputSettings?.FileNamingScheme?.NameItemSettings ?? new Dictionary<Guid, INamingSchemeItem>() };
        }

        /// <summary>
        /// Replacing the scheme raises FileName and FileTitle, because both are computed from it.
        /// </summary>
        public FileNamingScheme NamingScheme
        {
            get
            {
                return LogOutputSettings.FileNamingScheme;
            }
            internal set
            {
                LogOutputSettings.FileNamingScheme = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileName"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileTitle"));
            }
        }

        public bool IsJobSettingsMode
        {
            get
            {
                return isJobSettingsMode;
            }
            set
            {
                isJobSettingsMode = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsJobSettingsMode"));
            }
        }
        /// <summary>
        /// This is an iterator, so the advanced-function flag is checked each time the sequence is
        /// enumerated, not when the property is read. The type IDs always come in this fixed order,
        /// and FileName sits between machine name and date when it is allowed.
        /// </summary>
        public IEnumerable<Guid> AvailableNameTypes
        {
            get
            {
                yield return JobNameNamingItem.GetTypeId();
                yield return MachineNameNamingItem.GetTypeId();
                if (IsAdvancedIndexFunctionSupported)
                {
                    yield return FileNameNamingItem.GetTypeId();
                }
                yield return DateTimeCharacterNamingItem.GetTypeId();
                yield return CounterCharacterNamingItem.GetTypeId();
            }
        }
        /// <summary>
        /// Rebuilds the scheme in two passes: all directory items first in their original order,
        /// then the file items with their replacements. For example, [Dir1, Job, Dir2, Counter]
        /// becomes [Dir1, Dir2, Job', Counter']. Directories therefore end up ahead of file items
        /// whatever the earlier interleaving was. The result replaces the stored scheme and the
        /// file name displays are refreshed.
        /// </summary>
        internal void ApplyFileNameSettings(IDictionary<Guid, INamingSchemeItem> nameSettings)
        {
            var oldName = LogOutputSettings.FileNamingScheme;
            var newName = CreateNamingScheme();
            foreach (var item in oldName.Items)
            {
                if (item.IsDirectory)
                {
                    newName.Add(item);
                }
            }
            foreach (var item in oldName.Items)
            {
                if (!item.IsDirectory)
                {
                    ApplyFileNameItem(nameSettings, newName, item);
                }
            }
            NameItemHelper.SetFileNameSettings(newName, nameSettings);
            LogOutputSettings.FileNamingScheme = newName;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileName"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileTitle"));
        }

        /// <summary>
        /// A group becomes a new group in which each child whose type has an entry in the
        /// dictionary is replaced by that entry. Fixed-string children are kept as they are even
        /// when the dictionary holds an entry for their type. A top-level item is replaced by its
        /// dictionary entry when there is one, otherwise kept. The dictionary object itself is
        /// added, so two items of the same type share one instance.
        /// </summary>
        private static void ApplyFileNameItem(IDictionary<Guid, INamingSchemeItem> nameSettings, FileNamingScheme newName, INamingSchemeItem item)
        {
            if (item is NamingGroupSchemeItem group)
            {
                var groupCloned = new NamingGroupSchemeItem();
                foreach (var gitem in group.Items)
                {
                    if (nameSettings.ContainsKey(gitem.TypeId) && gitem.TypeId!=FixedStringCharacterNamingItem.GetTypeId())
                    {
                        groupCloned.AddItem(nameSettings[gitem.TypeId]);
                    }
                    else
                    {
                        groupCloned.AddItem(gitem);
                    }
                }
                newName.Add(groupCloned);
                return;
            }
            if (nameSettings.ContainsKey(item.TypeId))
            {
                newName.Add(nameSettings[item.TypeId]);
                return;
            }
            newName.Add(item);
        }

        /// <summary>
        /// The scheme is built from the current LogOutputSettings scheme, keeping only
        /// non-directory items. The result always has at least one item. A scheme with only
        /// directories becomes ["img"], and a single empty group gets an "img" fixed string added
        /// inside it.
        /// </summary>
        public FileNamingScheme GetFileName(LogOutputSetting logOutputSettings)
        {
            FileNamingScheme fileNamingScheme = CreateNamingScheme();
            for (int i = 0; i < LogOutputSettings.FileNamingScheme.Count; i++)
            {
                var item = LogOutputSettings.FileNamingScheme.GetItem(i);
                if (!item.IsDirectory)
                {
                    fileNamingScheme.Add(item);
                }
            }
            // The one-empty-group case and the empty case cannot both hold, so at most one default
            // is added.
            if (fileNamingScheme.Count == 1 && fileNamingScheme.GetItem(0) is NamingGroupSchemeItem groupItem && groupItem.ItemCount == 0)
            {
                groupItem.AddItem(new FixedStringCharacterNamingItem("img", false));
            }
            if (fileNamingScheme.Count == 0)
            {
                fileNamingScheme.Add(new FixedStringCharacterNamingItem("img", false));
            }
            return fileNamingScheme;
        }

        /// <summary>
        /// Backing state for whether another name item may be added. The setter raises a change so
        /// that an add command or button can refresh.
        /// </summary>
        public bool CanAddNameItem
        {
            get
            {
                return canAddNameItem;
            }
            set
            {
                canAddNameItem = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanAddNameItem"));
            }
        }

        /// <summary>
        /// These expose the static type IDs as instance properties, so that bindings can compare
        /// item types against them.
        /// </summary>
        public Guid CounterItemId { get => CounterCharacterNamingItem.GetTypeId(); }
        public Guid DateItemId { get => DateTimeCharacterNamingItem.GetTypeId(); }
        public Guid MachineNameItemId { get => MachineNameNamingItem.GetTypeId(); }
        public Guid JobNameItemId { get => JobNameNamingItem.GetTypeId(); }
        public Guid FileNameItemId { get => FileNameNamingItem.GetTypeId(); }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// The setter is internal and raises no event. Swapping the settings object after
        /// construction leaves bindings and OutputKeys showing the old values.
        /// </summary>
        public LogOutputSetting LogOutputSettings { get; internal set; }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Removals are applied before additions, so an item present in both lists ends up
        /// selected. Only HasSelectedInput is raised, because the move-up and move-down state
        /// depends only on the output list.
        /// </summary>
        internal void InputKeysChanged(SelectionChangedEventArgs e)
        {
            foreach (StringKeyToInfo item in e.RemovedItems)
            {
                item.IsSelected = false;
            }
            foreach (StringKeyToInfo item in e.AddedItems)
            {
                item.IsSelected = true;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasSelectedInput"));
        }

        /// <summary>
        /// Applies the same removal-then-addition order as InputKeysChanged. It also refreshes
        /// CanMoveUp and CanMoveDown, since both depend on whether the first or last output key is
        /// selected.
        /// </summary>
        internal void OutputKeysChanged(SelectionChangedEventArgs e)
        {
            foreach (StringKeyToInfo item in e.RemovedItems)
            {
                item.IsSelected = false;
            }
            foreach (StringKeyToInfo item in e.AddedItems)
            {
                item.IsSelected = true;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasSelectedOutput"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanMoveDown"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanMoveUp"));
        }

        /// <summary>
        /// At least one input key must be selected, or First() throws InvalidOperationException.
        /// Selected keys are appended to the end of OutputKeys in input order, with their flags
        /// cleared.
        /// </summary>
        internal void ToOutputKeys()
        {
            var selectedItems = InputKeys.Where(item => item.IsSelected).ToList();
            int firstIndex = InputKeys.IndexOf(selectedItems.First());

            foreach (var item in selectedItems)
            {
                OutputKeys.Add(item);
                item.IsSelected = false;

                InputKeys.Remove(item);
            }

            foreach (var item in InputKeys)
                item.IsSelected = false;

            // Reselects the key that moved into the first vacated slot. Take inputs A B C D E with
            // B and D moved: firstIndex is 1, the remaining keys are A C E, and C is selected. If
            // D and E are moved instead, firstIndex 3 equals the new count of 3, so nothing is
            // selected.
            firstIndex = Math.Max(
                    Math.Min(firstIndex, InputKeys.Count)
                , 0);

            if (firstIndex >= 0 && firstIndex < InputKeys.Count)
                InputKeys[firstIndex].IsSelected = true;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasSelectedInput"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasSelectedOutput"));
        }

        /// <summary>
        /// This is the mirror of ToOutputKeys and needs at least one selected output key. Moved
        /// keys are appended to InputKeys and the same slot is reselected in OutputKeys. CanMoveUp
        /// and CanMoveDown are not raised here.
        /// </summary>
        internal void ToInputKeys()
        {
            var selectedItems = OutputKeys.Where(item => item.IsSelected).ToList();
            int firstIndex = OutputKeys.IndexOf(selectedItems.First());

            foreach (var item in selectedItems)
            {
                InputKeys.Add(item);
                item.IsSelected = false;

                OutputKeys.Remove(item);
            }

            foreach (var item in OutputKeys)
                item.IsSelected = false;

            firstIndex = Math.Max(
                    Math.Min(firstIndex, OutputKeys.Count)
                , 0);

            if (firstIndex >= 0 && firstIndex < OutputKeys.Count)
                OutputKeys[firstIndex].IsSelected = true;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasSelectedInput"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasSelectedOutput"));
        }

        /// <summary>
        /// Indices are handled in ascending order, so a block of selected keys moves up as a unit.
        /// For A B C D with B and C selected, index 1 gives B A C D and index 2 gives B C A D.
        /// CanMoveUp must be true first, or index 0 would swap with -1.
        /// </summary>
        internal void MoveUpKeys()
        {
            var indexs = GetSelected();
            foreach (int index in indexs)
            {
                StringKeyToInfo tempText = OutputKeys[index];
                OutputKeys[index] = OutputKeys[index - 1];
                OutputKeys[index - 1] = tempText;
                OutputKeys[index - 1].IsSelected = true;
                OutputKeys[index].IsSelected = false;
            }
        }
        /// <summary>
        /// Returns the indices of the selected output keys in ascending order. Both move methods
        /// rely on that order.
        /// </summary>
        private List<int> GetSelected()
        {
            var indexs = new List<int>();
            for (int i = 0; i < OutputKeys.Count; i++)
            {
                if (OutputKeys[i].IsSelected)
                {
                    indexs.Add(i);
                }
            }
            return indexs;
        }
        /// <summary>
        /// Indices are handled from the last to the first, so a selected block moves down together
        /// without one step undoing the one before. CanMoveDown must hold, or the last index would
        /// swap past the end.
        /// </summary>
        internal void MoveDownKeys()
        {
            var indexs = GetSelected();
            for (int i = indexs.Count - 1; i >= 0; i--)
            {
                int index = indexs[i];
                StringKeyToInfo tempText = OutputKeys[index];
                OutputKeys[index] = OutputKeys[index + 1];
                OutputKeys[index + 1] = tempText;
                OutputKeys[index + 1].IsSelected = true;
                OutputKeys[index].IsSelected = false;
            }
        }

        /// <summary>
        /// Tries the Code Pack folder picker first, starting from the current LogPath. Confirming
        /// stores the folder, refreshes SaveFolderList and returns true, while cancelling returns
        /// false with no refresh. If the picker throws PlatformNotSupportedException, the Windows
        /// Forms folder browser is used instead. That path returns false even when a folder was
        /// chosen, but still stores the folder and refreshes the list.
        /// </summary>
        internal bool BrowseFolder(IndexOutputSettingsWindow owner)
        {
            try
            {
                CommonOpenFileDialog dialog = new CommonOpenFileDialog()
                {
                    IsFolderPicker = true,
                    InitialDirectory = LogOutputSettings.LogPath ?? string.Empty,
                    DefaultFileName = LogOutputSettings.LogPath ?? string.Empty
                };
                if (dialog.ShowDialog(owner) == CommonFileDialogResult.Ok)
                {
                    CustomLogFolder = dialog.FileName;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SaveFolderList"));
                    return true;
                }
                return false;
            }
            catch (PlatformNotSupportedException)
            {
                using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    dialog.SelectedPath = LogOutputSettings.LogPath ?? string.Empty;
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        CustomLogFolder = dialog.SelectedPath;
                }
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SaveFolderList"));
            return false;
        }
        #endregion
    }
}
