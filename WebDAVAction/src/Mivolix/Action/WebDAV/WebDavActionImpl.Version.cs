namespace Mivolix.Action.WebDAV
{
    public partial class WebDavActionImpl
    {
        /// <summary>
        /// First settings version whose TargetUri is stored encoded; WriteXml writes it. The shipped
        /// number is not in the source: any version above ReadXml's default 1.0.0.0 fits its use.
        /// </summary>
        private const string ACTION_UPDATE_VERSION = "1.0.1.0";
    }

    /// <summary>Names of the file properties the action reads from IFileInfo.</summary>
    public static class SaveProperies
    {
        /// <summary>The sub-folder, relative to the target address, that the file goes into.</summary>
        public const string SaveFolderPath = "SaveFolderPath";
    }
}
