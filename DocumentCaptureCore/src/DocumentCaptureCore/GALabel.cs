/*
 * Holds the fixed label strings grouped by prefix: scan kind, scanner, connection, scan method,
 * destination, sorting kind, index, viewer, job action, advanced scan and license action. The
 * fields are public static and not readonly, so any code can reassign them at run time. Several
 * groups use the same text "Unknown" as their fallback.
 */
namespace DocumentCaptureCore
{
    /// <summary>
    /// Google Analytics Label
    /// </summary>
    public static class GALabel
    {
        /// public static fields Unknown
        public static string SCAN_UNKNOWN = "Unknown";
        /// <summary>
        /// These are the scan kind labels. GoogleAnalytics4.GA_CategoryScan starts as SCAN_UNKNOWN
        /// until code assigns it another value.
        /// </summary>
        public static string SCAN_JOB = "JobScan";
        public static string SCAN_SIMPLE = "SimpleScan";
        /// <summary>
        /// SCANNER_UNKNOWN is the starting value of GoogleAnalytics4.GA_LabelScanner.
        /// CONNECTION_UNKNOWN is likewise the starting value of GA_LabelConnection.
        /// </summary>
        public static string SCANNER_UNKNOWN = "Unknown";
        public static string CONNECTION_UNKNOWN = "Unknown";
        /// <summary>
        /// The connection labels mix their casing ("USB", "NETWORK", "Virtual"), so compare against
        /// these fields rather than retyping the text.
        /// </summary>
        public static string CONNECTION_USB = "USB";
        public static string CONNECTION_NETWORK = "NETWORK";
        public static string CONNECTION_VIRTUAL = "Virtual";
        /// <summary>
        /// METHOD_UNKNOWN is the starting value of GoogleAnalytics4.GA_LabelMethod.
        /// </summary>
        public static string METHOD_UNKNOWN = "Unknown";
        public static string METHOD_PUSH = "Push";
        public static string METHOD_PULL = "Pull";
        public static string METHOD_ADD = "Add";
        public static string METHOD_TEST = "Test";
        public static string METHOD_SETTING = "Setting";
        public static string DESTINATION_FOLDER = "Folder";
        public static string DESTINATION_SAVE = "Save";
        public static string DESTINATION_MAIL = "Mail";
        public static string DESTINATION_FTP = "FTP";
        public static string DESTINATION_PRINT = "Print";
        public static string DESTINATION_WEBDAV = "WebDAV";
        public static string DESTINATION_SHAREPOINT = "SharePoint";
        public static string DESTINATION_EVERNOTE = "Evernote";
        public static string DESTINATION_GOOGLEDRIVE = "GoogleDrive";
        public static string DESTINATION_SUGARSYNC = "SugarSync";
        public static string DESTINATION_DROPBOX = "Dropbox";
        public static string DESTINATION_DOCUWORKS = "DocuWorks";
        public static string DESTINATION_ONENOTE = "OneNote";
        public static string DESTINATION_ONEDRIVE = "OneDrive";
        public static string DESTINATION_SHAREPOINTONLINE = "SharePointOnline";
        /// <summary>
        /// Unlike the other labels, this text contains a space, so anything that splits or keys on
        /// label text must allow for it.
        /// </summary>
        public static string DESTINATION_MICROSOFTTEAMS = "Microsoft Teams";
        public static string DESTINATION_OTHERS = "Others";
        /// <summary>
        /// The no-destination case has the text "NoAction", not "None".
        /// </summary>
        public static string DESTINATION_NONE = "NoAction";
        /// <summary>
        /// The ASSORT labels follow the same order as the members after NONE in
        /// GoogleAnalytics4.ScanDetailAssort, where the third member is named BARCODE rather than
        /// OBR.
        /// </summary>
        public static string ASSORT_PAGES = "Pages";
        public static string ASSORT_BLANKPAGE = "BlankPage";
        public static string ASSORT_OBR = "OBR";
        public static string ASSORT_OCR = "OCR";
        public static string ASSORT_FORM = "Form";
        public static string ASSORT_FILESIZE = "FileSize";
        public static string ASSORT_PATCH = "Patch";
        /// <summary>
        /// The INDEX, VIEWER and ADVANCED labels match by name the SCAN_DETAIL_INDEX_*,
        /// SCAN_DETAIL_VIEWER_* and SCAN_DETAIL_ADVANCED_MULTISTREAM counters in GoogleAnalytics4.
        /// </summary>
        public static string INDEX_DISPLAY = "Display";
        public static string INDEX_OUTPUT = "Output";
        public static string VIEWER_PREVIEW = "Preview";
        public static string VIEWER_RESULT = "Result";
        public static string JOB_CREATE = "Create";
        public static string JOB_DELETE = "Delete";
        public static string ADVANCED_MULTISTREAM = "MultiStream";
        public static string LICENSE_TRIAL = "Trial";
        public static string LICENSE_ACTIVATE = "Activate";
        public static string LICENSE_DEACTIVATE = "Deactivate";
        public static string LICENSE_MANAGEMENT = "Management";
        public static string LICENSE_PURCHASE = "Purchase";
    }
}
