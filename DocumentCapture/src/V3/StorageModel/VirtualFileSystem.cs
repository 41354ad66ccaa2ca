using System.IO;
using System.Linq;

namespace DocumentCapture.V3.StorageModel
{
    /// <summary>
    /// The file system a save confirmation names its files against: folders are taken as there,
    /// a name is taken when a file of the tree or of the disk has it.
    /// </summary>
    internal class VirtualFileSystem : IFileSystem
    {
        DcpImageStorageDirectory _directory;
        public VirtualFileSystem(DcpImageStorageDirectory directory)
        {
            _directory = directory;
        }

        public void CreateDirectory(string path)
        {
        }

        public bool ExistsDirectory(string path)
        {
            return true;
        }

        public bool ExistsFile(string path)
        {

            DcpImageStorageDirectory parentDir = GetDirectoryNode(path);

            string ext = string.Empty;
            if (parentDir.Files.Count > 0)
            {
                ext = SaveSetting.GetFileExtension(parentDir.Files[0].Format);
            }
            if (parentDir.Files.Where(item => item.FullPath + ext == path).FirstOrDefault() == null)
            {
                if (!File.Exists(path))
                {
                    return false;
                }
            }
            return true;
        }

        private DcpImageStorageDirectory GetDirectoryNode(string path)
        {
            string dirName = Path.GetDirectoryName(path);
            if (dirName == _directory.Path)
            {
                return _directory;
            }
            return (DcpImageStorageDirectory)_directory.GetChildNode(dirName);
        }
    }
}
