/*
 * Wraps a JSON scan profile and exposes its settings as typed properties that read and edit the
 * parsed tree in place. Each setting is an entry keyed by name whose value sits in a typed member
 * such as int, float or string. The private Get helpers return a default when the entry or member
 * is missing or unreadable, and SetIntValue creates or overwrites the int member. Properties
 * translate between stored numeric codes and enums, and some setters change several entries or
 * dependent data, such as discarding preview info or rescaling marquee rectangles when the
 * resolution changes. CreateSetting snapshots the current values, and ToString serialises the
 * edited tree back to JSON.
 */
using System;
using System.Collections;
using System.IO;

using LitJson;

namespace DocumentCapture.Scanner
{
    /// <summary>
    /// Profile for Mivolix scanner
    /// </summary>
    public class Sf2Profile : IScanProfile
    {
        // keys of json profile
        private const string ImageOptionKey = "ESDocImageOption";
        private const string BlankPageSkipKey = "ESDocWhitePageSkip";
        private const string BlankPageSkipLevelKey = "ESDocWhitePageSkipLevel";
        private const string PaperSizeKey = "ESDocPaperSize";
        private const string DocumentSourceUIKey = "ESDocUIDocumentSource";
        private const string DocumentSourceKey = "ESDocDocumentSource";
        private const string DuplexKey = "ESDocDuplex";
        private const string ImageTypeKey = "ESDocImageType";
        private const string NonColorPixelTypeKey = "ESDocNonColorPixelType";
        private const string RotationAngleKey = "ESDocRotationAngle";
        private const string ResolutionKey = "ESDocResolution";
        private const string ContentDeskewKey = "ESDocContentDeskew";
        private const string PaperDeskewKey = "ESDocPaperDeskew";
        private const string UIDoubleFeedDetectionKey = "ESUIDoubleFeedDetection";
        private const string DoubleFeedDetectionUltrasonicKey = "ESDoubleFeedDetection";
        private const string DoubleFeedDetectionLengthKey = "ESDoubleFeedDetectionLength";
        private const string DoubleFeedDetectionImageKey = "ESDoubleFeedDetectionImage";
        private const string StitchTypeKey = "ESDocStitchType";
        /// <summary>
        /// Name of the typed member inside each setting entry that holds its integer value; the
        /// float and string readers use FloatKey and StringKey in the same way.
        /// </summary>
        private const string IntegerKey = "int";
        private const string MarqueeRectInfoKey = "marqueeRectInfo";
        private const string RectKey = "rect";
        private const string RectPixelKey = "rect_pixel";
        private const string RectZoomPixelKey = "rect_zoom_pixel";
        private const string PreviewInfoKey = "ESPreviewInfo";
        private const string PreviewDataKey = "previewData";
        private const string DoubleImageKey = "ESDocDoubleImage";
        private const string AutoFeedModeKey = "ESDocAutoFeedMode";
        private const string BookScanModeKey = "ESDocBookScanMode";
        private const string ESDocGammaKey = "ESDocGamma";
        private const string ESPresetKey = "ESPreset";
        private const string ESPresetTextKey = "ESPreset.Text";
        private const string FloatKey = "float";
        private const string StringKey = "string";
        private const string ESIdentificationForPassportCheckBox = "ESIdentificationForPassportCheckBox";
        // "Size" of Passport carrier sheet
        private const int PassportSizeId = 906;

        // json data of profile
        private readonly JsonData jsonData;
        /// <summary>
        /// Read only by the SkewCorrection and DoubleFeedDetection setters, to choose which
        /// underlying option to enable when the switch is turned on.
        /// </summary>
        private readonly ScannerCapability scannerCapability;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="profileData">Profile data in json</param>
        /// <param name="scannerCapability">Scanner capability</param>
        /// <exception cref="InvalidDataException">Throw when this profile is invalid.</exception>
        public Sf2Profile(string profileData, ScannerCapability scannerCapability)
        {
            // Throws for text that is not valid JSON. The exception leaves the constructor, so
            // MivolixScanProfile.Create returns a null profile.
            jsonData = JsonMapper.ToObject(profileData);
            // Validation runs on the freshly parsed tree before the capability is stored, so a
            // rejected profile never becomes a usable object.
            IsValidData();
            this.scannerCapability = scannerCapability;
        }

        /// <summary>
        /// Check if this is valid
        /// Will throw if this if not valid
        /// </summary>
        private void IsValidData()
        {
            // The default -42 lies outside the rejected range, so a profile without a gamma entry
            // passes. A gamma stored as a floating value above -2.0 and up to 0.01 is rejected;
            // for example 0.0 or -1.5 throws, while 1.0 passes.
            float value = GetFloatValue(ESDocGammaKey, -42);
            if (-2.0 < value && value <= 0.01) {
                throw new InvalidDataException();
            }
            // The same gamma member may hold an integer, which GetFloatValue skips because it
            // accepts only doubles. This second read covers that case and rejects the integers -1
            // and 0.
            int intValue = GetIntValueFromFloatKey(ESDocGammaKey, -42);
            if (-2 < intValue && intValue <= 0.01) {
                throw new InvalidDataException();
            }
        }

        /// <summary>
        /// Get value from json for the specified key
        /// return defaultValue if key not found
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="defaultValue">Default value</param>
        /// <returns>Value for the key</returns>
        private int GetIntValue(string key, int defaultValue)
        {
            // Contains checks for the key before it is indexed. Any later failure is swallowed and
            // yields defaultValue, such as an entry without an int member or one holding a
            // non-integer.
            try {
                if (((IDictionary)jsonData).Contains(key)) {
                    return (int)jsonData[key][IntegerKey];
                }
            } catch {
            }
            return defaultValue;
        }

        /// <summary>
        /// Get value from json for the specified key
        /// return defaultValue if key not found
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="defaultValue">Default value</param>
        /// <returns>Value for the key</returns>
        private float GetFloatValue(string key, float defaultValue)
        {
            try {
                // Only values parsed as doubles are accepted. A whole number written without a
                // decimal point parses as an int and returns defaultValue here, which
                // GetIntValueFromFloatKey covers.
                if (((IDictionary)jsonData).Contains(key) && jsonData[key][FloatKey].IsDouble) {
                    return (float)(double)jsonData[key][FloatKey];
                }
            } catch {
            }
            return defaultValue;
        }

        /// <summary>
        /// Get value from json for the specified key
        /// return defaultValue if key not found
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="defaultValue">Default value</param>
        /// <returns>Value for the key</returns>
        private int GetIntValueFromFloatKey(string key, int defaultValue)
        {
            try {
                // Reads the float member only when it was parsed as an integer; for example a
                // gamma written as 2 is read here, while 2.0 is not.
                if (((IDictionary)jsonData).Contains(key) && jsonData[key][FloatKey].IsInt) {
                    return (int)jsonData[key][FloatKey];
                }
            } catch {
            }
            return defaultValue;
        }

        /// <summary>
        /// Get value from json for the specified key
        /// return string.Empty if key not found
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>Value for the key</returns>
        private string GetStringValue(string key)
        {
            try {
                if (((IDictionary)jsonData).Contains(key)) {
                    // A missing key, a missing string member or a value that cannot be cast to
                    // string all end as string.Empty, so callers see no difference between absent
                    // and empty.
                    return (string)jsonData[key][StringKey];
                }
            } catch {
            }
            return string.Empty;
        }

        /// <summary>
        /// Set value for the key for the json
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        private void SetIntValue(string key, int value)
        {
            try {
                // An existing entry keeps its other members and only its int member is replaced; a
                // missing entry is created holding just an int member. Failures are swallowed, so
                // a setter that calls this can leave the profile unchanged without any error.
                if (((IDictionary)jsonData).Contains(key)) {
                    jsonData[key][IntegerKey] = value;
                } else {
                    JsonData newValue = new JsonData();
                    ((IDictionary)newValue).Add(IntegerKey, value);
                    jsonData[key] = newValue;
                }
                return;
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Check if AutoFeed mode is enabled.
        /// This will return false if BookScanMode is true
        /// </summary>
        public bool AutoFeedMode {
            get {
                // BookScanMode is also on when the auto-feed value is 3, so a profile with
                // auto-feed 3 reports BookScanMode true and AutoFeedMode false.
                if (BookScanMode) {
                    // If BookScanMode is on, have to return AutoFeedMode is off
                    return false;
                }
                // Any positive stored value counts as on, including 2, which ContinueAutoFeedMode
                // also reports.
                return GetIntValue(AutoFeedModeKey, 0) > 0;
            }
        }

        /// <summary>
        /// Check if BookScan mode is enabled
        /// </summary>
        public bool BookScanMode {
            get {
                return GetIntValue(BookScanModeKey, 0) > 0 || GetIntValue(AutoFeedModeKey, 0) == 3;
            }
        }

        /// <summary>
        ///  Blank page detection level (forwarding setting)
        /// </summary>
        public BlankPageDetectionLevel BlankPageDetectionLevel {
            get {
                // The stored skip code selects the level directly, except code 8, which defers to
                // the separate numeric skip level. Codes other than 0 to 4 and 8 read as Low, and
                // a missing entry reads as Off.
                int value = GetIntValue(BlankPageSkipKey, 0);
                switch (value) {
                    case 0:
                        return BlankPageDetectionLevel.Off;
                    case 1:
                    case 2:
                        return BlankPageDetectionLevel.Low;
                    case 3:
                        return BlankPageDetectionLevel.Middle;
                    case 4:
                        return BlankPageDetectionLevel.High;
                    case 8: {
                            // Thresholds on the numeric level: below 1 is Off, 1 to 20 is Low, 21
                            // to 23 is Middle and 24 or more is High. For example 22 gives Middle
                            // and 30 gives High.
                            int newValue = GetIntValue(BlankPageSkipLevelKey, 0);
                            if (newValue < 1) {
                                return BlankPageDetectionLevel.Off;
                            } else if (newValue <= 15) {
                                return BlankPageDetectionLevel.Low;
                            } else if (newValue <= 20) {
                                return BlankPageDetectionLevel.Low;
                            } else if (newValue <= 23) {
                                return BlankPageDetectionLevel.Middle;
                            } else {
                                return BlankPageDetectionLevel.High;
                            }
                        }
                    default:
                        return BlankPageDetectionLevel.Low;
                }
            }
            set {
                // Low writes code 2, which the getter maps back to Low. Writing any named level
                // replaces code 8, so a custom numeric skip level is no longer consulted. Values
                // outside the enum are stored as their integer.
                switch (value) {
                    case BlankPageDetectionLevel.Off:
                        this.SetIntValue(BlankPageSkipKey, 0);
                        break;
                    case BlankPageDetectionLevel.Low:
                        this.SetIntValue(BlankPageSkipKey, 2);
                        break;
                    case BlankPageDetectionLevel.Middle:
                        this.SetIntValue(BlankPageSkipKey, 3);
                        break;
                    case BlankPageDetectionLevel.High:
                        this.SetIntValue(BlankPageSkipKey, 4);
                        break;
                    default:
                        this.SetIntValue(BlankPageSkipKey, (int)value);
                        break;
                }
            }
        }

        /// <summary>
        /// Level for white page skip
        /// </summary>
        public int WhitePageSkipLevel
        {
            get
            {
                // Raw level used by the detection-level getter when the skip code is 8; it reads 0
                // when absent and is ignored for other codes.
                return GetIntValue(BlankPageSkipLevelKey, 0);
            }
        }

        /// <summary>
        /// Check or uncheck BlankPageSkip
        /// </summary>
        public bool BlankPageSkip
        {
            get
            {
                // True for any non-zero code, including codes the level getter does not name.
                return GetIntValue(BlankPageSkipKey, 0) != 0;
            }
            set
            {
                // Turning skip on keeps an existing positive code, so a configured code such as 4
                // is not overwritten. Otherwise code 8 is written, which makes the level depend on
                // WhitePageSkipLevel; for example code 0 with level 22 reads as Middle once
                // enabled.
                if (value && GetIntValue(BlankPageSkipKey, 0) > 0)
                {
                    return;
                }
                if (value)
                {
                    SetIntValue(BlankPageSkipKey, 8);
                }
                else
                {
                    SetIntValue(BlankPageSkipKey, 0);
                }
            }
        }

        /// <summary>
        /// Placement for document.
        /// Set/Get document placement in json
        /// </summary>
        public ScanOrientation DocumentPlacement {
            get {
                // Placement is not read from the profile; the getter reports Portrait whatever
                // paper code is stored.
                return ScanOrientation.Portrait;
            }
            set {
                // Only Landscape triggers changes; setting any other placement leaves the profile
                // as it is.
                if (value == ScanOrientation.Landscape) {
                    // need to reset preview info to marquee in editor shows up properly
                    this.ResetPreviewInfo();
                    // reset rotation angle to portrait when we change paper size to landscape
                    Rotation = ScanOrientation.Portrait;
                    // The current size is read through the PaperSize getter, and its code is
                    // replaced by writing straight to the entry, bypassing the PaperSize setter.
                    // The replacement codes are not among those the getter names, so afterwards
                    // PaperSize reads UserDefined and a second Landscape call leaves the code
                    // untouched. Sizes without a case here, such as AutoDetect, keep their code.
                    switch (PaperSize) {
                        case PaperSize.A3:
                            SetIntValue(PaperSizeKey, 154);
                            break;
                        case PaperSize.B4:
                            SetIntValue(PaperSizeKey, 253);
                            break;
                        case PaperSize.A4:
                            SetIntValue(PaperSizeKey, 153);
                            break;
                        case PaperSize.B5:
                            SetIntValue(PaperSizeKey, 251);
                            break;
                        case PaperSize.A5:
                            SetIntValue(PaperSizeKey, 152);
                            break;
                        case PaperSize.A6:
                            SetIntValue(PaperSizeKey, 151);
                            break;
                        case PaperSize.Tabloid:
                            SetIntValue(PaperSizeKey, 363);
                            break;
                        case PaperSize.Legal:
                            SetIntValue(PaperSizeKey, 360);
                            break;
                        case PaperSize.Letter:
                            SetIntValue(PaperSizeKey, 359);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Update marquee position for each preview image when change resolution
        /// </summary>
        /// <param name="newResolution"></param>
        private void UpdateMarqueePosition(int newResolution)
        {
            try {
                // A zero for either resolution would make the ratio zero or infinite, so nothing
                // is scaled. The Resolution setter calls this before storing the new value, so
                // Resolution still returns the old one here.
                if (newResolution == 0 || Resolution == 0) {
                    return;
                }
                // For example, 300 to 600 dpi gives 2.0, and 600 to 200 gives about 0.333.
                float ratio = (float)newResolution / (float)Resolution;

                JsonData prevInfo = null;
                if (((IDictionary)jsonData).Contains(PreviewInfoKey)) {
                    prevInfo = jsonData[PreviewInfoKey];
                } else {
                    // if PreviewInfo don't exist, maybe this is old profile not update by scan UI yet.
                    // return here for nothing to update.
                    return;
                }
                // Expected nesting: ESPreviewInfo is a list whose items may hold previewData. Each
                // previewData item has members that are lists of items which may hold
                // marqueeRectInfo, and each marqueeRectInfo item may hold rect_pixel and
                // rect_zoom_pixel, whose rect is scaled. An empty previewData, member list or
                // marqueeRectInfo returns from the method, while an item with no keys is passed
                // over.
                if (prevInfo.Count == 0) {
                    return;
                }

                JsonData attachData = null;
                JsonData marqueeInfoJson = null;
                ICollection attachDataKeys = null;
                JsonData marqueeRectInfoJson = null;

                IEnumerator enumPreviewInfo = ((IEnumerable)prevInfo).GetEnumerator();
                while (enumPreviewInfo.MoveNext()) {
                    if (((IDictionary)enumPreviewInfo.Current).Contains(PreviewDataKey)) {
                        attachData = ((JsonData)enumPreviewInfo.Current)[PreviewDataKey];
                        if (attachData.Count == 0) {
                            return;
                        }

                        IEnumerator enumAttachData = ((IEnumerable)attachData).GetEnumerator();
                        while (enumAttachData.MoveNext()) {
                            attachDataKeys = (ICollection)((JsonData)enumAttachData.Current).Keys;
                            if (attachDataKeys.Count == 0) {
                                continue;
                            }
                            foreach (string attachDataKey in attachDataKeys) {
                                marqueeInfoJson = ((JsonData)enumAttachData.Current)[attachDataKey];
                                if (marqueeInfoJson.Count == 0) {
                                    return;
                                }
                                IEnumerator enumMarqueeInfo = ((IEnumerable)marqueeInfoJson).GetEnumerator();
                                while (enumMarqueeInfo.MoveNext()) {
                                    if (((IDictionary)enumMarqueeInfo.Current).Contains(MarqueeRectInfoKey)) {
                                        marqueeRectInfoJson = ((JsonData)enumMarqueeInfo.Current)[MarqueeRectInfoKey];
                                        if (marqueeRectInfoJson.Count == 0) {
                                            return;
                                        }

                                        // got rect_pixel, rect_zoom_pixel
                                        IEnumerator enumMarqueeRectInfo = ((IEnumerable)marqueeRectInfoJson).GetEnumerator();
                                        while (enumMarqueeRectInfo.MoveNext()) {
                                            if (((IDictionary)enumMarqueeRectInfo.Current).Contains(RectPixelKey)) {
                                                // Both pixel rectangles are scaled by the same
                                                // ratio. Any exception during the walk, such as a
                                                // rect member that is not an integer, stops the
                                                // method, and rectangles already scaled stay scaled.
                                                UpdatePixelRect(((JsonData)enumMarqueeRectInfo.Current)[RectPixelKey][RectKey],
                                                    ratio);
                                            }
                                            if (((IDictionary)enumMarqueeRectInfo.Current).Contains(RectZoomPixelKey)) {
                                                UpdatePixelRect(((JsonData)enumMarqueeRectInfo.Current)[RectZoomPixelKey][RectKey],
                                                    ratio);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            } catch {
            }
        }

        /// <summary>
        /// update rect_pixel and rect_zoom_pixel by convert resolution
        /// </summary>
        /// <param name="RectJsonData"></param>
        /// <param name="ratio"></param>
        private void UpdatePixelRect(JsonData RectJsonData, float ratio)
        {
            // rect for x
            int rectVar = (int)RectJsonData["x"];
            // Each coordinate is multiplied and truncated toward zero, so repeated changes drift.
            // For example, x of 100 at 300 dpi becomes 66 at 200 dpi and then 99, not 100, back at
            // 300 dpi.
            rectVar = (int)((float)rectVar * ratio);
            RectJsonData["x"] = rectVar;

            // rect for y
            rectVar = (int)RectJsonData["y"];
            rectVar = (int)((float)rectVar * ratio);
            RectJsonData["y"] = rectVar;

            // rect for w
            rectVar = (int)RectJsonData["w"];
            rectVar = (int)((float)rectVar * ratio);
            RectJsonData["w"] = rectVar;

            // rect for h
            rectVar = (int)RectJsonData["h"];
            rectVar = (int)((float)rectVar * ratio);
            RectJsonData["h"] = rectVar;
        }

        /// <summary>
        /// remove preview info in profile if exist to force scanner service to re-create this part
        /// </summary>
        private void ResetPreviewInfo()
        {
            // Once the entry is removed, later resolution changes find no preview info and skip
            // marquee scaling. Failures during removal are swallowed.
            try {
                ((IDictionary)jsonData).Remove(PreviewInfoKey);
            } catch {
            }
        }
        /// <summary>
        /// Document source of profile
        /// </summary>
        public DocumentSource DocumentSource
        {
            get
            {
                // Only the UI source entry decides the result; the plain source entry that the
                // setter also writes is not read here. The duplex and stitch flags refine the
                // result, and a missing UI entry reads as 0.
                bool duplex = GetIntValue(DuplexKey, 0) != 0;
                bool stiching = GetIntValue(StitchTypeKey, 0) != 0;
                switch (GetIntValue(DocumentSourceUIKey, 0))
                {
                    case 0://页面分离模式
                        if (duplex) //两面
                        {
                            return DocumentSource.Auto_Duplex;
                        }
                        else//单面
                        {
                            return DocumentSource.Auto;
                        }
                        
                    case 1:
                        return DocumentSource.Flatbed;
                    case 2://连续扫描模式
                        if (duplex)//两面
                        {
                            return DocumentSource.DuplexADF;
                        }
                        else//单面
                        {
                            return DocumentSource.ADF;
                        }
                        
                    // In this mode stitching takes precedence over duplex, so a profile with any
                    // non-zero stitch type reads ADF_Stiching even with duplex on.
                    case 3://智能分页模式
                        if (stiching)//重叠
                        {
                            return DocumentSource.ADF_Stiching;
                        }
                        else if (duplex)//两面
                        {
                            return DocumentSource.ADF_Duplex_Carrier_Sheet;
                        }
                        else //单面
                        {
                            return DocumentSource.ADF_Single_Carrier_Sheet;
                        }
                    // Unknown UI values read as single-sided Auto, even when duplex is on.
                    default:
                        return DocumentSource.Auto;
                }
            }
            set
            {
                // Both source entries are written so they stay in step. Flatbed leaves the duplex
                // flag as it was, and values with no case, such as the carrier-sheet and stitching
                // sources, change nothing.
                switch (value)
                {
                    case DocumentSource.Auto://页面分离模式
                        SetIntValue(DocumentSourceKey, 0);
                        SetIntValue(DocumentSourceUIKey, 0);
                        SetIntValue(DuplexKey, 0);
                        break;
                    case DocumentSource.Flatbed:
                        SetIntValue(DocumentSourceKey, 1);
                        SetIntValue(DocumentSourceUIKey, 1);
                        break;
                    case DocumentSource.ADF://连续扫描模式
                        SetIntValue(DocumentSourceKey, 2);
                        SetIntValue(DocumentSourceUIKey, 2);
                        SetIntValue(DuplexKey, 0);
                        break;
                    case DocumentSource.DuplexADF://连续扫描两面
                        SetIntValue(DocumentSourceKey, 2);
                        SetIntValue(DocumentSourceUIKey, 2);
                        SetIntValue(DuplexKey, 1);
                        break;
                    case DocumentSource.Auto_Duplex://页面分离两面
                        SetIntValue(DocumentSourceKey, 0);
                        SetIntValue(DocumentSourceUIKey, 0);
                        SetIntValue(DuplexKey, 1);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Image type of profile
        /// </summary>
        public ImageType ImageType
        {
            get
            {
                // A missing entry reads as Auto (code 0); codes other than 0, 1, 2, 4, 20 and 21
                // read as Other.
                switch (GetIntValue(ImageTypeKey, 0))
                {
                    case 0:
                        return ImageType.Auto;
                    case 1:
                        return ImageType.BW;
                    case 2:
                        return ImageType.Gray;
                    case 4:
                        return ImageType.Color;
                    case 20:
                        return ImageType.Other_eColor;
                    case 21:
                        return ImageType.Other_eGray;
                    default:
                        return ImageType.Other;
                }
            }
            set
            {
                // ImageType.Other has no code, so setting it keeps whatever code is stored, and a
                // read-then-write round trip preserves an unnamed code.
                switch (value)
                {
                    case ImageType.Auto:
                        SetIntValue(ImageTypeKey, 0);
                        break;
                    case ImageType.BW:
                        SetIntValue(ImageTypeKey, 1);
                        break;
                    case ImageType.Gray:
                        SetIntValue(ImageTypeKey, 2);
                        break;
                    case ImageType.Color:
                        SetIntValue(ImageTypeKey, 4);
                        break;
                    case ImageType.Other_eColor:
                        SetIntValue(ImageTypeKey, 20);
                        break;
                    case ImageType.Other_eGray:
                        SetIntValue(ImageTypeKey, 21);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Color pixel Type with non color imagetype
        /// </summary>
        public NonColorPixelType NonColorPixelType
        {
            get
            {
                // The default -1 separates a missing entry (NotDefine) from a stored 0 (Mono).
                switch (GetIntValue(NonColorPixelTypeKey, -1))
                {
                    case -1:
                        return NonColorPixelType.NotDefine;
                    case 0:
                        return NonColorPixelType.Mono;
                    case 1:
                        return NonColorPixelType.Gray;
                    case 2:
                        return NonColorPixelType.GrayMono;
                    default:
                        return NonColorPixelType.Other;
                }
            }
        }

        /// <summary>
        /// Rotation of profile
        /// </summary>
        public ScanOrientation Rotation
        {
            get
            {
                // A missing entry reads as Auto and unknown codes read as Portrait. The codes are
                // not in angle order: 3 means Orientation_180 and 4 means Orientation_90, matching
                // the setter below.
                switch (GetIntValue(RotationAngleKey, 0))
                {
                    case 0:
                        return ScanOrientation.Auto;
                    case 1:
                        return ScanOrientation.Portrait;
                    case 2:
                        return ScanOrientation.Landscape;
                    case 3:
                        return ScanOrientation.Orientation_180;
                    case 4:
                        return ScanOrientation.Orientation_90;
                    default:
                        return ScanOrientation.Portrait;
                }
            }
            set
            {
                switch (value)
                {
                    case ScanOrientation.Auto:
                        SetIntValue(RotationAngleKey, 0);
                        break;
                    case ScanOrientation.Portrait:
                        SetIntValue(RotationAngleKey, 1);
                        break;
                    case ScanOrientation.Orientation_90:
                        SetIntValue(RotationAngleKey, 4);
                        break;
                    case ScanOrientation.Orientation_180:
                        SetIntValue(RotationAngleKey, 3);
                        break;
                    case ScanOrientation.Landscape:
                        SetIntValue(RotationAngleKey, 2);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Paper size of profile
        /// </summary>
        public PaperSize PaperSize
        {
            get
            {
                // A missing entry reads as AutoDetect through the default 901. Unknown codes read
                // as UserDefined, including the passport carrier code 906 and the codes written by
                // DocumentPlacement.
                switch (GetIntValue(PaperSizeKey, 901))
                {
                    case 101:
                        return PaperSize.A6;
                    case 102:
                        return PaperSize.A5;
                    case 103:
                        return PaperSize.A4;
                    case 104:
                        return PaperSize.A3;
                    case 201:
                        return PaperSize.B5;
                    case 203:
                        return PaperSize.B4;
                    case 310:
                        return PaperSize.Legal;
                    case 309:
                        return PaperSize.Letter;
                    case 313:
                        return PaperSize.Tabloid;
                    case 105:
                        return PaperSize.A0;
                    case 106:
                        return PaperSize.A1;
                    case 107:
                        return PaperSize.A2;
                    case 206:
                        return PaperSize.B1_JIS;
                    case 205:
                        return PaperSize.B2_JIS;
                    case 204:
                        return PaperSize.B3_JIS;
                    case 901:
                        return PaperSize.AutoDetect;
                    case 902:
                        return PaperSize.MaxSize;
                    default:
                        return PaperSize.UserDefined;
                }
            }
            set
            {
                // Preview info is discarded only when the size actually changes. Setting
                // UserDefined or any other size without a case below still discards it when
                // different, yet writes no code.
                if (PaperSize != value)
                {
                    ResetPreviewInfo();
                }

                switch (value)
                {
                    case PaperSize.A6:
                        SetIntValue(PaperSizeKey, 101);
                        break;
                    case PaperSize.A3:
                        SetIntValue(PaperSizeKey, 104);
                        break;
                    case PaperSize.A4:
                        SetIntValue(PaperSizeKey, 103);
                        break;
                    case PaperSize.A5:
                        SetIntValue(PaperSizeKey, 102);
                        break;
                    case PaperSize.AutoDetect:
                        SetIntValue(PaperSizeKey, 901);
                        break;
                    case PaperSize.B4:
                        SetIntValue(PaperSizeKey, 203);
                        break;
                    case PaperSize.B5:
                        SetIntValue(PaperSizeKey, 201);
                        break;
                    case PaperSize.Legal:
                        SetIntValue(PaperSizeKey, 310);
                        break;
                    case PaperSize.Letter:
                        SetIntValue(PaperSizeKey, 309);
                        break;
                    case PaperSize.MaxSize:
                        SetIntValue(PaperSizeKey, 902);
                        break;
                    case PaperSize.Tabloid:
                        SetIntValue(PaperSizeKey, 313);
                        break;
                    case PaperSize.A0:
                        SetIntValue(PaperSizeKey, 105);
                        break;
                    case PaperSize.A1:
                        SetIntValue(PaperSizeKey, 106);
                        break;
                    case PaperSize.A2:
                        SetIntValue(PaperSizeKey, 107);
                        break;
                    case PaperSize.B1_JIS:
                        SetIntValue(PaperSizeKey, 206);
                        break;
                    case PaperSize.B2_JIS:
                        SetIntValue(PaperSizeKey, 205);
                        break;
                    case PaperSize.B3_JIS:
                        SetIntValue(PaperSizeKey, 204);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Resolution of profile
        /// </summary>
        public int Resolution
        {
            get
            {
                // A missing entry reads as 300, which GetResolutionIndex maps to Middle.
                return GetIntValue(ResolutionKey, 300);
            }
            set
            {
                // Marquees are rescaled before the new value is stored, because
                // UpdateMarqueePosition takes its ratio from the current Resolution; in the
                // reverse order the ratio would be 1. Setting the same value skips rescaling.
                if (Resolution != value)
                {
                    UpdateMarqueePosition(value);
                }
                SetIntValue(ResolutionKey, value);
            }
        }

        /// <summary>
        /// Deskew of profile
        /// </summary>
        public bool SkewCorrection
        {
            get
            {
                // True when either deskew option is on, so a profile with only paper deskew still
                // reads as corrected.
                return ContentDeskew || PaperDeskew;
            }
            set
            {
                if (value)//勾选
                {
                    // Enabling changes nothing if either option is already on. Otherwise it
                    // prefers content deskew when supported and falls back to paper deskew. If the
                    // scanner supports neither, nothing is written and the getter stays false.
                    if (ContentDeskew || PaperDeskew)//内容歪曲校正和纸张出发口倾斜矫正 同时存在，返回
                    {
                        return;
                    }
                    if (scannerCapability.SupportContentDeskew)//支持内容内容歪曲
                    {
                        ContentDeskew = true;
                        return;
                    }
                    if (scannerCapability.SupportPaperDeskew)//支持纸张出发口倾斜
                    {
                        PaperDeskew = true;
                        return;
                    }
                }
                else
                {
                //取消勾选
                    ContentDeskew = false;
                    PaperDeskew = false;
                }
            }
        }

        /// <summary>
        /// Content Deskew
        /// </summary>
        public bool ContentDeskew
        {
            get
            {
                return GetIntValue(ContentDeskewKey, 0) != 0;
            }
            set
            {
                if (value)
                {
                    // Stored as 1 or 0; the getter treats any non-zero value as on.
                    SetIntValue(ContentDeskewKey, 1);
                }
                else
                {
                    SetIntValue(ContentDeskewKey, 0);
                }
            }
        }

        /// <summary>
        /// Paper Deskew
        /// </summary>
        public bool PaperDeskew
        {
            get
            {
                return GetIntValue(PaperDeskewKey, 0) != 0;
            }
            set
            {
                if (value)
                {
                    SetIntValue(PaperDeskewKey, 1);
                }
                else
                {
                    SetIntValue(PaperDeskewKey, 0);
                }
            }
        }

        /// <summary>
        /// DoubleFeedDetection(UI)
        /// </summary>
        public bool DoubleFeedDetection
        {
            get
            {
                // The UI switch alone is not enough: at least one sensor flag must also be on, so
                // a profile with the switch set but all sensors off reads false.
                return GetIntValue(UIDoubleFeedDetectionKey, 0) != 0 && //主界面重叠
                        (DoubleFeedDetectionUltrasonic || //超声波传感器
                        DoubleFeedDetectionLength || //长度传感器
                        DoubleFeedDetectionImage);//图像传感器
            }
            set
            {
                if (value)//点击主界面重叠检测开关
                {
                    // If a sensor is already on, only the UI switch is set and the sensors stay as
                    // they are. Otherwise the first supported sensor is enabled, in the order
                    // ultrasonic, length, image. When none is supported nothing is written and the
                    // getter stays false.
                    if (DoubleFeedDetectionUltrasonic || DoubleFeedDetectionLength || DoubleFeedDetectionImage)
//超声波传感器 长度传感器 图像传感器
                    {
                        SetIntValue(UIDoubleFeedDetectionKey, 1);

                        return;
                    }
                    if (scannerCapability.SupportDoubleFeedDetectionUltrasonic)//支持超声波
                    {
                        SetIntValue(UIDoubleFeedDetectionKey, 1);
                        DoubleFeedDetectionUltrasonic = true;
                        return;
                    }
                    if (scannerCapability.SupportDoubleFeedDetectionLength)
                    {
                        SetIntValue(UIDoubleFeedDetectionKey, 1);
                        DoubleFeedDetectionLength = true;
                        return;
                    }
                    if (scannerCapability.SupportDoubleFeedDetectionImage)
                    {
                        SetIntValue(UIDoubleFeedDetectionKey, 1);
                        DoubleFeedDetectionImage = true;
                        return;
                    }
                }
                else
                {
                    // Turning off clears the switch and all three sensors, so enabling again picks
                    // a sensor by capability rather than restoring the earlier choice.
                    SetIntValue(UIDoubleFeedDetectionKey, 0);
                    DoubleFeedDetectionUltrasonic = false;
                    DoubleFeedDetectionLength = false;
                    DoubleFeedDetectionImage = false;
                }
            }
        }

        /// <summary>
        /// DoubleFeedDetectionUltrasonic
        /// </summary>
        public bool DoubleFeedDetectionUltrasonic
        {
            get
            {
                return GetIntValue(DoubleFeedDetectionUltrasonicKey, 0) != 0;
            }
            set
            {
                if (value)
                {
                    SetIntValue(DoubleFeedDetectionUltrasonicKey, 1);
                }
                else
                {
                    SetIntValue(DoubleFeedDetectionUltrasonicKey, 0);
                }
            }
        }

        /// <summary>
        /// DoubleFeedDetection Length
        /// </summary>
        public bool DoubleFeedDetectionLength
        {
            get
            {
                return GetIntValue(DoubleFeedDetectionLengthKey, 0) != 0;
            }
            set
            {
                if (value)
                {
                    SetIntValue(DoubleFeedDetectionLengthKey, 1);
                }
                else
                {
                    SetIntValue(DoubleFeedDetectionLengthKey, 0);
                }
            }
        }

        /// <summary>
        /// DoubleFeedDetection Image
        /// </summary>
        public bool DoubleFeedDetectionImage
        {
            get
            {
                return GetIntValue(DoubleFeedDetectionImageKey, 0) != 0;
            }
            set
            {
                if (value)
                {
                    SetIntValue(DoubleFeedDetectionImageKey, 1);
                }
                else
                {
                    SetIntValue(DoubleFeedDetectionImageKey, 0);
                }
            }
        }

        /// <summary>
        /// Text Enhancement
        /// </summary>
        public bool TextEnhancement
        {
            get
            {
                // Text enhancement is encoded in the image option entry as 100 or 101 rather than
                // in a flag of its own.
                return IsTextEnhacementOn(GetIntValue(ImageOptionKey, 0));
            }
            set
            {
                int imageOption = GetIntValue(ImageOptionKey, 0);
                // Enabling keeps an existing 101 rather than replacing it with 100. Any other
                // option, such as a stored 5, is replaced by 100, so enabling overwrites a
                // different image option.
                if (value && IsTextEnhacementOn(imageOption))
                {
                    return;
                }
                if (value)
                {
                    SetIntValue(ImageOptionKey, 100);
                }
                else
                {
                    // Disabling clears the entry only when text enhancement is the current option;
                    // any other image option is left as it is.
                    if (IsTextEnhacementOn(imageOption))
                    {
                        SetIntValue(ImageOptionKey, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Check if this is textEnhancement is on based on ImageOption
        /// </summary>
        /// <param name="imageOption">Image option in profile</param>
        /// <returns></returns>
        private static bool IsTextEnhacementOn(int imageOption)
        {
            return (imageOption == 100 || imageOption == 101);
        }

        /// <summary>
        /// Multi strem mode
        /// </summary>
        public bool IsMultiStream
        {
            get
            {
                // Any positive double-image value counts as multi stream; a missing entry reads as
                // 0, which is off.
                return GetIntValue(DoubleImageKey, 0) > 0;
            }
        }

        /// <summary>
        /// 为当前配置文件创建扫描设置
        /// </summary>
        /// <returns></returns>
        public ScanSetting CreateSetting()
        {
            // Each value is read through its getter at call time, so the setting reflects edits
            // made so far. Orientation is fixed at Portrait while the profile rotation goes to
            // InputOrientation. A resolution of 400 gives ResolutionIndex Custom.
            return new ScanSetting
            {
                BlankPageSkip = BlankPageSkip,
                CorrectDocumentSkew = SkewCorrection,
                ImageType = ImageType,
                Orientation = ScanOrientation.Portrait,
                InputOrientation = Rotation,
                Resolution = Resolution,
                ResolutionIndex = MivolixScanProfile.GetResolutionIndex(Resolution),
                TextEnhancement = TextEnhancement,
                DocumentSource = DocumentSource,
                PaperSize = PaperSize,
                DoubleFeedDetection = DoubleFeedDetection
            };
        }

        /// <summary>
        /// Stitching Mode
        /// </summary>
        public StitchingMode Stitching
        {
            get
            {
                int ret = GetIntValue(StitchTypeKey, 0);
                // A missing entry reads as None; 2 and any unknown value read as FrontOnLeft.
                switch (ret)
                {
                    case 0:
                        return StitchingMode.None;
                    case 1:
                        return StitchingMode.FrontOnTop;
                    case 2:
                        return StitchingMode.FrontOnLeft;
                    default:
                        return StitchingMode.FrontOnLeft;
                }
            }
        }

        /// <summary>
        /// Is Passport preset;
        /// </summary>
        public bool IdentificationForPassport {
            get {
                // Any non-zero value counts as checked; a missing entry reads as false.
                return GetIntValue(ESIdentificationForPassportCheckBox, 0) != 0;
            }
        }

        /// <summary>
        /// call before setting parameter begin
        /// </summary>
        public void ParameterChanged()
        {
            // Writes 1 to the preset entry, creating it if missing, so PresetNumber reads 1
            // afterwards whatever preset was recorded before.
            SetIntValue(ESPresetKey, 1);
        }

        /// <summary>
        /// Preset number in profile
        /// </summary>
        public int PresetNumber
        {
            get
            {
                // A missing entry reads as 0.
                return GetIntValue(ESPresetKey, 0);
            }
        }

        /// <summary>
        /// Preset name in profile
        /// </summary>
        public string PresetName
        {
            get
            {
                // Reads the string member of the preset text entry; a missing or non-string value
                // yields string.Empty.
                return GetStringValue(ESPresetTextKey);
            }
        }

        /// <summary>
        /// Check if auto feed MODE is set to Continue
        /// </summary>
        public bool ContinueAutoFeedMode
        {
            get
            {
                // Only the exact value 2 counts. Because 2 is also positive, AutoFeedMode reports
                // true for the same profile unless book scan is on.
                return GetIntValue(AutoFeedModeKey, 0) == 2;
            }
        }

        /// <summary>
        /// Check if paper size == 906, which Is for passport carrier sheet.
        /// </summary>
        public bool UsePassportCarrierSheet {
            get {
                // Reads the raw code because the PaperSize getter maps 906 to UserDefined; a
                // missing entry reads as 0, so the result is false.
                return GetIntValue(PaperSizeKey, 0) == PassportSizeId;
            }
        }

        /// <summary>
        /// Reset value for Stitching
        /// Due to spec, this is needed. otherwise, scanner service will used it value in profile
        /// </summary>
        public void ResetStitching()
        {
            // Writes 0, creating the entry if needed. Stitching then reads None, and a
            // DocumentSource in UI mode 3 reads as the duplex or single carrier-sheet value.
            SetIntValue(StitchTypeKey, 0);
        }

        /// <summary>
        /// Display this as json string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Serialises the current tree, including entries added or changed by the setters and
            // the removal of preview info, so this is how the edited profile is written back out.
            return jsonData.ToJson();
        }
    }
}
