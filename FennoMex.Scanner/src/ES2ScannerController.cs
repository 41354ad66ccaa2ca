/*
 * Runs an external helper executable as a set of commands and reads back what it leaves on disk.
 * Each nested adapter class builds one command line in MakeCommandArguments. Execute resolves the
 * helper path, starts it under a process-wide lock, waits for it, casts the exit code to Result
 * and passes it back to the same adapter's ExecuteResult, which parses an INI or JSON output file
 * and then usually deletes it. Output paths come from shared static folders: the temp folder for
 * fixed-name result files, and a per-scanner settings file under a UserSetting folder beside the
 * assembly for settings commands. ExecuteWithPipe wraps Execute with an anonymous pipe so that
 * text the helper writes during a run reaches a callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using DocumentCapture;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO.Pipes;
using DocumentCaptureCore;
using System.Threading.Tasks;

namespace FennoMex.Scanner
{
    /// <summary>
    /// Driver Constants
    /// </summary>
    public static class ES2ScannerController
    {
        // Interfaces
        /// <summary>
        /// ControlÉNÉâÉXêßå‰ÉCÉìÉ^Å[ÉtÉFÅ[ÉX
        /// </summary>
        public interface IScannerControlAdapter<T>
        {
            /// <summary>
            /// ComanndArguments
            /// </summary>
            string MakeCommandArguments();
            /// <summary>
            /// ParseResult
            /// </summary>
            /// <param name="result">ResultÉtÉ@ÉCÉã</param>
            T ExecuteResult(Result result);

        }

        /// <summary>
        /// PipeHandlingControlÉNÉâÉXêßå‰ÉCÉìÉ^Å[ÉtÉFÅ[ÉX
        /// </summary>
        public interface IPipeHandlingScannerControlAdapter<T> : IScannerControlAdapter<T>
        {
            /// <summary>
            /// ExecuteWithPipe assigns this before Execute calls MakeCommandArguments, so an
            /// adapter must read it while building its arguments and not earlier. Scan appends it
            /// as /serverPipe only when it is non-empty.
            /// </summary>
            string PipeServerHandleString { get; set; }
        }

        /// <summary>
        /// Public key strings that callers use to look up entries in dictionaries such as the one
        /// ParseGetValsJson returns. Compare keys by their string value, not by field name, because
        /// a few values are spelled differently from the field that holds them. These are static
        /// readonly rather than const, so they cannot be used as case labels in a switch.
        /// </summary>
        public static readonly string kDrvSupportedKeysKey = "kDrvSupportedKeys";
        public static readonly string kDrvTransferTypeKey = "kDrvTransferType";
        public static readonly string kDrvFunctionalUnitTypeKey = "kDrvFunctionalUnitType";
        public static readonly string kDrvGuidePositionKey = "kDrvGuidePosition";
        public static readonly string kDrvColorTypeKey = "kDrvColorType";
        public static readonly string kDrvColorType2ndKey = "kDrvColorType2nd";
        public static readonly string kDrvResolutionKey = "kDrvResolution";
        public static readonly string kDrvResolution2ndKey = "kDrvResolution2nd";
        public static readonly string kDrvScanAreaWidthKey = "kDrvScanWidth";
        public static readonly string kDrvScanAreaHeightKey = "kDrvScanHeight";
        public static readonly string kDrvScanAreaOffsetXKey = "kDrvScanOffsetX";
        public static readonly string kDrvScanAreaOffsetYKey = "kDrvScanOffsetY";
        public static readonly string kDrvScanAreaKey = "kDrvScanArea";
        public static readonly string kDrvDropoutColorKey = "kDrvDropoutColor";
        public static readonly string kDrvDropoutColor2ndKey = "kDrvDropoutColor2nd";
        public static readonly string kDrvOrientationKey = "kDrvOrientation";
        public static readonly string kDrvGammaKey = "kDrvGamma";
        public static readonly string kDrvDisplayGammaKey = "kDrvDisplayGamma";
        public static readonly string kDrvUnitKey = "kDrvUnit";
        public static readonly string kDrvImageFormatKey = "kDrvImageFormat";
        public static readonly string kDrvImageFormat2ndKey = "kDrvImageFormat2nd";
        public static readonly string kDrvMultiTIFFEnabledKey = "kDrvMultiTIFFEnabled";
        public static readonly string kDrvSearchablePDFEnabledKey = "kDrvSearchablePDFEnabled";
        public static readonly string kDrvPDFAEnabledKey = "kDrvPDFAEnabled";
        public static readonly string kDrvTIFFCompressionTypeKey = "kDrvTIFFCompressionType";
        public static readonly string kDrvDocumentSizeKey = "kDrvDocumentSize";
        public static readonly string kDrvCustomDocumentSizeKey = "kDrvCustomDocumentSize";
        public static readonly string kDrvCustomDocumentSizeWidthKey = "kDrvCustomDocumentSizeWidth";
        public static readonly string kDrvCustomDocumentSizeHeightKey = "kDrvCustomDocumentSizeHeight";
        public static readonly string kDrvThresholdKey = "kDrvThreshold";
        public static readonly string kDrvThreshold2ndKey = "kDrvThreshold2nd";
        public static readonly string kDrvBrightnessKey = "kDrvBrightness";
        public static readonly string kDrvBrightness2ndKey = "kDrvBrightness2nd";
        public static readonly string kDrvContrastKey = "kDrvContrast";
        public static readonly string kDrvContrast2ndKey = "kDrvContrast2nd";
        public static readonly string kDrvJPEGQualityKey = "kDrvJPEGQuality";
        public static readonly string kDrvDuplexKey = "kDrvDuplex";
        public static readonly string kDrvBindPositionKey = "kDrvBindPosition";
        public static readonly string kDrvDuplexTypeKey = "kDrvDuplexType";
        public static readonly string kDrvFlatbedTypeKey = "kDrvFlatbedType";
        public static readonly string kDrvDocumentLoadedKey = "kDrvDocumentLoaded";
        public static readonly string kDrvPagesToBeScannedKey = "kDrvPagesToBeScanned";
        public static readonly string kDrvDoubleFeedDetectionKey = "kDrvDoubleFeedDetection";
        public static readonly string kDrvLengthDoubleFeedDetectionKey = "kDrvLengthDoubleFeedDetection";
        public static readonly string kDrvLengthDoubleFeedDetectionLengthKey = "kDrvLengthDoubleFeedDetectionLength";
        public static readonly string kDrvDoubleFeedDetectionBeginPositionYKey = "kDrvDoubleFeedDetectionBeginPositionY";
        public static readonly string kDrvDoubleFeedDetectionEndPositionYKey = "kDrvDoubleFeedDetectionEndPositionY";
        public static readonly string kDrvAutoScanKey = "kDrvAutoScan";
        public static readonly string kDrvSemiAutoScanKey = "kDrvSemiAutoScan";
        public static readonly string kDrvBlankPageSkipKey = "kDrvBlankPageSkip";
        public static readonly string kDrvImageStitchingKey = "kDrvImageStitching";
        public static readonly string kDrvContentDeskewKey = "kDrvContentDeskew";
        public static readonly string kDrvPaperDeskewKey = "kDrvPaperDeskew";
        public static readonly string kDrvOvercanKey = "kDrvOverscan";
        public static readonly string kDrvOverScanMarginKey = "kDrvOverScanMargin";
        public static readonly string kDrvOpticalResolutionKey = "kDrvOpticalResolution";
        public static readonly string kDrvSerialNumberKey = "kDrvSerialNumber";
        public static readonly string kDrvVersionrKey = "kDrvVersion";
        public static readonly string kDrvModelIDKey = "kDrvModelID";
        public static readonly string kDrvProgressMeterKey = "kDrvProgressMeter";
        public static readonly string kDrvSuppressErrorKey = "kDrvSuppressError";
        public static readonly string kDrvUIOnlyKey = "kDrvUIOnly";
        public static readonly string kDrvDraftScanKey = "kDrvDraftScan";
        public static readonly string kDrvDocumentFeederLongScanHeightKey = "kDrvDocumentFeederLongScanHeight";
        public static readonly string kDrvDualImageKey = "kDrvDualImage";
        public static readonly string kDrvSerializedAllValuesKey = "kDrvSerializedAllValues";
        public static readonly string kDrvPixelTypeMinIsWhiteKey = "kDrvPixelTypeMinIsWhite";
        public static readonly string kDrvExposureModeKey = "kDrvExposureMode";
        public static readonly string kDrvDescreeningKey = "kDrvDescreening";
        public static readonly string kDrvDescreening2ndKey = "kDrvDescreening2nd";
        public static readonly string kDrvUnsharpMaskKey = "kDrvUnsharpMask";
        public static readonly string kDrvUnsharpMask2ndKey = "kDrvUnsharpMask2nd";
        public static readonly string kDrvAutoAreaSegmentationKey = "kDrvAutoAreaSegmentation";
        public static readonly string kDrvAutoAreaSegmentation2ndKey = "kDrvAutoAreaSegmentation2nd";
        public static readonly string kDrvTextEnhancementKey = "kDrvTextEnhancement";
        public static readonly string kDrvTextEnhancement2ndKey = "kDrvTextEnhancement2nd";
        public static readonly string kDrvBacklightCorrectionKey = "kDrvBacklightCorrection";
        public static readonly string kDrvColorRestorationKey = "kDrvColorRestoration";
        public static readonly string kDrvDustRemovalKey = "kDrvDustRemoval";
        public static readonly string kDrvColorEnhancementKey = "kDrvColorEnhancement";
        public static readonly string kDrvColorEnhancement2ndKey = "kDrvColorEnhancement2nd";
        public static readonly string kDrvPunchHoleRemovalKey = "kDrvPunchHoleRemoval";
        public static readonly string kDrvEdgeFillKey = "kDrvEdgeFill";
        public static readonly string kDrvEdgeFill2ndKey = "kDrvEdgeFill2nd";
        public static readonly string kDrvEdgeFillParamKey = "kDrvEdgeFillParam";
        public static readonly string kDrvEdgeFillParam2ndKey = "kDrvEdgeFillParam2nd";
        public static readonly string kDrvEdgeFillColorKey = "kDrvEdgeFillColor";
        public static readonly string kDrvEdgeFillPageWidthKey = "kDrvEdgeFillPageWidth";
        public static readonly string kDrvEdgeFillPageHeightKey = "kDrvEdgeFillPageHeight";
        public static readonly string kDrvEdgeFillLeftMarginKey = "kDrvEdgeFillLeftMargin";
        public static readonly string kDrvEdgeFillRightMarginKey = "kDrvEdgeFillRightMargin";
        public static readonly string kDrvEdgeFillTopMarginKey = "kDrvEdgeFillTopMargin";
        public static readonly string kDrvEdgeFillBottomMarginKey = "kDrvEdgeFillBottomMargin";
        public static readonly string kDrvColorSlipReductionKey = "kDrvColorSlipReduction";
        public static readonly string kDrvAutoExposureKey = "kDrvAutoExposure";
        public static readonly string kDrvAutoExposureImageKey = "kDrvAutoExposureImage";
        public static readonly string kDrvAutoExposureOriginXKey = "kDrvAutoExposureOriginX";
        public static readonly string kDrvAutoExposureOriginYKey = "kDrvAutoExposureOriginY";
        public static readonly string kDrvAutoExposureSizeWKey = "kDrvAutoExposureSizeW";
        public static readonly string kDrvAutoExposureSizeHKey = "kDrvAutoExposureSizeH";
        public static readonly string kDrvAutoExposureFilmTypeKey = "kDrvAutoExposureFilmType";
        public static readonly string kDrvAutoExposureScreenGammaKey = "kDrvAutoExposureScreenGamma";
        public static readonly string kDrvFilmTypeKey = "kDrvFilmType";
        public static readonly string kDrvCustomDropoutColorKey = "kDrvCustomDropoutColor";
        public static readonly string kDrvCustomDropoutColor2ndKey = "kDrvCustomDropoutColor2nd";
        public static readonly string kDrvCustomEnhanceColorKey = "kDrvCustomEnhanceColor";
        public static readonly string kDrvCustomEnhanceColor2ndKey = "kDrvCustomEnhanceColor2nd";
        public static readonly string kDrvCustomColorHueMinKey = "kDrvCustomColorHueMin";
        public static readonly string kDrvCustomColorHueMaxKey = "kDrvCustomColorHueMax";
        public static readonly string kDrvCustomColorSensitivityKey = "kDrvCustomColorSensitivity";
        public static readonly string kDrvCustomColorIntensityKey = "kDrvCustomColorIntensity";
        public static readonly string kDrvPushScanEventDestinationKey = "kDrvPushScanEventDestination";
        public static readonly string kDrvHalftoneKey = "kDrvHalftone";
        public static readonly string kDrvCMMKey = "kDrvCMM";
        public static readonly string kDrvCMMSourceKey = "kDrvCMMSource";
        public static readonly string kDrvCMMTargetKey = "kDrvCMMTarget";
        public static readonly string kDrvGrainReductionKey = "kDrvGrainReduction";
        public static readonly string kDrvDigitalICEKey = "kDrvDigitalICE";
        public static readonly string kDrvVBIKey = "kDrvVBI";
        public static readonly string kDrvLampModeKey = "kDrvLampMode";
        public static readonly string kDrvFocusKey = "kDrvFocus";
        public static readonly string kDrvUIModeKey = "kDrvUIMode";
        public static readonly string kDrvQuietModeKey = "kDrvQuietMode";
        public static readonly string kDrvAutoFeedingModeKey = "kDrvAutoFeedingMode";
        public static readonly string kDrvBackgroundRemovalKey = "kDrvBackgroundRemoval";
        public static readonly string kDrvBackgroundRemoval2ndKey = "kDrvBackgroundRemoval2nd";
        public static readonly string kDrvColorCorrectionKey = "kDrvColorCorrection";
        public static readonly string kDrvImageDoubleFeedDetectionKey = "kDrvImageDoubleFeedDetection";
        public static readonly string kDrvCustomBlankPageSkipLevelKey = "kDrvCustomBlankPageSkipLevel";
        public static readonly string kDrvPaperProtectionKey = "kDrvPaperProtection";
        public static readonly string kDrvAutoFocusKey = "kDrvAutoFocus";
        public static readonly string kDrvVerticalNoiseReductionEnabledKey = "kDrvVerticalNoiseReduction";
        public static readonly string kDrvAutoColorPixelTypeKey = "kDrvAutoColorPixelType";
        public static readonly string kDrvUnevennessCorrectionKey = "kDrvUnevennessCorrectionKey";
        public static readonly string kDrvTransferCompressionQualityKey = "kDrvTransferCompressionQuality";
        public static readonly string kDrvGlassSmearDetectionKey = "kDrvGlassSmearDetection";
        public static readonly string kDrvBackgroundColorKey = "kDrvBackgroundColor";
        public static readonly string kDrvNonColorPixelTypeKey = "kDrvNonColorPixelType";

        /// <summary>
        /// Holds the one native call Execute needs. It is nested here so the P/Invoke declaration
        /// stays beside its only caller in this class.
        /// </summary>
        public static class user32
        {
            /// <summary>
            /// The native call returns false when permission cannot be granted. Execute ignores
            /// that result, so the helper still runs but may not be able to bring its window to the
            /// front.
            /// </summary>
            [DllImport("user32.dll", EntryPoint = "AllowSetForegroundWindow")]
            public static extern bool AllowSetForegroundWindow(int dwProcessId);
        }

        /// <summary>
        /// The field is readonly, so each Execute call in the process locks the same instance.
        /// Static fields are initialised in textual order, so this field is set before any lookup
        /// below can use it.
        /// </summary>
        private static readonly object _lock = CommonLockObj.LOCK_ES2PR;
        /// <summary>
        /// ES2ProjectRunnerÇÃÉpÉX
        /// </summary>
        private static string _runnerPath = string.Empty;
        /// <summary>
        /// result.iniÇî[Ç∑ÇÈÉfÉBÉåÉNÉgÉäÉpÉX
        /// </summary>
        private static string _resultFileDir = string.Empty;
        /// <summary>
        /// UserSetting/Deviceê›íËÉtÉ@ÉCÉãÇ™ë∂ç›Ç∑ÇÈÉpÉX
        /// </summary>
        private static string _deviceSettingFileDir = string.Empty;

        /// <summary>
        /// MivolixScan2ÇÃUserSetting/Deviceê›íËÉtÉ@ÉCÉãÇ™ë∂ç›Ç∑ÇÈÉpÉX
        /// </summary>
        private static string _mivolixScan2DeviceSettingFileDir = string.Empty;

        /// <summary>
        /// ScannerControl runner path
        /// </summary>
        public static string RunnerPath
        {
            // Resolved once and cached. The registry base module path is read from the 32-bit
            // view, and the helper must exist under its core folder. When a copy beside this
            // assembly has a file version equal to or higher than that helper, the local copy is
            // used instead. If nothing is found, the empty value is not cached, so the lookup runs
            // again on the next read.
            get
            {
                if (string.IsNullOrEmpty(_runnerPath))
                {
                    string path = string.Empty;
                    string BaseModulePath = string.Empty;
                    // Registry32 selects the 32-bit registry view whatever the bitness of the
                    // current process. If the subkey is missing, key is null, and a using block
                    // over null is allowed, so no exception is raised here.
                    using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    using (RegistryKey key = hklm.OpenSubKey("Software\\MIVOLIX\\Mivolix Scan 2\\", false))
                    {
                        // The null-conditional gives null when the key is absent, and
                        // IsNullOrEmpty handles that. A value stored under a non-string registry
                        // type would make the string cast throw out of the getter.
                        BaseModulePath = (string)key?.GetValue("BaseModulePath", string.Empty);
                        if (!string.IsNullOrEmpty(BaseModulePath))
                        {
                            // For example, a BaseModulePath of C:\App gives
                            // C:\App\core\ES2ProjectRunner.exe. Path.Combine inserts the
                            // separators, so a trailing backslash in the registry value does not
                            // matter.
                            path = System.IO.Path.Combine(BaseModulePath, @"core", "ES2ProjectRunner.exe");
                        }
                    }
                    // Returning here leaves _runnerPath empty, so a later install is picked up
                    // without restarting.
                    if (string.IsNullOrEmpty(path) || !File.Exists(path))
                    {
                        return _runnerPath;
                    }
                    // The installed path is cached before the local copy is checked. If the
                    // version comparison below throws, later reads still return this cached
                    // installed path.
                    _runnerPath = path;
                    //EPISCAN2Ç™VersionUpÇµÇƒÇ¢ÇÈèÍçáê∂Ç´ÇÈ
                    string localrunnerPath = System.IO.Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ES2ProjectRunner.exe");
                    // The local copy is looked for in the folder of the executing assembly, the
                    // same base folder that DeviceSettingFileDir uses.
                    if (!string.IsNullOrEmpty(localrunnerPath) && File.Exists(localrunnerPath))
                    {
                        FileVersionInfo localVer = FileVersionInfo.GetVersionInfo(localrunnerPath);
                        FileVersionInfo epMoVer = FileVersionInfo.GetVersionInfo(path);
                        // new Version throws when FileVersion is null or not in dotted numeric
                        // form, and the exception propagates out of the getter.
                        Version localver = new Version(localVer.FileVersion);
                        Version epmoVer = new Version(epMoVer.FileVersion);
                        if (localver >= epmoVer)
                        {
                            _runnerPath = localrunnerPath;
                        }
                    }
                }
                return _runnerPath;
            }
            // Assigning a path skips the registry lookup entirely. Assigning an empty string makes
            // the next read run the lookup again.
            set => _runnerPath = value;
        }

        public static string ResultFileDir
        {
            get
            {
                // Defaults to the user temp folder. Every adapter of one kind uses the same fixed
                // file name there, which the lock in Execute keeps from being shared by
                // overlapping runs in this process.
                if (string.IsNullOrEmpty(_resultFileDir))
                {
                    _resultFileDir = Path.GetTempPath();
                }
                return _resultFileDir;
            }
            // Each adapter reads this once, the first time its own ResultFilePath is read, and
            // caches the result. Changing the folder afterwards does not move a path an adapter
            // has already built. The folder is not created here.
            set => _resultFileDir = value;
        }

        public static string DeviceSettingFileDir
        {
            get
            {
                // The UserSetting folder sits beside the executing assembly; it is left empty when
                // that directory cannot be found.
                if (string.IsNullOrEmpty(_deviceSettingFileDir))
                {
                    string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    if (!string.IsNullOrEmpty(directory))
                    {
                        _deviceSettingFileDir = Path.Combine(directory, "UserSetting");
                    }
                }
                return _deviceSettingFileDir;
            }
            // A value assigned here is used as-is by GetSf2FileDir. GetSf2FilePath creates the
            // per-scanner subfolder under it but never checks this base value.
            set => _deviceSettingFileDir = value;
        }

        /// <summary>
        /// ?f?o?C?X?̐ݒ?t?@?C?????i?[?????f?B???N?g?????p?X???擾????
        /// </summary>
        public static string GetSf2FileDir(this DeviceInfo device)
        {
            // Returns empty when either the base folder or the scanner ID is empty, so callers
            // never get a folder shared by all devices.
            var baseDir = DeviceSettingFileDir; 
            // For example, base ...\UserSetting with ScannerID ABC gives ...\UserSetting\ABC.
            // Because this is an extension method, calling it on a null DeviceInfo throws when
            // ScannerID is read.
            if (!string.IsNullOrEmpty(baseDir) && !string.IsNullOrEmpty(device.ScannerID))
            {
                return Path.Combine(baseDir, device.ScannerID);
            }
            return string.Empty;
        }

        /// <summary>
        /// MivolixScan2?Ŏg?p???Ă??確??̌??ݒ??i?[?????f?B???N?g?????p?X???擾????
        /// </summary>
        public static string MivolixScan2DeviceSettingFileDir()
        {
            // Built from the roaming application-data folder and cached after the first non-empty
            // result. GetFolderPath can return an empty string, and in that case nothing is cached
            // and the next call tries again.
            if (string.IsNullOrEmpty(_mivolixScan2DeviceSettingFileDir))
            {
                string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                if (!string.IsNullOrEmpty(appDataDir))
                {
                    // The relative part contains its own backslashes, so Path.Combine appends it
                    // as three nested folder names under the application-data folder.
                    _mivolixScan2DeviceSettingFileDir = Path.Combine(appDataDir, @"Mivolix\Mivolix Scan 2\Settings");
                }
            }
            return _mivolixScan2DeviceSettingFileDir;
        }

        /// <summary>
        /// ?f?o?C?X?̐?p?ݒ?t?@?C?????i?[?????f?B???N?g??(MivolixScan2?p)?????p?X???擾????
        /// </summary>
        public static string GetMivolixScan2Sf2FileDir(this DeviceInfo device)
        {
            // Mirrors GetSf2FileDir but over the second settings tree. The two return the same
            // subfolder name for the same ScannerID, so one scanner's files can be matched across
            // both trees.
            var baseDir = MivolixScan2DeviceSettingFileDir();
            if (!string.IsNullOrEmpty(baseDir) && !string.IsNullOrEmpty(device.ScannerID))
            {
                return Path.Combine(baseDir, device.ScannerID);
            }
            return string.Empty;
        }

        /// <summary>
        /// MivolixScan2?Ŏg?p???Ă??確?????œƎ?̎擾??ݒ?t?@?C???̃p?X???擾????
        /// </summary>
        public static string GetMivolixScan2UserSettingSf2File(this DeviceInfo device)
        {
            // When GetMivolixScan2Sf2FileDir returns empty, Path.Combine yields just the bare file
            // name, which File.Exists resolves against the current directory.
            string sf2 = Path.Combine(GetMivolixScan2Sf2FileDir(device), "UserSettings.sf2");
            // This only finds the file; it does not create anything. GetSf2FilePath relies on the
            // empty return to fall back to creating a blank file.
            if (File.Exists(sf2))
            {
                return sf2;
            }
            return string.Empty;
        }

        /// <summary>
        /// InputProfile?p?̊??ݒ?t?@?C???̃p?X???擾????
        /// </summary>
        public static string GetSf2FilePath(this DeviceInfo device)
        {
            // Makes sure this application's per-scanner settings file exists, seeding it from the
            // Mivolix Scan 2 user settings for the same scanner when present, and otherwise creating
            // an empty file. Any IO failure yields an empty string, which callers then pass to the
            // helper as /sf2.
            string dir = GetSf2FileDir(device);
            if (!string.IsNullOrEmpty(dir))
            {
                try
                {
                    // CreateDirectory also creates any missing parent folders, so the UserSetting
                    // base folder need not exist before the first scanner is used.
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    string sf2 = Path.Combine(dir, "UserSettings.sf2");
                    // An existing file is never replaced. Seeding from the other settings tree
                    // therefore happens only the first time a scanner is used, and later changes
                    // in that tree are not picked up.
                    if (!File.Exists(sf2))
                    {
                        //MivolixScan2ł”EpsoScanProÅÄÅ¡ęóØęőßŌæķæŔ 
                        string eps2sf2 = GetMivolixScan2UserSettingSf2File(device);
                        // When the other file is missing, eps2sf2 is empty, File.Exists returns
                        // false, and the else branch creates the blank file.
                        if (File.Exists(eps2sf2))
                        {
                            try
                            {
                                // File.Copy does not overwrite; if the copy fails, an empty file
                                // is created so a settings path is still returned.
                                File.Copy(eps2sf2, sf2);
                            }
                            catch
                            {
                                // Close releases the handle that File.Create leaves open, so the
                                // helper process can open and write the file afterwards.
                                File.Create(sf2).Close();
                            }
                        }
                        else
                        {
                            File.Create(sf2).Close();                           
                        }
                    }
                    // The path is returned whether the file was copied, newly created empty, or
                    // already present. Callers cannot tell these cases apart.
                    return sf2;
                }
                catch (System.Exception)
                {

                }
            }
            return string.Empty;
        }

        /// <summary>
        /// ConnectInfo
        /// </summary>
        public class ConnectInfo : IScannerControlAdapter<ConnectionInfo>
        {
            /// <summary>
            /// The path is resolved lazily from ResultFileDir and then kept for this instance.
            /// Every ConnectInfo that is not given a path writes to the same spr_connectInfo.ini.
            /// </summary>
            public string ResultFilePath
            {
                get
                {
                    if (string.IsNullOrEmpty(_resultFilePath))
                    {
                        _resultFilePath = System.IO.Path.Combine(ResultFileDir, @"spr_connectInfo.ini");
                    }
                    return _resultFilePath;
                }
                set
                {
                    _resultFilePath = value;
                }
            }
            public string DisplayName { get; private set; } = string.Empty; // Device DispName
            private string _resultFilePath = string.Empty;

            /// <summary>
            /// Only the display name is kept. The device address is not sent for this command, so
            /// the helper is identified by name alone.
            /// </summary>
            public ConnectInfo(DeviceInfo deviceInfo) => DisplayName = deviceInfo.DisplayName;
            public ConnectInfo(string displayName) => DisplayName = displayName;

            /// <summary>
            /// For DisplayName X the result is /getConnectInfo /ds:"X"
            /// /out:"&lt;temp&gt;\spr_connectInfo.ini". The name is wrapped in quotes as it is,
            /// with nothing escaped.
            /// </summary>
            string IScannerControlAdapter<ConnectionInfo>.MakeCommandArguments()
            {
                string args = "/getConnectInfo "
                + "/ds:\"" + DisplayName + "\" "
                + "/out:\"" + ResultFilePath + "\"";
                return args;
            }

            ConnectionInfo IScannerControlAdapter<ConnectionInfo>.ExecuteResult(Result result)
            {
                // The Success branch turns any empty ConnectType into Offline; any value other
                // than "USB" counts as network, and only then are Address and IPV6 filled in.
                var info = new ConnectionInfo();
                switch (result)
                {
                    case Result.Success:
                        // Missing keys come back as the empty defaults, so a result file with no
                        // Info section is reported as Offline by the check below.
                        var iniFile = new IniDocument();
                        iniFile.Load(ResultFilePath);
                        string connectType = iniFile.GetValueAsString(@"Info", @"ConnectType", "");
                        string addressType = iniFile.GetValueAsString(@"Info", @"AddressType", "");
                        string address = iniFile.GetValueAsString(@"Info", @"Address", "");

                        if (string.IsNullOrEmpty(connectType))
                        {
                            info.ConnectType = ConnectType.Offline;
                            break;
                        }

                        // The comparison is exact and case-sensitive, so a value such as usb or
                        // Usb is treated as network.
                        if (connectType == @"USB")
                        {
                            info.ConnectType = ConnectType.USB;
                        }
                        else
                        {
                            info.ConnectType = ConnectType.Network;
                            info.Address = address;
                            // Only the exact text IPV6 sets the flag. Any other AddressType,
                            // including an empty one, leaves IsIPV6 false while Address is still
                            // copied.
                            info.IsIPV6 = addressType == @"IPV6";
                        }
                        break;

                    // Cancelled, Failure and DeviceNotOnline all collapse to Offline, so callers
                    // cannot tell them apart from the returned ConnectionInfo. Only Busy keeps its
                    // own state.
                    case Result.Cancelled:
                        info.ConnectType = ConnectType.Offline;
                        break;

                    case Result.Failure:
                        info.ConnectType = ConnectType.Offline;
                        break;

                    case Result.Busy:
                        info.ConnectType = ConnectType.Busy;
                        break;

                    case Result.DeviceNotOnline:
                        info.ConnectType = ConnectType.Offline;
                        break;
                }
                // The result file is deleted after parsing so a stale file cannot be read as a
                // later run's answer.
                if (File.Exists(ResultFilePath))
                {
                    try
                    {
                        File.Delete(ResultFilePath);
                    }
                    catch
                    {
                    }
                }
                // A new ConnectionInfo is returned on every path, never null. Address stays null
                // unless the network branch ran.
                return info;
            }
        }

        /// <summary>
        /// A plain holder filled only by ConnectInfo.ExecuteResult. A new instance has ConnectType
        /// at its first member, USB, until that method sets it.
        /// </summary>
        public class ConnectionInfo
        {
            public ConnectType ConnectType { get; set; }
            public string Address { get; set; }
            public bool IsIPV6 { get; set; }
        }

        public class GetCDSData : IScannerControlAdapter<Result>
        {
            /// <summary>
            /// Unlike the temp-folder adapters, this path is not built lazily. If it is left empty
            /// and /out is sent with empty quotes, the helper receives no output location.
            /// </summary>
            public string ResultFilePath { get; set; } = string.Empty;
            /// <summary>
            /// Three states: null and false both leave /reset out, and only true adds it.
            /// </summary>
            public bool? Reset { get; set; }
            public string DisplayName { get; private set; } = string.Empty; // Device DispName
            /// <summary>
            /// The LOCAL default applies only when no constructor assigns an address. Both
            /// constructors overwrite it, including with a null Addr.
            /// </summary>
            public string DeviceAddress { get; private set; } = "LOCAL";

            public string Sf2FilePath { get; set; } = string.Empty;

            public GetCDSData(DeviceInfo deviceInfo)
            {
                DisplayName = deviceInfo.DisplayName;
                DeviceAddress = deviceInfo.Addr;
                // GetSf2FilePath may create the per-scanner folder and file as a side effect, so
                // building this adapter touches the disk even if it is never executed.
                Sf2FilePath = GetSf2FilePath(deviceInfo);
                // The /out path is the same settings file as /sf2, so the helper writes its result
                // into the per-scanner settings.
                ResultFilePath = GetSf2FilePath(deviceInfo);
            }
            /// <summary>
            /// The given paths are used exactly as passed. No settings file is created for them,
            /// unlike the DeviceInfo constructor.
            /// </summary>
            public GetCDSData(string displayName, string address, string sf2FilePath, string resultFilePath)
            {
                DisplayName = displayName;
                DeviceAddress = address;
                Sf2FilePath = sf2FilePath;
                ResultFilePath = resultFilePath;
            }

            string IScannerControlAdapter<Result>.MakeCommandArguments()
            {
                string args = "/getcdsdata "
                + " /ds:\"" + DisplayName + "\" "
                + "/out:\"" + ResultFilePath + "\" "
                + "/addr:\"" + DeviceAddress + "\" "
                + "/sf2:\"" + Sf2FilePath + "\"";  
                if (Reset != null)
                {
                    if((bool)Reset)
                    {
                        args += " /reset";
                    }
                }
                return args;
            }

            /// <summary>
            /// The exit code is returned unchanged and no file is deleted, because /out here is the
            /// settings file that later scans read through /sf2.
            /// </summary>
            Result IScannerControlAdapter<Result>.ExecuteResult(Result result)
            {
                return result;
            }
        }

        /// <summary>
        /// One page image file that is owned by this object: disposing it or finalizing it deletes
        /// the file. Sorting compares by Page; comparing with anything that is not a ScanImage
        /// returns -1.
        /// </summary>
        public class ScanImage : IComparable, IDisposable
        {
            private bool _isDisposed = false;
            public string FilePath { get; set; }
            public int Page { get; set; }
            public PaperSide PaperSide { get; set; }

            public ScanImage(string path, int page, PaperSide paperSide)
            {
                FilePath = path;
                Page = page;
                PaperSide = paperSide;
            }

            ~ScanImage()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            private void Dispose(bool isDisposing)
            {
                if (_isDisposed)
                {
                    return;
                }

                // File.Exists returns false for a null or empty FilePath, so an image with no path
                // is simply marked as disposed.
                if (File.Exists(FilePath))
                {
                    try
                    {
                        // A failed delete is ignored and the object is still marked as disposed,
                        // so a later Dispose call does not try again and the file stays on disk.
                        File.Delete(FilePath);
                    }
                    catch
                    {
                    }
                }
                _isDisposed = true;
            }

            /// <summary>
            /// For example, page 3 compared with page 1 gives 2, so the page 3 image sorts after
            /// the page 1 image.
            /// </summary>
            public int CompareTo(object obj)
            {
                int ret = -1;
                if (obj is ScanImage tgt)
                {
                    // Subtraction is safe for page indexes; with values near int limits it could
                    // overflow.
                    ret = Page - tgt.Page;
                }
                return ret;
            }
        }

        public class ScanImageResult : IDisposable
        {
            /// <summary>
            /// The Failure default is replaced in the constructor by the result passed in, so it
            /// only matters if the property is read before construction finishes.
            /// </summary>
            public Result ScanResult { get; set; } = Result.Failure;
            public List<ScanImage> ScanImages { get; set; } = new List<ScanImage>();

            /// <summary>
            /// Parsing runs in the constructor, so the result file must still exist when this
            /// object is built. Scan.ExecuteResult deletes the file only after construction.
            /// </summary>
            public ScanImageResult(Result result, string resultFilePath)
            {
                ScanResult = result;
                Parse(resultFilePath);
            }

            private bool _isDisposed = false;

            ~ScanImageResult()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Disposing each ScanImage deletes every page file. A caller that wants to keep images
            /// must copy the files before disposing, or the list is emptied and the files are gone.
            /// </summary>
            private void Dispose(bool isDisposing)
            {
                if (_isDisposed)
                {
                    return;
                }

                if (ScanImages.Count > 0)
                {
                    foreach (var image in ScanImages)
                    {
                        image.Dispose();
                    }
                    ScanImages.Clear();
                }
                _isDisposed = true;
            }

            /// <summary>
            /// Only a successful scan is read. Entries are keyed "1".."count". A file that exists
            /// but has zero length is deleted and skipped, while a path whose file is missing is
            /// still added. Images are ordered by page index; List.Sort is unstable, so the
            /// relative order of a page's front and back is not guaranteed.
            /// </summary>
            private void Parse(string resultFilePath)
            {
                if (ScanResult != Result.Success)
                {
                    return;
                }

                var iniFile = new IniDocument();
                iniFile.Load(resultFilePath);
                // A missing count reads as 0, so a result file without a file section yields an
                // empty image list while ScanResult still says Success.
                int count = iniFile.GetValueAsInt(@"file", @"count", 0);
                for (int i = 0; i < count; i++)
                {
                    // Entry keys are the index as invariant-culture text starting at 1, so with a
                    // count of 2 the keys read are 1 and 2 in the file section, and
                    // 1.ActualPageIndex and 2.IsBackside in the prop section.
                    string section = (i + 1).ToString(CultureInfo.InvariantCulture);
                    string filePath = iniFile.GetValueAsString(@"file", section, string.Empty);
                    // A missing ActualPageIndex defaults to 0, so entries without it sort
                    // alongside page 0.
                    var page = iniFile.GetValueAsInt(@"prop", (section + ".ActualPageIndex"), 0);
                    // Any nonzero IsBackside counts as the back side.
                    var side = iniFile.GetValueAsInt(@"prop", (section + ".IsBackside"), 0);
                    if (File.Exists(filePath))
                    {
                        try
                        {
                            var info = new FileInfo(filePath);
                            if (info.Length == 0)
                            {
                                File.Delete(filePath);
                                continue;
                            }
                        }
                        catch { }
                    }
                    // For example, entry 1 at page 0 with IsBackside 0 and entry 2 at page 0 with
                    // IsBackside 1 give two images on page 0, the first marked Front and the
                    // second Back.
                    var image = new ScanImage(filePath, page, (side == 0) ? PaperSide.Front : PaperSide.Back);
                    ScanImages.Add(image);
                }
                // Sort uses ScanImage.CompareTo, so images come out in ascending page order.
                ScanImages.Sort();
            }
        }

        public class GetVals : IScannerControlAdapter<Dictionary<DrvFunctionalUnitType, Dictionary<string, object>>>
        {
            public string DisplayName { get; private set; } = string.Empty;
            public string DeviceAddress { get; private set; } = "LOCAL";
            /// <summary>
            /// When null or empty, /keys is left out. The items are joined with commas inside one
            /// quoted argument, so a key containing a comma or a quote would change how the
            /// argument is read.
            /// </summary>
            public List<string> Keys { get; set; }
            /// <summary>
            /// Sent as /capskeys under the same rules as Keys. The property name and the switch
            /// name are spelled differently, so search for both when tracing this option.
            /// </summary>
            public List<string> CpasKeys { get; set; }
            public bool? Reset { get; set; }
            /// <summary>
            /// The same lazy pattern as ConnectInfo, with the fixed name spr_getvals.ini in
            /// ResultFileDir.
            /// </summary>
            public string ResultFilePath
            {
                get
                {
                    if (string.IsNullOrEmpty(_resultFilePath))
                    {
                        _resultFilePath = System.IO.Path.Combine(ResultFileDir, @"spr_getvals.ini");
                    }
                    return _resultFilePath;
                }
                set
                {
                    _resultFilePath = value;
                }
            }
            private string _resultFilePath = string.Empty;

            public GetVals(DeviceInfo deviceInfo)
            {
                DisplayName = deviceInfo.DisplayName;
                DeviceAddress = deviceInfo.Addr;
            }
            public GetVals(string displayName, string address = "LOCAL")
            {
                DisplayName = displayName;
                DeviceAddress = address;
            }

            /// <summary>
            /// For example, Keys A and B with Reset true gives /getvals  /ds:"X" /out:"..."
            /// /addr:"LOCAL" /keys:"A,B" /reset, and any /capskeys value comes before /reset.
            /// </summary>
            string IScannerControlAdapter<Dictionary<DrvFunctionalUnitType, Dictionary<string, object>>>.MakeCommandArguments()
            {
                string args = "/getvals "
                + " /ds:\"" + DisplayName + "\" "
                + "/out:\"" + ResultFilePath + "\" "
                + "/addr:\"" + DeviceAddress + "\"";

                //遞Ï?X?̒l?̎擾
                if (Keys != null && Keys.Count() > 0)
                {
                    args += " /keys:\"";
                    args += string.Join(",", Keys);
                    args += "\"";
                }
                //C/C++?API?œŽ?ŒĄÙ?Â‹ĩĘŤ?`Ԥ若?Ä‚A[StorageBox,ZonalOCR,OMR]?̒l?̎擾{
                if (CpasKeys != null && CpasKeys.Count() > 0)
                {
                    args += " /capskeys:\""; 
                    args += string.Join(",", CpasKeys);
                    args += "\"";
                }
                //ES2?̒l?̕Ï X
                if (Reset != null)
                {
                    if ((bool)Reset)
                    {
                        args += " /reset";
                    }
                }
                return args;
            }

            /// <summary>
            /// Only Success is parsed. Every other result, including an exit code outside the enum,
            /// returns null rather than an empty dictionary, so callers must check for null.
            /// </summary>
            Dictionary<DrvFunctionalUnitType, Dictionary<string, object>> IScannerControlAdapter<Dictionary<DrvFunctionalUnitType, Dictionary<string, object>>>.ExecuteResult(Result result)
            {
                Dictionary<DrvFunctionalUnitType, Dictionary<string, object>> returnValue = null;

                switch (result)
                {
                    case Result.Success:
                        // An exception from reading or parsing the file leaves this method before
                        // the delete below, so the result file stays until the next run overwrites
                        // it.
                        returnValue = ParseGetValsJson(ResultFilePath);
                        break;
                    case Result.Cancelled:
                        break;
                    case Result.Failure:
                        break;
                    case Result.DeviceNotOnline:
                        break;
                    case Result.Busy:
                        break;
                    default:
                        break;
                }
                if (File.Exists(ResultFilePath))
                {
                    try
                    {
                        File.Delete(ResultFilePath);
                    }
                    catch
                    {
                    }
                }
                return returnValue;
            }

            /// <summary>
            /// Public and static, so it can read any values file directly without running the
            /// helper. It never returns null.
            /// </summary>
            public static Dictionary<DrvFunctionalUnitType, Dictionary<string, object>> ParseGetValsJson(string JsonFilePath)
            {
                var returnValue = new Dictionary<DrvFunctionalUnitType, Dictionary<string, object>>();

                // Files of one byte or less are treated as empty and yield an empty dictionary.
                if (File.Exists(JsonFilePath) && (new FileInfo(JsonFilePath)).Length > 1)
                {
                    using (StreamReader readfile = new StreamReader(JsonFilePath))
                    {
                        // ToObject reads the whole stream. Malformed JSON throws out of this
                        // method, because only the per-unit loop below is guarded.
                        var jsonFile = LitJson.JsonMapper.ToObject(readfile);
                        if (jsonFile != null)
                        {
                            var supportedUnits = ParseSupportedFunctionalUnit(jsonFile);
                            if (supportedUnits != null && supportedUnits.Count() > 0)
                            {
                                foreach (var info in supportedUnits)
                                {
                                    try
                                    {
                                        returnValue[info] = new Dictionary<string, object>();
                                        // Each unit's values are read from element 0 of the array
                                        // stored under the unit's integer value as a string, for
                                        // example "1"; a unit whose entry is missing is left with
                                        // an empty dictionary.
                                        foreach (string key in jsonFile[((int)info).ToString()][0].Keys)
                                        {
                                            // The switch has only a default branch, so every key
                                            // under the unit's first element is converted by
                                            // PaseKeyValue. A value that cannot be converted is
                                            // stored as null, not skipped.
                                            switch (key)
                                            {
                                                default:
                                                    // For example, a file with kDrvFunctionalUnitType
                                                    // {"array":[1]} and
                                                    // "1":[{"kDrvResolution":{"int":300}}] yields unit 1
                                                    // mapped to kDrvResolution = 300.
                                                    returnValue[info][key] = PaseKeyValue(jsonFile[((int)info).ToString()][0][key]);
                                                    break;
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                            }
                        }
                        readfile.Close();
                    }
                }
                return returnValue;
            }

            private static List<DrvFunctionalUnitType> ParseSupportedFunctionalUnit(LitJson.JsonData data)
            {
                List<DrvFunctionalUnitType> info = new List<DrvFunctionalUnitType>();
                try
                {
                    // Supported units are taken from the functional unit key's "array"; entries
                    // that are not integers are skipped, and any parse error gives an empty list.
                    LitJson.JsonData array = data[kDrvFunctionalUnitTypeKey][@"array"];
                    for (int i = 0; i < array.Count; i++)
                    {
                        if (array[i].IsInt)
                        {
                            // The integer is cast to the enum without checking that it is defined,
                            // so an unknown unit value still becomes a key in the result.
                            info.Add((DrvFunctionalUnitType)(int)array[i]);
                        }
                    }
                }
                catch (Exception)
                {

                }
                return info;
            }

            /// <summary>
            /// Converts one tagged value: the first recognised tag among string, int, float, array
            /// (ints only), range and range_f decides the type. For an outer array, only the first
            /// element is converted; it becomes a list if it is itself an array and a dictionary
            /// otherwise. Unknown shapes or errors return null.
            /// </summary>
            private static object PaseKeyValue(LitJson.JsonData data)
            {
                try
                {
                    if (data.IsArray)
                    {
                        //????ʉ?
                        foreach (object k in data)
                        {
                            // A nested array becomes a list whose items are each converted by
                            // recursion, so an inner item that is not a tagged object turns into
                            // null in the list.
                            if ((k as LitJson.JsonData).IsArray)
                            {
                                var valList = new List<object>();
                                var tmp = (k as LitJson.JsonData);
                                for (int j = 0; j < tmp.Count; j++)
                                {
                                    valList.Add(PaseKeyValue(tmp[j]));
                                }
                                return valList;
                            }
                            else
                            {
                                var retStatus = new Dictionary<string, object>();
                                foreach (string key in (k as LitJson.JsonData).Keys)
                                {
                                    var data1 = (k as LitJson.JsonData)[key];
                                    // Each property of the object is converted recursively, so
                                    // nested tagged values keep their structure as dictionaries of
                                    // converted values.
                                    retStatus[key] = PaseKeyValue(data1);
                                }
                                return retStatus;
                            }
                        }
                    }
                    // Keys are read in document order. The first recognised tag returns
                    // immediately, and an unknown key falls through to the next one.
                    foreach (string key in data.Keys)
                    {
                        switch (key)
                        {
                            case "string":
                                return ((string)data[@"string"]).ToString();
                            case "int":
                                // The explicit conversion throws unless LitJson stored the number
                                // as an int, and the catch below then returns null; a value too
                                // large for int is one such case.
                                return (int)data[@"int"];
                            case "float":
                                // The double conversion requires LitJson to have stored a double,
                                // so a whole number such as 2 under the float tag makes this throw
                                // and returns null.
                                return (double)data[@"float"];
                            case "array":
                                var valList = new List<int>();
                                // Only integer items are kept. For example, an array tag holding
                                // [1, "x", 3] gives a list of 1 and 3.
                                foreach (object k in data[@"array"])
                                {
                                    if ((k as LitJson.JsonData)?.IsInt ?? false)
                                    {
                                        valList.Add((int)(k as LitJson.JsonData));
                                    }
                                }
                                return valList;
                            case "range":
                                var retStatus = new Dictionary<string, object>();
                                // Every key under the range tag is copied as an int. For example,
                                // min 50 and max 1200 give a dictionary with those two entries,
                                // and a non-int entry makes the whole value null.
                                foreach (string key1 in data[@"range"].Keys)
                                {
                                    retStatus[key1] = (int)data[@"range"][key1];
                                }
                                return retStatus;
                            case "range_f":
                                var retStatus_f = new Dictionary<string, object>();
                                foreach (string key1 in data[@"range_f"].Keys)
                                {
                                    retStatus_f[key1] = (double)data[@"range_f"][key1];
                                }
                                return retStatus_f;
                            default:
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                }
                return null;
            }
        }

        /// <summary>
        /// Lists devices. Unlike the other adapters, it takes no device and has no constructor, so
        /// it can run before any DeviceInfo exists.
        /// </summary>
        public class Enumeration : IScannerControlAdapter<List<DeviceInfo>>
        {
            private string _resultFilePath = string.Empty;
            public string ResultFilePath
            {
                get
                {
                    if (string.IsNullOrEmpty(_resultFilePath))
                    {
                        // The fixed file name is spelled spr_enumrate.ini. The helper writes to
                        // whatever path /out gives, so the spelling only matters to code that
                        // looks for this file elsewhere.
                        _resultFilePath = System.IO.Path.Combine(ResultFileDir, @"spr_enumrate.ini");
                    }
                    return _resultFilePath;
                }
                set
                {
                    _resultFilePath = value;
                }
            }

            string IScannerControlAdapter<List<DeviceInfo>>.MakeCommandArguments()
            {
                // /d lists devices; the driver version is shared by all devices listed.
                return "/d /out:\"" + ResultFilePath + "\"";
            }

            List<DeviceInfo> IScannerControlAdapter<List<DeviceInfo>>.ExecuteResult(Result result)
            {
                var devices = new List<DeviceInfo>();
                switch (result)
                {
                    case Result.Success:
                        var iniFile = new IniDocument();
                        iniFile.Load(ResultFilePath);
                        // Missing driver keys read as 0, so an output file without them gives
                        // version 0.0 for every device rather than failing.
                        int major = iniFile.GetValueAsInt(@"Devices", @"DriverMajor", 0);
                        int minor = iniFile.GetValueAsInt(@"Devices", @"DriverMinor", 0);
                        int count = iniFile.GetValueAsInt(@"Devices", @"DeviceCount", 0);
                        for (int i = 0; i < count; i++)
                        {
                            // Device keys are prefixed with the index starting at 1, so the first
                            // device is read from 1.dispName, 1.scannerID, 1.productID and
                            // 1.deviceID in the Devices section.
                            string section = (i + 1).ToString(CultureInfo.InvariantCulture);
                            string dispName = iniFile.GetValueAsString(@"Devices", section + @".dispName", string.Empty);
                            string scannerID = iniFile.GetValueAsString(@"Devices", section + @".scannerID", string.Empty);
                            string productID = iniFile.GetValueAsString(@"Devices", section + @".productID", string.Empty);
                            string deviceID = iniFile.GetValueAsString(@"Devices", section + @".deviceID", string.Empty);
                            // A separate DriverInfo object is built for each device, each holding
                            // the shared version and that device's display name.
                            DriverInfo driver = new DriverInfo(dispName, major, minor, true);
                            devices.Add(new DeviceInfo(dispName, scannerID, productID, deviceID, driver));
                        }
                        break;

                    case Result.Cancelled:
                        break;

                    case Result.Failure:
                        break;

                    case Result.Busy:
                        break;

                    case Result.DeviceNotOnline:
                        break;

                    default:
                        break;
                }
                if (File.Exists(ResultFilePath))
                {
                    try
                    {
                        File.Delete(ResultFilePath);
                    }
                    catch
                    {
                    }
                }
                // Non-success results give an empty list, never null, so callers cannot tell a
                // failed enumeration from finding no devices.
                return devices;
            }
        }

        /// <summary>
        /// ScanCommand
        /// </summary>
        public class Scan : IPipeHandlingScannerControlAdapter<ScanImageResult>
        {
            private string _resultFilePath = string.Empty;

            public string DisplayName { get; private set; } = string.Empty; // Device DispName
            public string DeviceAddress { get; private set; } = "LOCAL";
            /// <summary>
            /// IntPtr.Zero means no owner window, and the /wnd switch is left out.
            /// </summary>
            public IntPtr WindowHandle { get; set; } = IntPtr.Zero;
            public string ResultFilePath
            {
                get
                {
                    if (string.IsNullOrEmpty(_resultFilePath))
                    {
                        _resultFilePath = System.IO.Path.Combine(ResultFileDir, @"spr_scan.ini");
                    }
                    return _resultFilePath;
                }
                set
                {
                    _resultFilePath = value;
                }
            }
            /// <summary>
            /// Defaults to the first UIMode member, Default, so the non-UI /s form is sent unless
            /// ShowUI is chosen.
            /// </summary>
            public UIMode ScanUIMode { get; set; }
            
            public DrvFunctionalUnitType? FunctionalUnitType { get; set; }
            public bool? Duplex { get; set; }
            /// <summary>
            /// Undef is the marker for no size override. Any other member adds /size with its
            /// underlying integer value.
            /// </summary>
            public DrvDocumentSize DocumentSize { get; set; } = DrvDocumentSize.Undef;
            public DrvColorType? ColorType { get; set; }
            public bool IsRawRequest { get; set; }
            public bool? Reset { get; set; }
            public string PipeServerHandleString { get; set; } = string.Empty;
            public string Sf2FilePath { get; set; } = string.Empty;
            public bool? IsScanSmartV25 { get; set; }

            /// <summary>
            /// Sf2FilePath may create the settings file as a side effect. ResultFilePath is not set
            /// here, so the lazy temp path spr_scan.ini applies.
            /// </summary>
            public Scan(DeviceInfo deviceInfo, IntPtr windowHandle)
            {
                DisplayName = deviceInfo.DisplayName;
                DeviceAddress = deviceInfo.Addr;
                Sf2FilePath = GetSf2FilePath(deviceInfo);
                WindowHandle = windowHandle;
            }

            string IScannerControlAdapter<ScanImageResult>.MakeCommandArguments()
            {
                string args = string.Empty;
                // With the UI shown, only device, settings, output, address, window and pipe are
                // sent; the duplex, unit, size, colour, raw, reset and v25 options are only sent
                // for the non-UI scan.
                if (ScanUIMode == UIMode.ShowUI)
                {
                    args += "/su";
                }
                else
                {
                    args += "/s";
                    if (Duplex != null)
                    {
                        // For example, Duplex true gives /duplex:1, false gives /duplex:0, and
                        // null sends nothing so the helper's own setting applies.
                        args += " /duplex:" + ((Duplex == true) ? "1" : "0");
                    }
                    if (FunctionalUnitType != null)
                    {
                        // Convert.ToInt32 takes the enum's underlying value and the D format
                        // writes it in decimal, so a member whose value is 2 is sent as
                        // /unittype:2.
                        args += " /unittype:" + Convert.ToInt32(FunctionalUnitType.Value).ToString(@"D");
                    }
                    if (DocumentSize != DrvDocumentSize.Undef)
                    {
                        args += " /size:" + Convert.ToInt32(DocumentSize).ToString(@"D");
                    }
                    if (ColorType != null)
                    {
                        args += " /colortype:" + Convert.ToInt32(ColorType.Value).ToString(@"D");
                    }
                    if (IsRawRequest == true)
                    {
                        args += " /raw";
                    }
                    if (Reset != null)
                    {
                        if ((bool)Reset)
                        {
                            args += " /reset";
                        }
                    }
                    if (IsScanSmartV25 != null)
                    {
                        if ((bool)IsScanSmartV25)
                        {
                            args += " /v25";
                        }
                    }
                }
                args += " /ds:\"" + DisplayName + "\" "
                + "/sf2:\"" + Sf2FilePath + "\" "
                + "/out:\"" + ResultFilePath + "\" "
                + "/addr:\"" + DeviceAddress + "\"";
                if (WindowHandle != IntPtr.Zero)
                {
                    // The handle goes out as hexadecimal in the width of the current process;
                    // ToInt32 would throw on a 64-bit value.
                    if (IntPtr.Size == 4)
                    {
                        // For example, a handle with value 0x1A2B is sent as /wnd:"1A2B", in
                        // upper-case hexadecimal with no prefix.
                        args += "  /wnd:\"" + WindowHandle.ToInt32().ToString(@"X", System.Globalization.CultureInfo.InvariantCulture) + "\"";
                    }
                    else
                    {
                        args += "  /wnd:\"" + WindowHandle.ToInt64().ToString(@"X", System.Globalization.CultureInfo.InvariantCulture) + "\"";
                    }
                }
                // This is empty unless ExecuteWithPipe set it, so a Scan run through plain Execute
                // sends no pipe switch.
                if (!string.IsNullOrEmpty(PipeServerHandleString))
                {
                    args += " /serverPipe:\"" + PipeServerHandleString + "\"";
                }
                return args;
            }

            ScanImageResult IScannerControlAdapter<ScanImageResult>.ExecuteResult(Result result)
            {
                // Parsing happens before the result file is deleted; the page image files stay
                // until the ScanImageResult is disposed.
                var scanResult = new ScanImageResult(result, ResultFilePath);
                if (File.Exists(ResultFilePath))
                {
                    try
                    {
                        File.Delete(ResultFilePath);
                    }
                    catch
                    {
                    }
                }
                return scanResult;
            }

            /// <summary>
            /// Only ShowUI changes the command, to /su. Default and any other value send /s with
            /// the extra options.
            /// </summary>
            public enum UIMode
            {
                Default,
                ShowUI,
            }
        }

        /// <summary>
        /// Opens the helper's settings screen for one device. The helper writes the chosen settings
        /// into the per-scanner settings file that is passed as both /sf2 and /out.
        /// </summary>
        public class ShowUI : IScannerControlAdapter<Result>
        {
            public string DisplayName { get; private set; } = string.Empty; // Device DispName
            public string DeviceAddress { get; private set; } = "LOCAL";
            public IntPtr WindowHandle { get; set; } = IntPtr.Zero;
            public string ResultFilePath { get; set; } = string.Empty;
            public bool? Reset { get; set; }
            public string Sf2FilePath { get; set; } = string.Empty;
            public bool? IsScanSmartV25 { get; set; }
            public DrvDocumentSize DocumentSize { get; set; } = DrvDocumentSize.Undef;

            public ShowUI(DeviceInfo deviceInfo, IntPtr windowHandle)
            {
                DisplayName = deviceInfo.DisplayName;
                DeviceAddress = deviceInfo.Addr;
                Sf2FilePath = GetSf2FilePath(deviceInfo);
                // As with GetCDSData, /out is the settings file itself.
                ResultFilePath = GetSf2FilePath(deviceInfo);
                WindowHandle = windowHandle;
            }

            /// <summary>
            /// For example, /u /ds:"X" /sf2:"&lt;settings&gt;" /out:"&lt;settings&gt;"
            /// /addr:"LOCAL", followed by the optional /size, /wnd, /reset and /v25 switches in
            /// that order.
            /// </summary>
            string IScannerControlAdapter<Result>.MakeCommandArguments()
            {
                string args = "/u "
                + "/ds:\"" + DisplayName + "\" "
                + "/sf2:\"" + Sf2FilePath + "\" "
                + "/out:\"" + ResultFilePath + "\" "
                + "/addr:\"" + DeviceAddress + "\"";
                if (DocumentSize != DrvDocumentSize.Undef)
                {
                    args += " /size:" + Convert.ToInt32(DocumentSize).ToString(@"D");
                }
                if (WindowHandle != IntPtr.Zero)
                {
                    if (IntPtr.Size == 4)
                    {
                        args += "  /wnd:\"" + WindowHandle.ToInt32().ToString(@"X", System.Globalization.CultureInfo.InvariantCulture) + "\"";
                    }
                    else
                    {
                        args += "  /wnd:\"" + WindowHandle.ToInt64().ToString(@"X", System.Globalization.CultureInfo.InvariantCulture) + "\"";
                    }
                }
                if (Reset != null)
                {
                    if ((bool)Reset)
                    {
                        args += " /reset";
                    }
                }
                if (IsScanSmartV25 != null)
                {
                    if ((bool)IsScanSmartV25)
                    {
                        args += " /v25";
                    }
                }
                return args;
            }

            /// <summary>
            /// Like GetCDSData, it returns the exit code unchanged and deletes nothing, because the
            /// output is the settings file itself.
            /// </summary>
            Result IScannerControlAdapter<Result>.ExecuteResult(Result result)
            {
                return result;
            }
        }

        /// <summary>
        /// Opens the helper's utility screen. No settings or output file is passed, so the only
        /// result is the exit code.
        /// </summary>
        public class ShowUtilityUI : IScannerControlAdapter<Result>
        {
            public string DisplayName { get; private set; } = string.Empty; // Device DispName
            public string DeviceAddress { get; private set; } = "LOCAL";
            public IntPtr WindowHandle { get; set; } = IntPtr.Zero;
            public bool? Reset { get; set; }
            public bool? IsScanSmartV25 { get; set; }

            public ShowUtilityUI(DeviceInfo deviceInfo, IntPtr windowHandle)
            {
                DisplayName = deviceInfo.DisplayName;
                DeviceAddress = deviceInfo.Addr;
                WindowHandle = windowHandle;
            }

            /// <summary>
            /// For example, /utility /ds:"X" /addr:"LOCAL", followed by the optional /wnd, /reset
            /// and /v25 switches.
            /// </summary>
            string IScannerControlAdapter<Result>.MakeCommandArguments()
            {
                string args = "/utility "
                + "/ds:\"" + DisplayName + "\" "
                + "/addr:\"" + DeviceAddress + "\"";
                if (WindowHandle != IntPtr.Zero)
                {
                    if (IntPtr.Size == 4)
                    {
                        args += "  /wnd:\"" + WindowHandle.ToInt32().ToString(@"X", System.Globalization.CultureInfo.InvariantCulture) + "\"";
                    }
                    else
                    {
                        args += "  /wnd:\"" + WindowHandle.ToInt64().ToString(@"X", System.Globalization.CultureInfo.InvariantCulture) + "\"";
                    }
                }
                if (Reset != null)
                {
                    if ((bool)Reset)
                    {
                        args += " /reset";
                    }
                }
                if (IsScanSmartV25 != null)
                {
                    if ((bool)IsScanSmartV25)
                    {
                        args += " /v25";
                    }
                }
                return args;
            }

            Result IScannerControlAdapter<Result>.ExecuteResult(Result result)
            {
                return result;
            }
        }

        /// <summary>
        /// Runs Execute on a thread-pool thread; calls still queue on the same lock.
        /// </summary>
        public static Task<T> ExecuteTask<T>(IScannerControlAdapter<T> context)
        {
            // Exceptions thrown inside Execute, such as a failed version parse in RunnerPath,
            // surface through the returned task and not at the call site.
            return Task.Run(()=> { return Execute(context);});
        }
        /// <summary>
        /// Runs the helper synchronously and maps its exit code to Result before handing it to the
        /// adapter. The lock serializes every helper run in this process, and the lock object is
        /// shared through CommonLockObj, so other code using the same object also waits here.
        /// Returns default(T), null for reference types, when the helper is not found or the
        /// process does not start, without calling ExecuteResult.
        /// </summary>
        public static T Execute<T>(IScannerControlAdapter<T> context)
        {
            lock (_lock)
            {
                // RunnerPath may be empty when the helper is not installed; File.Exists returns
                // false for an empty path, so that case returns default.
                if (!File.Exists(RunnerPath))
                {
                    return default;
                }
                // Arguments are built inside the lock, so lazily resolved result paths and the
                // pipe handle string are read only after this run owns the lock.
                string args = context.MakeCommandArguments();
                var startInfo = new ProcessStartInfo(RunnerPath, args);
                // UseShellExecute must be false for the child to inherit the anonymous pipe handle
                // used by ExecuteWithPipe.
                startInfo.UseShellExecute = false;
                // The using block releases the process handle after the exit code has been read;
                // it does not stop the helper.
                using (var process = Process.Start(startInfo))
                {
                    if (process != null)
                    {
                        // Lets the helper bring its own windows to the foreground, since the
                        // helper may show settings or scan screens.
                        user32.AllowSetForegroundWindow(process.Id);
                        // Blocks with no timeout; a helper that never exits holds the lock and
                        // blocks every other command.
                        process.WaitForExit();
                        // Exit codes outside the Result values still cast; adapters with a default
                        // branch treat them as non-success, and ConnectInfo leaves ConnectType at
                        // its default, USB. On Unix an exit status is one byte, so the helper's
                        // negative codes arrive as 256 - n and are read back as signed.
                        int exitCode = (Environment.OSVersion.Platform == PlatformID.Unix) ? (sbyte)process.ExitCode : process.ExitCode;
                        // ExecuteResult runs while the lock is still held. Another run therefore
                        // cannot overwrite a fixed-name result file before this adapter has read
                        // and deleted it.
                        return context.ExecuteResult((Result)exitCode);
                    }
                    else
                    {
                        return default;
                    }
                }
            }

        }

        /// <summary>
        /// Thread-pool wrapper for ExecuteWithPipe; the caller owns the token source and must
        /// cancel it to end the reader.
        /// </summary>
        public static Task<T> ExecuteTaskWithPipe<T>(IPipeHandlingScannerControlAdapter<T> context, Action<string> pipeReceived, CancellationTokenSource cancellationToken)
        {
            // The token source is passed in by the caller and not disposed here. It must stay
            // alive until the caller has cancelled it.
            return Task.Run(() => { return ExecuteWithPipe(context, pipeReceived, cancellationToken); });
        }

        /// <summary>
        /// Runs a pipe-handling command while a background reader forwards each chunk the helper
        /// writes to the pipe, decoded as UTF-16 with trailing NULs trimmed, to pipeReceived. The
        /// reader stops only when the token is cancelled, so the caller must cancel it after this
        /// returns; the pipe is disposed on return even if the reader is still awaiting.
        /// </summary>
        public static T ExecuteWithPipe<T>(IPipeHandlingScannerControlAdapter<T> context, Action<string> pipeReceived, CancellationTokenSource cancellationToken)
        {
            // PipeDirection.In makes this process the reading end, and the helper writes through
            // the client handle it inherits.
            using (AnonymousPipeServerStream pipeServer =
                new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable))
            {
                // The client handle string must be taken before the helper starts, because it is
                // passed on the helper's command line as /serverPipe and the server was created
                // inheritable so the child can open it.
                string clientHandle = pipeServer.GetClientHandleAsString();
                context.PipeServerHandleString = clientHandle;
                // The reader task is started without being awaited, so it runs alongside the
                // blocking Execute call below. Its exceptions are not seen by this method.
                Task.Run(async () =>
                {
                    byte[] buffer = new byte[1024];
                    string receivedString = string.Empty;
                    do
                    {
                        int ret;
                        try
                        {
                            // Only the bytes returned by this read are decoded, so bytes left in
                            // the buffer from a longer earlier message are not forwarded; trailing
                            // NULs are trimmed.
                            ret = await pipeServer.ReadAsync(buffer, 0, 1024, cancellationToken.Token);
                        }
                        catch (TaskCanceledException)
                        {
                            // Cancelling the token during a pending read ends the loop here; any
                            // other read exception leaves the task and stops forwarding.
                            break;
                        }
                        try
                        {
                            // Encoding.Unicode is UTF-16 little-endian, so the helper must write
                            // UTF-16; a 1024-byte buffer holds at most 512 characters per read.
                            receivedString = Encoding.Unicode.GetString(buffer, 0, ret).TrimEnd('\0');
                            // The callback runs on a thread-pool thread. Code that touches UI must
                            // marshal back itself, and exceptions it throws are swallowed by the
                            // catch below.
                            pipeReceived(receivedString);
                        }
                        catch
                        {
                        }
                    } while (!cancellationToken.Token.IsCancellationRequested);
                });
                // Execute runs inside the using block, so the pipe stays open for the whole helper
                // run and is closed as soon as the helper exits.
                return Execute(context);
            }
        }

        /// <summary>
        /// USB is the first member, so it is the value of a new ConnectionInfo until ExecuteResult
        /// assigns a state.
        /// </summary>
        public enum ConnectType
        {
            USB,
            Network,
            Offline,
            Busy,
            PCSocket,
            PCShared,
        }

        /// <summary>
        /// These values must match the helper's exit codes; Execute casts the exit code straight to
        /// this type.
        /// </summary>
        public enum Result
        {
            /// <summary>
            /// Success is 0 and Cancelled is 1 by position. An exit code of 0 maps to Success, -5
            /// to DeviceNotOnline, and a code such as 3 becomes a Result value with no named
            /// member.
            /// </summary>
            Success,
            Cancelled,
            Failure = -1,
            Busy = -2,
            DeviceNotOnline = -5,
        }

        /// <summary>
        /// Front is 0, matching an IsBackside value of 0 in the scan result file, and every nonzero
        /// value becomes Back.
        /// </summary>
        public enum PaperSide
        {
            Front,
            Back
        }
    }
}
