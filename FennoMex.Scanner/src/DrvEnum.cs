using System;


namespace FennoMex.Scanner
{
    /// <summary>
    /// Auto area segmentation.
    /// </summary>
    public enum DrvAutoAreaSegmentation
    {
        /// <summary>
        /// Do not perform AAS.
        /// </summary>
        None = 0,

        /// <summary>
        /// Hard tone.
        /// </summary>
        Hardtone = 1
    }

    /// <summary>
    /// Color pixel type when color type is auto.
    /// </summary>
    public enum DrvAutoColorPixelType
    {
        /// <summary>
        /// Monochrome.
        /// </summary>
        Mono = 0,

        /// <summary>
        /// Gray scale.
        /// </summary>
        Gray = 1
    }

    /// <summary>
    /// Background color.
    /// </summary>
    public enum DrvBackgroundColor
    {
        /// <summary>
        /// Black background.
        /// </summary>
        Black = 0,

        /// <summary>
        /// White background.
        /// </summary>
        White = 1
    }

    /// <summary>
    /// Background removal.
    /// </summary>
    public enum DrvBackgroundRemoval
    {
        /// <summary>
        /// Off.
        /// </summary>
        None = 0,

        /// <summary>
        /// On.
        /// </summary>
        Standard = 1,

        /// <summary>
        /// Strong.
        /// </summary>
        High = 2
    }

    /// <summary>
    /// Backlight correction.
    /// </summary>
    public enum DrvBacklightCorrection
    {
        /// <summary>
        /// Off.
        /// </summary>
        None = 0,

        /// <summary>
        /// Low.
        /// </summary>
        Low = 1,

        /// <summary>
        /// Medium.
        /// </summary>
        Medium = 2,

        /// <summary>
        /// High.
        /// </summary>
        High = 3
    }

    /// <summary>
    /// Binding position.
    /// </summary>
    public enum DrvBindPosition
    {
        /// <summary>
        /// The binding position is on the left edge of the paper.
        /// </summary>
        Left = 0,

        /// <summary>
        /// The binding position is on the top edge of paper.
        /// </summary>
        Top = 1
    }

    /// <summary>
    /// Blank page skip.
    /// </summary>
    public enum DrvBlankPageSkip
    {
        /// <summary>
        /// Off.
        /// </summary>
        None = 0,

        /// <summary>
        /// Very low.
        /// </summary>
        VeryLow = 1,

        /// <summary>
        /// Low.
        /// </summary>
        Low = 2,

        /// <summary>
        /// Medium.
        /// </summary>
        Medium = 3,

        /// <summary>
        /// High.
        /// </summary>
        High = 4,

        /// <summary>
        /// Custom setting.
        /// </summary>
        Custom = 5
    }

    /// <summary>
    /// Color correction.
    /// </summary>
    public enum DrvColorCorrection
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0,

        /// <summary>
        /// Set density balance of R, G and B to same level.
        /// </summary>
        Default = 1
    }

    /// <summary>
    /// Color enhancement.
    /// </summary>
    public enum DrvColorEnhancement
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0,

        /// <summary>
        /// Red.
        /// </summary>
        Red = 1,

        /// <summary>
        /// Green.
        /// </summary>
        Green = 2,

        /// <summary>
        /// Blue.
        /// </summary>
        Blue = 3,

        /// <summary>
        /// Pink.
        /// </summary>
        Pink = 4,

        /// <summary>
        /// Yellow.
        /// </summary>
        Yellow = 5,

        /// <summary>
        /// Purple.
        /// </summary>
        Purple = 6,

        /// <summary>
        /// Orange.
        /// </summary>
        Orange = 7,

        /// <summary>
        /// Except black.
        /// </summary>
        ExceptBlack = 8,

        /// <summary>
        /// Custom Setting.
        /// </summary>
        Custom = 100,

        /// <summary>
        /// Except Custom.
        /// </summary>
        ExceptCustom = 101
    }

    /// <summary>
    /// Color type.
    /// </summary>
    public enum DrvColorType
    {
        /// <summary>
        /// Auto.
        /// </summary>
        Auto = -1,

        /// <summary>
        /// 1 bit/pixel black & white.
        /// </summary>
        Mono1 = 0,

        /// <summary>
        /// 8 bits/pixel grayscale or black & white.
        /// </summary>
        Mono8 = 1,

        /// <summary>
        /// 16 bits/pixel grayscale or black & white.
        /// </summary>
        Mono16 = 2,

        /// <summary>
        /// 24 bit color.
        /// </summary>
        RGB24 = 3,

        /// <summary>
        /// 48 bit color.
        /// </summary>
        RGB48 = 4,
    }

    /// <summary>
    /// Descreening.
    /// </summary>
    public enum DrvDescreening
    {
        /// <summary>
        /// Off.
        /// </summary>
        None = 0,

        /// <summary>
        /// For general document.
        /// </summary>
        General = 1,

        /// <summary>
        /// 85 LPI.
        /// </summary>
        Descreening85lpi = 2,

        /// <summary>
        /// 133 LPI.
        /// </summary>
        Descreening133lpi = 3,

        /// <summary>
        /// 175 LPI.
        /// </summary>
        Descreening175lpi = 4
    }

    /// <summary>
    /// Digital ICE.
    /// </summary>
    public enum DrvDigitalICE
    {
        /// <summary>
        /// No scan digital ICE.
        /// </summary>
        None = 0,

        /// <summary>
        /// Weak scan digital ICE.
        /// </summary>
        Low = 1,

        /// <summary>
        /// Strong scan digital ICE.
        /// </summary>
        High = 3
    }

    /// <summary>
    /// Scanning document size. When a custom size is used, give width and height of the document with unit size.
    /// </summary>
    public enum DrvDocumentSize
    {
        /// <summary>
        /// No size given: the scan and settings commands send no /size option.
        /// </summary>
        Undef = -3,

        /// <summary>
        /// Scan the entire scanning area in the orientation chosen by DrvPixelType::AGAPX_AUTOLONG.
        /// </summary>
        AutoLong = -2,

        /// <summary>
        /// Scan the entire scanning area.
        /// </summary>
        Auto = -1,

        /// <summary>
        /// No document, flatbed has no document feeder.
        /// </summary>
        None = 0,

        /// <summary>
        /// ISO 216 A4 size sheet.
        /// </summary>
        A4 = 1,

        /// <summary>
        /// ISO 216 A4 size sheet (Landscape).
        /// </summary>
        A4L = 501,

        /// <summary>
        /// U.S. letter size sheet.
        /// </summary>
        Letter = 2,

        /// <summary>
        /// U.S. letter size sheet (Landscape).
        /// </summary>
        LetterL = 502,

        /// <summary>
        /// U.S. legal size sheet.
        /// </summary>
        Legal = 3,

        /// <summary>
        /// U.S. legal size sheet (Landscape).
        /// </summary>
        LegalL = 503,

        /// <summary>
        /// ISO 216 A3 size sheet.
        /// </summary>
        A3 = 4,

        /// <summary>
        /// ISO 216 A3 size sheet (Landscape).
        /// </summary>
        A3L = 504,

        /// <summary>
        /// ISO 216 A5 size sheet.
        /// </summary>
        A5 = 5,

        /// <summary>
        /// ISO 216 A5 size sheet (Landscape).
        /// </summary>
        A5L = 505,

        /// <summary>
        /// ISO 216 A6 size sheet.
        /// </summary>
        A6 = 6,

        /// <summary>
        /// ISO 216 A6 size sheet (Landscape).
        /// </summary>
        A6L = 506,

        /// <summary>
        /// ISO 216 A8 size sheet.
        /// </summary>
        A8 = 7,

        /// <summary>
        /// ISO 216 A8 size sheet (Landscape).
        /// </summary>
        A8L = 507,

        /// <summary>
        /// ISO 216 B4 size sheet.
        /// </summary>
        B4 = 8,

        /// <summary>
        /// ISO 216 B4 size sheet (Landscape).
        /// </summary>
        B4L = 508,

        /// <summary>
        /// JIS B4 size sheet.
        /// </summary>
        JISB4 = 9,

        /// <summary>
        /// JIS B4 size sheet (Landscape).
        /// </summary>
        JISB4L = 509,

        /// <summary>
        /// JIS B5 size sheet.
        /// </summary>
        JISB5 = 10,

        /// <summary>
        /// JIS B5 size sheet (Landscape).
        /// </summary>
        JISB5L = 510,

        /// <summary>
        /// Ledger size sheet (11 x 17).
        /// </summary>
        Ledger = 11,

        /// <summary>
        /// Ledger size sheet (11 x 17) (Landscape).
        /// </summary>
        LedgerL = 511,

        /// <summary>
        /// Custom setting, user-defined document size.
        /// </summary>
        Max = 1000
    }

    /// <summary>
    /// Double feed detection.
    /// </summary>
    public enum DrvDoubleFeedDetection
    {
        /// <summary>
        /// Off.
        /// </summary>
        None = 0,

        /// <summary>
        /// Lower (detecting length).
        /// </summary>
        Low = 1,

        /// <summary>
        /// High (detecting length).
        /// </summary>
        High = 2,

        /// <summary>
        /// Very high (lower (detecting length)).
        /// </summary>
        VeryLow = 3
    }

    /// <summary>
    /// Drop out color.
    /// </summary>
    public enum DrvDropoutColor
    {
        /// <summary>
        /// Off.
        /// </summary>
        None = 0,

        /// <summary>
        /// Red.
        /// </summary>
        Red = 1,

        /// <summary>
        /// Green.
        /// </summary>
        Green = 2,

        /// <summary>
        /// Blue.
        /// </summary>
        Blue = 3,

        /// <summary>
        /// Pink.
        /// </summary>
        Pink = 4,

        /// <summary>
        /// Yellow.
        /// </summary>
        Yellow = 5,

        /// <summary>
        /// Purple.
        /// </summary>
        Purple = 6,

        /// <summary>
        /// Orange.
        /// </summary>
        Orange = 7,

        /// <summary>
        /// Except blach.
        /// </summary>
        ExceptBlack = 8,

        /// <summary>
        /// Custom.
        /// </summary>
        Custom = 100,

        /// <summary>
        /// Except Custom.
        /// </summary>
        ExceptCustom = 101
    }

    /// <summary>
    /// The number of scanning side.
    /// </summary>
    public enum DrvDuplexType
    {
        /// <summary>
        /// One-sided scan.
        /// </summary>
        kDrvDuplexType1Pass = 0,

        /// <summary>
        /// Two-sided scan.
        /// </summary>
        kDrvDuplexType2Pass = 1
    }

    /// <summary>
    /// Dust removal.
    /// </summary>
    public enum DrvDustRemoval
    {
        /// <summary>
        /// Off.
        /// </summary>
        None = 0,

        /// <summary>
        /// Low.
        /// </summary>
        Low = 1,

        /// <summary>
        /// Medium.
        /// </summary>
        Medium = 2,

        /// <summary>
        /// High.
        /// </summary>
        High = 3
    }

    /// <summary>
    /// Color of additional area outside of document.
    /// </summary>
    public enum DrvEdgeFillColor
    {
        /// <summary>
        /// White.
        /// </summary>
        White = 0,

        /// <summary>
        /// Black.
        /// </summary>
        Black = 1
    }

    /// <summary>
    /// Transparency exposure mode.
    /// </summary>
    public enum DrvExposureMode
    {
        /// <summary>
        /// Normal exposure mode.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Preview exposure mode.
        /// </summary>
        Preview = 1,

        /// <summary>
        /// Automatic exposure mode.
        /// </summary>
        Auto = 2
    }

    /// <summary>
    /// Film type.
    /// </summary>
    public enum DrvFilmType
    {
        /// <summary>
        /// Reflective.
        /// </summary>
        Reflective = 0,

        /// <summary>
        /// Positive.
        /// </summary>
        Positive = 1,

        /// <summary>
        /// Negative.
        /// </summary>
        Negative = 2,

        /// <summary>
        /// Black and white Negative.
        /// </summary>
        BWNegative = 3
    }

    /// <summary>
    /// Document feeder (ADF) size.
    /// </summary>
    public enum DrvFlatbedType
    {
        /// <summary>
        /// Document feeder
        /// </summary>
        A4_Landscape = 0,

        /// <summary>
        /// A3 LEF and A4 Landscape SEF
        /// </summary>
        A3_Landscape_A4_Landscape = 1,

        /// <summary>
        /// A3 Landscape LEF and A4 Portrait SEF
        /// </summary>
        A3_Landscape_A4_Portrait = 2,

        /// <summary>
        /// Ledger LEF Landscape and Letter SEF Landscape
        /// </summary>
        A3_Plus = 3,

        /// <summary>
        /// A4 Portrait SEF
        /// </summary>
        A4_Portrait = 10,

        /// <summary>
        /// A3 Portrait LEF and A4 Portrait SEF
        /// </summary>
        A3_Portrait_A4_Portrait = 11,

        /// <summary>
        /// A3 Portrait LEF and A4 Landscape SEF
        /// </summary>
        A3_Portrait_A4_Landscape = 12,
    }

    /// <summary>
    /// Functional unit type.
    /// </summary>
    public enum DrvFunctionalUnitType
    {
        /// <summary>
        /// Auto.
        /// </summary>
        Auto = -1,

        /// <summary>
        /// Flatbed.
        /// </summary>
        Flatbed = 0,

        /// <summary>
        /// Document Feeder.
        /// </summary>
        DocumentFeeder = 1,

        /// <summary>
        /// Transparency.
        /// </summary>
        Transparency = 2,

        /// <summary>
        /// TPUTPU Area Guide
        /// </summary>
        TPUAreaGuide = 3,

        /// <summary>
        /// Carrier sheet.
        /// </summary>
        CarrierSheet = 4
    }

    /// <summary>
    /// Glass smear detection.
    /// </summary>
    public enum DrvGlassSmearDetectionType
    {
        /// <summary>
        /// Off.
        /// </summary>
        Off = 0,

        /// <summary>
        /// Low.
        /// </summary>
        Low = 1,

        /// <summary>
        /// Standard.
        /// </summary>
        Standard = 2,
    }

    /// <summary>
    /// Grain reduction.
    /// </summary>
    public enum DrvGrainReduction
    {
        /// <summary>
        /// Off.
        /// </summary>
        None = 0,

        /// <summary>
        /// Low.
        /// </summary>
        Low = 1,

        /// <summary>
        /// Medium.
        /// </summary>
        Medium = 2,

        /// <summary>
        /// High.
        /// </summary>
        High = 3
    }

    /// <summary>
    /// Transparency holder (mount) base position.
    /// </summary>
    public enum DrvGuidePosition
    {
        /// <summary>
        /// Left.
        /// </summary>
        Left = 0,

        /// <summary>
        /// Center.
        /// </summary>
        Center = 1,

        /// <summary>
        /// Right.
        /// </summary>
        Right = 2
    }

    /// <summary>
    /// Halftone.
    /// </summary>
    public enum DrvHalftone
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0,

        /// <summary>
        /// General purpose halftone.
        /// </summary>
        HalftoneA = 1,

        /// <summary>
        /// Suitable for sentences and figures.
        /// </summary>
        HalftoneB = 2,

        /// <summary>
        /// Suitable for photographs.
        /// </summary>
        HalftoneC = 3,

        /// <summary>
        /// TET halftone.
        /// </summary>
        HalftoneTET = 4,

        /// <summary>
        /// Error diffusion.
        /// </summary>
        HalftoneDitherA = 5,

        /// <summary>
        /// Diemsion type 1.
        /// </summary>
        HalftoneDitherB = 6,

        /// <summary>
        /// Diemsion type 2.
        /// </summary>
        HalftoneDitherC = 7,

        /// <summary>
        /// Diemsion type 3.
        /// </summary>
        HalftoneDitherD = 8
    }

    /// <summary>
    /// Image format.
    /// </summary>
    public enum DrvImageFormat
    {
        /// <summary>
        /// BMP or RAW.
        /// </summary>
        Raw,

        /// <summary>
        /// JPEG.
        /// </summary>
        JPEG,

        /// <summary>
        /// TIFF.
        /// </summary>
        TIFF,

        /// <summary>
        /// PDF.
        /// </summary>
        PDF,

        /// <summary>
        /// BMP.
        /// </summary>
        BMP,

        /// <summary>
        /// PNG.
        /// </summary>
        PNG
    }

    /// <summary>
    /// Image stitching.
    /// </summary>
    public enum DrvImageStitching
    {
        /// <summary>
        /// Off.
        /// </summary>
        None = 0,

        /// <summary>
        /// Horizontal image stitching on. Images become wider after scanning.
        /// </summary>
        Horizontal = 1,

        /// <summary>
        /// Vertical image stitching on. Images become longer after scanning.
        /// </summary>
        Vertical = 2
    }

    /// <summary>
    /// Lamp mode.
    /// </summary>
    public enum DrvLampMode
    {
        /// <summary>
        /// Standard.
        /// </summary>
        Standard = 0,

        /// <summary>
        /// Main.
        /// </summary>
        Main = 1,

        /// <summary>
        /// Sub.
        /// </summary>
        Sub = 2
    }

    /// <summary>
    /// Color pixel type when pixel type is not auto.
    /// </summary>
    public enum DrvNonColorPixelType
    {
        /// <summary>
        /// Monochrome.
        /// </summary>
        Mono = 0,

        /// <summary>
        /// Gray scale.
        /// </summary>
        Gray = 1
    }

    /// <summary>
    /// Image orientation.
    /// </summary>
    public enum DrvOrientation
    {
        /// <summary>
        /// Auto.
        /// </summary>
        Auto = -1,

        /// <summary>
        /// None.
        /// </summary>
        None = 0,

        /// <summary>
        /// Rotate clockwise 90 degrees.
        /// </summary>
        CW90 = 1,

        /// <summary>
        /// Rotate 180 degrees.
        /// </summary>
        C180 = 2,

        /// <summary>
        /// Rotate counter clockwise 90 degrees.
        /// </summary>
        CCW90 = 3
    }

    /// <summary>
    /// Paper protection for transparency mode (only Scanner fill paper protection with white).
    /// </summary>
    public enum DrvPaperProtection
    {
        /// <summary>
        /// No paper protection(cannot use when exposure mode is auto).
        /// </summary>
        None = 0,

        /// <summary>
        /// Image based paper protection(cannot prescan).
        /// </summary>
        Image = 1,

        /// <summary>
        /// Level 1 (brightest) paper protection.
        /// </summary>
        Level1 = 2,

        /// <summary>
        /// Level 2 paper protection.
        /// </summary>
        Level2 = 3,

        /// <summary>
        /// Level 3 paper protection.
        /// </summary>
        Level3 = 4,

        /// <summary>
        /// Level 4(darkest) paper protection.
        /// </summary>
        Level4 = 5
    }

    /// <summary>
    /// Punch hole removal.
    /// </summary>
    public enum DrvPunchHoleRemoval
    {
        /// <summary>
        /// Do not perform punch hole removal.
        /// </summary>
        None = 0,

        /// <summary>
        /// Left and right removal.
        /// </summary>
        LeftRight = 1,

        /// <summary>
        /// Top and bottom removal.
        /// </summary>
        TopBottom = 2,

        /// <summary>
        /// All edges around.
        /// </summary>
        All = 3
    }

    /// <summary>
    /// Quiet mode.
    /// </summary>
    public enum DrvQuietMode
    {
        /// <summary>
        /// Prefer Device Setting.
        /// </summary>
        PrefereDeviceSetting = 0,

        /// <summary>
        /// Off.
        /// </summary>
        OFF = 1,

        /// <summary>
        /// On.
        /// </summary>
        ON = 2
    }

    /// <summary>
    /// TIFF compression type.
    /// </summary>
    public enum DrvTIFFCompressionType
    {
        /// <summary>
        /// Off.
        /// </summary>
        None = 0,

        /// <summary>
        /// CCITT Group 4 Fax.
        /// </summary>
        CCITTFAX4 = 1
    }

    /// <summary>
    /// Text enhancement.
    /// </summary>
    public enum DrvTextEnhancement
    {
        /// <summary>
        /// Off.
        /// </summary>
        None = 0,

        /// <summary>
        /// On.
        /// </summary>
        Standard = 1,

        /// <summary>
        /// Text Enhancement, Thick.
        /// </summary>
        High = 2
    }

    /// <summary>
    /// Transfer type.
    /// </summary>
    public enum DrvTransferType
    {
        /// <summary>
        /// Transfer via memory.
        /// </summary>
        Memory,

        /// <summary>
        /// Tansfer file via file.
        /// </summary>
        File
    }

    /// <summary>
    /// User interface mode.
    /// </summary>
    public enum DrvUIMode
    {
        /// <summary>
        /// Document mode.
        /// </summary>
        Document,

        /// <summary>
        /// Photo mode.
        /// </summary>
        Photo
    }

    /// <summary>
    /// Unit of document size.
    /// </summary>
    public enum DrvUnit
    {
        /// <summary>
        /// Inch.
        /// </summary>
        Inch,

        /// <summary>
        /// Millimeter.
        /// </summary>
        MilliMeter,

        /// <summary>
        /// Pixel.
        /// </summary>
        Pixel
    }

    /// <summary>
    /// Unsharp mask.
    /// </summary>
    public enum DrvUnsharpMask
    {
        /// <summary>
        /// Off.
        /// </summary>
        None = 0,

        /// <summary>
        /// Normal.
        /// </summary>
        Low = 1,

        /// <summary>
        /// Strong.
        /// </summary>
        Medium = 2,

        /// <summary>
        /// Very strong.
        /// </summary>
        High = 3
    }
}
