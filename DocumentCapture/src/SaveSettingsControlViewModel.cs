using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace DocumentCapture
{
    /// <summary>
    /// The save step of a job (SaveSettingsControl): file format, folder, file name and
    /// separation, all kept in one SaveSetting, which the job settings window puts into the
    /// job's scan profile (a second one for the second stream of a multistream scan).
    /// </summary>
    public class SaveSettingsControlViewModel : INotifyPropertyChanged
    {
        private SaveSetting saveSettings = new SaveSetting();
        private SaveSetting saveSettings2;
        private EnumInfoEx selectedFormat;
        private ItemInfo separatorInfo;
        private bool canAddNameItem = true;
        private bool hasBacksidePage;

        public event PropertyChangedEventHandler PropertyChanged;

        public SaveSettingsControlViewModel(DeviceInfo device)
        {
            this.Device = device;
            InitializeSaveFormats();
            InitializeSeparators();
            UpdateSelections();
        }

        public DeviceInfo Device { get; private set; }

        public bool IsJobSettingsMode { get; set; }

        public bool HasPageIndex { get; set; }

        public string JobName { get; set; }

        /// <summary>
        /// The sample pages the name-item window read, kept for the naming items' areas.
        /// </summary>
        public IImageDatabase Database { get; set; }

        /// <summary>
        /// True when the scan has back sides, so the front/back item can be part of the name.
        /// </summary>
        public bool HasBacksidePage
        {
            get { return this.hasBacksidePage; }
            set
            {
                this.hasBacksidePage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasBacksidePage)));
            }
        }

        public SaveSetting SaveSettings
        {
            get { return this.saveSettings; }
            set
            {
                this.saveSettings = value ?? new SaveSetting();
                if (this.saveSettings.FileNamingScheme == null)
                {
                    this.saveSettings.FileNamingScheme = new FileNamingScheme();
                }
                if (this.saveSettings.JobSeparationSettings == null)
                {
                    this.saveSettings.JobSeparationSettings = new JobSeparationSetting();
                }
                UpdateSelections();
                RaiseSaveSettingsChanged();
            }
        }

        /// <summary>
        /// The save setting of the second stream; null when the scan is not multistream.
        /// </summary>
        public SaveSetting SaveSettings2
        {
            get { return this.saveSettings2; }
            set
            {
                this.saveSettings2 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SaveSettings2)));
            }
        }

        public ReadOnlyCollection<EnumInfoEx> AvailableSaveFormats { get; private set; }

        public EnumInfoEx SelectedFormat
        {
            get { return this.selectedFormat; }
            set
            {
                this.selectedFormat = value;
                if (value != null)
                {
                    this.saveSettings.Format = (SaveFormat)value.Value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedFormat)));
                RaiseSaveSettingsChanged();
            }
        }

        /// <summary>
        /// What saving does with a file name that is taken: ask, add a counter, overwrite or skip.
        /// </summary>
        public IReadOnlyList<EnumInfo> AvailableFileNameCreationModes { get; } = new List<EnumInfo>
        {
            new EnumInfo((int)DocumentCaptureCore.FileNameCreationMode.ShowConfirmDialog, Properties.Resources.FileNameCreationMode_Ask),
            new EnumInfo((int)DocumentCaptureCore.FileNameCreationMode.Counter, Properties.Resources.FileNameCreationMode_Counter),
            new EnumInfo((int)DocumentCaptureCore.FileNameCreationMode.Overwrite, Properties.Resources.FileNameCreationMode_Overwrite),
            new EnumInfo((int)DocumentCaptureCore.FileNameCreationMode.DontSave, Properties.Resources.FileNameCreationMode_DontSave),
        };

        public EnumInfo SelectedFileNameCreationMode
        {
            get { return EnumInfo.Find(AvailableFileNameCreationModes, (int)this.saveSettings.FileNameCreationMode); }
        }

        public ReadOnlyCollection<ItemInfo> AvailableSeparatorInfo { get; private set; }

        /// <summary>
        /// The separator chosen in the combo; the separation window then stores it in the
        /// separation settings.
        /// </summary>
        public ItemInfo SeparatorInfo
        {
            get { return this.separatorInfo; }
            set
            {
                this.separatorInfo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SeparatorInfo)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SeparatorType)));
            }
        }

        public GuidInfo SeparatorType
        {
            get { return this.separatorInfo?.Type ?? new GuidInfo(Guid.Empty, string.Empty); }
        }

        public string TargetFolder
        {
            get { return this.saveSettings.GetSaveFolder(); }
            set
            {
                this.saveSettings.TargetFolderIndex = TargetFolderIndex.Custom;
                this.saveSettings.TargetFolder = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TargetFolder)));
                RaiseSaveSettingsChanged();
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
        /// The naming scheme of the saved files: folder parts first, then the file name.
        /// </summary>
        public FileNamingScheme FileNameSetting
        {
            get { return this.saveSettings.FileNamingScheme; }
        }

        /// <summary>
        /// Replaces the naming scheme with one the file-name box built.
        /// </summary>
        public FileNamingScheme NamingScheme
        {
            get { return this.saveSettings.FileNamingScheme; }
            set
            {
                this.saveSettings.FileNamingScheme = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FileName)));
            }
        }

        /// <summary>
        /// The folder parts of the naming scheme (one per separation level that makes folders).
        /// </summary>
        public IReadOnlyList<INamingSchemeItem> FolderName
        {
            get { return this.saveSettings.FileNamingScheme.Items.Where(item => item.IsDirectory).ToList(); }
        }

        /// <summary>
        /// The file name as the scheme shows it, with the format's extension.
        /// </summary>
        public string FileName
        {
            get { return this.saveSettings.FileNamingScheme.ToString() + SaveSetting.GetFileExtension(this.saveSettings.Format); }
        }

        /// <summary>
        /// The items a file name may hold; front/back only when the scan has back sides.
        /// </summary>
        public IEnumerable<Guid> AvailableNameTypes
        {
            get
            {
                var types = new List<Guid>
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
                if (this.HasBacksidePage)
                {
                    types.Add(FrontBackCharacterNamingItem.GetTypeId());
                }
                return types;
            }
        }

        /// <summary>
        /// A new, empty scheme that keeps the item settings of the current one.
        /// </summary>
        public FileNamingScheme CreateNamingScheme()
        {
            return new FileNamingScheme() { NameItemSettings = this.saveSettings.FileNamingScheme.NameItemSettings };
        }

        /// <summary>
        /// Takes the item settings of the name-item window into the file name.
        /// </summary>
        public void ApplyFileNameSettings(IDictionary<Guid, INamingSchemeItem> nameSettings)
        {
            NameItemHelper.SetFileNameSettings(this.saveSettings.FileNamingScheme, nameSettings);
            RaiseSaveSettingsChanged();
        }

        /// <summary>
        /// Puts the separation window's folder parts before the file-name parts of the scheme,
        /// with their item settings.
        /// </summary>
        public void UpdateFolderName(IEnumerable<INamingSchemeItem> folderItems, Dictionary<Guid, INamingSchemeItem> nameItemSettings)
        {
            var current = this.saveSettings.FileNamingScheme;
            var scheme = new FileNamingScheme() { NameItemSettings = current.NameItemSettings };
            foreach (var item in folderItems)
            {
                scheme.Add(item);
            }
            foreach (var item in current.Items.Where(item => !item.IsDirectory))
            {
                scheme.Add(item);
            }
            NameItemHelper.SetFolderNameSettings(scheme, nameItemSettings);
            this.saveSettings.FileNamingScheme = scheme;
            RaiseSaveSettingsChanged();
        }

        public void UpdateSeparatorType(GuidInfo separatorType)
        {
            this.SeparatorInfo = this.AvailableSeparatorInfo.FirstOrDefault(info => info.Type.Value == separatorType?.Value)
                ?? this.AvailableSeparatorInfo.First();
        }

        /// <summary>
        /// Sets the control up for the second stream's settings, with that device's formats.
        /// </summary>
        public void InitSave2Control(DeviceInfo device)
        {
            this.Device = device;
            InitializeSaveFormats();
            UpdateSelections();
        }

        /// <summary>
        /// A duplicated job gets copies of the save settings, so that it does not share their
        /// sample images (naming areas, forms) with the job it came from.
        /// </summary>
        public void DuplicateImageData()
        {
            this.SaveSettings = new SaveSetting(this.saveSettings);
            if (this.saveSettings2 != null)
            {
                this.SaveSettings2 = new SaveSetting(this.saveSettings2);
            }
        }

        /// <summary>
        /// Writes the format chosen in the combo into the settings and tells the job window, so
        /// the job is saved with what the step shows even when no change was raised.
        /// </summary>
        public void ForceSaveSettings()
        {
            if (this.selectedFormat != null)
            {
                this.saveSettings.Format = (SaveFormat)this.selectedFormat.Value;
            }
            RaiseSaveSettingsChanged();
        }

        private void RaiseSaveSettingsChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SaveSettings)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FileName)));
        }

        private void InitializeSaveFormats()
        {
            var formats = ProjectUtility.GetAvailableSaveFormats(this.Device?.ModelId ?? 0);
            this.AvailableSaveFormats = new ReadOnlyCollection<EnumInfoEx>(formats.Select(format =>
                new EnumInfoEx((int)format, PropertyFormatter.GetString(format), string.Empty,
                    GetFormatIcon(format), GetFormatIcon(format))).ToList());
        }

        private static string GetFormatIcon(SaveFormat format)
        {
            switch (format)
            {
                case SaveFormat.JPEG: return "Resources/JPEG.png";
                case SaveFormat.BMP: return "Resources/BMP.png";
                case SaveFormat.PDF: return "Resources/PDF.png";
                case SaveFormat.TIFF: return "Resources/TIFF.png";
                case SaveFormat.MultiTiff: return "Resources/MultiTIFF.png";
                case SaveFormat.PNG: return "Resources/PNG.png";
                case SaveFormat.DOCX: return "Resources/DOCX.png";
                case SaveFormat.XLSX: return "Resources/XLSX.png";
                case SaveFormat.PPTX: return "Resources/PPTX.png";
                case SaveFormat.JPEG2000: return "Resources/i_file_j2k_32.png";
                default: return "Resources/Empty.png";
            }
        }

        /// <summary>
        /// The separators of the combo; the first (no separation) saves one set of files.
        /// </summary>
        private void InitializeSeparators()
        {
            this.AvailableSeparatorInfo = new ReadOnlyCollection<ItemInfo>(new List<ItemInfo>
            {
                Separator(Guid.Empty, Properties.Resources.String_Off, "i_job_file"),
                Separator(FixedPageFilterSetting.GetTypeId(), Properties.Resources.SeparatorType_FixedPage, "i_job_file_fixpage"),
                Separator(BlankPageFilterSetting.GetTypeId(), Properties.Resources.SeparatorType_BlankPage, "i_job_file_blankpage"),
                Separator(BarcodeFilterSetting.GetTypeId(), Properties.Resources.SeparatorType_BarcodePage, "i_job_file_barcode"),
                Separator(OcrFilterSetting.GetTypeId(), Properties.Resources.SeparatorType_OcrPage, "i_job_file_ocr"),
                Separator(FormFilterSetting.GetTypeId(), Properties.Resources.SeparatorType_FormPage, "i_job_file_form"),
                Separator(PatchCodeFilterSetting.GetTypeId(), Properties.Resources.SeparatorType_PatchCode, "i_job_file_patchcode"),
                Separator(SizeFilterSetting.GetTypeId(), Properties.Resources.SeparatorType_FileSize, "i_job_file_size"),
            });
        }

        private static ItemInfo Separator(Guid typeId, string name, string icon)
        {
            return new ItemInfo(new GuidInfo(typeId, name), name, "Resources/" + icon + ".png", "Resources/i_job_folder.png", "Resources/i_job_page.png");
        }

        /// <summary>
        /// Selects the stored format and separator in the combos.
        /// </summary>
        private void UpdateSelections()
        {
            this.selectedFormat = EnumInfoEx.Find(this.AvailableSaveFormats, (int)this.saveSettings.Format);
            var separation = this.saveSettings.JobSeparationSettings;
            var typeId = separation != null && separation.UseJobSeparation && separation.CurrentFilter != null
                ? separation.CurrentFilter.TypeId
                : Guid.Empty;
            this.separatorInfo = this.AvailableSeparatorInfo.FirstOrDefault(info => info.Type.Value == typeId)
                ?? this.AvailableSeparatorInfo.First();
        }
    }
}
