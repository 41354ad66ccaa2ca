namespace Mivolix.Action
{
    /// <summary>
    /// Names of the file properties the host sets on the files it hands to the actions.
    /// </summary>
    internal static class FileInfoPropertyNames
    {
        internal static class SugarSync
        {
            /// <summary>
            /// The file's folder relative to the job's output folder (the host's TargetFileInfo
            /// key).
            /// </summary>
            public const string RelativePath = "RelativeDir";
        }
    }
}
