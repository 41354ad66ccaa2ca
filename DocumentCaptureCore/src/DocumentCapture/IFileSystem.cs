/*
 * Abstracts existence checks for directories and files, and directory creation.
 */
namespace DocumentCapture {
	public interface IFileSystem {
		bool ExistsDirectory(string path);
		bool ExistsFile(string path);
		void CreateDirectory(string path);
	}
}
