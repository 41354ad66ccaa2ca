namespace DocumentCapture
{
    /// <summary>
    /// The download library's progress stages, by the CALLBACKMESSAGE_* code the native callback
    /// reports for each.
    /// </summary>
    public enum ProgressType
    {
        PROCESS_START = DownloadLibraryController.CALLBACKMESSAGE_ALLSTART,
        EXPAND_START = DownloadLibraryController.CALLBACKMESSAGE_EXPAND_S,
        EXPAND_END = DownloadLibraryController.CALLBACKMESSAGE_EXPAND_E,
        PROCESS_END = DownloadLibraryController.CALLBACKMESSAGE_ALLEND,
        DOWNLOAD_EXECUTE = DownloadLibraryController.CALLBACKMESSAGE_DOWN_BASE,
        DOWNLOAD_START = DownloadLibraryController.CALLBACKMESSAGE_DOWNSTART,
        DOWNLOAD_END = DownloadLibraryController.CALLBACKMESSAGE_DOWNFINISH,
    }
}
