/*
 * Keeps process-wide analytics state for a scan: four string labels seeded from GALabel's Unknown
 * values, and a set of integer detail codes. InitializeDetailData puts every code back to its
 * initial value. GetDetailData joins twelve of the codes into one comma-separated string.
 * Resetting before each scan keeps codes from an earlier scan out of that string. All of this
 * state is static, so the shared instance from GetInstance and any other instance read and write
 * the same values.
 */
namespace DocumentCaptureCore
{
    /// <summary>
    /// GoogleAnalytics4 class
    /// </summary>
    public class GoogleAnalytics4
    {
        /// <summary>
        /// GetInstance
        /// </summary>
        /// <returns> GoogleAnalytics4 </returns>
        public static GoogleAnalytics4 GetInstance()
        {
            // The shared instance is created on first call. It has no instance fields of its own,
            // so it serves only as a handle to the static members.
            if (_instance == null)
            {
                _instance = new GoogleAnalytics4();
            }

            return _instance;
        }

        /// <summary>
        /// Retention data. (Category)
        /// </summary>
        public static string GA_CategoryScan { get; set; } = GALabel.SCAN_UNKNOWN;

        /// <summary>
        /// Retention data. (Label)
        /// </summary>
        public static string GA_LabelScanner { get; set; } = GALabel.SCANNER_UNKNOWN;

        /// <summary>
        /// Retention data. (Label)
        /// </summary>
        public static string GA_LabelConnection { get; set; } = GALabel.CONNECTION_UNKNOWN;

        /// <summary>
        /// Retention data. (Label)
        /// </summary>
        public static string GA_LabelMethod { get; set; } = GALabel.METHOD_UNKNOWN;

        /// <summary>
        /// Clear Detail Data.
        /// </summary>
        public void InitializeDetailData()
        {
            // Scan, connection and method reset to -1, a value outside their enums. Format resets
            // to -1, which is ScanDetailFormat.OTHER. All other codes reset to 0, which is NONE
            // for destination and assort. These values equal the property initializers, so a reset
            // gives the same state as a fresh process.
            SCAN_DETAIL_SCAN = -1;
            SCAN_DETAIL_CONNECTION = -1;
            SCAN_DETAIL_METHOD = -1;
            SCAN_DETAIL_DESTINATION = 0;
            SCAN_DETAIL_FORMAT = -1;
            SCAN_DETAIL_ASSORT = 0;
            SCAN_DETAIL_SUBASSORT = 0;
            SCAN_DETAIL_INDEX_DISPLAY = 0;
            SCAN_DETAIL_INDEX_OUTPUT = 0;
            SCAN_DETAIL_VIEWER_PREVIEW = 0;
            SCAN_DETAIL_VIEWER_RESULT = 0;
            SCAN_DETAIL_ADVANCED_MULTISTREAM = 0;
            // SCAN_DETAIL_PAGES is reset here, but it is not part of the string built by
            // GetDetailData.
            SCAN_DETAIL_PAGES = 0;
        }

        /// <summary>
        /// GetDetailData
        /// </summary>
        /// <returns>Detail Data</returns>
        public string GetDetailData()
        {
            // Each position is fixed and matches the "Position Align" name on its property. After
            // a reset the result is "-1,-1,-1,0,-1,0,0,0,0,0,0,0". A simple scan over USB with
            // push, sent to EMAIL as PDF, sets SCAN=1, CONNECTION=0, METHOD=0, DESTINATION=2 and
            // FORMAT=3, giving "1,0,0,2,3,0,0,0,0,0,0,0".
            return SCAN_DETAIL_SCAN.ToString() + ","
                + SCAN_DETAIL_CONNECTION.ToString() + ","
                + SCAN_DETAIL_METHOD.ToString() + ","
                + SCAN_DETAIL_DESTINATION.ToString() + ","
                + SCAN_DETAIL_FORMAT.ToString() + ","
                + SCAN_DETAIL_ASSORT.ToString() + ","
                + SCAN_DETAIL_SUBASSORT.ToString() + ","
                + SCAN_DETAIL_INDEX_DISPLAY.ToString() + ","
                + SCAN_DETAIL_INDEX_OUTPUT.ToString() + ","
                + SCAN_DETAIL_VIEWER_PREVIEW.ToString() + ","
                + SCAN_DETAIL_VIEWER_RESULT.ToString() + ","
                + SCAN_DETAIL_ADVANCED_MULTISTREAM.ToString();
        }

        /// <summary>Detail Data、Position Align="scan"</summary>
        public static int SCAN_DETAIL_SCAN { get; set; } = -1;

        /// <summary>Detail Data、Position Align="connection"</summary>
        public static int SCAN_DETAIL_CONNECTION { get; set; } = -1;

        /// <summary>Detail Data、Position Align="method"</summary>
        public static int SCAN_DETAIL_METHOD { get; set; } = -1;

        /// <summary>Detail Data、Position Align="destination"</summary>
        public static int SCAN_DETAIL_DESTINATION { get; set; } = 0;

        /// <summary>Detail Data、Position Align="format"</summary>
        public static int SCAN_DETAIL_FORMAT { get; set; } = -1;

        /// <summary>Detail Data、Position Align="assort"</summary>
        public static int SCAN_DETAIL_ASSORT { get; set; } = 0;

        /// <summary>Detail Data、Position Align="subassort"</summary>
        public static int SCAN_DETAIL_SUBASSORT { get; set; } = 0;

        /// <summary>Detail Data、Position Align="index_display"</summary>
        public static int SCAN_DETAIL_INDEX_DISPLAY { get; set; } = 0;

        /// <summary>Detail Data、Position Align="index_output"</summary>
        public static int SCAN_DETAIL_INDEX_OUTPUT { get; set; } = 0;

        /// <summary>Detail Data、Position Align="viewer_preview"</summary>
        public static int SCAN_DETAIL_VIEWER_PREVIEW { get; set; } = 0;

        /// <summary>Detail Data、Position Align="viewer_result"</summary>
        public static int SCAN_DETAIL_VIEWER_RESULT { get; set; } = 0;

        /// <summary>Detail Data、Position Align="advanced_multistream"</summary>
        public static int SCAN_DETAIL_ADVANCED_MULTISTREAM { get; set; } = 0;

        /// <summary>Detail Data、Scanned numer</summary>
        public static int SCAN_DETAIL_PAGES { get; set; } = 0;

        /// <summary>GoogleAnalytics class instance.</summary>
        private static GoogleAnalytics4 _instance = null;

        /// <summary>SCAN_DETAIL_SCAN の値（スキャンの開始元）</summary>
        public enum ScanDetailButton { SCAN = 0, SIMPLE_SCAN, SCAN_TEST }

        /// <summary>SCAN_DETAIL_CONNECTION の値</summary>
        public enum ScanDetailConnection { USB = 0, NETWORK }

        /// <summary>SCAN_DETAIL_METHOD の値</summary>
        public enum ScanDetailMethod { PUSH = 0, JOB_TEST = 2 }

        /// <summary>SCAN_DETAIL_DESTINATION の値</summary>
        public enum ScanDetailDestination
        {
            /// <summary>
            /// Members after NONE count up from 1: FOLDER = 1, EMAIL = 2, and so on up to
            /// MICROSOFTTEAMS = 15 and CLOUD = 16.
            /// </summary>
            NONE = 0, FOLDER, EMAIL, FTP, PRINT, WEBDAV, SHAREPOINT, EVERNOTE, GOOGLEDRIVE, SUGARSYNC,
            /// <summary>
            /// OTHER is pinned at 99, but inserting a member anywhere before CLOUD would renumber
            /// every member after it and change the codes that GetDetailData emits.
            /// </summary>
            DROPBOX, DOCUWORKS, ONENOTE, ONEDRIVE, SHAREPOINTONLINE, MICROSOFTTEAMS, CLOUD, OTHER = 99
        }

        /// <summary>SCAN_DETAIL_FORMAT の値</summary>
        public enum ScanDetailFormat { OTHER = -1, JPEG, JP2, BMP, PDF, TIFF, MTIFF, PNG, DOCX, XLSX, PPTX }

        /// <summary>SCAN_DETAIL_ASSORT の値（分割・インデックスの種類）</summary>
        public enum ScanDetailAssort { NONE = 0, PAGES, BLANKPAGE, BARCODE, OCR, FORM, FILESIZE, PATCH }

        /// <summary>SCAN_DETAIL_INDEX_* の値</summary>
        public enum ScanDetailIndex { DISPLAY = 1, OUTPUT = 1 }

        /// <summary>SCAN_DETAIL_VIEWER_* の値</summary>
        public enum ScanDetailViewer { PREVIEW = 1, RESULT = 1 }

        /// <summary>SCAN_DETAIL_ADVANCED_* の値</summary>
        public enum ScanDetailAdvancedScan { MULTISTREAM = 1 }
    }
}
