/*
 * Binds a scan-settings screen to one ScanSetting and keeps it in step with the driver data string
 * held in ScanSetting.CustomDSData. Assigning DeviceInfo builds the lists of allowed document
 * sources, paper sizes, image types, resolutions and orientations from the device capability, and
 * it loads the device's stored profiles. Selecting a profile or syncing driver data runs
 * ShowSettings, which replaces ScanSetting, rebuilds the lists and snaps each value to a listed
 * entry. Most property setters write to ScanSetting, then parse CustomDSData into an IScanProfile,
 * copy the same value into it, serialize it back and raise PropertyChanged. ShowDetailSettings and
 * CreateCustomDSData round-trip the driver data through a temporary file, and the profile methods
 * add, overwrite, delete and persist entries of Profiles.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using DocumentCapture.Utility;
using System.IO;
using DocumentCapture.Scanner;
using DocumentCapture.Properties;
using Forms = System.Windows.Forms;

namespace DocumentCapture
{
    public class ScanSettingsControlViewModel : INotifyPropertyChanged
    {
        bool IsSimpleScan;
        /// <summary>
        /// The DeviceInfo assignment runs ApplyCapability against the default ScanSetting from the
        /// property initializer, and it loads Profiles. SelectedProfileId must therefore be set
        /// after it, because the setter searches that list. If the stored simple-scan id does not
        /// parse as a Guid, no profile is selected here and the settings keep their defaults.
        /// </summary>
        public ScanSettingsControlViewModel(DeviceInfo device, bool isSimpleScan = false)
        {
            IsSimpleScan = isSimpleScan;
            DeviceInfo = device;
            if (isSimpleScan)
            {
                Guid profileId = Guid.Empty;
                if (Guid.TryParse(device.DeviceStting.SelectedSimpleScanProfileId, out profileId))
                {
                    // If the parsed id matches no profile, the setter selects index 0 instead.
                    // This replaces ScanSetting with the settings of that profile through
                    // ShowSettings.
                    SelectedProfileId = profileId;
                }
            }
        }

        /// <summary>
        /// Only the app-side bounds change. The exposed MinResolution and MaxResolution still clamp
        /// against the device capability, so the notifications name those derived properties. The
        /// current Resolution value is not re-clamped here.
        /// </summary>
        public void SetMinMaxResolution(int min, int max)
        {
            AppMaxResolution = max;
            AppMinResolution = min;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MinResolution)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MaxResolution)));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsJobSettingsMode { get; set; }

        public ScanSetting ScanSetting { get; set; } = new ScanSetting();

        /// <summary>
        /// Gives the display order of AvailablePaperSize, because InitializeDocumentSize sorts by
        /// each size's index in this list. A size that is not listed gets IndexOf -1 and sorts
        /// ahead of every listed size.
        /// </summary>
        private readonly List<PaperSize> paperSizeOrder =
            new List<PaperSize>
            {
                        DocumentCapture.PaperSize.A3, DocumentCapture.PaperSize.A4, DocumentCapture.PaperSize.A5, DocumentCapture.PaperSize.B4, DocumentCapture.PaperSize.B5, DocumentCapture.PaperSize.Folio, DocumentCapture.PaperSize.Legal,
                        DocumentCapture.PaperSize.B6,DocumentCapture.PaperSize.A6,DocumentCapture.PaperSize.P417,DocumentCapture.PaperSize.Letter,DocumentCapture.PaperSize.P295,DocumentCapture.PaperSize.P240,DocumentCapture.PaperSize.P197,
                        DocumentCapture.PaperSize.Executive,DocumentCapture.PaperSize.UserDefined,DocumentCapture.PaperSize.LetterRotate,DocumentCapture.PaperSize.AutoDetect
            };
        private bool isProfileVisible = true;
        /// <summary>
        /// This list is replaced, not mutated, whenever DeviceInfo is set. profileIndex points into
        /// it, and every reader bound-checks that index.
        /// </summary>
        private ObservableCollection<ScanSetting> profiles = new ObservableCollection<ScanSetting>();
        /// <summary>
        /// These are app-side dpi bounds, changed only by SetMinMaxResolution and combined with the
        /// device limits in the two properties below.
        /// </summary>
        private int AppMaxResolution = 1200;
        private int AppMinResolution = 50;
        /// <summary>
        /// Starts true and is overwritten by SetCurrentSettings. CreateCustomDSData reads it to
        /// decide whether the UI values are pushed into the driver data of IsMivolixScan2 drivers.
        /// </summary>
        private bool IsInitialSetting = true;

        public int MaxResolution
        {
            get
            {
                // Returns the smaller of the app and device maxima, for example app 1200 and
                // device 600 give 600. With no device or no capability, the app value is used
                // alone.
                return Math.Min(AppMaxResolution, this.DeviceInfo?.Capability?.MaxResolution ?? AppMaxResolution);
            }
        }

        public int MinResolution
        {
            get
            {
                // Returns the larger of the app and device minima, for example app 50 and device
                // 75 give 75. With no device or capability, the app value is used.
                return Math.Max(AppMinResolution, this.DeviceInfo?.Capability?.MinResolution ?? AppMinResolution);
            }
        }
        public bool ShowScanPreview
        {
            // Reads through to the current ScanSetting object. Because ShowSettings swaps that
            // object, bindings pick up new values only from the notifications it raises.
            get { return ScanSetting.ShowScanPreview; }
            set
            {
                this.ScanSetting.ShowScanPreview = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowScanPreview)));
            }
        }

        /// <summary>
        /// Preview is offered only for settings that are not multi-stream. The setter stores
        /// nothing and only raises the notification so the getter is read again; ShowDetailSettings
        /// assigns it for that reason.
        /// </summary>
        public bool CanShowPreview
        {
            get
            {
                return !ScanSetting.IsMultiStream;
            }
            set
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanShowPreview)));
            }
        }

        public bool ShowConfirmation
        {
            get { return ScanSetting.ShowConfirmation; }
            set
            {
                this.ScanSetting.ShowConfirmation = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowConfirmation)));
            }
        }

        public bool IsProfileVisible
        {
            get { return this.isProfileVisible; }
            set
            {
                this.isProfileVisible = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsProfileVisible)));
            }
        }

        public bool SupportCustomUI
        {
            // Returns false when the capability is null, but deviceInfo itself must already be
            // set.
            get { return deviceInfo.Capability?.SupportCustomUI ?? false; }
        }

        public EnumInfo PaperSize
        {
            // Maps the stored enum to the matching entry of the current size list, so a size
            // missing from that list has no matching entry.
            get { return EnumInfo.Find(AvailablePaperSize, (int)this.ScanSetting.PaperSize); }
            set
            {
                // The rest runs only on a real change. This also stops UpdateDocumentSize, which
                // assigns this property, from repeating the work when the size is already
                // selected.
                if (this.ScanSetting.PaperSize != (PaperSize)value.Value)
                {
                    // True only when leaving UserDefined for a standard size. For example
                    // UserDefined to A4 gives true, and A4 to UserDefined gives false.
                    var isCustom = this.ScanSetting.PaperSize == DocumentCapture.PaperSize.UserDefined
                        && (PaperSize)value.Value != DocumentCapture.PaperSize.UserDefined;

                    this.ScanSetting.PaperSize = (PaperSize)value.Value;
                    // The orientation is recomputed by the capability from the current source and
                    // the new size, so a size change can change ScanSetting.Orientation.
                    this.ScanSetting.Orientation = deviceInfo.Capability.GetOrientation(this.ScanSetting.DocumentSource, this.ScanSetting.PaperSize);

                    var mivolixScanSetting = LoadMivolixScanSetting();
                    // Choosing UserDefined leaves the paper size stored in the driver data
                    // unchanged. Any other size is written into it and serialized back.
                    if (mivolixScanSetting != null && this.ScanSetting.PaperSize != DocumentCapture.PaperSize.UserDefined)
                    {
                        mivolixScanSetting.PaperSize = this.ScanSetting.PaperSize;
                        UpdateCustomData(mivolixScanSetting);
                    }

                    // LetterRotate can disable skew correction on drivers below major version 5,
                    // so the skew state is re-evaluated after each size change, followed by the
                    // passport constraint.
                    UpdateSkewCorrectionState();
                    ApplyDetailSettingConstraint();

                    if(isCustom)
                    {
                        // The size list is rebuilt after leaving UserDefined. The driver data no
                        // longer holds UserDefined, so that entry drops out of the list. The
                        // follow-up assignment to PaperSize is then a no-op because the size
                        // already matches.
                        UpdateDocumentSize(this.ScanSetting, false);
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PaperSize)));
                }
            }
        }

        /// <summary>
        /// Puts the live ScanSetting object itself into the matching slot. Setting Uid afterwards
        /// therefore also changes ScanSetting.Uid, since both names refer to one object. With no
        /// match, the list is left as it is.
        /// </summary>
        private void UpdateCurrentProfile(Guid profileId)
        {
            for (int i = 0; i < Profiles.Count; i++)
            {
                if (Profiles[i].Uid == profileId)
                {
                    Profiles[i] = this.ScanSetting;
                    Profiles[i].Uid = profileId;
                    break;
                }
            }
        }

        public void SaveProfilesToFile()
        {
            // The live setting is folded into the selected entry first, so edits not yet saved
            // under a name are written with the whole list.
            UpdateCurrentProfile(SelectedProfileId);
            ScanProfilesManager.Save(Profiles.ToList(), this.DeviceInfo);
        }

        /// <summary>
        /// Typed as object but holds the Visibility that ApplyCapability computes. No change
        /// notification is raised for it.
        /// </summary>
        public object BlankPageSkipVisibility
        {
            get;
            private set;
        }

        public int Resolution
        {
            get
            {
                // A Custom index returns the stored dpi. A preset returns its fixed value even if
                // the stored Resolution differs, for example Middle gives 300.
                if (this.ScanSetting.ResolutionIndex == DocumentCapture.ResolutionIndex.Custom)
                {
                    return this.ScanSetting.Resolution;
                }
                return (int)GetResolution(this.ScanSetting.ResolutionIndex);
            }
            set
            {
                if (this.ScanSetting.Resolution != value)
                {
                    this.ScanSetting.Resolution = value;
                    // The index is derived from the new value: 600 gives High, 300 gives Middle,
                    // 200 gives Low, and any other value, such as 400, gives Custom. No range
                    // check happens here; ShowSettings clamps custom values to the device range.
                    this.ScanSetting.ResolutionIndex = GetResolutionIndex(value);
                    var mivolixScanSetting = LoadMivolixScanSetting();
                    if (mivolixScanSetting != null)
                    {
                        mivolixScanSetting.Resolution = this.ScanSetting.Resolution;
                        UpdateCustomData(mivolixScanSetting);
                    }
                    // Both notifications are raised because either displayed value can change with
                    // one assignment.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Resolution)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ResolutionIndex)));
                }
            }
        }

        public EnumInfo ResolutionIndex
        {
            get { return EnumInfo.Find(AvailableResolution, (int)this.ScanSetting.ResolutionIndex); }
            set
            {
                if (this.ScanSetting.ResolutionIndex != (ResolutionIndex)value.Value)
                {
                    // Choosing Custom keeps the previous dpi as the custom value. A preset
                    // overwrites the dpi with its own value, for example High writes 600.
                    this.ScanSetting.ResolutionIndex = (ResolutionIndex)value.Value;
                    if (this.ScanSetting.ResolutionIndex != DocumentCapture.ResolutionIndex.Custom)
                    {
                        this.ScanSetting.Resolution = (int)GetResolution(this.ScanSetting.ResolutionIndex);
                    }
                    var mivolixScanSetting = LoadMivolixScanSetting();
                    if (mivolixScanSetting != null)
                    {
                        mivolixScanSetting.Resolution = this.ScanSetting.Resolution;
                        UpdateCustomData(mivolixScanSetting);
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ResolutionIndex)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Resolution)));

                }
            }
        }


        public EnumInfo DocumentSource
        {
            get { return EnumInfo.Find(AvailableDocumentSource, (int)this.ScanSetting.DocumentSource); }
            set
            {
                // The steps after the driver-data update depend on the new source, in this order:
                // size list, skew state, passport constraint, orientation list.
                if (this.ScanSetting.DocumentSource != (DocumentSource)value.Value)
                {
                    this.ScanSetting.DocumentSource = (DocumentSource)value.Value;
                    var mivolixScanSetting = LoadMivolixScanSetting();
                    if (mivolixScanSetting != null)
                    {
                        var reset = false;
                        // Reads the source stored in the driver data before it is overwritten. A
                        // reset happens only when moving from a carrier-sheet or stitching source
                        // to one outside those three, for example from ADF_Stiching to DuplexADF.
                        var setting = mivolixScanSetting.CreateSetting();
                        if (setting.DocumentSource == DocumentCapture.DocumentSource.ADF_Stiching
                            || setting.DocumentSource == DocumentCapture.DocumentSource.ADF_Single_Carrier_Sheet
                            || setting.DocumentSource == DocumentCapture.DocumentSource.ADF_Duplex_Carrier_Sheet)
                        {
                            if (!IsMivolixScanDocumentSource(this.ScanSetting.DocumentSource))
                            {
                                reset = true;
                            }
                        }

                        mivolixScanSetting.DocumentSource = this.ScanSetting.DocumentSource;
                        UpdateCustomData(mivolixScanSetting);

                        if (reset)
                        {
                            // The rebuilt list no longer has the extra entry that
                            // ApplyMivolixScanDocumentSource adds only while the driver data is on
                            // a carrier-sheet source. The current source is kept if it is still
                            // listed, else AutoSensing is chosen, else the first entry.
                            InitializeDocumentSource();
                            this.ScanSetting.DocumentSource = (DocumentSource)SelectItem(AvailableDocumentSource, (int)this.ScanSetting.DocumentSource, (int)DocumentCapture.DocumentSource.Auto);
                        }
                    }
                    // Flatbed, carrier-sheet and stitching sources force blank-page skip off, so
                    // this must follow the source change.
                    UpdateBlankPageState();
                    // resetCustomSize is true, so the new list omits UserDefined even if the
                    // driver data still holds it. The size is then kept if listed, else set to the
                    // default paper size, else to the first entry.
                    UpdateDocumentSize(this.ScanSetting, true);
                    UpdateSkewCorrectionState();
                    ApplyDetailSettingConstraint();
                    // The orientation list depends on the source. The current orientation is kept
                    // if it is listed, else Portrait is used, else the first entry.
                    InitializeOrinentation(this.ScanSetting);
                    this.ScanSetting.InputOrientation = (ScanOrientation)SelectItem(AvailableOrientation, (int)this.ScanSetting.InputOrientation, (int)DocumentCapture.ScanOrientation.Portrait);
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DocumentSource)));
                }
            }
        }

        /// <summary>
        /// Written by UpdateSkewCorrectionState, which raises its notification; a direct assignment
        /// raises none.
        /// </summary>
        public bool CorrectDocumentSkewEnabled { get; set; }

        public bool BlankPageSkipEnabled { get; set; }

        /// <summary>
        /// Mirrors the deskew mode that the driver data uses or that the device supports. The
        /// CorrectDocumentSkew setter writes it back into the driver data.
        /// </summary>
        public bool DefaultContentDeskew { get; private set; }

        public bool DefaultPaperDeskew { get; private set; } = false;

        public bool CorrectDocumentSkew
        {
            get { return this.ScanSetting.CorrectDocumentSkew; }
            set
            {
                if (this.ScanSetting.CorrectDocumentSkew != value)
                {
                    this.ScanSetting.CorrectDocumentSkew = value;
                    var mivolixScanSetting = LoadMivolixScanSetting();
                    if (mivolixScanSetting != null)
                    {
                        // The remembered mode flags are written back before toggling, so turning
                        // correction on again restores the last known content or paper deskew
                        // mode.
                        mivolixScanSetting.ContentDeskew = DefaultContentDeskew;
                        mivolixScanSetting.PaperDeskew = DefaultPaperDeskew;
                        mivolixScanSetting.SkewCorrection = this.ScanSetting.CorrectDocumentSkew;
                        UpdateCustomData(mivolixScanSetting);
                        // Applies when no mode was remembered. The flags are then read back from
                        // the profile after UpdateCustomData has called ParameterChanged on it, so
                        // they hold whatever mode it settled on.
                        if (!DefaultContentDeskew && !DefaultPaperDeskew)
                        {
                            DefaultContentDeskew = mivolixScanSetting.ContentDeskew;
                            DefaultPaperDeskew = mivolixScanSetting.PaperDeskew;
                        }
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CorrectDocumentSkew)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DefaultContentDeskew)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DefaultPaperDeskew)));
                }
            }
        }

        public bool BlankPageSkip
        {
            get { return this.ScanSetting.BlankPageSkip; }
            set
            {
                // UpdateBlankPageState also assigns false through this setter, so forcing the
                // option off is written into the driver data as well.
                if (this.ScanSetting.BlankPageSkip != value)
                {
                    this.ScanSetting.BlankPageSkip = value;
                    var mivolixScanSetting = LoadMivolixScanSetting();
                    if (mivolixScanSetting != null)
                    {
                        mivolixScanSetting.BlankPageSkip = this.ScanSetting.BlankPageSkip;
                        UpdateCustomData(mivolixScanSetting);
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BlankPageSkip)));
                }
            }
        }

        /// <summary>
        /// Copied from the driver data by UpdateBlankPageState. It raises no notification of its
        /// own; ShowSettings raises one after a refresh.
        /// </summary>
        public int WhitePageSkipLevel { get; set; }

        /// <summary>
        /// Holds the remembered double-feed mode, following the same pattern as the deskew
        /// defaults. UpdateDoubleFeedDetectionState sets these flags and the DoubleFeedDetection
        /// setter writes them back.
        /// </summary>
        public bool DefaultDoubleFeedDetectionUltrasonic { get; private set; }

        public bool DefaultDoubleFeedDetectionLength { get; private set; } = false;

        public bool DefaultDoubleFeedDetectionImage { get; private set; } = false;

        public Visibility DoubleFeedDetectionVisibility { get; set; }

        public Visibility TextEnhancementVisibility { get; set; }

        public bool DoubleFeedDetection
        {
            get { return this.ScanSetting.DoubleFeedDetection; }
            set
            {
                if (this.ScanSetting.DoubleFeedDetection != value)
                {
                    this.ScanSetting.DoubleFeedDetection = value;
                    var mivolixScanSetting = LoadMivolixScanSetting();
                    if (mivolixScanSetting != null)
                    {
                        // The three remembered detection modes are restored into the driver data
                        // before the on or off switch is applied.
                        mivolixScanSetting.DoubleFeedDetectionUltrasonic = DefaultDoubleFeedDetectionUltrasonic;
                        mivolixScanSetting.DoubleFeedDetectionLength = DefaultDoubleFeedDetectionLength;
                        mivolixScanSetting.DoubleFeedDetectionImage = DefaultDoubleFeedDetectionImage;
                        mivolixScanSetting.DoubleFeedDetection = this.ScanSetting.DoubleFeedDetection;
                        UpdateCustomData(mivolixScanSetting);
                        // Only when all three remembered flags are false are the modes adopted
                        // from the profile as it stands after ParameterChanged.
                        if (!DefaultDoubleFeedDetectionUltrasonic && !DefaultDoubleFeedDetectionLength && !DefaultDoubleFeedDetectionImage)
                        {
                            DefaultDoubleFeedDetectionUltrasonic = mivolixScanSetting.DoubleFeedDetectionUltrasonic;
                            DefaultDoubleFeedDetectionLength = mivolixScanSetting.DoubleFeedDetectionLength;
                            DefaultDoubleFeedDetectionImage = mivolixScanSetting.DoubleFeedDetectionImage;
                        }
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DoubleFeedDetection)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DefaultDoubleFeedDetectionUltrasonic)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DefaultDoubleFeedDetectionLength)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DefaultDoubleFeedDetectionImage)));
                }
            }
        }

        public bool TextEnhancement
        {
            get { return ScanSetting.TextEnhancement; }
            set
            {
                if (this.ScanSetting.TextEnhancement != value)
                {
                    // Text enhancement is mirrored into the driver data like the other simple
                    // switches.
                    this.ScanSetting.TextEnhancement = value;
                    var mivolixScanSetting = LoadMivolixScanSetting();
                    if (mivolixScanSetting != null)
                    {
                        mivolixScanSetting.TextEnhancement = this.ScanSetting.TextEnhancement;
                        UpdateCustomData(mivolixScanSetting);
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TextEnhancement)));
                }
            }
        }

        private string detailButtonTooltipText = "";

        public string DetailButtonTooltipText
        {
            get { return detailButtonTooltipText; }
            set
            {
                detailButtonTooltipText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DetailButtonTooltipText)));
            }
        }

        /// <summary>
        /// The tooltip names the preset only when PresetNumber is above 1 and the name is
        /// non-empty, so a PresetNumber of 1 gives empty text. With no driver data, the existing
        /// text is kept.
        /// </summary>
        public void UpdateDetailButtonTooltip()
        {
            var mivolixScanSetting = LoadMivolixScanSetting();
            if (mivolixScanSetting != null)
            {
                var presetName = mivolixScanSetting.PresetName;
                if (mivolixScanSetting.PresetNumber > 1 && !string.IsNullOrEmpty(presetName))
                {
                    DetailButtonTooltipText = String.Format(DocumentCapture.Properties.Resources.DetatilSettingsButtonTooltip_Text, presetName);
                }
                else
                {
                    DetailButtonTooltipText = "";
                }
            }
        }

        private bool scanOrientationEnabled = true;

        /// <summary>
        /// Orientation is disabled only when the driver data uses a passport carrier sheet and
        /// passport identification together. With no driver data, the enabled state is left
        /// unchanged.
        /// </summary>
        public void ApplyDetailSettingConstraint()
        {
            var mivolixScanSetting = LoadMivolixScanSetting();
            if (mivolixScanSetting == null)
            {
                return;
            }

            ScanOrientationEnabled = !(mivolixScanSetting.UsePassportCarrierSheet && mivolixScanSetting.IdentificationForPassport);
        }

        public EnumInfo ImageType
        {
            get { return EnumInfo.Find(AvailableImageType, (int)this.ScanSetting.ImageType); }
            set
            {
                if (this.ScanSetting.ImageType != (ImageType)value.Value)
                {
                    this.ScanSetting.ImageType = (ImageType)value.Value;
                    var mivolixScanSetting = LoadMivolixScanSetting();
                    if (mivolixScanSetting != null)
                    {
                        var reset = false;
                        // A negative ImageType in the driver data is the extra entry that
                        // ApplyOtherImageType appends. After leaving it, the list is rebuilt from
                        // the updated driver data, which no longer adds that entry.
                        if ((int)mivolixScanSetting.ImageType < 0)
                        {
                            reset = true;
                        }
                        mivolixScanSetting.ImageType = this.ScanSetting.ImageType;
                        UpdateCustomData(mivolixScanSetting);
                        if (reset)
                        {
                            InitializeImageType();
                        }
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ImageType)));
                }
            }
        }
        public EnumInfo ScanOrientation
        {
            get { return EnumInfo.Find(AvailableOrientation, (int)this.ScanSetting.InputOrientation); }
            set
            {
                if (this.ScanSetting.InputOrientation != (ScanOrientation)value.Value)
                {
                    this.ScanSetting.InputOrientation = (ScanOrientation)value.Value;
                    var mivolixScanSetting = LoadMivolixScanSetting();
                    if (mivolixScanSetting != null)
                    {
                        // The UI orientation is stored in the driver data's Rotation field.
                        mivolixScanSetting.Rotation = this.ScanSetting.InputOrientation;
                        UpdateCustomData(mivolixScanSetting);
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ScanOrientation)));
                }
            }
        }
        public bool ScanOrientationEnabled
        {
            get
            {
                return this.scanOrientationEnabled;
            }
            set
            {
                // The notification is raised only on a real change, so repeated calls from
                // ApplyDetailSettingConstraint stay quiet.
                bool changed = (this.scanOrientationEnabled != value);
                this.scanOrientationEnabled = value;
                if (changed)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ScanOrientationEnabled)));
                }
            }
        }

        public Guid SelectedProfileId
        {
            get
            {
                // Returns Guid.Empty whenever profileIndex is outside the list, including after
                // the list was replaced by a shorter one.
                if (this.profiles.Count > this.profileIndex && this.profileIndex >= 0)
                {
                    return this.profiles[this.profileIndex].Uid;
                }
                return Guid.Empty;
            }
            set
            {
                // The index defaults to 0, so an unknown id selects the first profile.
                // SelectProfile then replaces ScanSetting with the settings of that profile.
                int index = 0;
                for (int i = 0; i < profiles.Count; i++)
                {
                    if (profiles[i].Uid == value)
                    {
                        index = i;
                        break;
                    }
                }
                SelectProfile(index);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedProfileId)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedProfile)));
            }
        }

        private DeviceInfo deviceInfo;
        public DeviceInfo DeviceInfo
        {
            get
            {
                return deviceInfo;
            }
            internal set
            {
                // ApplyCapability rebuilds every list from the new device and calls
                // InitlializeProfiles. The profile list is then loaded again below. profileIndex
                // is not reset, so readers bound-check it.
                deviceInfo = value;
                ApplyCapability();
                this.profiles = new ObservableCollection<ScanSetting>(ScanProfilesManager.GetProfiles(this.DeviceInfo));
            }
        }

        /// <summary>
        /// Set once in ApplyCapability; this and the other visibility values raise no change
        /// notification.
        /// </summary>
        public Visibility SkewCorrectionVisibility { get; set; }

        /// <summary>
        /// Each list is replaced as a whole and notified, never changed in place. SelectItem
        /// expects these lists to be non-empty.
        /// </summary>
        public IReadOnlyList<EnumInfo> AvailableResolution { get; private set; }

        public IReadOnlyList<EnumInfo> AvailableDocumentSource { get; private set; }

        public IReadOnlyList<EnumInfo> AvailablePaperSize { get; private set; }

        public IReadOnlyList<EnumInfo> AvailableImageType { get; private set; }

        public IReadOnlyList<EnumInfo> AvailableOrientation { get; private set; }

        public ObservableCollection<ScanSetting> Profiles { get { return profiles; } }

        /// <summary>
        /// Each label is formatted with the current driver data, so the same image type can read
        /// differently when CustomDSData differs.
        /// </summary>
        private void InitializeImageType()
        {
            var imageTypes = this.deviceInfo.Capability.GetAvailableImageTypes();
            var imageItems = new List<EnumInfo>();
            foreach (var imageType in imageTypes)
            {
                imageItems.Add(new EnumInfo((int)imageType, PropertyFormatter.GetString(imageType, this.ScanSetting.CustomDSData)));
            }
            ApplyOtherImageType(imageItems);
            AvailableImageType = imageItems;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AvailableImageType)));
        }

        /// <summary>
        /// Appends exactly one extra entry when the driver data holds a negative ImageType. Without
        /// driver data, or when it does not parse, nothing is added.
        /// </summary>
        private void ApplyOtherImageType(List<EnumInfo> items)
        {
            if (!string.IsNullOrEmpty(this.ScanSetting.CustomDSData))
            {
                var mivolixScanSetting = MivolixScanProfile.Create(this.ScanSetting.CustomDSData, this.deviceInfo.Capability);
                if (mivolixScanSetting != null)
                {
                    if ((int)mivolixScanSetting.ImageType < 0)
                    {
                        items.Add(new EnumInfo((int)mivolixScanSetting.ImageType, PropertyFormatter.GetString(mivolixScanSetting.ImageType, this.ScanSetting.CustomDSData)));
                    }
                }
            }
        }

        private void InitializeOrinentation(ScanSetting scanSetting)
        {
            // The available orientations are computed from the live ScanSetting, so its source and
            // size must already be set.
            var orintations = this.deviceInfo.Capability.GetAvailableOrientation(this.ScanSetting);
            var orinetationItems = new List<EnumInfo>();
            foreach (var orientation in orintations)
            {
                orinetationItems.Add(new EnumInfo((int)orientation, orientation.GetString()));
            }
            AvailableOrientation = orinetationItems;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AvailableOrientation)));
        }
        /// <summary>
        /// 解像度のインデックスを取得する
        /// </summary>
        internal static ResolutionIndex GetResolutionIndex(int resolution)
        {
            // This is the inverse of the presets in GetResolution. Any other value, including 0 or
            // a negative one, maps to Custom.
            switch (resolution)
            {
                case 600: return DocumentCapture.ResolutionIndex.High;
                case 300: return DocumentCapture.ResolutionIndex.Middle;
                case 200: return DocumentCapture.ResolutionIndex.Low;
                default: return DocumentCapture.ResolutionIndex.Custom;
            }
        }

        private void ShowSettings(ScanSetting scanSetting, Window window = null)
        {
            // ScanSetting is replaced by a new instance built from the argument. The source list
            // is built before the image-type list, and source and orientation come before the size
            // list because those lists depend on the source.
            this.ScanSetting = new ScanSetting(scanSetting);
            InitializeDocumentSource();
            InitializeImageType();
            // Each value is kept if its list contains it; otherwise it falls back to the named
            // default and then to the first entry. For example, an image type absent from the list
            // becomes Color if Color is listed.
            this.ScanSetting.ImageType = (ImageType)SelectItem(AvailableImageType, (int)this.ScanSetting.ImageType, (int)DocumentCapture.ImageType.Color);
            this.ScanSetting.DocumentSource = (DocumentSource)SelectItem(AvailableDocumentSource, (int)this.ScanSetting.DocumentSource, (int)DocumentCapture.DocumentSource.Auto);
            InitializeOrinentation(scanSetting);
            UpdateDocumentSize(this.ScanSetting, false);
            // The index is taken from the argument and assigned directly, without the Resolution
            // setter. Its fallback is Middle.
            this.ScanSetting.ResolutionIndex = (ResolutionIndex)SelectItem(AvailableResolution, (int)scanSetting.ResolutionIndex, (int)DocumentCapture.ResolutionIndex.Middle);

            // DeviceInfo情報と設定値の最大解像度を比較し、上回っている場合は、最大解像度に置き換える
            if (window != null && deviceInfo.Capability.MaxResolution < this.ScanSetting.Resolution)
            {
                // Applies only when a window is passed, which happens on the detail-dialog path.
                // Assigning through the Resolution setter also updates the index and the driver
                // data. For example, a device maximum of 600 and a stored 1200 show the warning
                // and then give 600 with index High.
                var msg = string.Format(Properties.Resources.Message_WarningMaxResolution, deviceInfo.Capability.MaxResolution);
                System.Windows.MessageBox.Show(window, msg,
                    Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                this.Resolution = deviceInfo.Capability.MaxResolution;
            }

            // The argument's custom dpi is clamped into the device range. For example, a range of
            // 100 to 600 with 50 stored gives 100 and keeps Custom.
            if (this.ScanSetting.ResolutionIndex == DocumentCapture.ResolutionIndex.Custom)
            {
                // DeviceInfoのResolutionの物理的な解像度の制限
                Resolution = Math.Max(deviceInfo.Capability.MinResolution, Math.Min(deviceInfo.Capability.MaxResolution, scanSetting.Resolution));
            }
            // スキャン向きに自動回転を含むなし＋スキャン向き＝自動回転の場合、自動回転以外の値が入る
            if (!AvailableOrientation.Any(element => element.Value.Equals((int)DocumentCapture.ScanOrientation.Auto)) &&
                this.ScanSetting.InputOrientation == DocumentCapture.ScanOrientation.Auto)
            {
                // 一番上のデータ
                this.ScanSetting.InputOrientation = (ScanOrientation)SelectItem(AvailableOrientation,
                    (int)DocumentCapture.ScanOrientation.Portrait, (int)DocumentCapture.ScanOrientation.Portrait);
            }
            else
            {
                // Keeps the current orientation if it is listed, else Portrait, else the first
                // entry.
                this.ScanSetting.InputOrientation = (ScanOrientation)SelectItem(AvailableOrientation,
                    (int)this.ScanSetting.InputOrientation, (int)DocumentCapture.ScanOrientation.Portrait);
            }

            // The dependent enabled states and defaults are re-derived only after every value has
            // been snapped to its list.
            UpdateSkewCorrectionState();
            ApplyDetailSettingConstraint();
            UpdateBlankPageState();
            UpdateDoubleFeedDetectionState();
            UpdateDetailButtonTooltip();
            // Every bound property is notified, because the whole ScanSetting object was swapped.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DocumentSource)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PaperSize)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ImageType)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ScanOrientation)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CorrectDocumentSkew)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BlankPageSkip)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(WhitePageSkipLevel)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DoubleFeedDetection)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TextEnhancement)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ResolutionIndex)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Resolution)));

        }
        private void InitializeDocumentSource()
        {
            var documentSources = this.deviceInfo.Capability.GetAvailableDocumentSources();
            var sourceItems = new List<EnumInfo>();
            foreach (var documentSource in documentSources)
            {
                // A two-in-one dock model in job-settings mode is offered only ADF and DuplexADF.
                // Auto_Duplex is therefore never added in that mode.
                if (deviceInfo.IsTwoInOneDockModel && IsJobSettingsMode)
                {
                    if (documentSource == DocumentCapture.DocumentSource.ADF || documentSource == DocumentCapture.DocumentSource.DuplexADF)
                        sourceItems.Add(new EnumInfo((int)documentSource, documentSource.GetString(deviceInfo)));
                }
                else
                {
                    sourceItems.Add(new EnumInfo((int)documentSource, documentSource.GetString(deviceInfo)));
                    // AutoSensingDuplex is inserted directly after AutoSensing, and only when
                    // DriverInfo.IsMivolixScan2 is set and a duplex ADF is available.
                    if (documentSource == DocumentCapture.DocumentSource.Auto
                        && deviceInfo.DriverInfo.IsMivolixScan2
                        && this.deviceInfo.Capability.DuplexAdfAvailable)
                    {
                        sourceItems.Add(new EnumInfo((int)DocumentCapture.DocumentSource.Auto_Duplex, DocumentCapture.DocumentSource.Auto_Duplex.GetString(deviceInfo)));
                    }
                }
            }

            // May append the current carrier-sheet or stitching source so the selection has a
            // matching entry.
            ApplyMivolixScanDocumentSource(sourceItems);

            AvailableDocumentSource = sourceItems;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AvailableDocumentSource)));
        }

        private void ApplyMivolixScanDocumentSource(List<EnumInfo> items)
        {
            if (!string.IsNullOrEmpty(this.ScanSetting.CustomDSData))
            {
                var mivolixScanSetting = MivolixScanProfile.Create(this.ScanSetting.CustomDSData, this.deviceInfo.Capability);
                if (mivolixScanSetting != null)
                {
                    var setting = mivolixScanSetting.CreateSetting();
                    // The source read from the driver data decides the check, but the entry added
                    // carries the live ScanSetting's source and label.
                    if (setting.DocumentSource == DocumentCapture.DocumentSource.ADF_Stiching || setting.DocumentSource == DocumentCapture.DocumentSource.ADF_Single_Carrier_Sheet || setting.DocumentSource == DocumentCapture.DocumentSource.ADF_Duplex_Carrier_Sheet)
                    {
                        items.Add(new EnumInfo((int)this.ScanSetting.DocumentSource
                            , this.ScanSetting.DocumentSource.GetString(deviceInfo)));
                    }
                }
            }
        }

        private void InitializeDocumentSize(ScanSetting setting, bool resetCustomSize)
        {
            // With no device, the current list is left unchanged. The setting itself is
            // dereferenced below, so it must not be null.
            if (this.deviceInfo == null)
            {
                return;
            }

            var paperSizes = new List<EnumInfo>();
            var profile = setting != null && !string.IsNullOrEmpty(setting.CustomDSData) ?
                MivolixScanProfile.Create(setting.CustomDSData, deviceInfo.Capability)
                : null;

            foreach (var size in this.deviceInfo.Capability.GetAvailablePaperSize(
                setting.DocumentSource, !string.IsNullOrEmpty(setting.CustomDSData)))
            {
                // On models that IsRestrictedCareerSheetModel reports, single carrier and
                // stitching sources drop A5, A4, Folio and Letter.
                if (IsRestrictedCareerSheetModel() && IsCareerSheet(setting) &&
                    (size == DocumentCapture.PaperSize.A5 || size == DocumentCapture.PaperSize.A4 || size == DocumentCapture.PaperSize.Folio
                        || size == DocumentCapture.PaperSize.Letter))
                {
                    continue;
                }

                // A UserDefined size from the capability is never listed here. It is added below
                // only when the driver data holds UserDefined and no reset was asked for.
                if (size != DocumentCapture.PaperSize.UserDefined)
                {
                    paperSizes.Add(new EnumInfo((int)size, size.GetString()));
                }
            }

            if (profile != null
                && profile.PaperSize == DocumentCapture.PaperSize.UserDefined
                && !resetCustomSize)
            {
                paperSizes.Add(new EnumInfo((int)DocumentCapture.PaperSize.UserDefined, DocumentCapture.PaperSize.UserDefined.GetString()));
            }

            // OrderBy is stable, so sizes missing from paperSizeOrder keep their capability order
            // among themselves.
            AvailablePaperSize = paperSizes.OrderBy(a => paperSizeOrder.IndexOf((PaperSize)a.Value)).ToList(); ;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AvailablePaperSize)));
        }

        /// <summary>
        /// Covers single carrier and stitching only. The duplex carrier sheet is not included, so
        /// it keeps the full size list.
        /// </summary>
        private static bool IsCareerSheet(ScanSetting setting)
        {
            return setting.DocumentSource == DocumentCapture.DocumentSource.ADF_Single_Carrier_Sheet
                || setting.DocumentSource == DocumentCapture.DocumentSource.ADF_Stiching;
        }

        /// <summary>
        /// The five listed model ids return false, and any other id returns true. With no device,
        /// the answer is false.
        /// </summary>
        private bool IsRestrictedCareerSheetModel()
        {
            if (deviceInfo == null)
            {
                return false;
            }
            switch (deviceInfo.ModelId)
            {
                case 148:
                case 149:
                case 194:
                case 195:
                case 202:
                    return false;
            }
            return true;
        }

        private void ApplyCapability()
        {
            // Source comes first because the size and orientation lists depend on it. Resolutions
            // are built before the states that read them, and profiles come last.
            InitializeDocumentSource();
            InitializeDocumentSize(this.ScanSetting, false);
            InitializeImageType();
            InitializeResolution();
            InitializeOrinentation(this.ScanSetting);
            UpdateSkewCorrectionState();
            ApplyDetailSettingConstraint();
            UpdateBlankPageState();
            UpdateDoubleFeedDetectionState();
            InitlializeProfiles();

            // Skew correction, double-feed detection (any of three methods), blank-page skip
            // (flatbed or ADF) and text enhancement control visibility from the device flags.
            this.SkewCorrectionVisibility = GetVisibility(deviceInfo.Capability.SupportSkewCorrection);
            this.DoubleFeedDetectionVisibility = GetVisibility(deviceInfo.Capability.SupportDoubleFeedDetectionUltrasonic
                || deviceInfo.Capability.SupportDoubleFeedDetectionLength
                || deviceInfo.Capability.SupportDoubleFeedDetectionImage);
            this.BlankPageSkipVisibility = GetVisibility(deviceInfo.Capability.SupportBlankPageSkip || deviceInfo.Capability.SupportAdfBlankPageSkip);
            this.TextEnhancementVisibility = GetVisibility(deviceInfo.TextEnhanceSupport);
        }

        private Visibility GetVisibility(bool isVisible)
        {
            // Hidden rather than Collapsed, so a hidden control still takes its layout space in
            // WPF.
            return isVisible ? Visibility.Visible : Visibility.Hidden;
        }

        private void InitlializeProfiles()
        {
            // Replaces the collection instance, so bindings that hold the old collection are not
            // notified here.
            profiles = new ObservableCollection<ScanSetting>(ScanProfilesManager.GetProfiles(deviceInfo));
        }

        /// <summary>
        /// Returns value if any entry has it, else defaultValue if listed, else the first entry's
        /// value. For example, entries 2 and 5 with value 3 and default 5 give 5; with default 7
        /// they give 2. items[0] is read outside the try, so a null or empty list throws to the
        /// caller.
        /// </summary>
        private static int SelectItem(IReadOnlyList<EnumInfo> items, int value, int defaultValue)
        {
            try
            {
                for (int i = 0; i < items.Count; ++i)
                {
                    var item = items[i];
                    if (item.Value == value)
                    {
                        return value;
                    }
                }
                for (int i = 0; i < items.Count; ++i)
                {
                    var item = items[i];
                    if (item.Value == defaultValue)
                    {
                        return defaultValue;
                    }
                }
            }
            catch { }
            var enumInfo = items[0];
            return enumInfo.Value;
        }

        private void UpdateDocumentSize(ScanSetting scanSetting, bool resetCustomSize)
        {
            // The list is rebuilt first. The current size is then kept if listed, else the default
            // from Utilities, else the first entry. Assigning through the PaperSize setter means a
            // real change also updates the orientation, driver data and skew state.
            InitializeDocumentSize(scanSetting, resetCustomSize);
            var paperSize = (PaperSize)SelectItem(
                    AvailablePaperSize, (int)scanSetting.PaperSize, (int)Utilities.GetDefaultPaperSize());
            PaperSize = EnumInfo.Find(AvailablePaperSize, (int)paperSize);
        }

        private void InitializeResolution()
        {
            // Every ResolutionIndex value is considered. Custom is tested with the current
            // ScanSetting.Resolution, so a stored 1200 on a 600 dpi device hides the Custom entry.
            var resolutions = (ResolutionIndex[])Enum.GetValues(typeof(ResolutionIndex));
            var resolutionItems = new List<EnumInfo>();
            foreach (var rsoulation in resolutions)
            {
                var text = rsoulation.GetString();
                if (rsoulation != DocumentCapture.ResolutionIndex.Custom)
                {
                    // A preset is labelled with its dpi, for example Middle shows its name
                    // followed by 300 and the dpi label. Custom shows only its name.
                    text = $"{rsoulation.GetString()} ({GetResolution(rsoulation)}{Properties.Resources.DpiLabel_Text})";
                }
                if (GetResolution(rsoulation) <= this.DeviceInfo.Capability.MaxResolution)
                {
                    resolutionItems.Add(new EnumInfo((int)rsoulation, text));
                }
            }
            AvailableResolution = resolutionItems;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AvailableResolution)));
        }
        /// <summary>
        /// Each call parses a fresh profile from the string, so a change to it is kept only after
        /// UpdateCustomData serializes it back. Returns null when there is no driver data or when
        /// Create returns null.
        /// </summary>
        private IScanProfile LoadMivolixScanSetting()
        {
            if (!string.IsNullOrEmpty(this.ScanSetting.CustomDSData))
            {
                return MivolixScanProfile.Create(this.ScanSetting.CustomDSData, this.deviceInfo.Capability);
            }
            return null;
        }

        private void UpdateSkewCorrectionState()
        {
            // Correction is disabled for LetterRotate on drivers below major version 5, or when a
            // passport carrier sheet is used.
            bool canEnabled = !(this.ScanSetting.PaperSize == DocumentCapture.PaperSize.LetterRotate &&
                deviceInfo.DriverInfo.MajorVersion < 5) && !this.ScanSetting.UsePassportCarrierSheet;
            CorrectDocumentSkewEnabled = canEnabled;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CorrectDocumentSkewEnabled)));
            if (!canEnabled)
            {
                // Only the LetterRotate case forces correction off through the setter. For a
                // passport carrier sheet the stored value stays, but the notification is still
                // raised.
                if (!this.ScanSetting.UsePassportCarrierSheet)
                {
                    CorrectDocumentSkew = false;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CorrectDocumentSkew)));
            }
            if (CorrectDocumentSkewEnabled)
            {
                var mivolixScanSetting = LoadMivolixScanSetting();
                if (mivolixScanSetting != null)
                {
                    // The default mode comes from the driver data if it sets either flag.
                    // Otherwise content deskew is used if the device supports it, else paper
                    // deskew, else none. Without driver data, the defaults stay as they were.
                    if (mivolixScanSetting.ContentDeskew || mivolixScanSetting.PaperDeskew)
                    {
                        DefaultContentDeskew = mivolixScanSetting.ContentDeskew;
                        DefaultPaperDeskew = mivolixScanSetting.PaperDeskew;
                    }
                    else if (deviceInfo.Capability.SupportContentDeskew)
                    {
                        DefaultContentDeskew = true;
                        DefaultPaperDeskew = false;
                    }
                    else if (deviceInfo.Capability.SupportPaperDeskew)
                    {
                        DefaultContentDeskew = false;
                        DefaultPaperDeskew = true;
                    }
                    else
                    {
                        DefaultContentDeskew = false;
                        DefaultPaperDeskew = false;
                    }
                }
            }
            else
            {
                DefaultContentDeskew = false;
                DefaultPaperDeskew = false;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DefaultContentDeskew)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DefaultPaperDeskew)));
        }

        /// <summary>
        /// The same priority is used as for deskew: the driver data's own flags first, then
        /// ultrasonic, length and image support in that order. Without driver data, the flags are
        /// unchanged but still notified.
        /// </summary>
        private void UpdateDoubleFeedDetectionState()
        {
            var mivolixScanSetting = LoadMivolixScanSetting();
            if (mivolixScanSetting != null)
            {
                if (mivolixScanSetting.DoubleFeedDetectionUltrasonic || mivolixScanSetting.DoubleFeedDetectionLength || mivolixScanSetting.DoubleFeedDetectionImage)
                {
                    DefaultDoubleFeedDetectionUltrasonic = mivolixScanSetting.DoubleFeedDetectionUltrasonic;
                    DefaultDoubleFeedDetectionLength = mivolixScanSetting.DoubleFeedDetectionLength;
                    DefaultDoubleFeedDetectionImage = mivolixScanSetting.DoubleFeedDetectionImage;
                }
                else if (deviceInfo.Capability.SupportDoubleFeedDetectionUltrasonic)
                {
                    DefaultDoubleFeedDetectionUltrasonic = true;
                    DefaultDoubleFeedDetectionLength = false;
                    DefaultDoubleFeedDetectionImage = false;
                }
                else if (deviceInfo.Capability.SupportDoubleFeedDetectionLength)
                {
                    DefaultDoubleFeedDetectionUltrasonic = false;
                    DefaultDoubleFeedDetectionLength = true;
                    DefaultDoubleFeedDetectionImage = false;
                }
                else if (deviceInfo.Capability.SupportDoubleFeedDetectionImage)
                {
                    DefaultDoubleFeedDetectionUltrasonic = false;
                    DefaultDoubleFeedDetectionLength = false;
                    DefaultDoubleFeedDetectionImage = true;
                }
                else
                {
                    DefaultDoubleFeedDetectionUltrasonic = false;
                    DefaultDoubleFeedDetectionLength = false;
                    DefaultDoubleFeedDetectionImage = false;
                }
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DefaultDoubleFeedDetectionUltrasonic)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DefaultDoubleFeedDetectionLength)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DefaultDoubleFeedDetectionImage)));
        }

        private void UpdateCustomData(IScanProfile profile)
        {
            if (profile == null)
            {
                return;
            }

            // ParameterChanged must run before serialization so that any values it recomputes are
            // included in the stored string.
            profile.ParameterChanged();

            // Any edit clears the preset tooltip. UpdateDetailButtonTooltip sets it again after a
            // refresh.
            this.DetailButtonTooltipText = "";
            this.ScanSetting.CustomDSData = profile.ToString();
        }

        /// <summary>
        /// Returns the input unchanged when it does not parse or when no stitching is set.
        /// Otherwise it returns the data reserialized with stitching reset.
        /// </summary>
        private string SetDefaultStitching(string data)
        {
            var setting = MivolixScanProfile.Create(data, this.deviceInfo.Capability);
            if (setting != null)
            {
                if (setting.Stitching != StitchingMode.None)
                {
                    setting.ResetStitching();
                    data = setting.ToString();
                }
            }
            return data;
        }

        private static void SaveCustomDSData(string tempFile, string customDSData)
        {
            // Empty data writes nothing, so the temporary file keeps its existing contents.
            if (string.IsNullOrEmpty(customDSData))
            {
                return;
            }
            // StreamWriter with Encoding.Unicode writes UTF-16 with a byte-order mark.
            // Encoding.Default is the system's default code page.
            var encoding = Encoding.Unicode;
            if (MivolixScanProfile.IsSSF(customDSData))
            {
                encoding = Encoding.Default; // UTF16_WithBOMだとSSF2作成に失敗する
            }
            using (var writer = new StreamWriter(tempFile, false, encoding))
            {
                writer.Write(customDSData);
            }
        }

        private decimal GetResolution(ResolutionIndex ri)
        {
            // The Custom case returns the stored dpi; every other index, known or not, returns a
            // fixed value, and an unknown one gives 200.
            switch (ri)
            {
                case (DocumentCapture.ResolutionIndex.Custom):
                    return this.ScanSetting.Resolution;
                case (DocumentCapture.ResolutionIndex.High):
                    return 600;
                case (DocumentCapture.ResolutionIndex.Middle):
                    return 300;
                case (DocumentCapture.ResolutionIndex.Low):
                    return 200;
                default:
                    return 200;
            }
        }

        private void SyncDataFromCustomDSData(string profileData, Window window = null)
        {
            // When the data does not parse, nothing changes and the string is not stored.
            var profile = MivolixScanProfile.Create(profileData, deviceInfo.Capability);
            if (profile != null)
            {
                var scandata = profile.CreateSetting();
                if (this.DeviceInfo?.IsTwoInOneDockModel == true && IsJobSettingsMode)
                {
                    // In job-settings mode a two-in-one dock model cannot use Auto, Auto_Duplex or
                    // Flatbed. Both the setting and the profile are switched to ADF, and the
                    // string is reserialized so the stored data agrees with the UI.
                    if (scandata.DocumentSource == DocumentCapture.DocumentSource.Auto
                       || scandata.DocumentSource == DocumentCapture.DocumentSource.Auto_Duplex
                       || scandata.DocumentSource == DocumentCapture.DocumentSource.Flatbed)
                    {
                        scandata.DocumentSource = DocumentCapture.DocumentSource.ADF;
                        profile.DocumentSource = DocumentCapture.DocumentSource.ADF;
                        profileData = profile.ToString();
                    }
                }
                this.ScanSetting.SyncScanProperties(scandata);
                this.ScanSetting.CustomDSData = profileData;
                // ShowSettings receives the window here, which enables the maximum-resolution
                // warning on the detail-dialog path.
                ShowSettings(this.ScanSetting, window);
            }
        }

        private void UpdateBlankPageState()
        {
            // Nothing changes unless the device supports some form of blank-page skip.
            if (deviceInfo.Capability.SupportBlankPageSkip || deviceInfo.Capability.SupportAdfBlankPageSkip)
            {
                var StitchingMode = DocumentCapture.Scanner.StitchingMode.None;
                if (this.ScanSetting.CustomDSData != null && !string.IsNullOrEmpty(this.ScanSetting.CustomDSData))
                {
                    var mivolixScanSetting = MivolixScanProfile.Create(this.ScanSetting.CustomDSData, deviceInfo.Capability);
                    if (mivolixScanSetting != null)
                    {
                        StitchingMode = mivolixScanSetting.Stitching;
                        this.WhitePageSkipLevel = mivolixScanSetting.WhitePageSkipLevel;
                    }
                    // For ADF the stitching mode stored in the driver data is ignored.
                    // ADF_Stiching is disabled below in any case.
                    if (this.ScanSetting.DocumentSource == DocumentCapture.DocumentSource.ADF
                        || this.ScanSetting.DocumentSource == DocumentCapture.DocumentSource.ADF_Stiching)
                    {
                        StitchingMode = DocumentCapture.Scanner.StitchingMode.None;
                    }
                }
                if (this.ScanSetting.DocumentSource == DocumentCapture.DocumentSource.Flatbed
                    || this.ScanSetting.DocumentSource == DocumentCapture.DocumentSource.ADF_Stiching
                    || this.ScanSetting.DocumentSource == DocumentCapture.DocumentSource.ADF_Duplex_Carrier_Sheet
                    || this.ScanSetting.DocumentSource == DocumentCapture.DocumentSource.ADF_Single_Carrier_Sheet
                    || StitchingMode != DocumentCapture.Scanner.StitchingMode.None
                    )
                {
                    // Disabling also turns the option off through the setter, which writes false
                    // into the driver data.
                    BlankPageSkipEnabled = false;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BlankPageSkipEnabled)));
                    this.BlankPageSkip = false;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BlankPageSkip)));
                }
                else
                {
                    BlankPageSkipEnabled = true;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BlankPageSkipEnabled)));
                }
            }
        }

        /// <summary>
        /// These are the three sources that ApplyMivolixScanDocumentSource treats specially and
        /// that trigger a list reset in the DocumentSource setter.
        /// </summary>
        private static bool IsMivolixScanDocumentSource(DocumentSource documentSource)
        {
            return documentSource == DocumentCapture.DocumentSource.ADF_Duplex_Carrier_Sheet || documentSource == DocumentCapture.DocumentSource.ADF_Stiching || documentSource == DocumentCapture.DocumentSource.ADF_Single_Carrier_Sheet;
        }

        public void SaveProfile(string name)
        {
            var index = FindProfileIndex(name);
            // A profile is overwritten only when its name exists and it has a non-empty Uid. A
            // name that matches an entry with an empty Uid is added as a new entry, so two entries
            // can share that name. Neither path writes to disk; SaveProfilesToFile does that.
            if (index >= 0 && profiles[index].Uid != Guid.Empty)
            { // 上書き保存
                // The saved entry is built from the live setting and keeps the old Uid, so the
                // profile's identity is preserved.
                var scanSetting = new ScanSetting(this.ScanSetting)
                {
                    Uid = profiles[index].Uid,
                    Name = name
                };
                profiles[index] = scanSetting;
                profileIndex = index;
            }
            else
            { // 新規保存
                // A new entry gets a new Guid and is appended. The new last index becomes the
                // selection.
                var scanSetting = new ScanSetting(this.ScanSetting)
                {
                    Name = name,
                    Uid = Guid.NewGuid()
                };
                profiles.Add(scanSetting);
                profileIndex = profiles.Count - 1;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Profiles)));
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedProfile)));
        }

        private int FindProfileIndex(string name)
        {
            for (int i = 0; i < this.profiles.Count; i++)
            {
                // Returns the first match. String == is ordinal, so names that differ only in case
                // count as different.
                if (this.profiles[i].Name == name)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Defaults to 0. SelectProfile, SaveProfile and SetCurrentSettings change it, and every
        /// reader bound-checks it.
        /// </summary>
        int profileIndex;
        internal void SelectProfile(int selectedIndex)
        {
            // An out-of-range index leaves the selection and settings unchanged, but both
            // notifications are still raised.
            if (this.profiles.Count > selectedIndex && selectedIndex >= 0)
            {
                this.profileIndex = selectedIndex;
                try
                {
                    // An exception from ShowSettings is swallowed, which can leave the lists and
                    // values only partly refreshed.
                    ShowSettings(this.profiles[this.profileIndex], null);
                }
                catch { }
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanDelete)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedProfile)));
        }

        public void SetCurrentSettings(ScanSetting scanSetting, bool isInitialSetting)
        {
            // Slot 0 receives the passed object itself and is renamed. With an empty list only
            // IsInitialSetting changes.
            if (this.profiles.Count > 0)
            { // 0時点は”現在の設定”
                this.profileIndex = 0;
                try
                {
                    this.profiles[0] = scanSetting;
                    this.profiles[0].Name = Properties.Resources.String_CurrentSetting;
                    ShowSettings(this.profiles[this.profileIndex], null);
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedProfileId)));
                }
                catch { }
            }
            IsInitialSetting = isInitialSetting;
        }

        private async Task<string> InitializeCustomData(Window window, DeviceManager dm, bool isUpdateParams)
        {
            // Uses the existing driver data, else the driver's default data, else an empty string
            // when that call returns null.
            string data = (!string.IsNullOrEmpty(this.ScanSetting?.CustomDSData)) ? this.ScanSetting.CustomDSData
                : await GetDefaultCustomDSData(dm, window) ?? string.Empty;

            if (isUpdateParams)
            {
                // Nine UI values are copied into the data. Data that does not parse is returned
                // unchanged.
                if (!string.IsNullOrEmpty(data))
                {
                    var profile = MivolixScanProfile.Create(data, this.DeviceInfo.Capability);
                    if (profile != null)
                    {
                        profile.Resolution = this.ScanSetting.Resolution;
                        profile.BlankPageSkip = this.ScanSetting.BlankPageSkip;
                        profile.SkewCorrection = this.ScanSetting.CorrectDocumentSkew;
                        profile.PaperSize = this.ScanSetting.PaperSize;
                        profile.Rotation = this.ScanSetting.InputOrientation;
                        profile.DocumentSource = this.ScanSetting.DocumentSource;
                        profile.ImageType = this.ScanSetting.ImageType;
                        profile.TextEnhancement = this.ScanSetting.TextEnhancement;
                        profile.DoubleFeedDetection = this.ScanSetting.DoubleFeedDetection;
                        data = profile.ToString();
                    }
                }
            }
            else
            {
                // Without the parameter update, only the orientation is pushed into the driver
                // data.
                var profile = MivolixScanProfile.Create(data, this.DeviceInfo.Capability);
                if (profile != null)
                {
                    profile.Rotation = this.ScanSetting.InputOrientation;
                    data = profile.ToString();
                }
            }

            return data;
        }

        private async Task<string> GetDefaultCustomDSDataForES1(DeviceManager dm, Window window)
        {
            string data = string.Empty;

            string dsFile = string.Empty;
            try
            {
                // The driver writes its default data into a temporary file through the window's
                // handle. The file is read with the system code page but with byte-order-mark
                // detection on.
                dsFile = System.IO.Path.GetTempFileName();
                var handle = new WindowInteropHelper(window).Handle;
                await dm.GetCustomData(handle, this.DeviceInfo.DriverInfo.Name, dsFile);
                using (var reader = new StreamReader(dsFile, Encoding.Default, true))
                {
                    data = reader.ReadToEnd();
                }
                data = SetDefaultStitching(data);
                // Blocks the calling thread for one second before the temporary file is deleted.
                System.Threading.Thread.Sleep(1000);
            }
            catch (Exception)
            { }
            finally
            {
                if (File.Exists(dsFile))
                {
                    File.Delete(dsFile);
                }
            }

            return data;
        }

        private string GetDefaultCustomDSDataForES2(DeviceManager dm, Window window)
        {
            string data = string.Empty;

            try
            {
                // Reads the merged default file when it exists. If the file is missing or
                // unreadable, an empty string results.
                if (File.Exists(this.DeviceInfo.MergedDefaultSSF2FilePath))
                {
                    using (var reader = new StreamReader(this.DeviceInfo.MergedDefaultSSF2FilePath, Encoding.Default, true))
                    {
                        data = reader.ReadToEnd();
                    }
                    data = SetDefaultStitching(data);
                }
            }
            catch (Exception)
            { }

            return data;
        }

        private async Task<string> GetDefaultCustomDSData(DeviceManager dm, Window window)
        {
            // The IsMivolixScan2 flag selects which way the default driver data is read.
            if (this.DeviceInfo.DriverInfo.IsMivolixScan2)
            {
                return GetDefaultCustomDSDataForES2(dm, window);
            }
            else
            {
                return await GetDefaultCustomDSDataForES1(dm, window);
            }
        }

        public async Task ShowDetailSettings(Window window)
        {
            string tempFile = string.Empty;

            try
            {
                var dm = new DeviceManager();
                // The current UI values are pushed into the driver data before the dialog opens,
                // so the dialog starts from what the screen shows.
                string data = await InitializeCustomData(window, dm, true);

                tempFile = Path.GetTempFileName();
                SaveCustomDSData(tempFile, data);

                // DummyWindow lets the WPF window's handle serve as the Windows Forms owner of the
                // driver dialog.
                var ui_result = await dm.ShowDeviceUI(new DummyWindow(new WindowInteropHelper(window).Handle)
                    , this.deviceInfo.DriverInfo.Name, tempFile);
                var ok = ui_result.Item1;
                var cancel = ui_result.Item2;
                if (!ok)
                {
                    // When the result is neither OK nor cancel, a connection error is shown; the
                    // literal backslash-n sequences in the resource become line breaks.
                    if (!cancel)
                    {
                        System.Windows.MessageBox.Show(Resources.Message_ScannerConnectionError.Replace("\\n", Environment.NewLine)
                            , Resources.String_AppName
                            , MessageBoxButton.OK
                            , MessageBoxImage.Exclamation
                            , MessageBoxResult.OK
                            , ProjectUtility.GetMessageBoxOptions());
                    }
                    return;
                }

                try
                {
                    // The dialog's edits come back through the same temporary file. A failure
                    // while reading or syncing is swallowed and the previous settings stay.
                    using (var reader = new StreamReader(tempFile, Encoding.Default, true))
                    {
                        SyncDataFromCustomDSData(reader.ReadToEnd(), window);
                    }
                }
                catch { }
                UpdateSkewCorrectionState();
                ApplyDetailSettingConstraint();
                // Multi-stream output turns preview off and disables it, matching the
                // CanShowPreview getter.
                if (this.ScanSetting.IsMultiStream)
                {
                    ShowScanPreview = false;
                }
                CanShowPreview = !this.ScanSetting.IsMultiStream;
            }
            catch (Exception)
            { }
            finally
            {
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }
        }

        public async Task CreateCustomDSData(Window window)
        {
            string tempFile = string.Empty;
            try
            {
                var dm = new DeviceManager();
                // For an IsMivolixScan2 driver in its initial setting, only the orientation is
                // pushed into the data. In every other case all nine UI values are pushed.
                string data = await InitializeCustomData(window, dm, !(this.DeviceInfo.DriverInfo.IsMivolixScan2 && IsInitialSetting));

                tempFile = Path.GetTempFileName();
                SaveCustomDSData(tempFile, data);
                try
                {
                    using (var reader = new StreamReader(tempFile, Encoding.Default, true))
                    {
                        // Synced without a window, so the maximum-resolution warning is not shown
                        // on this path.
                        SyncDataFromCustomDSData(reader.ReadToEnd());
                    }
                }
                catch { }
            }
            catch (Exception)
            { }
            finally
            {
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }
        }

        internal void SaveProfile(Window owner)
        {
            var dialog = new NameEditorWindow()
            {
                Owner = owner,
                NameText = string.Empty
            };
            // The name box is pre-filled only for a selected profile with a non-empty Uid, so
            // saving without editing the name overwrites that profile.
            if (this.profileIndex >= 0 && this.profileIndex < this.profiles.Count)
            {
                var scanSetting = this.profiles[this.profileIndex];
                if (scanSetting.Uid != Guid.Empty)
                {
                    dialog.NameText = scanSetting.Name;
                }
            }

            var result = dialog.ShowDialog();
            if (result == true)
            {
                SaveProfile(dialog.NameText);
            }
        }

        public bool CanDelete
        {
            // A profile with an empty Uid, or no selection at all, cannot be deleted.
            get { return SelectedProfileId != Guid.Empty; }
        }

        public ScanSetting SelectedProfile
        {
            get
            {
                // Returns null when profileIndex is outside the list.
                if (this.profileIndex >= 0 && this.profiles.Count > this.profileIndex)
                {
                    return this.profiles[this.profileIndex];
                }
                return null;
            }
            set
            {
                for (int i = 0; i < this.profiles.Count; i++)
                {
                    if (this.profiles[i].Id == value?.Id)
                    {
                        break;
                    }
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedProfile)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedProfileId)));
            }
        }

        internal void DeleteProfile()
        {
            // Removes the entry from the collection only; the file changes after
            // SaveProfilesToFile. Selecting index 0 then reloads that profile's settings into the
            // screen.
            if (SelectedProfileId != Guid.Empty && this.profileIndex >= 0 && this.profileIndex < this.profiles.Count)
            {
                this.profiles.RemoveAt(this.profileIndex);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Profiles)));
                SelectProfile(0);
            }
        }

        /// <summary>
        /// Wraps a raw window handle as a Windows Forms owner for DeviceManager.ShowDeviceUI.
        /// </summary>
        private class DummyWindow : Forms.IWin32Window
        {
            public IntPtr Handle { get; private set; }
            public DummyWindow(IntPtr handle)
            {
                Handle = handle;
            }
        }
    }
}
