/*
 * Produces a name segment made of a fixed prefix string followed by the joined text of any child
 * naming items, and stores that tree in an INI document. Save writes its own keys and ItemCount,
 * then saves each child under a section named parent + ".Item" + index. Load reads the same keys
 * back and rebuilds each child through FileNamingScheme.Create, using the TypeId stored in that
 * child's section, so Save and Load must agree on the section names. Clone makes a deep copy by
 * cloning each child. The prefix is "img" unless a constructor or Load supplies another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DocumentCapture
{
    /// <summary>
    /// 固定文字列を結果とする名前ブロック
    /// </summary>
    public class FixedStringCharacterNamingItem : INamingSchemeItem, ICloneable
    {
        /// <summary>
        /// フォルダかどうか
        /// </summary>
        private bool isDirectory;

        /// <summary>
        /// 文字列
        /// </summary>
        private string fixedString = "img";

        /// <summary>
        /// 下位要素
        /// </summary>
        private List<INamingSchemeItem> items = new List<INamingSchemeItem>();

        /// <summary>
        /// ファイル用コンストラクタ
        /// </summary>
        public FixedStringCharacterNamingItem()
        {
        }

        /// <summary>
        /// Number of child items, which is also the number of child sections Save writes.
        /// </summary>
        public int Count { get { return items.Count; } }

        /// <summary>
        /// Returns only the fixed prefix, without the child texts that ToString appends.
        /// </summary>
        public string NameString { get { return this.fixedString; } }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="isDirectory">フォルダ形式のブロックかどうか</param>
        public FixedStringCharacterNamingItem(bool isDirectory)
        {
            this.isDirectory = isDirectory;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="fixedString">固定文字列</param>
        /// <param name="isDirectory">フォルダ形式のブロックかどうか</param>
        public FixedStringCharacterNamingItem(string fixedString, bool isDirectory)
        {
            // The prefix is stored as given, including null or empty.
            this.fixedString = fixedString;
            this.isDirectory = isDirectory;
        }

        /// <summary>
        /// 文字列表現
        /// </summary>
        /// <returns>文字列表現</returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            // The prefix comes first, then each child in the order it was added; e.g. prefix
            // "scan" with children giving "A" and "01" yields "scanA01". Appending a null prefix
            // adds nothing.
            builder.Append(fixedString);
            for (int i = 0; i < this.items.Count; ++i)
            {
                builder.Append(this.items[i].ToString());
            }
            return builder.ToString();
        }

        /// <summary>
        /// 下位要素追加
        /// </summary>
        /// <param name="item">下位要素</param>
        public void Add(INamingSchemeItem item)
        {
            // There is no null or duplicate check, so the same instance added twice is rendered,
            // saved and cloned twice.
            this.items.Add(item);
        }

        public INamingSchemeItem GetItem (int i)
        {
            // The bounds are checked here, so an out-of-range index raises
            // IndexOutOfRangeException rather than the ArgumentOutOfRangeException that List
            // indexing raises.
            if(i >= 0 &&  i < items.Count)
            {
                return items[i];
            }
            throw new IndexOutOfRangeException();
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
            // Save writes this id as the "TypeId" key, and LoadChilds passes it to
            // FileNamingScheme.Create to rebuild the right class.
            get { return FixedStringCharacterNamingItem.typeId; }
        }

        /// <summary>
        /// 隠すかどうか
        /// </summary>
        public bool Hidden { get; internal set; }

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
            // TypeId is written into the item's own section, so a parent's loader can read it
            // there and choose which class to create before calling Load.
            document.SetValueAsString(sectionName, "TypeId", this.TypeId.ToString());
            document.SetValueAsInt(sectionName, "IsFolder", this.IsDirectory ? 1 : 0);
            document.SetValueAsString(sectionName, "String", this.fixedString);
            // ItemCount tells Load how many ".ItemN" child sections to read back, so it must match
            // the number of children saved below.
            document.SetValueAsInt(sectionName, "ItemCount", this.items.Count);
            for (int i = 0; i < this.items.Count; ++i)
            {
                // Child sections use invariant-culture digits; e.g. a section "Scheme.Item0" with
                // two children writes "Scheme.Item0.Item0" and "Scheme.Item0.Item1". LoadChilds
                // builds the same names.
                string childSection = sectionName + ".Item" + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
                this.items[i].Save(document, childSection, fileName);
            }

            // Hidden is stored as 1 or 0, and Load treats any nonzero value as true.
            document.SetValueAsInt(sectionName, "Hidden", this.Hidden ? 1 : 0);
        }

        /// <summary>
        /// 読み込み
        /// </summary>
        /// <param name="document">INIドキュメント</param>
        /// <param name="sectionName">設定の読み込み元のセクション名</param>
        /// <param name="fileName">ファイル名(未使用)</param>
        public void Load(IniDocument document, string sectionName, string fileName)
        {
            // Any nonzero IsFolder counts as a folder, so 1 and 2 both load as true.
            this.isDirectory = document.GetValueAsInt(sectionName, "IsFolder", 0) == 0 ? false : true;
            // The default for a missing "String" key depends on the flag just read: a folder item
            // falls back to an empty prefix and a file item to "img". That is why isDirectory is
            // assigned first.
            if (this.IsDirectory)
            {
                this.fixedString = document.GetValueAsString(sectionName, "String", string.Empty);
            }
            else
            {
                this.fixedString = document.GetValueAsString(sectionName, "String", "img");
            }
            this.Hidden = document.GetValueAsInt(sectionName, "Hidden", 0) != 0;

            // Children are loaded after the item's own keys.
            this.LoadChilds(document, sectionName);
        }

        /// <summary>
        /// 子要素の読み込み
        /// </summary>
        /// <param name="document">INIドキュメント</param>
        /// <param name="sectionName">設定の読み込み元のセクション名</param>
        private void LoadChilds(IniDocument document, string sectionName)
        {
            // A missing ItemCount gives 0, so no children are read. A negative count also skips
            // the loop.
            int itemCount = document.GetValueAsInt(sectionName, "ItemCount", 0);
            // Existing children are discarded first, so loading twice does not duplicate them.
            this.items.Clear();

            for (int i = 0; i < itemCount; ++i)
            {
                string childSection = sectionName + ".Item" + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
                // A missing TypeId yields the empty Guid's text, which parses and is then skipped
                // by the Empty check below.
                string childIdString = document.GetValueAsString(childSection, "TypeId", Guid.Empty.ToString());
                // Any failure is swallowed and that child is dropped: an unparseable id, or an
                // exception from Create or from the child's Load. Later children therefore move
                // down; e.g. if Item1 of three is bad, the list ends with two items, and the next
                // Save numbers them Item0 and Item1.
                try
                {
                    Guid childTypeId = new Guid(childIdString);
                    if (childTypeId != Guid.Empty)
                    {
                        // A null result means the id is not known to FileNamingScheme.Create, and
                        // the child is skipped.
                        INamingSchemeItem childItem = FileNamingScheme.Create(childTypeId);
                        if (childItem != null)
                        {
                            // Children receive an empty fileName instead of the caller's fileName.
                            childItem.Load(document, childSection, string.Empty);
                            this.items.Add(childItem);
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 複製
        /// </summary>
        /// <returns>複製されたオブジェクト</returns>
        public object Clone()
        {
            // The constructor copies the prefix and the folder flag. Hidden is not set here, so
            // the clone starts with Hidden false.
            FixedStringCharacterNamingItem result = new FixedStringCharacterNamingItem(this.fixedString, isDirectory);
            for (int i = 0; i < this.items.Count; ++i)
            {
                // Each child is copied through its own Clone, so the clone shares no child
                // instances with this item. The cast requires each child's Clone to return an
                // INamingSchemeItem.
                result.Add((INamingSchemeItem)this.items[i].Clone());
            }
            result.fixedString = this.fixedString;
            return result;
        }

        /// <summary>
        /// このブロックを識別するためのID
        /// </summary>
        private static readonly Guid typeId = new Guid("A26BBB1B-88DD-431E-8C74-9E09E2734390");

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
