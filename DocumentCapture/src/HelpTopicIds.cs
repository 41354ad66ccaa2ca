namespace DocumentCapture
{
    /// <summary>
    /// Help pages (opened in the browser) of the job settings window and its steps, numbered
    /// like the other job-settings pages (2000 job management, 2200 buttons, 2300 separation,
    /// 2400 naming).
    /// </summary>
    public enum HelpSubNo
    {
        JobSetting = 2100,
        JS_ScanSettings = 2110,
        JS_SaveSettings = 2120,
        JS_IndexSettings = 2130,
        JS_SendSettings = 2140,
        JS_Confirm = 2150,
    }

    /// <summary>
    /// Help file topics of the save settings.
    /// </summary>
    public enum HelpKeys
    {
        /// <summary>
        /// The scan-and-save contents page, the main window's topic.
        /// </summary>
        ContentsScanMF = 4096,
    }

    /// <summary>
    /// Help file topics of the recognition result windows, as the core's result form uses them.
    /// </summary>
    public static class HelpTopics
    {
        public const int ImageRecognition = 17664;
        public const int TextRecognition = 17920;
    }

    /// <summary>
    /// Help file topics of the job list.
    /// </summary>
    public static class HelpAnchor
    {
        public const int JobList = 8192;
    }
}
