namespace Mivolix.DocumentCapture.Action
{
    /// <summary>
    /// A Google Drive folder: its name and its Drive id. The empty one stands for the Drive root
    /// in the folder lists.
    /// </summary>
    public class DirectoryInfo
    {
        public DirectoryInfo()
            : this(string.Empty, string.Empty)
        {
        }

        public DirectoryInfo(string name, string id)
        {
            Name = name;
            Id = id;
        }

        public string Name { get; set; }

        public string Id { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
