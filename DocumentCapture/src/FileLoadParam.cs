using System.Collections.Generic;

namespace DocumentCapture
{
    /// <summary>
    /// ファイル読み込みのパラメータ情報
    /// </summary>
    internal sealed class FileLoadParam
    {
        /// <summary>
        /// 初期化処理
        /// </summary>
        public FileLoadParam() {
            // Add is the default operation; InsertPosition defaults to 0 and Files and
            // ReplaceItems stay null until set.
            this.Operation = FileLoadOperation.Add;
        }
        
        /// <summary>
        /// 動作
        /// </summary>
        public FileLoadOperation Operation {
            get;
            set;
        }

        /// <summary>
        /// ファイルパス
        /// </summary>
        public string[] Files {
            get;
            set;
        }

        /// <summary>
        /// 再利用するか。
        /// </summary>
        public bool IsTemporary {
            get;
            set;
        }

        /// <summary>
        /// 挿入位置
        /// </summary>
        public int InsertPosition {
            get;
            set;
        }

        /// <summary>
        /// 置換え項目
        /// </summary>
        public List<int> ReplaceItems {
            get;
            set;
        }
    }
}
