using System;

namespace DocumentCapture
{
    /// <summary>
    /// ジョブ名を文字列として導く名前ブロック
    /// </summary>
    public class JobNameNamingItem : INamingSchemeItem, ICloneable
    {
        /// <summary>
        /// フォルダかどうか
        /// </summary>
        private bool isDirectory;

        /// <summary>
        /// 文字列
        /// </summary>
        private string jobName = "[Job Name]";

        /// <summary>
        /// ファイル用コンストラクタ
        /// </summary>
        public JobNameNamingItem()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="isDirectory">フォルダ形式のブロックかどうか</param>
        public JobNameNamingItem(bool isDirectory)
        {
            this.isDirectory = isDirectory;
        }

        /// <summary>
        /// 文字列表現
        /// </summary>
        /// <returns>文字列表現</returns>
        public override string ToString()
        {
            // Returns the stored text as is; nothing in this class replaces it with a real job
            // name.
            return jobName;
        }

        /// <summary>
        /// メタデータを持たせる必要があるかどうか
        /// </summary>
        public bool IsImageMetadata
        {
            get { return false; }
        }

        /// <summary>
        /// フォルダ形式のブロックであるかどうか。
        /// </summary>
        public bool IsDirectory
        {
            get { return this.isDirectory; }
        }

        /// <summary>
        /// このブロックの型を識別するID
        /// </summary>
        public Guid TypeId
        {
            get { return JobNameNamingItem.typeId; }
        }

        /// <summary>
        /// プロパティを設定する
        /// </summary>
        /// <param name="key">設定するプロパティ名</param>
        /// <param name="value">設定する値</param>
        public void SetProperty(string key, Object value)
        {
            // Only the "Text" key changes the text; other keys and non-string values are ignored.
            if (key == "Text")
            {
                string newText = value as string;
                if (newText != null)
                {
                    this.jobName = newText;
                }
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="document">INIドキュメント</param>
        /// <param name="sectionName">設定の保存先のセクション名</param>
        /// <param name="fileName">ファイル名(未使用)</param>
        public void Save(IniDocument document, string sectionName, string fileName)
        {
            // The text set through SetProperty is not saved, so a loaded block shows the "[Job
            // Name]" placeholder again.
            document.SetValueAsString(sectionName, "TypeId", this.TypeId.ToString());
            document.SetValueAsInt(sectionName, "IsFolder", this.IsDirectory ? 1 : 0);
        }

        /// <summary>
        /// 読み込み
        /// </summary>
        /// <param name="document">INIドキュメント</param>
        /// <param name="sectionName">設定の読み込み元のセクション名</param>
        /// <param name="fileName">ファイル名(未使用)</param>
        public void Load(IniDocument document, string sectionName, string fileName)
        {
            this.isDirectory = document.GetValueAsInt(sectionName, "IsFolder", 0) == 0 ? false : true;
        }

        /// <summary>
        /// 複製
        /// </summary>
        /// <returns>複製されたオブジェクト</returns>
        public object Clone()
        {
            // Clone keeps the current text even though Save does not store it.
            return new JobNameNamingItem(this.IsDirectory) { jobName = jobName };
        }

        /// <summary>
        /// このブロックを識別するためのID
        /// </summary>
        private static readonly Guid typeId = new Guid("AFE97878-1897-45d4-9129-08958E7DE1C6");

        /// <summary>
        /// このブロックを識別するためのID取得
        /// </summary>
        /// <returns>ID</returns>
        public static Guid GetTypeId()
        {
            return typeId;
        }
    }
}
