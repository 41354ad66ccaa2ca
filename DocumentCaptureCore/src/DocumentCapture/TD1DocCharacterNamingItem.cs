/*
 * Supplies a name segment for a TD1Doc reading result. It keeps a text that starts as "[TD1DOC]"
 * and a TD1DocSetting, which is stored in a ".TD1DOC" subsection and cloned into a
 * TD1DocFilterSetting by CreateFilterSetting. SetProperty and SetText replace the text, and a null
 * or empty value restores "[TD1DOC]". Save and Load handle only the folder flag and the settings,
 * not the text. Clear disposes the settings' ImageData if it implements IDisposable.
 */
using System;

namespace DocumentCapture
{
    /// <summary>
    /// TD1DocBlock結果を文字列として導く名前ブロック
    /// </summary>
    public class TD1DocCharacterNamingItem : INamingSchemeItem, ICloneable, IImageFilterSettingFactory
    {
        /// <summary>
        /// フォルダかどうか
        /// </summary>
        private bool isDirectory;

        /// <summary>
        /// 運転免許証設定
        /// </summary>
        public TD1DocSetting TD1DocSettings { get; set; }

        /// <summary>
        /// 文字列
        /// </summary>
        private string td1DocCharacter = "[TD1DOC]";

        /// <summary>
        /// ファイル用コンストラクタ
        /// </summary>
        public TD1DocCharacterNamingItem()
        {
            // Each constructor creates the settings, so the methods below use TD1DocSettings
            // without a null check.
            this.TD1DocSettings = new TD1DocSetting();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="isDirectory">フォルダ形式のブロックかどうか</param>
        public TD1DocCharacterNamingItem(bool isDirectory)
        {
            this.isDirectory = isDirectory;
            this.TD1DocSettings = new TD1DocSetting();
        }

        /// <summary>
        /// 文字列表現
        /// </summary>
        /// <returns>文字列表現</returns>
        public override string ToString()
        {
            // Returns the field as it is, with no truncation; the field is never empty, because
            // SetText replaces empty input with the placeholder.
            return td1DocCharacter;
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
            get { return TD1DocCharacterNamingItem.typeId; }
        }

        /// <summary>
        /// メタデータを持たせる必要があるかどうか
        /// </summary>
        public bool IsImageMetadata
        {
            get { return true; }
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
            // The settings are written to a subsection named after this item's section; e.g.
            // "Scheme.Item3" writes them under "Scheme.Item3.TD1DOC", passing the caller's
            // fileName along.
            TD1DocSettings.Save(document, $"{sectionName}.TD1DOC", fileName);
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
            // Reads the same ".TD1DOC" subsection that Save wrote. The text is untouched here.
            TD1DocSettings.Load(document, $"{sectionName}.TD1DOC", fileName);
        }

        /// <summary>
        /// プロパティを設定する
        /// </summary>
        /// <param name="key">設定するプロパティ名</param>
        /// <param name="value">設定する値</param>
        public void SetProperty(string key, Object value)
        {
            // Whatever the key, a string value becomes the new text. A value of any other type
            // throws in the cast and is ignored. Null becomes "[TD1DOC]".
            try
            {
                this.SetText((string)value);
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
            // The clone copies the exact text and gets a separate settings object from
            // TD1DocSetting.Clone.
            return new TD1DocCharacterNamingItem { isDirectory = IsDirectory, TD1DocSettings = (TD1DocSetting)TD1DocSettings.Clone(), td1DocCharacter = td1DocCharacter };
        }

        /// <summary>
        /// クリア処理
        /// </summary>
        public void Clear()
        {
            (this.TD1DocSettings.ImageData as IDisposable)?.Dispose();
        }

        /// <summary>
        /// テキストを設定
        /// </summary>
        /// <param name="text">テキスト</param>
        public void SetText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                // Empty input falls back to the placeholder instead of leaving a blank segment in
                // the generated name.
                this.td1DocCharacter = "[TD1DOC]";
                return;
            }

            this.td1DocCharacter = text;
        }

        /// <summary>
        /// このブロックを識別するためのID
        /// </summary>
        private static readonly Guid typeId = new Guid("e3a04858-9b26-4ed0-9b2a-b95273432f88");

        /// <summary>
        /// このブロックを識別するためのID取得
        /// </summary>
        /// <returns>ID</returns>
        public static Guid GetTypeId()
        {
            return typeId;
        }

        /// <summary>
        /// Virtual, so a derived class may supply another filter. The settings are cloned, so the
        /// filter and this item can change independently.
        /// </summary>
        public virtual IImageFilterSetting CreateFilterSetting()
        {
            var result = new TD1DocFilterSetting { TD1DocSettings = (TD1DocSetting)TD1DocSettings.Clone() };
            return result;
        }
    }
}
