namespace DocumentCapture
{
    /// <summary>
    /// The CALLBACKMESSAGE_* codes the download library reports through its progress callback, in
    /// the order the stages run.
    /// </summary>
    public enum ProgressType
    {
        PROCESS_START = 0,
        DOWNLOAD_START = 1,
        DOWNLOAD_EXECUTE = 2,
        DOWNLOAD_END = 3,
        EXPAND_START = 4,
        EXPAND_END = 5,
        PROCESS_END = 6,
    }
}
