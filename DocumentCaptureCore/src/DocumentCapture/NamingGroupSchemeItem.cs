/*
 * Groups naming items into one segment whose text is its children's texts joined together, falling
 * back to "folder" or "img" when the group is empty. Children stay in the order they were added.
 * Save writes TypeId, IsFolder and ItemCount, then each child under parent + ".Item" + index. Load
 * clears the list and rebuilds it from those child sections through FileNamingScheme.Create,
 * skipping any child that fails. Clone and the copy constructor clone every child, so edits to a
 * copy leave the source unchanged. Unlike the fixed-string segment, the group adds no text of its
 * own.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DocumentCapture
{
    /// <summary>
    /// NamingItemのグループ
    /// </summary>
    public class NamingGroupSchemeItem : INamingSchemeItem, ICloneable
    {
        /// <summary>
        /// デフォルトのフォルダ名
        /// </summary>
        public const string DefaultFolderName = "folder";

        /// <summary>
        /// デフォルトのファイル名
        /// </summary>
        public const string DefaultFileName = "img";

        /// <summary>
        /// フォルダかどうか
        /// </summary>
        private bool isDirectory;

        /// <summary>
        /// 下位要素
        /// </summary>
        private List<INamingSchemeItem> items = new List<INamingSchemeItem>();

        /// <summary>
        /// 下位要素
        /// </summary>
        public IEnumerable<INamingSchemeItem> Items
        {
            // Returns the underlying list itself rather than a copy. Enumeration therefore sees
            // later additions, and it throws InvalidOperationException if the list changes while
            // it runs.
            get { return this.items; }
        }

        /// <summary>
        /// ファイル用コンストラクタ
        /// </summary>
        public NamingGroupSchemeItem()
        {
        }

        /// <summary>
        /// コピー用コンストラクタ
        /// </summary>
        /// <param name="namingGroupSchemeItem">コピー元</param>
        public NamingGroupSchemeItem(NamingGroupSchemeItem namingGroupSchemeItem)
        {
            // Reads the source's private list directly, and clones each child so the two groups
            // share no child instances.
            this.isDirectory = namingGroupSchemeItem.IsDirectory;
            foreach(var item in namingGroupSchemeItem.items)
            {
                // The cast requires each child's Clone to return an INamingSchemeItem; otherwise
                // an InvalidCastException is thrown.
                this.items.Add((INamingSchemeItem)item.Clone());
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="isDirectory">フォルダ形式のブロックかどうか</param>
        public NamingGroupSchemeItem(bool isDirectory)
        {
            this.isDirectory = isDirectory;
        }

        /// <summary>
        /// 文字列表現
        /// </summary>
        /// <returns>文字列表現</returns>
        public override string ToString()
        {
            // An empty group returns a default name instead of an empty string; e.g. an empty
            // folder group yields "folder".
            if (this.ItemCount == 0)
            {
                return this.DefaultName();
            }

            string result = string.Empty;
            // Children are joined in order with no separator; e.g. children giving "scan", "_" and
            // "host1" produce "scan_host1". A child that returns null adds nothing, because string
            // concatenation treats null as empty.
            foreach (INamingSchemeItem item in this.items)
            {
                result += item.ToString();
            }
            return result;
        }

        /// <summary>
        /// デフォルト名を取得
        /// </summary>
        /// <returns>デフォルト名</returns>
        private string DefaultName()
        {
            // The choice depends only on the folder flag.
            if (this.IsDirectory)
            {
                return DefaultFolderName;
            }
            else
            {
                return DefaultFileName;
            }
        }

        /// <summary>
        /// 下位要素の数
        /// </summary>
        public int ItemCount
        {
            get { return this.items.Count; }
        }

        /// <summary>
        /// 下位要素の追加
        /// </summary>
        /// <param name="item">下位要素</param>
        public void AddItem(INamingSchemeItem item)
        {
            // There is no null or duplicate check, so the same instance can appear more than once.
            this.items.Add(item);
        }

        /// <summary>
        /// Removes all children, so ToString falls back to the default name.
        /// </summary>
        public void ClearItem()
        {
            this.items.Clear();
        }

        /// <summary>
        /// 下位要素の取得
        /// </summary>
        /// <param name="i">要素のインデックス</param>
        /// <returns>下位要素</returns>
        public INamingSchemeItem GetItem(int i)
        {
            // Uses List indexing directly, so an out-of-range index throws
            // ArgumentOutOfRangeException.
            return this.items[i];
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
            get { return NamingGroupSchemeItem.typeId; }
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
            document.SetValueAsString(sectionName, "TypeId", this.TypeId.ToString());
            document.SetValueAsInt(sectionName, "IsFolder", this.IsDirectory ? 1 : 0);
            // ItemCount must equal the number of child sections written below, because Load reads
            // exactly that many back.
            document.SetValueAsInt(sectionName, "ItemCount", this.items.Count);

            for (int i = 0; i < this.items.Count; ++i)
            {
                // Save and Load share one helper, which keeps their section names identical.
                string childSection = CreateChildSectionName(sectionName, i);
                this.items[i].Save(document, childSection, fileName);
            }
        }

        private static string CreateChildSectionName(string sectionName, int index)
        {
            // Invariant culture keeps the digits fixed whatever the current culture; e.g. index 12
            // under "Job" gives "Job.Item12".
            return sectionName + ".Item" + index.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 読み込み
        /// </summary>
        /// <param name="document">INIドキュメント</param>
        /// <param name="sectionName">設定の読み込み元のセクション名</param>
        /// <param name="fileName">ファイル名(未使用)</param>
        public void Load(IniDocument document, string sectionName, string fileName)
        {
            // Any nonzero IsFolder counts as a folder.
            this.isDirectory = document.GetValueAsInt(sectionName, "IsFolder", 0) == 0 ? false : true;

            // A missing ItemCount gives 0, so the group loads empty and ToString returns the
            // default name.
            int itemCount = document.GetValueAsInt(sectionName, "ItemCount", 0);
            // Existing children are cleared first, so a repeated Load does not duplicate them.
            this.items.Clear();

            for (int i = 0; i < itemCount; ++i)
            {
                string childSection = CreateChildSectionName(sectionName, i);
                // A missing TypeId yields the empty Guid's text, which AddItem parses and then
                // skips.
                string childIdString = document.GetValueAsString(childSection, "TypeId", Guid.Empty.ToString());
                this.AddItem(document, childSection, childIdString, fileName);
            }
        }

        /// <summary>
        /// アイテムの追加
        /// </summary>
        /// <param name="document">INIドキュメント</param>
        /// <param name="childSection">子のセクション</param>
        /// <param name="idString">子のタイプID</param>
        /// <param name="fileName">ファイル名(未使用)</param>
        private void AddItem(IniDocument document, string childSection, string idString, string fileName)
        {
            // Any exception from parsing, creating or loading drops that child. Later children
            // move down, so the next Save numbers them without the gap.
            try
            {
                Guid typeId = new Guid(idString);
                if (typeId == Guid.Empty)
                {
                    return;
                }

                // A null result means FileNamingScheme.Create does not know the id, and nothing is
                // added.
                INamingSchemeItem item = FileNamingScheme.Create(typeId);
                if (item == null)
                {
                    return;
                }

                // Unlike the fixed-string segment's children, these children receive the caller's
                // fileName.
                item.Load(document, childSection, fileName);
                this.items.Add(item);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 複製
        /// </summary>
        /// <returns>複製されたオブジェクト</returns>
        public object Clone()
        {
            // Delegates to the copy constructor, which clones every child.
            return new NamingGroupSchemeItem(this);
        }

        /// <summary>
        /// このブロックを識別するためのID
        /// </summary>
        private static readonly Guid typeId = new Guid("BB2FE3F4-C76D-4c73-BA97-A97B04BD5C84");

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
