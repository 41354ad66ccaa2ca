/*
 * Static helpers that turn scanner capabilities, the current UI culture and string keys into
 * values for display. GetDefaultPaperSize and the two capability checks let callers such as
 * JobSummary swap a saved paper size or source for one the device can use. GetFriendlyName maps
 * log output keys to localized labels. GetIndexKey builds a user index key from a filter type and
 * slot number, and GetIndexCategory maps such a key back to its localized category, so the key
 * strings in those two methods must stay identical. No method keeps state between calls.
 */
using Mivolix.DocumentCaptureCore;
using System;
using System.Globalization;

namespace DocumentCapture.Utility
{
    /// <summary>
    /// Utilities
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Get default paper size
        /// </summary>
        /// <returns>PaperSize.A4/PaperSize.Letter</returns>
        public static PaperSize GetDefaultPaperSize()
        {
            // Uses the UI culture, not the format culture. Only these four LCIDs get Letter; every
            // other culture gets A4.
            var culture = CultureInfo.CurrentUICulture;
            // The test is a plain integer match on the LCID, so the culture's name plays no part,
            // and any culture whose LCID is not one of these four falls through to A4.
            if (culture.LCID == 1033)
            {
                return PaperSize.Letter;
            }
            else if (culture.LCID == 4105)
            {
                return PaperSize.Letter;
            }
            else if (culture.LCID == 3084)
            {
                return PaperSize.Letter;
            }
            else if (culture.LCID == 2058)
            {
                return PaperSize.Letter;
            }
            else
            {
                // This branch also covers the invariant culture (LCID 127), so a process running
                // with invariant UI culture defaults to A4.
                return PaperSize.A4;
            }
        }

        /// <summary>
        /// True only if every source the device has supports auto size detection. A device
        /// reporting neither source is logged as an error and treated as supported.
        /// </summary>
        public static bool IsSupportAutoSizeDetection(ScannerCapability scannerCapability)
        {
            // With both sources present, both support flags must be set. For example, ADF support
            // true and document table support false gives false, and JobSummary then shows the
            // locale default size instead of AutoDetect.
            if (scannerCapability.ADFAvailable && scannerCapability.FlatbedAvailable)
            {
                return scannerCapability.SupportADFAutoSizeDetection && scannerCapability.SupportDocumentTableAutoSizeDetection;
            }
            else if (scannerCapability.ADFAvailable)
            {
                // With a single source, only that source's flag is read and the other support flag
                // is ignored, even if it is set.
                return scannerCapability.SupportADFAutoSizeDetection;
            }
            else if (scannerCapability.FlatbedAvailable)
            {
                return scannerCapability.SupportDocumentTableAutoSizeDetection;
            }

            // Reached only when both Available flags are false. Returning true lets a caller keep
            // AutoDetect rather than replace it with a default size.
            DCPLog.Error("Both ADF and Flatbed are not available.");
            return true;
        }

        /// <summary>
        /// True only for a device with a flatbed and no ADF. A device with both sources, with ADF
        /// only, or with neither gives false, so JobSummary changes a saved ADF source to Flatbed
        /// only in the first case.
        /// </summary>
        public static bool IsOnlyFlatbedSupported(ScannerCapability scannerCapability)
        {
            if (!scannerCapability.ADFAvailable && scannerCapability.FlatbedAvailable)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the friendly name
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public static string GetFriendlyName(this string key)
        {
            // A string switch compares ordinally, so "bitdepth" or a key with extra spaces matches
            // no case and reaches the default. A null key also reaches the default and comes back
            // as null.
            switch (key)
            {
                case "BitDepth":
                    return Properties.Resources.String_Log_ImageBitDepth;
                case "DestinationName":
                    return Properties.Resources.String_Log_DestinationName;
                case "DestinationType":
                    return Properties.Resources.String_Log_DestinationType;
                case "DocumentPageNumber":
                    return Properties.Resources.String_Log_DocumentPageNumber;
                case "TotalDocumentPageCount":
                    return Properties.Resources.String_Log_DocumentTotalPageCount;
                case "Driver":
                    return Properties.Resources.String_Log_DriverName;
                // Keys are case-sensitive and must match exactly, including the two-digit slot
                // number. The File and Folder prefixes label the same fields for files and for
                // separators.
                case "File.da96a910-7429-4af0-abaa-60c76a7b99e0.00.Text":
                    return Properties.Resources.String_Log_FileBarcode1;
                case "File.da96a910-7429-4af0-abaa-60c76a7b99e0.01.Text":
                    return Properties.Resources.String_Log_FileBarcode2;
                case "File.da96a910-7429-4af0-abaa-60c76a7b99e0.02.Text":
                    return Properties.Resources.String_Log_FileBarcode3;
                case "File.da96a910-7429-4af0-abaa-60c76a7b99e0.03.Text":
                    return Properties.Resources.String_Log_FileBarcode4;
                case "FileCreationDate":
                    return Properties.Resources.String_Log_FileCreationDate;
                case "File.ff7236fb-7773-4947-9877-aa3f6df09397.00.Text":
                    return Properties.Resources.String_Log_FileForm;
                case "FileName":
                    return Properties.Resources.String_Log_FileName;
                case "File.6116993a-66de-4244-b8c1-4613495f19a4.00.Text":
                    return Properties.Resources.String_Log_FileOCR;
                case "FilePath":
                    return Properties.Resources.String_Log_FilePath;
                case "FileSize":
                    return Properties.Resources.String_Log_FileSize;
                case "ImageHeight":
                    return Properties.Resources.String_Log_ImageHeight;
                case "ImageResolution":
                    return Properties.Resources.String_Log_ImageResolution;
                case "ImageWidth":
                    return Properties.Resources.String_Log_ImageWidth;
                case "IsDeleted":
                    return Properties.Resources.String_Log_IsDeleted;
                case "IsSeparator":
                    return Properties.Resources.String_Log_IsSeparator;
                case "JobEnded":
                    return Properties.Resources.String_Log_JobEndTime;
                case "JobName":
                    return Properties.Resources.String_Log_JobName;
                case "JobStarted":
                    return Properties.Resources.String_Log_JobStartTime;
                case "MachineName":
                    return Properties.Resources.String_Log_ComputerName;
                case "ScanPageNumber":
                    return Properties.Resources.String_Log_ScanPageNumber;
                case "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.00.Text":
                    return Properties.Resources.String_Log_SeparatorBarcode1;
                case "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.01.Text":
                    return Properties.Resources.String_Log_SeparatorBarcode2;
                case "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.02.Text":
                    return Properties.Resources.String_Log_SeparatorBarcode3;
                case "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.03.Text":
                    return Properties.Resources.String_Log_SeparatorBarcode4;
                case "Folder.ff7236fb-7773-4947-9877-aa3f6df09397.00.Text":
                    return Properties.Resources.String_Log_SeparationForm;
                case "Folder.6116993a-66de-4244-b8c1-4613495f19a4.00.Text":
                    return Properties.Resources.String_Log_SeparationOCR;
                case "TotalScanPageCount":
                    return Properties.Resources.String_Log_ScanTotalPageCount;
                case "UserName":
                    return Properties.Resources.String_Log_UserName;
                case "IpAddress":
                    return Properties.Resources.String_Log_ScannerIPAddress;
                case "JobRequestInterface":
                    return Properties.Resources.String_Log_JobRequestType;

                // The SymbolType keys use the same four slots 00 to 03 as the Text keys above and
                // differ only in the last segment, so a slot added on one side needs its partner
                // on the other.
                case "File.da96a910-7429-4af0-abaa-60c76a7b99e0.00.SymbolType":
                    return Properties.Resources.String_Log_FileBarcodeType1;
                case "File.da96a910-7429-4af0-abaa-60c76a7b99e0.01.SymbolType":
                    return Properties.Resources.String_Log_FileBarcodeType2;
                case "File.da96a910-7429-4af0-abaa-60c76a7b99e0.02.SymbolType":
                    return Properties.Resources.String_Log_FileBarcodeType3;
                case "File.da96a910-7429-4af0-abaa-60c76a7b99e0.03.SymbolType":
                    return Properties.Resources.String_Log_FileBarcodeType4;

                // These Folder-prefixed keys give the separator's symbol-type labels, matching the
                // File-prefixed block above slot for slot.
                case "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.00.SymbolType":
                    return Properties.Resources.String_Log_SeparatorBarcodeType1;
                case "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.01.SymbolType":
                    return Properties.Resources.String_Log_SeparatorBarcodeType2;
                case "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.02.SymbolType":
                    return Properties.Resources.String_Log_SeparatorBarcodeType3;
                case "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.03.SymbolType":
                    return Properties.Resources.String_Log_SeparatorBarcodeType4;

                // Unlisted keys come back unchanged, so the caller shows the raw key. This
                // includes the User keys from GetIndexKey, which are labelled through
                // GetIndexCategory instead.
                default:
                    return key;
            }
        }

        /// <summary>
        /// Returns the user index key for slot count of the given filter type: barcode and OCR have
        /// 10 slots (0-9), passport and TD1 have 20 (0-19). Any other type or an out-of-range count
        /// gives an empty string. A negative count throws.
        /// </summary>
        public static string GetIndexKey(Guid type, int count, string element = null)
        {
            // The arrays are rebuilt on every call. Each key's position equals the two-digit slot
            // in its text, e.g. barcodeKeys[3] ends in ".03.Text". Every string here must also
            // appear as a case label in GetIndexCategory, or its category shows as the raw key.
            string[] barcodeKeys = { "User.da96a910-7429-4af0-abaa-60c76a7b99e0.00.Text", "User.da96a910-7429-4af0-abaa-60c76a7b99e0.01.Text", "User.da96a910-7429-4af0-abaa-60c76a7b99e0.02.Text", "User.da96a910-7429-4af0-abaa-60c76a7b99e0.03.Text", "User.da96a910-7429-4af0-abaa-60c76a7b99e0.04.Text", "User.da96a910-7429-4af0-abaa-60c76a7b99e0.05.Text", "User.da96a910-7429-4af0-abaa-60c76a7b99e0.06.Text", "User.da96a910-7429-4af0-abaa-60c76a7b99e0.07.Text", "User.da96a910-7429-4af0-abaa-60c76a7b99e0.08.Text", "User.da96a910-7429-4af0-abaa-60c76a7b99e0.09.Text" };
            string[] ocrKeys = { "User.6116993a-66de-4244-b8c1-4613495f19a4.00.Text", "User.6116993a-66de-4244-b8c1-4613495f19a4.01.Text", "User.6116993a-66de-4244-b8c1-4613495f19a4.02.Text", "User.6116993a-66de-4244-b8c1-4613495f19a4.03.Text", "User.6116993a-66de-4244-b8c1-4613495f19a4.04.Text", "User.6116993a-66de-4244-b8c1-4613495f19a4.05.Text", "User.6116993a-66de-4244-b8c1-4613495f19a4.06.Text", "User.6116993a-66de-4244-b8c1-4613495f19a4.07.Text", "User.6116993a-66de-4244-b8c1-4613495f19a4.08.Text", "User.6116993a-66de-4244-b8c1-4613495f19a4.09.Text" };
            string[] passportKeys = { "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.00.Text", "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.01.Text", "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.02.Text", "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.03.Text", "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.04.Text", "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.05.Text", "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.06.Text", "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.07.Text", "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.08.Text", "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.09.Text", "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.10.Text", "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.11.Text", "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.12.Text", "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.13.Text", "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.14.Text", "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.15.Text", "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.16.Text", "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.17.Text", "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.18.Text", "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.19.Text" };
            string[] TD1Keys = { "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.00.Text", "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.01.Text", "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.02.Text", "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.03.Text", "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.04.Text", "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.05.Text", "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.06.Text", "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.07.Text", "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.08.Text", "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.09.Text", "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.10.Text", "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.11.Text", "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.12.Text", "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.13.Text", "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.14.Text", "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.15.Text", "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.16.Text", "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.17.Text", "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.18.Text", "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.19.Text" };

            // The result stays empty when the type matches none of the four filter settings, or
            // when count is past that type's range.
            string index = string.Empty;
            // This block serves only the 10-slot types. A barcode type with count 12 skips it, and
            // the block below tests only passport and TD1, so the result is empty.
            if (count < 10)
            {
                if (type == BarcodeFilterSetting.GetTypeId())
                {
                    index = barcodeKeys[count];
                }
                else if (type == OcrFilterSetting.GetTypeId())
                {
                    // OCR shares the barcode limit of 10, so count 9 gives the last key, ending
                    // ".09.Text".
                    index = ocrKeys[count];
                }
            }
            // This check runs on its own, not as an else, but the type tests inside it never
            // overlap with those above, so at most one branch assigns.
            if (count < 20)
            {
                // Only the 20-slot types are tested here. For example, a passport type with count
                // 15 gives passportKeys[15], ending ".15.Text", while a barcode type with count 5
                // is already set above and left unchanged here.
                if (type == PassportFilterSetting.GetTypeId())
                {
                    index = passportKeys[count];
                }
                else if (type == TD1DocFilterSetting.GetTypeId())
                {
                    index = TD1Keys[count];
                }
            }
            // Callers get string.Empty rather than null for an unknown type, so an emptiness check
            // is enough to detect a failed lookup.
            return index;
        }

        /// <summary>
        /// Returns the localized category of a key produced by GetIndexKey; unmatched keys are
        /// returned as is.
        /// </summary>
        public static string GetIndexCategory(this string key)
        {
            // The grouped case labels share one return each. Only the slots GetIndexKey can
            // produce are listed, so a barcode or OCR key with slot 10, or any key ending in
            // something other than ".Text", falls to the default.
            switch (key)
            {
                case "User.da96a910-7429-4af0-abaa-60c76a7b99e0.00.Text":
                case "User.da96a910-7429-4af0-abaa-60c76a7b99e0.01.Text":
                case "User.da96a910-7429-4af0-abaa-60c76a7b99e0.02.Text":
                case "User.da96a910-7429-4af0-abaa-60c76a7b99e0.03.Text":
                case "User.da96a910-7429-4af0-abaa-60c76a7b99e0.04.Text":
                case "User.da96a910-7429-4af0-abaa-60c76a7b99e0.05.Text":
                case "User.da96a910-7429-4af0-abaa-60c76a7b99e0.06.Text":
                case "User.da96a910-7429-4af0-abaa-60c76a7b99e0.07.Text":
                case "User.da96a910-7429-4af0-abaa-60c76a7b99e0.08.Text":
                case "User.da96a910-7429-4af0-abaa-60c76a7b99e0.09.Text":
                    // All ten barcode slots, 00 to 09, map to the same category label, so the slot
                    // number never reaches the category text.
                    return Properties.Resources.String_Item_Barcode;
                case "User.6116993a-66de-4244-b8c1-4613495f19a4.00.Text":
                case "User.6116993a-66de-4244-b8c1-4613495f19a4.01.Text":
                case "User.6116993a-66de-4244-b8c1-4613495f19a4.02.Text":
                case "User.6116993a-66de-4244-b8c1-4613495f19a4.03.Text":
                case "User.6116993a-66de-4244-b8c1-4613495f19a4.04.Text":
                case "User.6116993a-66de-4244-b8c1-4613495f19a4.05.Text":
                case "User.6116993a-66de-4244-b8c1-4613495f19a4.06.Text":
                case "User.6116993a-66de-4244-b8c1-4613495f19a4.07.Text":
                case "User.6116993a-66de-4244-b8c1-4613495f19a4.08.Text":
                case "User.6116993a-66de-4244-b8c1-4613495f19a4.09.Text":
                    return Properties.Resources.String_Item_OCR;
                case "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.00.Text":
                case "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.01.Text":
                case "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.02.Text":
                case "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.03.Text":
                case "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.04.Text":
                case "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.05.Text":
                case "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.06.Text":
                case "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.07.Text":
                case "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.08.Text":
                case "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.09.Text":
                case "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.10.Text":
                case "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.11.Text":
                case "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.12.Text":
                case "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.13.Text":
                case "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.14.Text":
                case "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.15.Text":
                case "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.16.Text":
                case "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.17.Text":
                case "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.18.Text":
                case "User.a43db0e6-c094-46fc-8f77-79a8428f91c0.19.Text":
                    // The passport group runs to slot 19, matching the 20 entries in passportKeys.
                    return Properties.Resources.String_Passport;
                case "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.00.Text":
                case "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.01.Text":
                case "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.02.Text":
                case "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.03.Text":
                case "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.04.Text":
                case "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.05.Text":
                case "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.06.Text":
                case "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.07.Text":
                case "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.08.Text":
                case "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.09.Text":
                case "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.10.Text":
                case "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.11.Text":
                case "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.12.Text":
                case "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.13.Text":
                case "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.14.Text":
                case "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.15.Text":
                case "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.16.Text":
                case "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.17.Text":
                case "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.18.Text":
                case "User.e3a04858-9b26-4ed0-9b2a-b95273432f88.19.Text":
                    // The TD1 group also covers 20 slots, matching TD1Keys in GetIndexKey.
                    return Properties.Resources.String_TD1Doc;
                default:
                    // A null key reaches the default and comes back as null, and any unlisted key
                    // is returned as is.
                    return key;
            }
        }
    }
}
