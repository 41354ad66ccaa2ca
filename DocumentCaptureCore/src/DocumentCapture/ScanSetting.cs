/*
 * Stores one scan configuration in an INI settings file, with a sibling profile file that holds
 * driver-specific profile text, and rebuilds the configuration from those files. The file-reading
 * constructor reads the General and Advanced sections and resolves the profile path against the
 * settings file's folder. It fills in missing advanced flags from a reference profile, or from a
 * device query run through an external runner process. It then merges any pending "_merge.ssf"
 * overrides and loads the profile text into CustomDSData. Save writes the same keys back and
 * writes CustomDSData to "<name>.ssf", after which the save settings write to the same path;
 * runner launches share one static lock and a cached runner path.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.DocumentCaptureCore;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO.Compression;
using DocumentCapture.Scanner;

namespace DocumentCapture
{
    /// <summary>
    /// Scan setting
    /// </summary>
    public class ScanSetting
    {
        /// <summary>
        /// INI section name for the basic scan keys; the constructor and Save must use the same
        /// section and key names, or saved values fall back to their read defaults.
        /// </summary>
        private const string GeneralKey = "General";
        /// <summary>
        /// INI section name for the image-processing flags and the ExtProfilePath key that points
        /// at the profile file.
        /// </summary>
        private const string AdvancedKey = "Advanced";
        /// <summary>
        /// Fallback black-and-white threshold, used both by the default constructor and when the
        /// BWThreshold key is missing from a file.
        /// </summary>
        private const int DefaultBWThreshold = 110;
        /// <summary>
        /// Written as the General "Version" key on every Save; the file-reading constructor does
        /// not read it back.
        /// </summary>
        private const int SettingVersion = 2;
        /// <summary>
        /// Section name for the optional second save setting; the file constructor only builds
        /// SaveSettings2 when this section exists, and Save only writes it when SaveSettings2 is
        /// non-null.
        /// </summary>
        private const string Save2Key = "Save2";

        /// Variable for Exclusive Lock
        private static readonly object _lock = DocumentCaptureCore.CommonLockObj.LOCK_ES2PR;

        /// <summary>
        /// Cache behind RunnerPath; it stays empty until an installed runner is found, so a failed
        /// lookup is retried on the next access.
        /// </summary>
        private static string _runnerPath = string.Empty;

        /// <summary>
        /// Inner object of the JSON that the runner writes for a getval request with key
        /// kDrvSerializedAllValues; String carries the serialized profile text.
        /// </summary>
        public class kDrvSerializedAllValues
        {
            public string String { get; set; }
        }
        /// <summary>
        /// Outer JSON shape for the runner output, deserialized in LoadProfile, where the property
        /// name must match the JSON key exactly.
        /// </summary>
        public class Root
        {
            public kDrvSerializedAllValues kDrvSerializedAllValues { get; set; }
        }
        /// <summary>
        /// AutoFeed mode
        /// </summary>
        public bool AutoFeedMode
        {
            get
            {
                // Each access parses CustomDSData afresh, so the flag always reflects the current
                // profile text; it is false whenever the parser returns null. Save reads this
                // property and three siblings, which parses the profile four times.
                IScanProfile scanProfile = Scanner.MivolixScanProfile.Create(this.CustomDSData, null);
                return scanProfile != null && scanProfile.AutoFeedMode;
            }
        }

        /// <summary>
        /// EC 7000G can use AuditFeed mode 
        /// </summary>
        public bool ContinueAutoFeedMode
        {
            get
            {
                // Same pattern as AutoFeedMode: a fresh parse of CustomDSData on each read, and
                // false when no profile object results.
                IScanProfile scanProfile = Scanner.MivolixScanProfile.Create(this.CustomDSData, null);
                return scanProfile != null && scanProfile.ContinueAutoFeedMode;
            }
        }

        /// <summary>
        /// EC 7000G can open upper guide and insert document 
        /// </summary>
        public bool BookScanMode
        {
            get
            {
                // Derived from the profile text on each read and not stored; Save writes it to the
                // file, but the constructor does not read it back.
                IScanProfile scanProfile = Scanner.MivolixScanProfile.Create(this.CustomDSData, null);
                return scanProfile != null && scanProfile.BookScanMode;
            }
        }
        /// <summary>
        /// Whether use SmartOne Passport CarrierSheet
        /// </summary>
        public bool UsePassportCarrierSheet
        {
            get
            {
                // Derived from CustomDSData like the other mode flags, with false as the result
                // when parsing yields no profile.
                IScanProfile scanProfile = Scanner.MivolixScanProfile.Create(this.CustomDSData, null);
                return scanProfile != null && scanProfile.UsePassportCarrierSheet;
            }
        }

        /// <summary>
        /// Whether OutputStreamNameColor is set for all streams
        /// </summary>
        public bool IsMultiStream
        {
            get
            {
                // Unlike the other derived flags, empty or null profile text is checked before
                // parsing, giving false without calling the parser.
                if (string.IsNullOrEmpty(this.CustomDSData))
                {
                    return false;
                }
                IScanProfile scanProfile = Scanner.MivolixScanProfile.Create(this.CustomDSData, null);
                return scanProfile != null && scanProfile.IsMultiStream;
            }
        }

        /// <summary>
        /// Whether to skip the update process when changing the sorted order of the preview
        /// </summary>
        public bool ShouldSkipPaperSizeUpdate { get; set; }
        /// <summary>
        /// path to ssf file about extended settings profile
        /// </summary>
        protected string ExtProfilePath { get; set; }

        /// <summary>
        /// Driver specific profile data
        /// </summary>
        public string CustomDSData { get; set; }

        public int Id { get; set; }

        public PaperSize PaperSize { get; set; }

        public float PaperWidth { get; set; }

        public float PaperHeight { get; set; }

        public bool DriverUIVisible { get; set; }

        public ImageType ImageType { get; set; }

        public ResolutionIndex ResolutionIndex { get; set; }

        public int Resolution { get; set; }

        public ScanOrientation Orientation { get; set; }

        public ScanOrientation InputOrientation { get; set; }

        public DocumentSource DocumentSource { get; set; }

        public bool TextEnhancement { get; set; }

        public bool Descreening { get; set; }

        public bool Unsharpmask { get; set; }

        public SaveSetting SaveSettings { get; set; }

        public SaveSetting SaveSettings2 { get; set; }

        public bool RemovePunchHoles { get; set; }

        public bool BlankPageSkip { get; set; }

        public bool CorrectDocumentSkew { get; set; }

        public bool DoubleFeedDetection { get; set; }

        public string MivolixScanProfile { get; private set; }

        public ScanProfileType ProfileType { get; set; }

        public int Brightness { get; set; }

        public int Contrast { get; set; }

        public int BWThreshold { get; set; }

        public ImageOption ImageOption { get; set; }

        public bool ShowConfirmation { get; set; }

        /// <summary>
        /// Whether to display a preview of the scanning results
        /// </summary>
        public bool ShowScanPreview { get; set; } = true;

        public string Name { get; set; } = string.Empty;

        #region Constructors

        /// <summary>
        /// Constructor 
        /// </summary>
        public ScanSetting()
        {
            // Defaults describe A4 portrait in inches (8.27 x 11.69), which matches what
            // GetPaperArea returns for PaperSize.A4.
            this.PaperWidth = 8.27f;
            this.PaperHeight = 11.69f;
            this.PaperSize = PaperSize.A4;
            this.ImageType = ImageType.Color;
            this.ResolutionIndex = ResolutionIndex.Middle;
            // 300 keeps Resolution consistent with ResolutionIndex.Middle, which
            // GetResolutionValue also maps to 300.
            this.Resolution = 300;
            this.Orientation = ScanOrientation.Portrait;
            this.DocumentSource = DocumentSource.Auto;
            this.SaveSettings = new SaveSetting();
            this.Id = 0;
            this.MivolixScanProfile = string.Empty;
            // InputOrientation keeps its enum default here, while the file constructor defaults it
            // to Orientation_270 when the key is missing.
            this.BWThreshold = DefaultBWThreshold;
        }

        /// <summary>
        /// Builds a default setting whose only difference is automatic paper detection;
        /// GetPaperArea maps AutoDetect to A4 dimensions for saving.
        /// </summary>
        public static ScanSetting CrerateSimpleScanSetting()
        {
            var setting = new ScanSetting();
            setting.PaperSize = PaperSize.AutoDetect;
            return setting;
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="setting"></param>
        public ScanSetting(ScanSetting setting)
        {
            // The save settings are copied through their own copy constructor, so the copy does
            // not share the SaveSetting objects with the source.
            this.SaveSettings = new SaveSetting(setting.SaveSettings);
            if (setting.SaveSettings2 != null)
            {
                this.SaveSettings2 = new SaveSetting(setting.SaveSettings2);
                // The second save setting is aligned with the first one's file-format setting
                // version, the same step that the file constructor and Save perform.
                this.SaveSettings2.SetCurrentFileFormatSettingVersion(this.SaveSettings);
            }
            // Uid, ExtProfilePath and ShouldSkipPaperSizeUpdate are not copied, so a copy keeps
            // Guid.Empty, no profile path and false until they are set.
            this.PaperSize = setting.PaperSize;
            this.PaperWidth = setting.PaperWidth;
            this.PaperHeight = setting.PaperHeight;
            this.DriverUIVisible = setting.DriverUIVisible;
            this.ImageType = setting.ImageType;
            this.ResolutionIndex = setting.ResolutionIndex;
            this.Resolution = setting.Resolution;
            this.Orientation = setting.Orientation;
            this.InputOrientation = setting.InputOrientation;
            this.DocumentSource = setting.DocumentSource;
            this.MivolixScanProfile = setting.MivolixScanProfile;
            this.ProfileType = setting.ProfileType;
            this.Brightness = setting.Brightness;
            this.Contrast = setting.Contrast;
            this.BWThreshold = setting.BWThreshold;
            this.ImageOption = setting.ImageOption;
            this.ShowConfirmation = setting.ShowConfirmation;
            this.Unsharpmask = setting.Unsharpmask;
            this.TextEnhancement = setting.TextEnhancement;
            this.Descreening = setting.Descreening;
            this.CorrectDocumentSkew = setting.CorrectDocumentSkew;
            this.BlankPageSkip = setting.BlankPageSkip;
            this.RemovePunchHoles = setting.RemovePunchHoles;
            this.DoubleFeedDetection = setting.DoubleFeedDetection;
            this.CustomDSData = setting.CustomDSData;
            this.Name = setting.Name;
            this.ShowScanPreview = setting.ShowScanPreview;
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="file"></param>
        public ScanSetting(string file, string plgFile = null)
        {
            //Constructor  process
            this.SaveSettings = new SaveSetting(file);

            // The settings file is loaded a second time as a raw document, because this
            // constructor reads the General and Advanced keys itself.
            IniDocument document = new IniDocument();
            document.Load(file);
            if (document.HasSection(Save2Key))
            {
                this.SaveSettings2 = new SaveSetting(file, Save2Key);
                this.SaveSettings2.SetCurrentFileFormatSettingVersion(this.SaveSettings);
            }

            // These flags start true and are passed by ref to the three Advanced reads below. If
            // any of them ends false, the corresponding setting is filled from a scan profile
            // further down.
            bool textEnhancementExists = true;
            bool correctDocumentSkewExists = true;
            bool doubleFeedDetectionExists = true;
            // Each read supplies its own default for a missing key, for example DocSize falls back
            // to A4 and Resolution to 200.
            this.PaperSize = (PaperSize)document.GetValueAsInt(GeneralKey, "DocSize", (int)PaperSize.A4);
            // The fallback dimensions here (8.26 x 11.67) are not the same as the 8.27 x 11.69
            // used by the default constructor and GetPaperArea.
            this.PaperWidth = (float)document.GetValueAsDouble(GeneralKey, "Width", 8.26f);
            this.PaperHeight = (float)document.GetValueAsDouble(GeneralKey, "Height", 11.67f);
            this.DriverUIVisible = document.GetValueAsInt(GeneralKey, "ShowUI", 0) != 0;
            this.ImageType = (ImageType)document.GetValueAsInt(GeneralKey, "ImageType", 0);
            this.ResolutionIndex = (ResolutionIndex)document.GetValueAsInt(GeneralKey, "QualityIndex", (int)DocumentCapture.ResolutionIndex.Middle);
            this.Resolution = document.GetValueAsInt(GeneralKey, "Resolution", 200);
            this.Orientation = (ScanOrientation)document.GetValueAsInt(GeneralKey, "Orientation", (int)ScanOrientation.Portrait);
            this.InputOrientation = (ScanOrientation)document.GetValueAsInt(GeneralKey, "InputOrientation", (int)ScanOrientation.Orientation_270);
            this.DocumentSource = (DocumentSource)document.GetValueAsInt(GeneralKey, "DocSource", (int)DocumentCapture.DocumentSource.Auto);
            this.MivolixScanProfile = document.GetValueAsString(GeneralKey, "StrDocType", string.Empty);
            this.ProfileType = (ScanProfileType)document.GetValueAsInt(GeneralKey, "DocType", (int)ScanProfileType.Text);
            this.Brightness = document.GetValueAsInt(GeneralKey, "Brightness", 0);
            this.Contrast = document.GetValueAsInt(GeneralKey, "Contrast", 0);
            this.BWThreshold = document.GetValueAsInt(GeneralKey, "BWThreshold", DefaultBWThreshold);
            this.ImageOption = (ImageOption)document.GetValueAsInt(GeneralKey, "ImageOption", (int)ImageOption.Off);
            this.ShowConfirmation = document.GetValueAsInt(GeneralKey, "ShowConfirmation", 0) != 0;
            // ShowScanPreview defaults to false when the key is missing, although the property
            // initializer and the default constructor leave it true.
            this.ShowScanPreview = document.GetValueAsInt(GeneralKey, "ShowScanPreview", 0) != 0;

            this.Unsharpmask = document.GetValueAsInt(AdvancedKey, "UnsharpMask", 0) != 0;
            this.TextEnhancement = document.GetValueAsInt(AdvancedKey, "ADE", 0, ref textEnhancementExists) != 0;
            this.Descreening = document.GetValueAsInt(AdvancedKey, "Descreen", 0) != 0;
            this.CorrectDocumentSkew = document.GetValueAsInt(AdvancedKey, "CorrectDocumentSkew", 0, ref correctDocumentSkewExists) != 0;
            this.BlankPageSkip = document.GetValueAsInt(AdvancedKey, "BlankPageSkip", 0) != 0;
            this.RemovePunchHoles = document.GetValueAsInt(AdvancedKey, "RemovePunchHoles", 0) != 0;
            this.DoubleFeedDetection = document.GetValueAsInt(AdvancedKey, "DoubleFeedDetection", 0, ref doubleFeedDetectionExists) != 0;
            // This value is usually the bare file name written by Save, for example "job.ssf"; an
            // empty value skips all profile handling below.
            this.ExtProfilePath = document.GetValueAsString(AdvancedKey, "ExtProfilePath", string.Empty);

            if (string.IsNullOrEmpty(this.ExtProfilePath) == false)
            {
                string profilePath = this.ExtProfilePath;
                // A path without a directory part is taken as relative to the settings file's
                // folder, for example "job.ssf" next to "C:\p\job.scs" becomes "C:\p\job.ssf".
                // Backfill and merging happen only in this relative case.
                if (string.IsNullOrEmpty(Path.GetDirectoryName(this.ExtProfilePath)))
                {
                    profilePath = Path.Combine(Path.GetDirectoryName(file), this.ExtProfilePath);
                    // Backfill is needed only when at least one of the three Advanced keys was
                    // absent from the file; otherwise the merge branch below runs.
                    if (!(textEnhancementExists && correctDocumentSkewExists && doubleFeedDetectionExists))
                    {
                        string referenceSsfPath = profilePath;
                        string modelNumber = string.Empty;
                        // Without a sibling profile file, a per-model default profile is used
                        // instead, located under the data folder as
                        // ScanProfiles\<model>\default.essf2.
                        if (!File.Exists(profilePath))
                        {
                            var epp = file.Split(Path.DirectorySeparatorChar);
                            // The model is taken from a path segment starting with "Model"; for
                            // example, a segment "ModelABC" yields "ABC". The loop does not break,
                            // so the last such segment wins, and with none the model stays empty.
                            foreach (var folder in epp)
                            {
                                if (folder.StartsWith("Model"))
                                {
                                    modelNumber = folder.Substring("Model".Length);
                                }
                            }
                            // When the model is empty, Path.Combine drops the empty segment, so
                            // this points at ScanProfiles\default.essf2.
                            referenceSsfPath = Path.Combine(SpecialPath.DocumentCaptureDataFolder, "ScanProfiles", modelNumber, "default.essf2");
                        }
                        //epsonscanprofile load from scp (scprofile)
                        var profile = this.LoadProfile(file, referenceSsfPath, modelNumber);
                        // LoadProfile gives null when neither the reference file nor a device
                        // query produced a profile; the missing keys then keep their false
                        // defaults and the file is not rewritten.
                        if (profile != null)
                        {
                            #region TextEnhancement settings
                            // Only the flags whose keys were missing are taken from the profile;
                            // values read from the file are kept.
                            if (!textEnhancementExists)
                            {
                                this.TextEnhancement = profile.TextEnhancement;
                            }
                            #endregion
                            #region CorrectDocumentSkew settings
                            if (!correctDocumentSkewExists)
                            {
                                this.CorrectDocumentSkew = profile.SkewCorrection;
                            }
                            #endregion
                            #region DoubleFeedDetection Settings
                            if (!doubleFeedDetectionExists)
                            {
                                this.DoubleFeedDetection = profile.DoubleFeedDetection;
                            }
                            #endregion
                            // Overwrite setting information based on working properties
                            document.SetValueAsInt(AdvancedKey, "ADE", (this.TextEnhancement ? 1 : 0));
                            // Writing all three keys, including any that already existed, ensures
                            // that the next load finds every flag present and skips this backfill.
                            document.SetValueAsInt(AdvancedKey, "CorrectDocumentSkew", (this.CorrectDocumentSkew ? 1 : 0));
                            document.SetValueAsInt(AdvancedKey, "DoubleFeedDetection", (this.DoubleFeedDetection ? 1 : 0));
                            //Save the corrected scanSettingDoc to scs file (update immediately)
                            document.Save(file);
                        }
                    }
                    else
                    {
                        // Merging needs both an existing profile file and a plgFile whose sibling
                        // "<name>_merge.ssf" holds the overrides.
                        if (File.Exists(profilePath) && !string.IsNullOrEmpty(plgFile))
                        {
                            // Load merged ssf file (merged ssf file was scs file's directory)
                            try
                            {
                                var dir = Path.GetDirectoryName(plgFile);
                                var fileName = Path.GetFileNameWithoutExtension(plgFile);
                                // For example, plgFile "C:\p\job.scp" gives "C:\p\job_merge.ssf",
                                // which is the same name LoadProfile writes when it is called with
                                // a .scp path.
                                var mergeFile = Path.Combine(dir, $"{fileName}_merge.ssf");
                                if (File.Exists(mergeFile))
                                {
                                    MergeSsfFile(profilePath, mergeFile);
                                    // The merge file is deleted after a merge, so its overrides
                                    // are applied once; an exception in MergeSsfFile or Delete is
                                    // logged and construction continues.
                                    File.Delete(mergeFile);
                                }
                            }
                            catch (Exception ex)
                            {
                                DCPLog.Error(ex);
                            }
                        }
                    }
                }
                // The profile text is read after any backfill or merge, so CustomDSData reflects
                // the merged file. An absolute ExtProfilePath reaches this line directly.
                this.LoadCustomDSData(profilePath);
            }
            this.Name = document.GetValueAsString(GeneralKey, "Name", string.Empty);
            // A missing or malformed Uid leaves the property at Guid.Empty.
            if (Guid.TryParse(document.GetValueAsString(GeneralKey, "Uid", string.Empty), out Guid parsedUid))
            {
                this.Uid = parsedUid;
            }
        }

        /// <summary>
        /// Save writes this value as the General "Uid" key, and the file constructor reads it back
        /// when it parses as a Guid.
        /// </summary>
        public Guid Uid { get; set; } = Guid.Empty;

        #endregion

        #region Public method

        /// <summary>
        /// Whether the setting scans both sides without stitching
        /// </summary>
        public bool IsDuplex
        {
            get
            {
                // Both duplex sources use the same test. With no profile text, or text the parser
                // cannot turn into a profile, duplex is assumed; a profile with any stitching mode
                // other than None makes this false.
                if (this.DocumentSource == DocumentSource.DuplexADF)
                {
                    if (string.IsNullOrEmpty(this.CustomDSData))
                    {
                        return true;
                    }
                    IScanProfile scanProfile = Scanner.MivolixScanProfile.Create(this.CustomDSData, null);
                    return scanProfile == null || scanProfile.Stitching == StitchingMode.None;
                }
                if (this.DocumentSource == DocumentSource.ADF_Duplex_Carrier_Sheet)
                {
                    if (string.IsNullOrEmpty(this.CustomDSData))
                    {
                        return true;
                    }
                    IScanProfile scanProfile = Scanner.MivolixScanProfile.Create(this.CustomDSData, null);
                    return scanProfile == null || scanProfile.Stitching == StitchingMode.None;
                }
                // Every other document source is treated as single-sided.
                return false;
            }
        }

        /// <summary>
        /// Save scan settings
        /// </summary>
        /// <param name="file">path to save settings.</param>
        public void Save(string file)
        {
            IniDocument document = new IniDocument();
            document.SetValueAsInt(GeneralKey, "DocSize", (int)this.PaperSize);
            // If PaperSize is a standard size, save the value of that size. 
            // Otherwise, the value of the current PaperWidth and PaperHeight will be saved.
            if (this.PaperSize != PaperSize.UserDefined && this.ShouldSkipPaperSizeUpdate == false)
            {
                DcRectangleF area = GetPaperArea(this.PaperSize);
                document.SetValueAsDouble(GeneralKey, "Width", area.Width);
                document.SetValueAsDouble(GeneralKey, "Height", area.Height);
            }
            else
            {
                document.SetValueAsDouble(GeneralKey, "Width", this.PaperWidth);
                document.SetValueAsDouble(GeneralKey, "Height", this.PaperHeight);
            }
            document.SetValueAsInt(GeneralKey, "Version", SettingVersion);
            document.SetValueAsInt(GeneralKey, "ShowUI", (this.DriverUIVisible ? 1 : 0));
            document.SetValueAsInt(GeneralKey, "ImageType", (int)this.ImageType);
            document.SetValueAsInt(GeneralKey, "QualityIndex", (int)this.ResolutionIndex);
            document.SetValueAsInt(GeneralKey, "Resolution", this.Resolution);
            document.SetValueAsInt(GeneralKey, "Orientation", (int)this.Orientation);
            document.SetValueAsInt(GeneralKey, "InputOrientation", (int)this.InputOrientation);
            document.SetValueAsInt(GeneralKey, "DocSource", (int)this.DocumentSource);
            document.SetValueAsString(GeneralKey, "StrDocType", this.MivolixScanProfile);
            document.SetValueAsInt(GeneralKey, "DocType", (int)this.ProfileType);
            document.SetValueAsInt(GeneralKey, "Brightness", this.Brightness);
            document.SetValueAsInt(GeneralKey, "Contrast", this.Contrast);
            document.SetValueAsInt(GeneralKey, "BWThreshold", this.BWThreshold);
            document.SetValueAsInt(GeneralKey, "ImageOption", (int)this.ImageOption);
            document.SetValueAsInt(GeneralKey, "ShowConfirmation", (this.ShowConfirmation ? 1 : 0));
            // The four derived mode flags are each parsed from CustomDSData at this point; the
            // constructor does not read these four keys back.
            document.SetValueAsInt(GeneralKey, "AutoFeedMode", (this.AutoFeedMode ? 1 : 0));
            document.SetValueAsInt(GeneralKey, "ShowScanPreview", (this.ShowScanPreview ? 1 : 0));
            document.SetValueAsInt(GeneralKey, "ContinueAutoFeedMode", (this.ContinueAutoFeedMode ? 1 : 0));
            document.SetValueAsInt(GeneralKey, "UsePassportCarrierSheet", (this.UsePassportCarrierSheet ? 1 : 0));
            document.SetValueAsInt(GeneralKey, "BookScanMode", (this.BookScanMode ? 1 : 0));

            document.SetValueAsInt(AdvancedKey, "UnsharpMask", (this.Unsharpmask ? 1 : 0));
            document.SetValueAsInt(AdvancedKey, "ADE", (this.TextEnhancement ? 1 : 0));
            document.SetValueAsInt(AdvancedKey, "Descreen", (this.Descreening ? 1 : 0));
            document.SetValueAsInt(AdvancedKey, "CorrectDocumentSkew", (this.CorrectDocumentSkew ? 1 : 0));
            document.SetValueAsInt(AdvancedKey, "BlankPageSkip", (this.BlankPageSkip ? 1 : 0));
            document.SetValueAsInt(AdvancedKey, "RemovePunchHoles", (this.RemovePunchHoles ? 1 : 0));
            document.SetValueAsInt(AdvancedKey, "DoubleFeedDetection", (this.DoubleFeedDetection ? 1 : 0));

            // ExtProfilePath is stored without a directory, so the settings file and its profile
            // can be moved together; for example "C:\p\job.scs" stores "job.ssf".
            this.ExtProfilePath = Path.GetFileNameWithoutExtension(file) + ".ssf";
            document.SetValueAsString(AdvancedKey, "ExtProfilePath", this.ExtProfilePath);
            // This call must come before document.Save below, because it may add the
            // IsMivolixScanStitching key to the same document.
            this.SaveCustomDSData(document, Path.Combine(Path.GetDirectoryName(file) , Path.GetFileNameWithoutExtension(file) + ".ssf"));

            document.SetValueAsString(GeneralKey, "Name", this.Name);
            document.SetValueAsString(GeneralKey, "Uid", this.Uid.ToString());
            // The main document is written first, and then the save settings write to the same
            // file path.
            document.Save(file);

            this.SaveSettings.Save(file);
            if (this.SaveSettings2 != null)
            {
                // The version is aligned again before saving, so the second section is written
                // with the first setting's file-format version.
                this.SaveSettings2.SetCurrentFileFormatSettingVersion(this.SaveSettings);
                this.SaveSettings2.Save(file, Save2Key);
            }
        }

        /// <summary>
        /// load custom ds data
        /// </summary>
        /// <param name="profilePath">profile path</param>
        public void LoadCustomDSData(string profilePath)
        {
            try
            {
                // A missing profile file leaves CustomDSData unchanged rather than clearing it.
                if (!File.Exists(profilePath))
                {
                    return;
                }

                // The encoding is detected from a byte-order mark when one is present; otherwise
                // the system default code page is used. This matches both encodings that
                // SaveCustomDSData can write.
                using (StreamReader streamReader = new StreamReader(profilePath, System.Text.Encoding.Default, true))
                {
                    this.CustomDSData = streamReader.ReadToEnd();
                }
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// save custum ds data
        /// </summary>
        /// <param name="scanSettingDoc">scanSetting</param>
        /// <param name="profilePath">profile path</param>
        private void SaveCustomDSData(IniDocument scanSettingDoc, string profilePath)
        {
            // With no profile data, no .ssf is written and IsMivolixScanStitching is not set.
            if (string.IsNullOrEmpty(this.CustomDSData))
            {
                return;
            }

            try
            {
                Encoding encode1 = Encoding.Unicode;
                // Text the parser recognizes as SSF is written in the system default code page,
                // and everything else is written as UTF-16.
                if (Scanner.MivolixScanProfile.IsSSF(this.CustomDSData))
                {
                    encode1 = Encoding.Default;
                }
                // The profile file is overwritten, not appended to.
                using (StreamWriter streamWriter = new StreamWriter(profilePath, false, encode1))
                {
                    streamWriter.Write(this.CustomDSData);
                }


                // The stitching flag is written only when the text parses into a profile;
                // otherwise the key is left as it is in the document.
                var profile = Scanner.MivolixScanProfile.Create(this.CustomDSData, null);
                if (profile != null)
                {
                    var iniDoc = new IniDocument();
                    iniDoc.CreateFromString(this.CustomDSData);
                    if (profile.Stitching != StitchingMode.None)
                    {
                        scanSettingDoc.SetValueAsInt(AdvancedKey, "IsMivolixScanStitching", 1);
                    }
                    else
                    {
                        scanSettingDoc.SetValueAsInt(AdvancedKey, "IsMivolixScanStitching", 0);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch
            {
            }
        }


        /// <summary>
        /// Numerical resolution selected 
        /// </summary>
        /// <param name="resolutionIndex"></param>
        /// <returns></returns>
        public int GetResolutionValue(ResolutionIndex resolutionIndex)
        {
            // For example, High gives 600 and Low gives 200. Custom returns the stored Resolution,
            // and any unlisted index falls back to 300, like Middle.
            int resolution;
            switch (resolutionIndex)
            {
                case ResolutionIndex.Custom:
                    resolution = this.Resolution;
                    break;
                case ResolutionIndex.High:
                    resolution = 600;
                    break;
                case ResolutionIndex.Low:
                    resolution = 200;
                    break;
                case ResolutionIndex.Middle:
                    resolution = 300;
                    break;
                default:
                    resolution = 300;
                    break;
            }
            return resolution;
        }

        /// <summary>
        /// Get paper size to the inch
        /// </summary>
        /// <param name="paperSize"></param>
        /// <returns></returns>
        public static DcRectangleF GetPaperArea(PaperSize paperSize)
        {
            // Returned areas are in inches with width smaller than height. AutoDetect, A4,
            // UserDefined and any other unlisted size all yield the A4 area 8.27 x 11.69.
            DcRectangleF area;
            switch (paperSize)
            {
                case PaperSize.A3:
                    area = new DcRectangleF(0, 0, 11.69f, 16.54f);
                    break;
                case PaperSize.A5:
                    area = new DcRectangleF(0, 0, 5.83f, 8.27f);
                    break;
                case PaperSize.A6:
                    area = new DcRectangleF(0, 0, 4.13f, 5.83f);
                    break;
                case PaperSize.AutoDetect:
                    area = new DcRectangleF(0, 0, 8.27f, 11.69f);
                    break;
                case PaperSize.B4:
                    area = new DcRectangleF(0, 0, 10.12f, 14.33f);
                    break;
                case PaperSize.B5:
                    area = new DcRectangleF(0, 0, 7.17f, 10.12f);
                    break;
                case PaperSize.Legal:
                    area = new DcRectangleF(0, 0, 8.5f, 14.0f);
                    break;
                case PaperSize.Letter:
                    area = new DcRectangleF(0, 0, 8.5f, 11.0f);
                    break;
                case PaperSize.Tabloid:
                    area = new DcRectangleF(0, 0, 11.0f, 17.0f);
                    break;
                case PaperSize.A0:
                    area = new DcRectangleF(0, 0, 33.11f, 46.81f);
                    break;
                case PaperSize.A1:
                    area = new DcRectangleF(0, 0, 23.39f, 33.11f);
                    break;
                case PaperSize.A2:
                    area = new DcRectangleF(0, 0, 16.54f, 23.39f);
                    break;
                case PaperSize.B1_JIS:
                    area = new DcRectangleF(0, 0, 28.66f, 40.55f);
                    break;
                case PaperSize.B2_JIS:
                    area = new DcRectangleF(0, 0, 20.28f, 28.66f);
                    break;
                case PaperSize.B3_JIS:
                    area = new DcRectangleF(0, 0, 14.33f, 20.28f);
                    break;
                case PaperSize.A4:
                default:
                    area = new DcRectangleF(0, 0, 8.27f, 11.69f);
                    break;
            }
            return area;
        }

        /// <summary>
        /// setting delete
        /// </summary>
        /// <param name="basePath"></param>
        internal void DeleteSetting(string basePath)
        {
            // Only the profile file is deleted; the settings file itself is not touched here. A
            // relative ExtProfilePath is resolved against basePath, the same way the file
            // constructor resolves it against the settings folder.
            if (string.IsNullOrEmpty(this.ExtProfilePath) == false)
            {
                string profilePath = this.ExtProfilePath;
                if (string.IsNullOrEmpty(Path.GetDirectoryName(this.ExtProfilePath)))
                {
                    profilePath = Path.Combine(basePath, this.ExtProfilePath);
                }

                if (File.Exists(profilePath))
                {
                    File.Delete(profilePath);
                }
            }
        }

        /// <summary>
        /// Copy the scan properties of another setting
        /// </summary>
        /// <param name="setting"></param>
        public void SyncScanProperties(ScanSetting setting)
        {
            // Only capture-related values are copied. CustomDSData, profile name and type, save
            // settings, Name, Uid and the confirmation and preview flags stay as they were.
            this.BlankPageSkip = setting.BlankPageSkip;
            this.Brightness = setting.Brightness;
            this.BWThreshold = setting.BWThreshold;
            this.Contrast = setting.Contrast;
            this.CorrectDocumentSkew = setting.CorrectDocumentSkew;
            this.Descreening = setting.Descreening;
            this.DocumentSource = setting.DocumentSource;
            this.DoubleFeedDetection = setting.DoubleFeedDetection;
            this.DriverUIVisible = setting.DriverUIVisible;
            this.ImageOption = setting.ImageOption;
            this.ImageType = setting.ImageType;
            this.InputOrientation = setting.InputOrientation;
            this.Orientation = setting.Orientation;
            this.PaperHeight = setting.PaperHeight;
            this.PaperSize = setting.PaperSize;
            this.PaperWidth = setting.PaperWidth;
            this.RemovePunchHoles = setting.RemovePunchHoles;
            this.Resolution = setting.Resolution;
            this.ResolutionIndex = setting.ResolutionIndex;
            this.TextEnhancement = setting.TextEnhancement;
            this.Unsharpmask = setting.Unsharpmask;
        }

        /// <summary>
        /// Run the project runner with the given arguments and wait for it to finish
        /// </summary>
        /// <param name="cmd">command line arguments</param>
        /// <returns>true if the runner was started</returns>
        public static bool ES2PRExecute(string cmd)
        {
            // The lock object is shared through CommonLockObj, so runner launches from here and
            // from any other holder of the same object run one at a time.
            lock (_lock)
            {
                // An empty RunnerPath, which is what a failed lookup returns, also fails this
                // check, so the method returns false without starting anything.
                if (!File.Exists(RunnerPath))
                {
                    return false;
                }
                ProcessStartInfo startInfo = new ProcessStartInfo(RunnerPath, cmd);
                startInfo.UseShellExecute = false;
                // The call blocks until the runner exits; its exit code is not inspected, so true
                // only means a process was started.
                using (Process process = Process.Start(startInfo))
                {
                    if (process != null)
                    {
                        process.WaitForExit();
                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Path to the project runner; the newer of the installed and the bundled one
        /// </summary>
        public static string RunnerPath
        {
            get
            {
                if (string.IsNullOrEmpty(_runnerPath))
                {
                    string installedPath = string.Empty;
                    string baseModulePath = string.Empty;
                    // The lookup reads the 32-bit registry view of HKLM, so a 64-bit process sees
                    // the same key as a 32-bit one.
                    using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    {
                        using (RegistryKey subKey = baseKey.OpenSubKey("Software\\MIVOLIX\\Mivolix Scan 2\\", false))
                        {
                            if (subKey != null)
                            {
                                baseModulePath = (string)subKey.GetValue("BaseModulePath", string.Empty);
                            }
                        }
                        if (!string.IsNullOrEmpty(baseModulePath))
                        {
                            installedPath = Path.Combine(baseModulePath, "core", "ES2ProjectRunner.exe");
                        }
                    }
                    // Without an installed runner nothing is cached, and the empty string is
                    // returned; the bundled copy alone is not used.
                    if (string.IsNullOrEmpty(installedPath) || !File.Exists(installedPath))
                    {
                        return _runnerPath;
                    }
                    _runnerPath = installedPath;
                    string bundledPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ES2ProjectRunner.exe");
                    if (!string.IsNullOrEmpty(bundledPath) && File.Exists(bundledPath))
                    {
                        FileVersionInfo bundledInfo = FileVersionInfo.GetVersionInfo(bundledPath);
                        FileVersionInfo installedInfo = FileVersionInfo.GetVersionInfo(installedPath);
                        // new Version throws on a null or unparsable FileVersion, and that
                        // exception leaves this getter.
                        Version bundledVersion = new Version(bundledInfo.FileVersion);
                        Version installedVersion = new Version(installedInfo.FileVersion);
                        if (bundledVersion >= installedVersion)
                        {
                            _runnerPath = bundledPath;
                        }
                    }
                }
                return _runnerPath;
            }
            set
            {
                // Setting a non-empty value bypasses the registry lookup; setting an empty value
                // makes the next read look it up again.
                _runnerPath = value;
            }
        }

        #region Private method

        private IScanProfile LoadProfile(string scpfilePath,
            string referenceSsfPath,
            string modelNumber)
        {
            // esProfile holds the raw profile text from whichever source succeeds, and scanProfile
            // its parsed form; both must be set for the filtered override file to be written
            // below.
            IScanProfile scanProfile = null;
            var esProfile = string.Empty;
            // A reference profile file takes priority; the device is queried only when that file
            // is missing and a model number is known.
            if (File.Exists(referenceSsfPath))
            {
                esProfile = File.ReadAllText(referenceSsfPath);
                scanProfile = Scanner.MivolixScanProfile.Create(esProfile, null);
            }
            else if (!string.IsNullOrEmpty(modelNumber))
            {
                // Get address
                var addr = GetAddress(modelNumber);
                // An empty address means the model's connection could not be found, and the device
                // query is skipped.
                if (!string.IsNullOrEmpty(addr))
                {
                    var getAllValsPath = Path.Combine(Path.GetTempPath(), "getval_All.ini");
                    // Get all scan profile info 
                    var getAllcmd = $"/getval /modelId:\"{modelNumber}\" /out:\"{getAllValsPath}\" /addr:\"{addr}\" /key:\"kDrvSerializedAllValues\" /reset";

                    if (ES2PRExecute(getAllcmd) && File.Exists(getAllValsPath))
                    {
                        // The output must have the Root shape: an object whose
                        // kDrvSerializedAllValues member has a String property carrying the
                        // profile text.
                        var v = JsonConvert.DeserializeObject<Root>(File.ReadAllText(getAllValsPath));
                        if (v != null)
                        {
                            esProfile = v.kDrvSerializedAllValues.String;
                            scanProfile = Scanner.MivolixScanProfile.Create(esProfile, null);
                        }
                        // The temp output file is deleted after it is read, whether or not it
                        // deserialized to an object.
                        File.Delete(getAllValsPath);
                    }
                }
            }
            if (!string.IsNullOrEmpty(esProfile) && scanProfile != null)
            {
                // JObject.Parse requires the profile text to be a JSON object; an exception from
                // it is not caught here and leaves the constructor that called this method.
                JObject profileObj = JObject.Parse(esProfile);
                JObject jobject = new JObject();
                // Only text-enhancement, double-feed and deskew keys are copied, so the override
                // file written below can change just those settings when merged into a profile.
                foreach (var key in new[] {
                        "ESDocImageOption",
                        "ESDocImageOption2nd",
                        "ESDocTETSensitivity",
                        "ESDocTETSensitivity2nd",
                        "ESDocTETThreshold",
                        "ESDocTETThreshold2nd",
                        "ESDocTETReductionLevel",
                        "ESDocTETReductionLevel2nd",
                        "ESDocTETCreaseReduction",
                        "ESDocTETCreaseReduction2nd",
                        "ESTextEnhanceColorGrayMode",
                        "ESTextEnhanceColorGrayMode2nd",
                        "ESTextEnhanceColorGrayLevel",
                        "ESTextEnhanceColorGrayLevel2nd",
                        "ESTextEnhanceColorGrayRemovaHalftoneDot",
                        "ESTextEnhanceColorGrayRemovaHalftoneDot2nd",
                        "ESTextEnhanceMonoAdvancedMakeBackgroundLightLevel",
                        "ESTextEnhanceMonoAdvancedMakeBackgroundLightLevel2nd",
                        "ESTextEnhanceMonoAdvancedRemoveBlackDotLevel",
                        "ESTextEnhanceMonoAdvancedRemoveBlackDotLevel2nd",
                        "ESTextEnhanceForOCRRemoveBlackDot",
                        "ESTextEnhanceForOCRRemoveBlackDot2nd",
                        "ESUIDoubleFeedDetection",
                        "ESDoubleFeedDetection",
                        "ESDoubleFeedDetectionPaperThickness",
                        "ESUIDoubleFeedDetectionAreaMin",
                        "ESUIDoubleFeedDetectionAreaMax",
                        "ESDoubleFeedDetectionLength",
                        "ESDoubleFeedDetectionLengthValue",
                        "ESUIDoubleFeedDetectionLengthValue",
                        "ESDoubleFeedDetectionImage",
                        "ESDocContentDeskew",
                        "ESDocPaperDeskew",
                    })
                {
                    var jtoken = profileObj[key];
                    // Keys absent from the source profile are simply left out of the override
                    // object.
                    if (jtoken != null)
                        jobject[key] = jtoken;
                }
                string jsonStr = JsonConvert.SerializeObject(jobject, Newtonsoft.Json.Formatting.Indented);
                var ext = Path.GetExtension(scpfilePath);
                // The override file is written only for a .scp settings path; for any other
                // extension the filtered JSON is discarded and only the parsed profile is
                // returned.
                if (ext.Equals(".scp", StringComparison.OrdinalIgnoreCase))
                {
                    var path = Path.GetDirectoryName(scpfilePath);
                    var fname = Path.GetFileNameWithoutExtension(scpfilePath) + $"_merge.ssf";
                    var mergeSsfPath = Path.Combine(path, fname);
                    // It is written as UTF-16, the encoding that MergeSsfFile uses to read the
                    // priority file.
                    File.WriteAllText(mergeSsfPath, jsonStr, System.Text.Encoding.Unicode);
                }
            }
            return scanProfile;
        }

        /// <summary>
        /// Gets the model's address.
        /// </summary>
        /// <param name="modelNumber">The model number.</param>
        /// <returns>the model's address.</returns>
        private string GetAddress(string modelNumber)
        {
            var getConnectIniPath = Path.Combine(Path.GetTempPath(), "spr_connectInfo_tmp.ini");
            // The runner writes the connection info as an INI file with an "Info" section to this
            // temp path.
            string getConnectInfoCmd = $"/getConnectInfo /modelId:\"{modelNumber}\" /out:\"{getConnectIniPath}\"";
            string result = string.Empty;
            if (ES2PRExecute(getConnectInfoCmd) && File.Exists(getConnectIniPath))
            {
                IniDocument doc = new IniDocument();
                doc.Load(getConnectIniPath);
                var connType = doc.GetValueAsString("Info", "ConnectType", "");
                var address = doc.GetValueAsString("Info", "Address", "");
                if (!string.IsNullOrEmpty(connType))
                {
                    // A USB connection is reported with the fixed address "LOCAL"; any other
                    // connection type uses the Address value as written, which may be empty.
                    if (connType == "USB")
                    {
                        result = "LOCAL";
                    }
                    else
                    {
                        result = address;
                    }
                }
                // The temp file is deleted once read; when the runner did not produce it, the
                // result stays empty.
                File.Delete(getConnectIniPath);
            }
            return result;
        }

        /// <summary>
        /// Top-level keys of the priority file overwrite or add to the original, and keys found
        /// only in the original are kept. The priority file is read as UTF-16, the original with
        /// BOM detection and the system default encoding otherwise. A parse or IO error is
        /// logged and leaves the original file unchanged.
        /// </summary>
        private void MergeSsfFile(string originalSsfPath, string prioritySsfPath)
        {
            if (File.Exists(originalSsfPath) && File.Exists(prioritySsfPath))
            {
                try
                {
                    // The priority file is the one LoadProfile writes in UTF-16, so it is read
                    // with that encoding.
                    var priorityDoc = File.ReadAllText(prioritySsfPath, System.Text.Encoding.Unicode);
                    var originalDoc = File.ReadAllText(originalSsfPath, System.Text.Encoding.Default);
                    var priorityEss = JObject.Parse(priorityDoc);
                    var originalEss = JObject.Parse(originalDoc);
                    foreach (var jProperty in priorityEss.Properties())
                    {
                        // The replacement is shallow: a nested object in the priority file
                        // replaces the whole original value. For example, {"A":1,"B":2} merged
                        // with {"B":3,"C":4} gives {"A":1,"B":3,"C":4}.
                        originalEss[jProperty.Name] = jProperty.Value;
                    }
                    // The merged profile is rewritten as indented UTF-16, whatever encoding the
                    // original used; LoadCustomDSData later detects this encoding from the
                    // byte-order mark.
                    File.WriteAllText(originalSsfPath, originalEss.ToString(Newtonsoft.Json.Formatting.Indented), System.Text.Encoding.Unicode);
                }
                catch (Exception ex)
                {
                    DCPLog.Error(ex);
                }
            }
        }
        #endregion
        #endregion
    }
}
