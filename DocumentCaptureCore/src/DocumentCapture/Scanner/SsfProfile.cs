/*
 * Wraps an INI-style scan profile text in an IniDocument and exposes it through IScanProfile,
 * translating between the profile's stored integer codes and the application's own enums. Every
 * getter reads the document and every setter writes back into it, so the document is the only
 * shared state and changes build up in place. The Header Version value chooses the key layout: a
 * missing or "100" version uses the older keys, while higher versions keep rotation, page layout,
 * blank page levels and text enhancement in different keys. Paper size and document source changes
 * also reset cropping and layout keys so old values don't carry over.
 */
using System;
using System.Windows;

/*
original header:
[ScanSettings]
Rotation=0
SizeUnit=0
SizeScanAreaWidth=0
SizeScanAreaHeight=0
SizeScanOffsetWidth=0
SizeScanOffsetHeight=0
SizePageWidth=21000
SizePageHeight=29700
SizePreset=0
UnsharpMask=0
BlankPageSkip=0
BlankPageSkipSensitivity=0
SkewCorrection=0
DoubleFeedDetection=0
BindingHoleRemoval=0
TextEnhancement=0
MoireRemoval=0



We can be flexible because any of these items could go missing 
and MIVOLIX should be able to fill in default values.

Note: SSF is used for GT-1500 and GT-2500
*/


namespace DocumentCapture.Scanner
{
    public class SsfProfile : IScanProfile
    {
        /// <summary>
        /// Values are implicit positions, so Auto is 0, ADF_Single is 2 and ADF_SimplexOnly is 9.
        /// These integers are what the DocumentSource key stores, and the literals 2 and 9 in
        /// UpdateCustomData(DocumentSource) depend on this order, so new members must go at the
        /// end.
        /// </summary>
        public enum SsfDocumentSource
        {
            // DS_SourceEnum
            Auto,
            Flatbed,
            ADF_Single,
            ADF_Double,
            TPU_Posi,
            TPU_Nega,
            ADF_Single_Carrier_Sheet,
            ADF_Double_Carrier_Sheet,
            ADF_Stiching,
            ADF_SimplexOnly,
        };

        /// <summary>
        /// Values are stored as the SizePresetIndex key. Auto (0) and HWAuto (100) both read back
        /// as PaperSize.AutoDetect; the landscape presets written by
        /// UpdateDocumentPlacementCustomData use codes outside this enum.
        /// </summary>
        public enum SsfPaperSize
        {
            UserDefined = -1,
            Auto = 0,
            A3 = 1,
            B4 = 2,
            A4 = 3,
            B5 = 4,
            A5 = 5,
            A6 = 6,
            A8 = 8,
            Ledger = 11,
            Legal = 12,
            Letter = 13,
            Japanese_Post_Card = 31,
            Card = 33,
            Plastic_Card = 34,
            MaxSize = -2,
            HWAuto = 100
        };

        /// <summary>
        /// Implicit values Auto 0, Color 1, Gray 2 and BW 3 are the integers stored in the
        /// ImageType key.
        /// </summary>
        public enum SsfImageType
        {
            // DS_ImageTypeEnum
            Auto = 0,
            Color,
            Gray,
            BW,
        };

        /// <summary>
        /// Stored in the Rotation key for newer versions, or in PageLayout for the older layout;
        /// see UpdateCustomOrientation.
        /// </summary>
        public enum SsfRotate
        {
            Rot_0 = 0,
            Rot_90 = 1,
            Rot_180 = 2,
            Rot_270 = 3,
            Rot_Auto = 4
        };

        public enum SsfStitching
        {
            None = 0,
            FrontOnTop,
            FrontOnLeft
        }

        /// <summary>
        /// Delegates to the wrapped document, which every setter modifies in place.
        /// </summary>
        public override string ToString()
        {
            return document.ToString();
        }

        /// <summary>
        /// Capability of the connected scanner; it may be null, and the static helpers check for
        /// that before using it to pick hardware auto size, simplex-only ADF or page layout.
        /// </summary>
        ScannerCapability scannerCapability = null;

        /// <summary>
        /// Parses the profile text once; all later reads and writes go through the resulting
        /// document.
        /// </summary>
        public SsfProfile(string profileData, ScannerCapability scannerCapability)
        {
            document = new IniDocument();
            document.CreateFromString(profileData);
            this.scannerCapability = scannerCapability;
        }

        IniDocument document;

        #region Surface Properties
        /// <summary>
        /// Derived from BlankPageSkip and, for newer versions, BlankPageSkipLevel; see
        /// GetBlankPageSkipLevel.
        /// </summary>
        public BlankPageDetectionLevel BlankPageDetectionLevel
        {
            get { return GetBlankPageSkipLevel(document); }
            set { }
        }

        public int WhitePageSkipLevel
        {
            get { return 0; }
        }

        /// <summary>
        /// Any positive value counts as enabled, which covers both layouts: the newer one stores 1,
        /// while the older one stores a level from 1 to 4 in the same key.
        /// </summary>
        public bool BlankPageSkip
        {
            get { return document.GetValueAsInt(ScanSettingsKey, BlankPageSkipKey, 0) > 0; }
            set { UpdateCustomDataBlankPageSkip(document, value); }
        }

        /// <summary>
        /// The stored code is mapped back through GetDocumentSource; the setter goes through the
        /// instance UpdateCustomData, which may reset the marquee and stitching.
        /// </summary>
        public DocumentSource DocumentSource
        {
            get { return GetDocumentSource((SsfDocumentSource)document.GetValueAsInt(ScanSettingsKey, DocumentSourceKey, 0)); }
            set { UpdateCustomData(value); }
        }

        public ImageType ImageType
        {
            get { return GetImageType((SsfImageType)document.GetValueAsInt(ScanSettingsKey, ImageTypeKey, 0)); }
            set { UpdateCustomData(document, value); }
        }

        public NonColorPixelType NonColorPixelType
        {
            get { return NonColorPixelType.NotDefine; }
        }

        /// <summary>
        /// Landscape only when the version parses to 200 or more and PageLayout is 1; otherwise,
        /// including every older-layout profile, Portrait. The setter writes rotation codes through
        /// UpdateCustomOrientation, which for newer versions uses the Rotation key rather than
        /// PageLayout.
        /// </summary>
        public ScanOrientation Rotation
        {
            get
            {
                bool ret = int.TryParse(document.GetValueAsString(HeaderKey, VersionKey, "100"), out int version);
                if ((ret == true) && (version >= 200) && (document.GetValueAsInt(ScanSettingsKey, PageLayoutKey, 0) == 1))
                {
                    return ScanOrientation.Landscape;
                }
                return ScanOrientation.Portrait;
            }
            set { UpdateCustomOrientation(document, value); }
        }

        public bool AutoFeedMode
        {
            get { return false; }
        }

        public bool BookScanMode
        {
            get { return false; }
        }

        /// <summary>
        /// The setter passes the current DocumentSource, read back from the document, so the
        /// capability can choose the page layout for that source.
        /// </summary>
        public PaperSize PaperSize
        {
            get { return GetPaperSize(document); }
            set { UpdateCustomData(document, value, DocumentSource, scannerCapability); }
        }

        public int Resolution
        {
            // Returns 200 when the key is absent.
            get { return document.GetValueAsInt(ScanSettingsKey, ResolutionKey, 200); }
            set { UpdateCustomDataResolution(document, value); }
        }

        public bool SkewCorrection
        {
            get
            {
                return document.GetValueAsInt(ScanSettingsKey, SkewCorrectionKey, 0) > 0;
            }
            set
            {
                UpdateCustomDataSkewCorrection(document, value);
            }
        }

        // GT-1500 and GT-2500 do not support this capability
        public bool ContentDeskew
        {
            get { return false; }
            set { }
        }

        // GT-1500 and GT-2500 do not support this capability
        public bool PaperDeskew
        {
            get { return false; }
            set { }
        }

        public bool DoubleFeedDetection
        {
            get
            {
                return document.GetValueAsInt(ScanSettingsKey, DoubleFeedDetectionKey, 0) > 0;
            }
            set
            {
                UpdateCustomDataDoubleFeedDetection(document, value);
            }
        }

        // GT-1500 and GT-2500 do not support this capability
        public bool DoubleFeedDetectionUltrasonic
        {
            get { return false; }
            set { }
        }

        // GT-1500 and GT-2500 do not support this capability
        public bool DoubleFeedDetectionLength
        {
            get { return false; }
            set { }
        }

        // GT-1500 and GT-2500 do not support this capability
        public bool DoubleFeedDetectionImage
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Reading and writing both depend on the version; see GetTextEnhancement and
        /// UpdateTextEnhancement.
        /// </summary>
        public bool TextEnhancement
        {
            get { return GetTextEnhancement(document); }
            set { UpdateTextEnhancement(document, value); }
        }

        /// <summary>
        /// Always reads Portrait; the setter only acts on Landscape and never clears a landscape
        /// layout.
        /// </summary>
        public ScanOrientation DocumentPlacement
        {
            get { return ScanOrientation.Portrait; }
            set
            {
                UpdateDocumentPlacementCustomData(document, value);
            }
        }

        public bool IsMultiStream
        {
            get
            {
                // GT-1500 and GT-2500 use "DualImage" instead of "DualImageOutput", but either can activate MultiStream
                return document.GetValueAsInt(ScanSettingsKey, "DualImage", 0) != 0 || document.GetValueAsInt(ScanSettingsKey, "DualImageOutput", 0) != 0;
            }
        }

        public ScanSetting CreateSetting()
        {
            return CreateFromIniDocument(document);
        }

        /// <summary>
        /// The raw integer is cast directly, so 0 means no stitching; the instance source setter
        /// tests this against 0.
        /// </summary>
        public StitchingMode Stitching
        {
            get { return (StitchingMode)document.GetValueAsInt(ScanSettingsKey, StitchingKey, 0); }
        }

        public bool ContinueAutoFeedMode
        {
            get { return false; }
        }

        // GT-1500 and GT-2500 do not support this capability
        public bool UsePassportCarrierSheet
        {
            get { return false; }
        }

        /// <summary>
        /// Called when the document source changes while stitching is on.
        /// </summary>
        public void ResetStitching()
        {
            document.SetValueAsInt(ScanSettingsKey, StitchingKey, 0);
        }

        #endregion

        // don't modify the section header names. MIVOLIX Scan.exe uses these
        public const string ScanSettingsKey = "ScanSettings";
        const string BlankPageSkipKey = "BlankPageSkip";
        const string SkewCorrectionKey = "SkewCorrection";
        const string DoubleFeedDetectionKey = "DoubleFeedDetection";
        const string SizePresetIndexKey = "SizePresetIndex";
        const string ImageOptionKey = "ImageOption";
        const string BlankPageSkipLevelKey = "BlankPageSkipLevel";
        const string StitchingKey = "Stitching";
        const string TextEnhancementKey = "TextEnhancement";
        const string DocumentSourceKey = "DocumentSource";
        const string PageLayoutKey = "PageLayout";
        const string ResolutionKey = "Resolution";
        const string ImageOptionSettingKey = "ImageOptionSetting";
        const string ImageTypeKey = "ImageType";
        /// <summary>
        /// A missing Version value is read as "100"; the code treats 100 as the older layout and
        /// higher values as the newer one.
        /// </summary>
        const string HeaderKey = "Header";
        const string VersionKey = "Version";

        #region Static Methods
        /// <summary>
        /// Newer layout: BlankPageSkip 0 means Off, otherwise BlankPageSkipLevel picks the level.
        /// For example, version 200 with BlankPageSkip 1 and BlankPageSkipLevel 2 gives High. Older
        /// layout: the level lives in BlankPageSkip itself, so 3 gives Middle. Any unlisted value
        /// in either switch falls through to Off.
        /// </summary>
        public static BlankPageDetectionLevel GetBlankPageSkipLevel(IniDocument iniDocument)
        {
            bool ret = int.TryParse(iniDocument.GetValueAsString(HeaderKey, VersionKey, "100"), out int version);
            if ((ret == true) && (version > 100)) // GT-1500 and GT-2500 both use version 200
            {
                if (iniDocument.GetValueAsInt(ScanSettingsKey, BlankPageSkipKey, 0) == 0)
                {
                    return BlankPageDetectionLevel.Off;
                }

                switch (iniDocument.GetValueAsInt(ScanSettingsKey, BlankPageSkipLevelKey, 0))
                {
                    case 0:
                    case 3:  // Mivolix Software dropped the Top layer from being an off option for Blank Page Skip, 3 is Top
                        return BlankPageDetectionLevel.Low;
                    case 1:
                        return BlankPageDetectionLevel.Middle;
                    case 2:
                        return BlankPageDetectionLevel.High;
                }
            }
            else  // check the old version values from NetworkDesign 1.10 and DS-52000, etc.
            {
                switch (iniDocument.GetValueAsInt(ScanSettingsKey, BlankPageSkipKey, 0))
                {
                    case 1:
                    case 2:
                        return BlankPageDetectionLevel.Low;
                    case 3:
                        return BlankPageDetectionLevel.Middle;
                    case 4:
                        return BlankPageDetectionLevel.High;
                }
            }
            return BlankPageDetectionLevel.Off;
        }

        public static void UpdateCustomDataSkewCorrection(IniDocument iniDocument, bool bOn)
        {
            iniDocument.SetValueAsInt(ScanSettingsKey, SkewCorrectionKey, bOn ? 1 : 0);
        }

        public static void UpdateCustomDataDoubleFeedDetection(IniDocument iniDocument, bool bOn)
        {
            iniDocument.SetValueAsInt(ScanSettingsKey, DoubleFeedDetectionKey, bOn ? 1 : 0);
        }

        /// <summary>
        /// Turning it on when it is already on returns early, so a level chosen elsewhere is kept;
        /// every other case, including turning it off, rewrites the defaults.
        /// </summary>
        public static void UpdateCustomDataBlankPageSkip(IniDocument iniDocument, bool bOn)
        {
            bool bEnabled = iniDocument.GetValueAsInt(ScanSettingsKey, BlankPageSkipKey, 0) > 0;
            if (bEnabled && bOn)
                return; // blank page skip is already enabled. the blank page skip level contains the new value.

            UpdateDefaultBlankPageSkipLevel(iniDocument, bOn);
        }

        /// <summary>
        /// In the newer layout, turning off clears only BlankPageSkip and leaves BlankPageSkipLevel
        /// as it was, which GetBlankPageSkipLevel ignores while BlankPageSkip is 0. In the older
        /// layout the value 2 both enables skipping and reads back as Low.
        /// </summary>
        private static void UpdateDefaultBlankPageSkipLevel(IniDocument iniDocument, bool bOn)
        {
            bool ret = int.TryParse(iniDocument.GetValueAsString(HeaderKey, VersionKey, "100"), out int version);
            if ((ret == true) && (version > 100)) // GT-1500 and GT-2500 both use version 200 
            {
                iniDocument.SetValueAsInt(ScanSettingsKey, BlankPageSkipKey, bOn ? 1 : 0);
                if (bOn)
                {
                    iniDocument.SetValueAsInt(ScanSettingsKey, BlankPageSkipLevelKey, 0); // Low level default for GT and newer scanners
                }
            }
            else // default values from older scanners use NetworkDesign 1.10 or DS-52000 and other scanners              
            {
                iniDocument.SetValueAsInt(ScanSettingsKey, BlankPageSkipKey, bOn ? 2 : 0);  // 2 is Low blank page skip level default
            }
        }

        /// <summary>
        /// Example: a stored preset of 3 (A4) and a request for A5 map to 5, so the marquee and
        /// page layout are reset. UpdatePageSizeKeys then writes unit 0, width 14800 and height
        /// 21000, and the index becomes 5. A UserDefined request writes nothing, because the
        /// mapping returns UserDefined and both blocks skip it.
        /// </summary>
        public static void UpdateCustomData(IniDocument iniDocument, PaperSize paperSize, DocumentSource source, ScannerCapability capability)
        {
            int mivolixScanPaperSize = iniDocument.GetValueAsInt(ScanSettingsKey, SizePresetIndexKey, 0);
            
            // Without capability, AutoDetect always maps to 0, so writing it would turn a stored
            // 100 into 0; returning here keeps either stored auto code.
            if (capability == null)
            {
                // capability can only be null if we are being called in an
                // executable that is not the server.   As such, all we can
                // do is check for these two values....
                if ((mivolixScanPaperSize == 0) || (mivolixScanPaperSize == 100))
                {
                    if (paperSize == PaperSize.AutoDetect)
                        return;
                }
            }

            //If the papersize changes between a 'User Defined' size to a preset scan size (like 'Plastic Card' to 'Passport'),
            // we need to clear the previous marquee - otherwise scanning of the Passport might be misaligned.
            if (mivolixScanPaperSize != (int)GetMivolixScanPaperSize(paperSize, capability) && GetMivolixScanPaperSize(paperSize, capability) != SsfPaperSize.UserDefined)
            {
                ResetMarquee(iniDocument);

                if (capability == null)
                {
                    // again, capability can only be null if we are being called in an
                    // executable that is not the server.   As such, the only thing
                    // we can expect is that this won't be anything but a "portrait"
                    // orientation.
                    ResetPageLayout(iniDocument, ScanOrientation.Portrait);
                }
                else
                {
                    // The stored page layout follows what the capability reports for this source
                    // and size.
                    ResetPageLayout(iniDocument, capability.GetOrientation(source, paperSize));
                }
            }
            
            // UpdatePageSizeKeys must run before the index is written, because it compares the
            // stored index with the new one to decide whether the page sizes change; writing the
            // index first would make it always skip.
            if (paperSize != PaperSize.UserDefined)
            {
                UpdatePageSizeKeys(iniDocument, paperSize, capability);
                iniDocument.SetValueAsInt(ScanSettingsKey, SizePresetIndexKey, (int)GetMivolixScanPaperSize(paperSize, capability));
            }
        }

        /// <summary>
        /// A version of exactly 100, including a missing header, uses the single TextEnhancement
        /// key. Any other value, including text that fails to parse and so leaves version 0, uses
        /// the image option keys.
        /// </summary>
        public static void UpdateTextEnhancement(IniDocument customDsData, bool bOn)
        {
            bool ret = int.TryParse(customDsData.GetValueAsString(HeaderKey, VersionKey, "100"), out int version);
            if (version == 100)
            {
                customDsData.SetValueAsInt(ScanSettingsKey, TextEnhancementKey, bOn ? 1 : 0);
                return;
            }
            // Enabling selects image option 1 with setting 0, which GetTextEnhancement reads as
            // on, and sets the level to 1.
            if (bOn == true)
            {
                customDsData.SetValueAsInt(ScanSettingsKey, ImageOptionKey, 1);
                customDsData.SetValueAsInt(ScanSettingsKey, ImageOptionSettingKey, 0);
                customDsData.SetValueAsInt(ScanSettingsKey, "TextEnhancementLevel", 1);
            }
            else
            {
                // Disabling clears ImageOption only when it currently holds the text enhancement
                // pairing, so a different image option stays untouched.
                if (customDsData.GetValueAsInt(ScanSettingsKey, ImageOptionKey, 0) == 1 &&
                    customDsData.GetValueAsInt(ScanSettingsKey, ImageOptionSettingKey, 0) == 0)
                {
                    customDsData.SetValueAsInt(ScanSettingsKey, ImageOptionKey, 0);
                }
            }
        }

        /// <summary>
        /// Unknown ImageType values are stored as Color (1).
        /// </summary>
        public static void UpdateCustomData(IniDocument iniDocument, ImageType imageType)
        {
            iniDocument.SetValueAsInt(ScanSettingsKey, ImageTypeKey, (int)GetMivolixScanImageType(imageType));
        }

        /// <summary>
        /// Builds a standalone ScanSetting from the document; the instance CreateSetting passes its
        /// own document here.
        /// </summary>
        public static ScanSetting CreateFromIniDocument(IniDocument doc)
        {
            string ver = doc.GetValueAsString(HeaderKey, VersionKey, "100");
            bool ret = int.TryParse(ver, out int version);

            // Orientation starts as Portrait and is raised to Landscape below only for newer
            // landscape profiles.
            ScanSetting setting = new ScanSetting
            {
                BlankPageSkip = doc.GetValueAsInt(ScanSettingsKey, BlankPageSkipKey, 0) > 0,
                CorrectDocumentSkew = doc.GetValueAsInt(ScanSettingsKey, SkewCorrectionKey, 0) > 0,
                DoubleFeedDetection = doc.GetValueAsInt(ScanSettingsKey, DoubleFeedDetectionKey, 0) > 0,
                RemovePunchHoles = doc.GetValueAsInt(ScanSettingsKey, "BindingHoleRemoval", 0) > 0,
                ImageType = GetImageType((SsfImageType)doc.GetValueAsInt(ScanSettingsKey, ImageTypeKey, 0)),
                Orientation = ScanOrientation.Portrait,
            };

            // The older layout keeps rotation in PageLayout, which matches where
            // UpdateCustomOrientation writes it.
            if ((ret == true) && (version > 100))
            {
                setting.InputOrientation = GetOrientation((SsfRotate)doc.GetValueAsInt(ScanSettingsKey, "Rotation", 0));
            }
            else
            {
                setting.InputOrientation = GetOrientation((SsfRotate)doc.GetValueAsInt(ScanSettingsKey, PageLayoutKey, 0));
            }
            
            setting.Resolution = doc.GetValueAsInt(ScanSettingsKey, ResolutionKey, 200);
            // The index is derived from the resolution just assigned, so these two lines must stay
            // in this order.
            setting.ResolutionIndex = MivolixScanProfile.GetResolutionIndex(setting.Resolution);
            setting.TextEnhancement = GetTextEnhancement(doc);
            setting.Unsharpmask = doc.GetValueAsInt(ScanSettingsKey, "UnsharpMask", 0) > 0;
            setting.Descreening = doc.GetValueAsInt(ScanSettingsKey, "MoireRemoval", 0) > 0;
            setting.DocumentSource = GetDocumentSource((SsfDocumentSource)doc.GetValueAsInt(ScanSettingsKey, DocumentSourceKey, 0));
            setting.PaperSize = GetPaperSize((SsfPaperSize)doc.GetValueAsInt(ScanSettingsKey, SizePresetIndexKey, 0));
            // In the newer layout, PageLayout 1 marks landscape pages, separate from the rotation
            // read above.
            if ((ret == true) && (version >= 200) && (doc.GetValueAsInt(ScanSettingsKey, PageLayoutKey, 0) == 1))
            {
                setting.Orientation = ScanOrientation.Landscape;
            }
          
            return setting;
        }

        /// <summary>
        /// Version handling matches UpdateTextEnhancement: exactly 100 reads TextEnhancement, and
        /// anything else, including an unparseable version, reads the image option pair.
        /// </summary>
        private static bool GetTextEnhancement(IniDocument doc)
        {
            bool ret = int.TryParse(doc.GetValueAsString(HeaderKey, VersionKey, "100"), out int version);
            if (version == 100)
            {
                return doc.GetValueAsInt(ScanSettingsKey, TextEnhancementKey, 0) > 0;
            }
            if (doc.GetValueAsInt(ScanSettingsKey, ImageOptionKey, 0) >= 1 && doc.GetValueAsInt(ScanSettingsKey, ImageOptionSettingKey, 0) == 0)
            {
                return true;
            }
            return false;
        }

        internal static SsfImageType GetMivolixScanImageType(ImageType imageType)
        {
            switch (imageType)
            {
                case ImageType.Auto:
                    return SsfImageType.Auto;
                case ImageType.BW:
                    return SsfImageType.BW;
                case ImageType.Color:
                    return SsfImageType.Color;
                case ImageType.Gray:
                    return SsfImageType.Gray;
                default:
                    return SsfImageType.Color;
            }
        }

        /// <summary>
        /// PageLayout is written only for versions above 100. Older profiles keep rotation in that
        /// key, as UpdateCustomOrientation and CreateFromIniDocument show, so writing a page layout
        /// there would change the rotation.
        /// </summary>
        static void ResetPageLayout(IniDocument iniDocument, ScanOrientation pageLayout)
        {
            bool ret = int.TryParse(iniDocument.GetValueAsString(HeaderKey, VersionKey, "100"), out int version);
            if ((ret == true) && (version > 100))
            {
                iniDocument.SetValueAsInt(ScanSettingsKey, PageLayoutKey, (int)pageLayout);
            }
            // the PageLayout value for the original format is not created. it won't matter if we cant set it.
        }

        // see http://support.mivolix.net/scan20man/source/usingtwain/darktable_page_size_specification.htm or Scan20AdvanceF.pdf "SizePageHeight"
        // below table units are 1/10 millimeter (except for designations that use inches, in which case they are 1/100 inches)
        internal static int GetMivolixScanPageHeight(SsfPaperSize mivolixScanPaperSize)
        {
            // Example: A4 returns 29700, which at 1/10 mm is 297 mm. Unlisted sizes, such as Auto,
            // UserDefined, MaxSize and the card sizes, recurse once into the A4 case.
            switch (mivolixScanPaperSize)
            {
                case SsfPaperSize.A3: return 42000;
                case SsfPaperSize.A4: return 29700;
                case SsfPaperSize.A5: return 21000;
                case SsfPaperSize.A6: return 14800;
                case SsfPaperSize.A8: return 7400;
                case SsfPaperSize.B4: return 36400;
                case SsfPaperSize.B5: return 25700;
                case SsfPaperSize.Ledger: return 1700;
                case SsfPaperSize.Legal: return 1400;
                case SsfPaperSize.Letter: return 1100;
                default: return GetMivolixScanPageHeight(SsfPaperSize.A4);
            }
        }

        /// <summary>
        /// Same fallback as the height: anything unlisted returns the A4 width of 21000.
        /// </summary>
        internal static int GetMivolixScanPageWidth(SsfPaperSize mivolixScanPaperSize)
        {
            switch (mivolixScanPaperSize)
            {
                case SsfPaperSize.A3: return 29700;
                case SsfPaperSize.A4: return 21000;
                case SsfPaperSize.A5: return 14800;
                case SsfPaperSize.A6: return 10500;
                case SsfPaperSize.A8: return 5200;
                case SsfPaperSize.B4: return 25700;
                case SsfPaperSize.B5: return 18200;
                case SsfPaperSize.Ledger: return 1100;
                case SsfPaperSize.Legal: return 850;
                case SsfPaperSize.Letter: return 850;
                default: return GetMivolixScanPageWidth(SsfPaperSize.A4);
            }
        }

        /// <summary>
        /// This is the unit written to SizeUnit beside the width and height from the two tables, so
        /// it must agree with the unit those tables use for each size.
        /// </summary>
        internal static int GetPreferedUnit(SsfPaperSize mivolixScanPaperSize)
        {
            switch (mivolixScanPaperSize)
            {
                case SsfPaperSize.Ledger:
                case SsfPaperSize.Legal:
                case SsfPaperSize.Letter:
                    return 1; // inches
                default:
                    return 0; // millimeters
            }
        }

		/// <summary>
		/// The stored index is read with the new index as its default, so a profile without
		/// SizePresetIndex is treated as unchanged and keeps its size keys.
		/// </summary>
		static void UpdatePageSizeKeys(IniDocument iniDocument, PaperSize paperSize, ScannerCapability capability)
		{
			int newPage = (int)GetMivolixScanPaperSize(paperSize, capability);
			if (iniDocument.GetValueAsInt(ScanSettingsKey, SizePresetIndexKey, newPage) != newPage) 
            {
                // only need to update the key sizes when the paper size actually changes
                int newUnit = GetPreferedUnit((SsfPaperSize)newPage);
				iniDocument.SetValueAsInt( ScanSettingsKey, "SizeUnit", newUnit );

				int width = GetMivolixScanPageWidth((SsfPaperSize)newPage);
                int height = GetMivolixScanPageHeight((SsfPaperSize)newPage);
                iniDocument.SetValueAsInt( ScanSettingsKey, "SizePageWidth", width);
                iniDocument.SetValueAsInt( ScanSettingsKey, "SizePageHeight", height);

                ResetMarquee( iniDocument );
            }
        }

        /// <summary>
        /// Zeroes the four crop keys and, for versions 200 and above, deletes the two marquee
        /// sections, so no stored crop from the previous size or source remains.
        /// </summary>
        private static void ResetMarquee(IniDocument iniDocument)
        {
            // zero out the cropping parameters
            iniDocument.SetValueAsInt(ScanSettingsKey, "SizeScanAreaWidth", 0);
            iniDocument.SetValueAsInt(ScanSettingsKey, "SizeScanAreaHeight", 0);
            iniDocument.SetValueAsInt(ScanSettingsKey, "SizeScanOffsetWidth", 0);
            iniDocument.SetValueAsInt(ScanSettingsKey, "SizeScanOffsetHeight", 0);

            bool ret = int.TryParse(iniDocument.GetValueAsString(HeaderKey, VersionKey, "100"), out int version);
            if ((ret == true) && (version >= 200))
            {
                iniDocument.DeleteSection("Marquee_Dual0");
                iniDocument.DeleteSection("Marquee0");
            }
        }

        /// <summary>
        /// Unknown codes map to Auto.
        /// </summary>
        internal static DocumentSource GetDocumentSource(SsfDocumentSource sourceId)
        {
            switch (sourceId)
            {
                case SsfDocumentSource.Auto:
                    return DocumentSource.Auto;
                case SsfDocumentSource.Flatbed:
                    return DocumentSource.Flatbed;
                case SsfDocumentSource.ADF_Single:
                // Simplex-only ADF reads back as plain ADF. Writing ADF again may turn it into
                // ADF_Single; see GetMivolixScanDocumentSource.
                case SsfDocumentSource.ADF_SimplexOnly:
                    return DocumentSource.ADF;
                case SsfDocumentSource.ADF_Double:
                    return DocumentSource.DuplexADF;
                case SsfDocumentSource.ADF_Single_Carrier_Sheet:
                    return DocumentSource.ADF_Single_Carrier_Sheet;
                case SsfDocumentSource.ADF_Double_Carrier_Sheet:
                    return DocumentSource.ADF_Duplex_Carrier_Sheet;
                case SsfDocumentSource.ADF_Stiching:
                    return DocumentSource.ADF_Stiching;
            }
            return DocumentSource.Auto;
        }

		/// <summary>
		/// HWAuto and Auto both become AutoDetect, so reading cannot tell them apart. Any code not
		/// listed, including A8, the card sizes, MaxSize and the landscape codes from 101 up,
		/// returns UserDefined.
		/// </summary>
		internal static PaperSize GetPaperSize( SsfPaperSize size )
		{
			switch( size ) 
			{
			case SsfPaperSize.UserDefined:
				return PaperSize.UserDefined; 
			case SsfPaperSize.Auto:
				return PaperSize.AutoDetect;
			case SsfPaperSize.HWAuto:
				return PaperSize.AutoDetect;
			case SsfPaperSize.A3:
				return PaperSize.A3;
			case SsfPaperSize.B4:
				return PaperSize.B4;
			case SsfPaperSize.A4:
				return PaperSize.A4;
			case SsfPaperSize.B5:
				return PaperSize.B5;
			case SsfPaperSize.A5:
				return PaperSize.A5;
			case SsfPaperSize.A6:
				return PaperSize.A6;
			case SsfPaperSize.Ledger:
				return PaperSize.Tabloid;
			case SsfPaperSize.Legal:
				return PaperSize.Legal;
			case SsfPaperSize.Letter:
				return PaperSize.Letter;
			}
			return PaperSize.UserDefined;
		}

        public bool IdentificationForPassport
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Unknown codes read as Color, matching the write default in GetMivolixScanImageType.
        /// </summary>
        internal static ImageType GetImageType( SsfImageType imageType )
        {
            switch( imageType )
            {
                case SsfImageType.Auto:
                    return ImageType.Auto;
                case SsfImageType.Color:
                    return ImageType.Color;
                case SsfImageType.Gray:
                    return ImageType.Gray;
                case SsfImageType.BW:
                    return ImageType.BW;
            }
            return ImageType.Color;
        }

        /// <summary>
        /// Unknown rotation codes read as Portrait.
        /// </summary>
        internal static ScanOrientation GetOrientation( SsfRotate rotate )
        {
            switch( rotate)
            {
                case SsfRotate.Rot_0:
                    return ScanOrientation.Portrait;
                case SsfRotate.Rot_90:
                    return ScanOrientation.Landscape;
                case SsfRotate.Rot_180:
                    return ScanOrientation.Orientation_180;
                case SsfRotate.Rot_270:
                    // Orientation_90 maps to Rot_270 and Landscape to Rot_90.
                    // GetMivolixScanOrientation mirrors this, so the two must change together.
                    return ScanOrientation.Orientation_90;
                case SsfRotate.Rot_Auto:
                    return ScanOrientation.Auto;
            }
            return ScanOrientation.Portrait;
        }

        internal static SsfRotate GetMivolixScanOrientation( ScanOrientation scanOrientation )
        {
            switch( scanOrientation )
            {
                case ScanOrientation.Portrait:
                    return SsfRotate.Rot_0;
                case ScanOrientation.Orientation_90:
                    return SsfRotate.Rot_270;
                case ScanOrientation.Orientation_180:
                    return SsfRotate.Rot_180;
                case ScanOrientation.Landscape:
                    return SsfRotate.Rot_90;
                case ScanOrientation.Auto:
                    return SsfRotate.Rot_Auto;
            }
            return SsfRotate.Rot_0;
        }

        /// <summary>
        /// Only ADF depends on the document and capability. A version of 200 or more with no duplex
        /// ADF gives ADF_SimplexOnly (9). A null document or capability, an older version or a
        /// duplex-capable scanner gives ADF_Single (2). Unknown sources give Auto.
        /// </summary>
        internal static SsfDocumentSource GetMivolixScanDocumentSource(DocumentSource documentSource, IniDocument document, ScannerCapability scannerCap)
        {
            int version = 100;
            switch (documentSource)
            {
                case DocumentSource.ADF:
                    if (document != null && scannerCap != null && int.TryParse(document.GetValueAsString(HeaderKey, VersionKey, "100"), out version) && version >= 200) // Mivolix GT, etc. scanners
                    {
                        if (scannerCap.DuplexAdfAvailable == false)
                        {
                            return SsfDocumentSource.ADF_SimplexOnly;
                        }
                    }
                    return SsfDocumentSource.ADF_Single;
                case DocumentSource.Auto:
                    return SsfDocumentSource.Auto;
                case DocumentSource.DuplexADF:
                    return SsfDocumentSource.ADF_Double;
                case DocumentSource.Flatbed:
                    return SsfDocumentSource.Flatbed;
                case DocumentSource.ADF_Single_Carrier_Sheet:
                    return SsfDocumentSource.ADF_Single_Carrier_Sheet;
                case DocumentSource.ADF_Duplex_Carrier_Sheet:
                    return SsfDocumentSource.ADF_Double_Carrier_Sheet;
                case DocumentSource.ADF_Stiching:
                    return SsfDocumentSource.ADF_Stiching;
            }
            return SsfDocumentSource.Auto;
        }

        #endregion
        
        #region Instance Methods
        
        /// <summary>
        /// Example: Orientation_90 maps to Rot_270, so 3 goes into Rotation for newer versions, or
        /// into PageLayout for the older layout.
        /// </summary>
        public static void UpdateCustomOrientation( IniDocument iniDocument, ScanOrientation scanOrientation)
        {
            bool ret = int.TryParse(iniDocument.GetValueAsString(HeaderKey, VersionKey, "100"), out int version);
            if ((ret == true) && (version > 100))
            {
                iniDocument.SetValueAsInt(ScanSettingsKey, "Rotation", (int)GetMivolixScanOrientation(scanOrientation));
            }
            else
            {
                iniDocument.SetValueAsInt(ScanSettingsKey, PageLayoutKey, (int)GetMivolixScanOrientation(scanOrientation));
            }
        }

        /// <summary>
        /// Reads with a default of 0, so a missing index reports AutoDetect.
        /// </summary>
        private static PaperSize GetPaperSize(IniDocument document)
        {
            return GetPaperSize((SsfPaperSize)document.GetValueAsInt(ScanSettingsKey, SizePresetIndexKey, 0));
        }

        /// <summary>
        /// AutoDetect becomes HWAuto (100) only when capability is present and reports hardware
        /// size detection on the ADF or the document table; otherwise it becomes Auto (0). Unlisted
        /// sizes map to A4.
        /// </summary>
        internal static SsfPaperSize GetMivolixScanPaperSize(PaperSize paperSize, ScannerCapability capability)
        {
            switch (paperSize)
            {
                case PaperSize.A3:
                    return SsfPaperSize.A3;
                case PaperSize.A4:
                    return SsfPaperSize.A4;
                case PaperSize.A5:
                    return SsfPaperSize.A5;
                case PaperSize.A6:
                    return SsfPaperSize.A6;
                case PaperSize.AutoDetect:
                    if (capability != null && (capability.HWSupportADFAutoSizeDetection || capability.HWSupportDocumentTableAutoSizeDetection))
                    {
                        return SsfPaperSize.HWAuto;
                    }
                    else
                    {
                        return SsfPaperSize.Auto;
                    }
                case PaperSize.B4:
                    return SsfPaperSize.B4;
                case PaperSize.B5:
                    return SsfPaperSize.B5;
                case PaperSize.Tabloid:
                    return SsfPaperSize.Ledger;
                case PaperSize.Legal:
                    return SsfPaperSize.Legal;
                case PaperSize.Letter:
                    return SsfPaperSize.Letter;
                case PaperSize.MaxSize:
                    return SsfPaperSize.MaxSize;
                case PaperSize.UserDefined:
                    return SsfPaperSize.UserDefined;
            }
            return SsfPaperSize.A4;
        }

        #endregion

        #region static setters
        public static void UpdateCustomDataResolution(IniDocument iniDocument, int resolution)
        {
            iniDocument.SetValueAsInt(ScanSettingsKey, ResolutionKey, resolution);
        }
        #endregion

        #region setters
        /// <summary>
        /// Example: a stored 9 with a request that maps to 2 keeps the marquee, while a stored 2
        /// with a request that maps to 9 resets it. The stored value is read with the new code as
        /// its default, so a profile with no DocumentSource key counts as unchanged.
        /// </summary>
        public void UpdateCustomData(DocumentSource documentSource)
        {
            int mivolixScanDocumentSource = (int)GetMivolixScanDocumentSource(documentSource, document, scannerCapability);
            int existingMivolixScanDocumentSource = document.GetValueAsInt(ScanSettingsKey, DocumentSourceKey, mivolixScanDocumentSource);
            if (existingMivolixScanDocumentSource != mivolixScanDocumentSource) 
            {
                if(mivolixScanDocumentSource != 2 || existingMivolixScanDocumentSource != 9)
                {
                    //"Mix Simplex & Duplex" is 2 or 9, we need to preserve our marquie so don't reset it
                    //in this cases (CAPTURE-169).

                    // marquee needs to be reset because it's valid only for single or double page sources
                    ResetMarquee(document);
                }
            }
            // This check must run before the write below, while the document still holds the old
            // source; after the write the two values would always match and stitching would never
            // be reset.
            if(Stitching != 0 && document.GetValueAsInt(ScanSettingsKey, DocumentSourceKey, mivolixScanDocumentSource) != mivolixScanDocumentSource)
            {
                ResetStitching();
            }
            // GetMivolixScanDocumentSource is called a second time with the same inputs, so it
            // yields the value already held in mivolixScanDocumentSource.
            document.SetValueAsInt(ScanSettingsKey, DocumentSourceKey, (int)GetMivolixScanDocumentSource(documentSource, document, scannerCapability));
        }
        #endregion

        #region static setters
        /// <summary>
        /// Only a Landscape request changes anything; Portrait leaves an existing landscape layout
        /// in place.
        /// </summary>
        public static void UpdateDocumentPlacementCustomData(IniDocument document, ScanOrientation scanOrientation)
        {
            if (scanOrientation != ScanOrientation.Landscape)
                return;
            
            // if we have a existing PageLayout, then it doesn't need to be modified
            if (document.GetValueAsInt(ScanSettingsKey, PageLayoutKey, 0) == 1)
                return;

            document.SetValueAsInt(ScanSettingsKey, PageLayoutKey, 1);

            // if portrait, swap width and height, then write out the SizePresetIndex, otherwise, leave it
            switch ((SsfPaperSize)document.GetValueAsInt(ScanSettingsKey, SizePresetIndexKey, (int)SsfPaperSize.A3))
            {
                case SsfPaperSize.A3:
                    document.SetValueAsInt(ScanSettingsKey, SizePresetIndexKey, 101); // A3 Landscape
                    break;
                case SsfPaperSize.B4:
                    document.SetValueAsInt(ScanSettingsKey, SizePresetIndexKey, 102); // B4 Landscape
                    break;
                case SsfPaperSize.A4:
                    document.SetValueAsInt(ScanSettingsKey, SizePresetIndexKey, 103); // A4 Landscape
                    break;
                case SsfPaperSize.B5:
                    document.SetValueAsInt(ScanSettingsKey, SizePresetIndexKey, 104); // B5 Landscape
                    break;
                case SsfPaperSize.A5:
                    document.SetValueAsInt(ScanSettingsKey, SizePresetIndexKey, 105); // A5-Landscape
                    break;
                case SsfPaperSize.A6:
                    document.SetValueAsInt(ScanSettingsKey, SizePresetIndexKey, 106); // A6 Landscape
                    break;
                case SsfPaperSize.A8:
                    document.SetValueAsInt(ScanSettingsKey, SizePresetIndexKey, 108); // A8 Landscape
                    break;
                case SsfPaperSize.Ledger:
                    document.SetValueAsInt(ScanSettingsKey, SizePresetIndexKey, 111); // Ledger Landscape
                    break;
                case SsfPaperSize.Legal:
                    document.SetValueAsInt(ScanSettingsKey, SizePresetIndexKey, 112); // Legal Landscape
                    break;
                case SsfPaperSize.Letter:
                    document.SetValueAsInt(ScanSettingsKey, SizePresetIndexKey, 113); // Letter Landscape
                    break;
                case SsfPaperSize.Japanese_Post_Card:
                    document.SetValueAsInt(ScanSettingsKey, SizePresetIndexKey, 132); // Japanese Post Card Landscape
                    break;
            }
            return;
        }
        #endregion

        public void ParameterChanged()
        {
        }

        public int PresetNumber
        {
            get
            {
                return 0;
            }
        }

        public string PresetName
        {
            get
            {
                return "";
            }
        }
    }
}
