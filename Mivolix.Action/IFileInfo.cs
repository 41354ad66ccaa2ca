namespace Mivolix.Action
{
    /// <summary>
    /// A file handed to an action, with the properties the job attached to it.
    /// </summary>
    public interface IFileInfo
    {
        /// <summary>
        /// Full path of the file.
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// Value of the named property, or null when the file has none.
        /// </summary>
        object GetProperty(string name);
    }
}
