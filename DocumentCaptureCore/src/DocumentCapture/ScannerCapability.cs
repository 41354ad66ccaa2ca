/*
 * Describes what a scanner can do, either from built-in defaults or from a per-driver INI section
 * plus extra flags from ScannerCaps2, and turns those capabilities into the choices a UI or scan
 * setup can offer: image types, image options, document sources, scan area, paper sizes and
 * orientations. The list methods read only the properties, so the properties must be filled in, by
 * the INI constructor or through the public setters, before any list is requested.
 * GetAvailablePaperSize depends on GetAvailableScanArea for the size limit and on the minimum ADF
 * areas and IsMinADFSizeSupported for the extra ADF checks.
 */
using Mivolix.DocumentCaptureCore;
using Mivolix.DocumentCaptureCore.ImagingCore;
using System.Collections.Generic;
using DocumentCaptureCore;

namespace DocumentCapture
{
    public class ScannerCapability
    {
        /// <summary>
        /// Bit flags for the rotations a device accepts, loaded from the INI key CapOrientation; 15
        /// means all four bits are set.
        /// </summary>
        [System.Flags]
        private enum OrientationCapability
        {
            CAP_0 = 1,
            CAP_90 = 2,
            CAP_180 = 4,
            CAP_270 = 8,
        }
        public bool DuplexAdfAvailable { get; set; }
        public bool ADFAvailable { get; set; }
        public bool FlatbedAvailable { get; set; }
        public int MaxResolution { get; set; }
        public int MinResolution { get; set; }
        public DcSizeF DuplexAdfArea { get; set; }
        public DcSizeF AdfArea { get; set; }
        public DcSizeF FlatbedArea { get; set; }
        public DcSizeF MinAdfArea { get; set; }
        public bool SupportADFAutoSizeDetection { get; set; }
        public bool SupportDocumentTableAutoSizeDetection { get; set; }
        public bool SupportAutoColorDetection { get; set; }
        public bool SupportSkewCorrection { get; set; }
        public bool SupportContentDeskew { get; set; }
        public bool SupportPaperDeskew { get; set; }
        public bool SupportBlankPageSkip { get; set; }
        public bool SupportPunchHoleRemoval { get; set; }
        public bool SupportDoubleFeedDetection { get; set; }
        public bool SupportDoubleFeedDetectionUltrasonic { get; set; }
        public bool SupportDoubleFeedDetectionLength { get; set; }
        public bool SupportDoubleFeedDetectionImage { get; set; }
        public bool SupportColorDropout { get; set; }
        public bool SupportCustomUI { get; set; }
        public bool SupportAutoRotate { get; set; }
        public bool HWSupportADFAutoSizeDetection { get; set; }
        public bool HWSupportDocumentTableAutoSizeDetection { get; set; }
        /// <summary>
        /// Kept private and exposed only through GetAvailableOrientation, which maps each bit to a
        /// ScanOrientation value.
        /// </summary>
        private OrientationCapability SupportedOrientation { get; set; }
        public bool IsMinADFSizeSupported { get; set; }

        /// <summary>
        /// Walks every ImageType value in the order Enum.GetValues returns them, which is ascending
        /// numeric order. It keeps only values at or above Color, and it keeps Auto only when
        /// SupportAutoColorDetection is set.
        /// </summary>
        public ImageType[] GetAvailableImageTypes()
        {
            List<ImageType> result = new List<ImageType>();
            ImageType[] types = (ImageType[])System.Enum.GetValues(typeof(ImageType));
            foreach (ImageType t in types)
            {
                if (ImageType.Color <= t)
                {
                    if (ImageType.Auto == t)
                    {
                        if (this.SupportAutoColorDetection)
                        {
                            result.Add(t);
                        }
                        continue;
                    }
                    result.Add(t);
                }
            }
            return result.ToArray();
        }

        public DcSizeF DuplexMinAdfArea { get; set; }

        /// <summary>
        /// Default instance: all four orientations are allowed, and every other property keeps its
        /// type default (false, zero or default DcSizeF) until it is set.
        /// </summary>
        public ScannerCapability()
        {
            this.SupportedOrientation =
                ScannerCapability.OrientationCapability.CAP_0 |
                ScannerCapability.OrientationCapability.CAP_90 |
                ScannerCapability.OrientationCapability.CAP_180 |
                ScannerCapability.OrientationCapability.CAP_270;
        }

        /// <summary>
        /// Reads every value from the INI section named after devinfo.DriverInfo.Name, passing a
        /// fallback default to each read. A missing key therefore gives false flags, 1x1 scan
        /// areas, 2x2 minimum ADF areas and a resolution range of 50 to 1200.
        /// </summary>
        public ScannerCapability(string iniFileName, string xmlFileName, DeviceInfo devinfo)
        {
            string keyName = devinfo.DriverInfo.Name;
            this.SupportedOrientation =
                ScannerCapability.OrientationCapability.CAP_0 |
                ScannerCapability.OrientationCapability.CAP_90 |
                ScannerCapability.OrientationCapability.CAP_180 |
                ScannerCapability.OrientationCapability.CAP_270;

            IniDocument ini = new IniDocument();
            ini.Load(iniFileName);

            this.FlatbedAvailable = (ini.GetValueAsInt(keyName, "DocTable", 0) > 0);
            // This count controls both ADF flags. A value of 0 means there is no ADF, 1 means a
            // simplex ADF only, and 2 or more also enables duplex. For example, 2 sets
            // ADFAvailable and DuplexAdfAvailable to true.
            int adfNumMax = ini.GetValueAsInt(keyName, "DuplexAuailable", 0);
            this.ADFAvailable = 0 < adfNumMax;
            this.DuplexAdfAvailable = 1 < adfNumMax;
            this.AdfArea = new DcSizeF(
                (float)ini.GetValueAsDouble(keyName, "SimplexAdfAreaWidth", 1.0d),
                (float)ini.GetValueAsDouble(keyName, "SimplexAdfAreaHeight", 1.0d));

            this.DuplexAdfArea = new DcSizeF(
                (float)ini.GetValueAsDouble(keyName, "DuplexAdfAreaWidth", 1.0d),
                (float)ini.GetValueAsDouble(keyName, "DuplexAdfAreaHeight", 1.0d));
            this.FlatbedArea = new DcSizeF(
                (float)ini.GetValueAsDouble(keyName, "DocumentTableAreaWidth", 1.0d),
                (float)ini.GetValueAsDouble(keyName, "DocumentTableAreaHeight", 1.0d));

            this.MaxResolution = ini.GetValueAsInt(keyName, "MaxRes", 1200);
            // A nonzero DCPMaxResolution on the device info takes priority over the INI MaxRes
            // value; zero keeps the INI value.
            if (devinfo.DCPMaxResolution != 0)
            {
                this.MaxResolution = devinfo.DCPMaxResolution;
            }
            this.MinResolution = ini.GetValueAsInt(keyName, "MinRes", 50);

            this.SupportAutoColorDetection = (ini.GetValueAsInt(keyName, "CapAutoColor", 0) != 0);
            this.SupportADFAutoSizeDetection = (ini.GetValueAsInt(keyName, "ADF.CapAutoDocumentSizeDetection", 0) != 0);
            this.HWSupportADFAutoSizeDetection = (ini.GetValueAsInt(keyName, "ADF.CapAutoDocumentSizeDetection.Type", 0) != 0);
            this.SupportDocumentTableAutoSizeDetection = (ini.GetValueAsInt(keyName, "DocumentTable.CapAutoDocumentSizeDetection", 0) != 0);
            this.HWSupportDocumentTableAutoSizeDetection = (ini.GetValueAsInt(keyName, "DocumentTable.CapAutoDocumentSizeDetection.Type", 0) != 0);
            this.SupportBlankPageSkip = (ini.GetValueAsInt(keyName, "CapBlankPageSkip", 0) != 0);
            this.SupportAdfBlankPageSkip = (ini.GetValueAsInt(keyName, "ADF.CapBlankPageSkip", 0) != 0);

            this.SupportPunchHoleRemoval = (ini.GetValueAsInt(keyName, "CapPunchHoleRemoval", 0) != 0);
            this.SupportSkewCorrection = (ini.GetValueAsInt(keyName, "CapSkewCorrection", 0) != 0);
            this.SupportDoubleFeedDetection = (ini.GetValueAsInt(keyName, "CapDoubleFeedDetection", 0) != 0);
            this.SupportColorDropout = (ini.GetValueAsInt(keyName, "CapColorDropout", 0) != 0);
            this.SupportCustomUI = (ini.GetValueAsInt(keyName, "CapCustomData", 0) != 0);
            this.SupportAutoRotate = (ini.GetValueAsInt(keyName, "CapAutoRotate", 0) != 0);
            // The raw integer is cast straight to the flag set, and the current value (all four
            // bits) is the fallback. For example, 5 keeps CAP_0 and CAP_180 only.
            this.SupportedOrientation = (ScannerCapability.OrientationCapability)ini.GetValueAsInt(keyName, "CapOrientation", (int)SupportedOrientation);
            int deviceId = ini.GetValueAsInt(keyName, "ModelID", 0);
            // True for ModelID 238 or any ModelID of 245 or above. For example, 240 gives false
            // and 250 gives true. This flag turns on the minimum ADF size checks in AddPaperSize.
            this.IsMinADFSizeSupported = (deviceId >= 245 ||
                deviceId == 238);
            this.MinAdfArea = new DcSizeF(
                (float)ini.GetValueAsDouble(keyName, "AdfMinWidth", 2.0d),
                (float)ini.GetValueAsDouble(keyName, "AdfMinHeight", 2.0d));

            this.DuplexMinAdfArea = new DcSizeF(
                (float)ini.GetValueAsDouble(keyName, "DuplexAdfMinWidth", 2.0d),
                (float)ini.GetValueAsDouble(keyName, "DuplexAdfMinHeight", 2.0d));

            // These five flags come only from ScannerCaps2 and only when this driver flag is set;
            // otherwise they stay false.
            if (devinfo.DriverInfo.IsMivolixScan2)
            {
                ScannerCaps2 scannerCaps = ScannerCaps2.CreateFromXmlFile(devinfo);
                this.SupportDoubleFeedDetectionLength = scannerCaps.SupportDoubleFeedDetectionLength;
                this.SupportDoubleFeedDetectionImage = scannerCaps.SupportDoubleFeedDetectionImage;
                this.SupportDoubleFeedDetectionUltrasonic = scannerCaps.SupportDoubleFeedDetectionUltrasonic;
                this.SupportPaperDeskew = scannerCaps.SupportPaperDeskew;
                this.SupportContentDeskew = scannerCaps.SupportContentDeskew;
            }
        }

        /// <summary>
        /// Set only by the INI constructor from ADF.CapBlankPageSkip, separately from the general
        /// CapBlankPageSkip flag.
        /// </summary>
        public bool SupportAdfBlankPageSkip { get; private set; }

        /// <summary>
        /// Color and Gray always get Off plus the three enhance options, and also the three dropout
        /// options when SupportColorDropout is set. Every other image type gets Off only.
        /// </summary>
        public ImageOption[] GetAvailableImageOptions(ImageType imageType)
        {
            switch (imageType)
            {
                case ImageType.Color:
                case ImageType.Gray:
                    if (this.SupportColorDropout)
                    {
                        return new ImageOption[] {
                    ImageOption.Off,
                    ImageOption.EnhanceRed,
                    ImageOption.EnhanceGreen,
                    ImageOption.EnhanceBlue,
                    ImageOption.DropoutRed,
                    ImageOption.DropoutGreen,
                    ImageOption.DropoutBlue
                };
                    }
                    return new ImageOption[] {
                    ImageOption.Off,
                    ImageOption.EnhanceRed,
                    ImageOption.EnhanceGreen,
                    ImageOption.EnhanceBlue
                };
            }
            return new ImageOption[] { 
                ImageOption.Off
            };
        }

        /// <summary>
        /// Single sources return their stored area directly. Auto offers the flatbed, ADF and
        /// duplex ADF areas to ProjectUtility.ReplaceIfLarge, starting from DcSizeF.Empty, but only
        /// for sources whose availability flag is set. Auto_Duplex does the same but skips the
        /// simplex ADF area.
        /// </summary>
        public DcSizeF GetAvailableScanArea(DocumentSource source)
        {
            DcSizeF size = DcSizeF.Empty;

            switch (source)
            {
                case DocumentSource.ADF:
                    {
                        return this.AdfArea;
                    }
                case DocumentSource.DuplexADF:
                    {
                        return this.DuplexAdfArea;
                    }
                case DocumentSource.Flatbed:
                    {
                        return this.FlatbedArea;
                    }
                // With no source available, size stays DcSizeF.Empty.
                case DocumentSource.Auto:
                    {
                        if (this.FlatbedAvailable)
                        {
                            ProjectUtility.ReplaceIfLarge(ref size, this.FlatbedArea);
                        }
                        if (this.ADFAvailable)
                        {
                            ProjectUtility.ReplaceIfLarge(ref size, this.AdfArea);
                        }
                        if (this.DuplexAdfAvailable)
                        {
                            ProjectUtility.ReplaceIfLarge(ref size, this.DuplexAdfArea);
                        }
                        return size;
                    }
                case DocumentSource.Auto_Duplex:
                    {
                        if (this.FlatbedAvailable)
                        {
                            ProjectUtility.ReplaceIfLarge(ref size, this.FlatbedArea);
                        }
                        if (this.DuplexAdfAvailable)
                        {
                            ProjectUtility.ReplaceIfLarge(ref size, this.DuplexAdfArea);
                        }
                        return size;
                    }
                default:
                    {
                        // Any other source, for example ADF_Stiching or the carrier-sheet sources,
                        // gets a fixed 12 by 12 size.
                        return new DcSizeF(12, 12);
                    }
            }
        }

        /// <summary>
        /// Goes through every PaperSize value. Stitching is handled here and accepts only the three
        /// sizes named below. Every other source goes through AddPaperSize, which applies the area,
        /// auto-detect and minimum-ADF rules.
        /// </summary>
        public PaperSize[] GetAvailablePaperSize(DocumentSource source, bool hasCustomData)
        {
            DcSizeF szAvailableArea = GetAvailableScanArea(source);
            List<PaperSize> resultSizes = new List<PaperSize>();

            PaperSize[] targetSizes = (PaperSize[])System.Enum.GetValues(typeof(PaperSize));

            foreach (PaperSize targetSize in targetSizes)
            {
                if ((source == DocumentSource.ADF_Stiching))
                {
                    // Stitching supports only A3, B4, Tabloid
                    if ((targetSize == PaperSize.A3) || (targetSize == PaperSize.B4) || (targetSize == PaperSize.Tabloid))
                    {
                        resultSizes.Add(targetSize);
                    }
                    continue;
                }
                AddPaperSize(resultSizes, targetSize, source, szAvailableArea, hasCustomData);
            }

            return resultSizes.ToArray();
        }

        /// <summary>
        /// Applies the rules in this order: MaxSize is never listed; AutoDetect depends on the
        /// auto-size flags for the source; Legal is refused for both carrier-sheet sources. Any
        /// other size must pass ProjectUtility.IsAlmostGreater against the available area before
        /// the minimum ADF checks are applied.
        /// </summary>
        private void AddPaperSize(List<PaperSize> resultSizes, PaperSize targetSize, DocumentSource source, DcSizeF szAvailableArea, bool hasCustomData)
        {
            if (PaperSize.MaxSize == targetSize)
            {
                return;
            }
            if (PaperSize.AutoDetect == targetSize)
            {
                AddIfAutoSizeSupported(source, resultSizes, targetSize);
                return;
            }
            if (source == DocumentSource.ADF_Single_Carrier_Sheet && targetSize == PaperSize.Legal)
            {
                return;
            }
            if (source == DocumentSource.ADF_Duplex_Carrier_Sheet && targetSize == PaperSize.Legal)
            {
                return;
            }
            DcRectangleF paperArea = ScanSetting.GetPaperArea(targetSize);

            if (ProjectUtility.IsAlmostGreater(szAvailableArea, paperArea))
            {
                // Scanner model which only Dx supports is more priority.
                if (IsMinADFSizeSupported)
                {
                    // For models with the minimum ADF size check, a direct ADF or duplex ADF
                    // source also requires the paper to meet that source's minimum size. The
                    // result here is final, and the Auto rules below are skipped.
                    if ((source == DocumentSource.ADF) || (source == DocumentSource.DuplexADF))
                    {
                        if (!IsAdfSupported(targetSize, source, hasCustomData))
                        {
                            return;
                        }
                        resultSizes.Add(targetSize);
                        return;
                    }
                }
                // Except in case Auto or Auto_Duplex
                if (!hasCustomData)
                {
                    // For Auto sources without custom data on such a model, when both an ADF and a
                    // flatbed exist, the size must also suit the simplex ADF. For Auto_Duplex with
                    // a duplex ADF, it must suit the duplex ADF as well. The &= ensures that one
                    // failed check rejects the size.
                    if ((source == DocumentSource.Auto) || (source == DocumentSource.Auto_Duplex))
                    {
                        if (IsMinADFSizeSupported)
                        {
                            if (ADFAvailable && FlatbedAvailable)
                            {
                                bool adfSupport = true;
                                if (DuplexAdfAvailable && (source == DocumentSource.Auto_Duplex))
                                {
                                    adfSupport &= IsAdfSupported(targetSize, DocumentSource.DuplexADF, hasCustomData);
                                }
                                adfSupport &= IsAdfSupported(targetSize, DocumentSource.ADF, hasCustomData);
                                if (!adfSupport)
                                {
                                    return;
                                }
                                resultSizes.Add(targetSize);
                                return;
                            }
                        }
                    }
                }
                // Reached when none of the stricter branches applied, so fitting the available
                // area is enough.
                resultSizes.Add(targetSize);
            }
        }

        /// <summary>
        /// Compares the paper size with the minimum ADF area for the source; DuplexADF uses
        /// DuplexMinAdfArea. If that fails, the same check is tried with the minimum's width and
        /// height swapped, which IsLandscapeModeSupported allows only when hasCustomData is true.
        /// </summary>
        private bool IsAdfSupported(PaperSize targetSize, DocumentSource source, bool hasCustomData)
        {
            DcRectangleF paperArea = ScanSetting.GetPaperArea(targetSize);
            DcSizeF minAdfSize = MinAdfArea;
            if (source == DocumentSource.DuplexADF)
            {
                minAdfSize = DuplexMinAdfArea;
            }
            if (ProjectUtility.IsAlmostGreater(paperArea.Size,
                new DcRectangleF(0, 0, minAdfSize.Width, minAdfSize.Height)))
            {
                return true;
            }
            if (IsLandscapeModeSupported(hasCustomData, paperArea, minAdfSize))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Swaps the minimum's width and height so that a sheet fed rotated by 90 degrees can
        /// qualify. Without custom data this always returns false.
        /// </summary>
        private bool IsLandscapeModeSupported(bool hasCustomData, DcRectangleF paperArea, DcSizeF minAdfArea)
        {
            // LargeCard case, we need to rotate 90 in advance.
            return (ProjectUtility.IsAlmostGreater(paperArea.Size,
                new DcRectangleF(0, 0, minAdfArea.Height, minAdfArea.Width)) && hasCustomData);
        }

        /// <summary>
        /// Each source adds AutoDetect at most once. Auto sources need either auto-size flag; ADF
        /// and DuplexADF need the ADF flag; Flatbed needs the document-table flag; and both
        /// carrier-sheet sources need the ADF flag. Any other source adds nothing.
        /// </summary>
        private void AddIfAutoSizeSupported(DocumentSource source, List<PaperSize> psAvail, PaperSize ps)
        {
            // There is no return after this block, but the Auto values match none of the later
            // conditions, so nothing is added twice.
            if ((source == DocumentSource.Auto) || (source == DocumentSource.Auto_Duplex))
            {
                if (this.SupportADFAutoSizeDetection || this.SupportDocumentTableAutoSizeDetection)
                {
                    psAvail.Add(ps);
                }
            }
            if ((source == DocumentSource.ADF) || (source == DocumentSource.DuplexADF))
            {
                if (SupportADFAutoSizeDetection)
                {
                    psAvail.Add(ps);
                }
                return;
            }
            if (source == DocumentSource.Flatbed)
            {
                if (SupportDocumentTableAutoSizeDetection)
                {
                    psAvail.Add(ps);
                }
                return;
            }
            if ((source == DocumentSource.ADF_Single_Carrier_Sheet && SupportADFAutoSizeDetection) ||
                (source == DocumentSource.ADF_Duplex_Carrier_Sheet && SupportADFAutoSizeDetection))
            {
                psAvail.Add(ps);
                return;
            }
        }

        /// <summary>
        /// Builds the list in a fixed order: Auto, Flatbed, ADF, DuplexADF. Auto appears only when
        /// a flatbed and some ADF both exist. This method never lists Auto_Duplex, stitching or
        /// carrier-sheet sources.
        /// </summary>
        public DocumentSource[] GetAvailableDocumentSources()
        {
            List<DocumentSource> sources = new List<DocumentSource>();
            if (this.FlatbedAvailable && (this.DuplexAdfAvailable || this.ADFAvailable))
            {
                sources.Add(DocumentSource.Auto);
            }
            if (this.FlatbedAvailable)
            {
                sources.Add(DocumentSource.Flatbed);
            }
            // A duplex ADF lists both ADF and DuplexADF. The else-if ensures ADF is added only
            // once when both flags are set.
            if (this.DuplexAdfAvailable)
            {
                sources.Add(DocumentSource.ADF);
                sources.Add(DocumentSource.DuplexADF);
            }
            else if (this.ADFAvailable)
            {
                sources.Add(DocumentSource.ADF);
            }

            return sources.ToArray();
        }

        /// <summary>
        /// For stitching, the list is always Portrait and Orientation_90, plus Auto when
        /// SupportAutoRotate is set, and CapOrientation is ignored. A null setting is treated as a
        /// non-stitching source.
        /// </summary>
        public ScanOrientation[] GetAvailableOrientation(ScanSetting scanSetting)
        {
            List<ScanOrientation> orientation = new List<ScanOrientation>();
            if ((scanSetting != null) && (scanSetting.DocumentSource == DocumentSource.ADF_Stiching))
            {
                orientation.Add(ScanOrientation.Portrait);
                orientation.Add(ScanOrientation.Orientation_90);
                if (this.SupportAutoRotate)
                {
                    orientation.Add(ScanOrientation.Auto);
                }
                return orientation.ToArray();
            }
            // Portrait is always listed, whether or not CAP_0 is set. CAP_90, CAP_180 and CAP_270
            // map to Orientation_90, Orientation_180 and Landscape. For example, a CapOrientation
            // of 5 gives Portrait and Orientation_180, plus Auto if rotation is supported.
            orientation.Add(ScanOrientation.Portrait);
            if ((this.SupportedOrientation & OrientationCapability.CAP_90) == OrientationCapability.CAP_90)
            {
                orientation.Add(ScanOrientation.Orientation_90);
            }
            if ((this.SupportedOrientation & OrientationCapability.CAP_180) == OrientationCapability.CAP_180)
            {
                orientation.Add(ScanOrientation.Orientation_180);
            }
            if ((this.SupportedOrientation & OrientationCapability.CAP_270) == OrientationCapability.CAP_270)
            {
                orientation.Add(ScanOrientation.Landscape);
            }
            if (this.SupportAutoRotate)
            {
                orientation.Add(ScanOrientation.Auto);
            }
            return orientation.ToArray();
        }

        /// <summary>
        /// Returns Portrait for every source and paper size; neither argument is read.
        /// </summary>
        public ScanOrientation GetOrientation(DocumentSource source, PaperSize paperSize)
        {
            return ScanOrientation.Portrait;
        }
    }
}
