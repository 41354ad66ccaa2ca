/*
 * In-memory directory node in a tree. It holds observable collections of files and child
 * directories, a path that may be virtual for unsaved files, and selection state.
 */
using System.Collections.ObjectModel;
using DocumentCapture.Utility;

namespace DocumentCapture.V3.StorageModel
{
    /// <summary>
    /// オンメモリストレージのディレクトリのインターフェース
    /// </summary>
    public interface IStorageDirectory {
        /// <summary>
        /// Typed as a directory, so the node reported here is always a directory, never a file or
        /// page.
        /// </summary>
        IStorageDirectory SelectedNode { get; }

        bool IsSelected { get; set; }

        /// <summary>
        /// 親ディレクトリがアプリ上はない仮想パスもつことがある(未保存ファイルの場合)ので外部DirをPathの指定でインスタンスにもつ
        /// ディレクトリのパス
        /// </summary>
        string Path { get; }

        /// <summary>
        /// ディレクトリ名
        /// アプリの場合は表示名(サンプルなのでDirectoryInfo設定)
        /// </summary>
        string Name { get; set; }

        ObservableCollection<IStorageFile> Files { get; }

        ObservableCollection<IStorageDirectory> Directories { get; }
        /// <summary>
        /// Takes the file together with the proposed name and returns nothing.
        /// </summary>
        void ValidateFileName(IStorageFile file, string value);
        /// <summary>
        /// Looks up a child by a string rather than by node.
        /// </summary>
        IStorageDirectory GetChildNode(string dir);
    }
}
