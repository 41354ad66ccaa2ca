using System;

namespace DocumentCapture
{
    /// <summary>
    /// ユーザー名を文字列として導く名前ブロック
    /// </summary>
    public class UserNameNamingItem : INamingSchemeItem, ICloneable
    {
        /// <summary>
        /// フォルダかどうか
        /// </summary>
        private bool isDirectory;

        /// <summary>
        /// ファイル用コンストラクタ
        /// </summary>
        public UserNameNamingItem()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="isDirectory">フォルダ形式のブロックかどうか</param>
        public UserNameNamingItem(bool isDirectory)
        {
            this.isDirectory = isDirectory;
        }

        /// <summary>
        /// 文字列表現
        /// </summary>
        /// <returns>文字列表現</returns>
        public override string ToString()
        {
            // Read on every call, so the name reflects the user running the process when the name
            // is built.
            return System.Environment.UserName;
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
            get { return UserNameNamingItem.typeId; }
        }

        /// <summary>
        /// プロパティを設定する
        /// </summary>
        /// <param name="key">設定するプロパティ名</param>
        /// <param name="value">設定する値</param>
        public void SetProperty(string key, Object value)
        {
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="document">INIドキュメント</param>
        /// <param name="sectionName">設定の保存先のセクション名</param>
        /// <param name="fileName">ファイル名(未使用)</param>
        public void Save(IniDocument document, string sectionName, string fileName)
        {
            // Only the type and folder flag are saved, because the text always comes from the
            // environment.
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
            // Only the folder flag needs copying, since the text always comes from the
            // environment.
            return new UserNameNamingItem(this.IsDirectory);
        }

        /// <summary>
        /// このブロックを識別するためのID
        /// </summary>
        private static readonly Guid typeId = new Guid("D607F0FD-4ED1-465c-B8F7-B580ADB6F010");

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
