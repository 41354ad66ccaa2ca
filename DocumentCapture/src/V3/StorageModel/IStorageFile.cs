using System.Collections.ObjectModel;
using DocumentCapture.Utility;

namespace DocumentCapture.V3.StorageModel
{
    /// <summary>
    /// 画像ファイルであり、親ノードはIStorageDirectory
    /// </summary>
    public interface IStorageFile {
        /// <summary>
        /// ファイル形式
        /// </summary>
        SaveFormat Format { get; }

        /// <summary>
        /// multipageの画像形式かどうか
        /// </summary>
        bool IsMultiPageFormat { get; }

        /// <summary>
        /// Kept separately from Pages. The template selector uses IsMultiPageFormat, not this
        /// count, to choose a file template.
        /// </summary>
        int PageCount { get; }

        string FileName { get; set; }

        /// <summary>
        /// ファイルのページごとのデータ
        /// </summary>
        ObservableCollection<IPage> Pages { get; }

        /// <summary>
        /// フルパス名
        /// </summary>
        string FullPath { get;}

    }
}
