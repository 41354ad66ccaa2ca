using DocumentCapture.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DocumentCapture
{
    /// <summary>
    /// The separation step of the save settings (JobSeparationSettingWindow): which separator
    /// splits the scan into documents, its own settings, whether each document gets a folder and
    /// how that folder is named.
    /// </summary>
    public class JobSeparationSettingsViewModel : INotifyPropertyChanged
    {
        private GuidInfo separatorType = new GuidInfo(Guid.Empty, string.Empty);
        private FileNamingScheme folderNamingScheme = new FileNamingScheme();
        private bool canAddNameItem = true;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each separator type gets a filter setting in the job's separation settings (an
        /// existing one is reused) and, where it has a panel, a view model over it.
        /// </summary>
        public JobSeparationSettingsViewModel(JobSeparationSetting jobSeparationSettings,
            IEnumerable<INamingSchemeItem> folderName,
            Dictionary<Guid, INamingSchemeItem> nameItemSettings,
            DeviceInfo device)
        {
            this.JobSeparationSettings = jobSeparationSettings ?? new JobSeparationSetting();
            this.NameItemSettings = nameItemSettings ?? new Dictionary<Guid, INamingSchemeItem>();
            this.Device = device;

            var barcode = GetOrAddFilter<BarcodeFilterSetting>();
            barcode.BarcodeSettings = barcode.BarcodeSettings ?? new BarcodeSetting();
            this.BarcodeSettingsViewModel = new BarcodeSettingsViewModel(barcode.BarcodeSettings);
            var ocr = GetOrAddFilter<OcrFilterSetting>();
            ocr.OcrSettings = ocr.OcrSettings ?? new OcrSetting();
            this.OcrSettingsViewModel = new OcrSettingsViewModel(ocr.OcrSettings);
            var form = GetOrAddFilter<FormFilterSetting>();
            form.FormSettings = form.FormSettings ?? new FormSetting();
            this.FormSettingsViewModel = new FormRecognitionSettingsViewModel(form.FormSettings);
            this.BlankPageSettingsViewModel = new BlankPageSettingsViewModel(GetOrAddFilter<BlankPageFilterSetting>());
            this.FixedPageSettingsViewModel = new FixedPageSeparatorSettingsViewModel(GetOrAddFilter<FixedPageFilterSetting>());
            this.FileSizeSeparationSettingsViewModel = new FileSizeSeparationSettingsViewModel(GetOrAddFilter<SizeFilterSetting>());
            GetOrAddFilter<PatchCodeFilterSetting>();

            foreach (var item in folderName ?? Enumerable.Empty<INamingSchemeItem>())
            {
                this.folderNamingScheme.Add(item);
            }
            this.folderNamingScheme.NameItemSettings = this.NameItemSettings;

            if (this.JobSeparationSettings.UseJobSeparation && this.JobSeparationSettings.CurrentFilter != null)
            {
                this.separatorType = new GuidInfo(this.JobSeparationSettings.CurrentFilter.TypeId, string.Empty);
            }
            this.AdditionalSeparatorType = new ItemInfo(
                new GuidInfo(this.JobSeparationSettings.Child?.CurrentFilter?.TypeId ?? Guid.Empty, string.Empty),
                string.Empty, string.Empty, string.Empty, string.Empty);
        }

        private T GetOrAddFilter<T>() where T : IImageFilterSetting, new()
        {
            var filter = new T();
            var stored = this.JobSeparationSettings.GetItem(filter.TypeId);
            if (stored is T existing)
            {
                return existing;
            }
            this.JobSeparationSettings.AddFilter(filter);
            return filter;
        }

        public JobSeparationSetting JobSeparationSettings { get; private set; }

        public Dictionary<Guid, INamingSchemeItem> NameItemSettings { get; private set; }

        public DeviceInfo Device { get; private set; }

        public IUserInteractionService UIService { get; set; }

        public bool IsJobSettingsMode { get; set; }

        public bool HasBacksidePage { get; set; }

        public bool HasPageIndex { get; set; }

        /// <summary>
        /// False for the second-level separation opened from the first one's window.
        /// </summary>
        public bool IsPrimaryJobSeparation { get; set; } = true;

        public BarcodeSettingsViewModel BarcodeSettingsViewModel { get; private set; }

        public OcrSettingsViewModel OcrSettingsViewModel { get; private set; }

        public FormRecognitionSettingsViewModel FormSettingsViewModel { get; private set; }

        public BlankPageSettingsViewModel BlankPageSettingsViewModel { get; private set; }

        public FixedPageSeparatorSettingsViewModel FixedPageSettingsViewModel { get; private set; }

        public FileSizeSeparationSettingsViewModel FileSizeSeparationSettingsViewModel { get; private set; }

        /// <summary>
        /// The separator of the second-level separation (the stored child's, none if unset).
        /// </summary>
        public ItemInfo AdditionalSeparatorType { get; set; }

        /// <summary>
        /// The separator in use; Guid.Empty turns separation off. Selecting one moves its filter
        /// to the front of the settings, where the separation reads it.
        /// </summary>
        public GuidInfo SeparatorType
        {
            get { return this.separatorType; }
            set
            {
                this.separatorType = value ?? new GuidInfo(Guid.Empty, string.Empty);
                this.JobSeparationSettings.UseJobSeparation = this.separatorType.Value != Guid.Empty;
                if (this.JobSeparationSettings.UseJobSeparation)
                {
                    this.JobSeparationSettings.SelectFilter(this.separatorType.Value);
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SeparatorType)));
            }
        }

        /// <summary>
        /// Whether each separated document is saved into a folder of its own.
        /// </summary>
        public bool CreateFolder
        {
            get { return this.JobSeparationSettings.Action == SeparatorAction.CreateFolder; }
            set
            {
                this.JobSeparationSettings.Action = value ? SeparatorAction.CreateFolder : SeparatorAction.Default;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CreateFolder)));
            }
        }

        public bool CanAddNameItem
        {
            get { return this.canAddNameItem; }
            set
            {
                this.canAddNameItem = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanAddNameItem)));
            }
        }

        /// <summary>
        /// The folder name as a naming scheme (its items are folder parts).
        /// </summary>
        public FileNamingScheme FolderNamingScheme
        {
            get { return this.folderNamingScheme; }
            set
            {
                this.folderNamingScheme = value ?? new FileNamingScheme();
                this.folderNamingScheme.NameItemSettings = this.NameItemSettings;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FolderName"));
            }
        }

        public IEnumerable<INamingSchemeItem> FolderNameItems
        {
            get { return this.folderNamingScheme.Items; }
        }

        /// <summary>
        /// The items a folder name may hold, in the order of the folder-name menu.
        /// </summary>
        public IEnumerable<Guid> AvailableNameTypes
        {
            get
            {
                return new Guid[]
                {
                    JobNameNamingItem.GetTypeId(),
                    MachineNameNamingItem.GetTypeId(),
                    UserNameNamingItem.GetTypeId(),
                    BarcodeCharacterNamingItem.GetTypeId(),
                    OcrCharacterNamingItem.GetTypeId(),
                    FormCharacterNamingItem.GetTypeId(),
                    DateTimeCharacterNamingItem.GetTypeId(),
                    CounterCharacterNamingItem.GetTypeId(),
                };
            }
        }

        /// <summary>
        /// Takes the date and counter settings of the name-item window into the folder name.
        /// </summary>
        public void ApplyFolderNameSettings(IDictionary<Guid, INamingSchemeItem> nameSettings)
        {
            foreach (var pair in nameSettings)
            {
                this.NameItemSettings[pair.Key] = pair.Value;
            }
            NameItemHelper.SetFolderNameSettings(this.folderNamingScheme, this.NameItemSettings);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FolderName"));
        }

        /// <summary>
        /// Appends the second-level separation's folder items after this level's first (its own
        /// folder name), replacing what a previous second level had added.
        /// </summary>
        public void UpdateFolderNameItems(IEnumerable<INamingSchemeItem> items)
        {
            var scheme = new FileNamingScheme();
            var first = this.folderNamingScheme.Items.FirstOrDefault();
            if (first != null)
            {
                scheme.Add(first);
            }
            foreach (var item in items)
            {
                scheme.Add(item);
            }
            this.FolderNamingScheme = scheme;
        }
    }
}
