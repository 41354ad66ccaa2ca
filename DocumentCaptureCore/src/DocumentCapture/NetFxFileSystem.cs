using System.IO;

namespace DocumentCapture
{
	/// <summary>
	/// The file system of the machine, through System.IO.
	/// </summary>
	public class NetFxFileSystem : IFileSystem
	{
		public bool ExistsDirectory(string path)
		{
			return Directory.Exists(path);
		}

		public bool ExistsFile(string path)
		{
			return File.Exists(path);
		}

		public void CreateDirectory(string path)
		{
			Directory.CreateDirectory(path);
		}
	}
}
