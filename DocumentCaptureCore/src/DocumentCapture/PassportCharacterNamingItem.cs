/*
 * Supplies a name segment for a passport-reading result. It pairs a text that starts as
 * "[PASSPORT]" with a PassportSetting, which is stored under a ".PASSPORT" subsection and handed
 * as a clone to a PassportFilterSetting by CreateFilterSetting. The text arrives through
 * SetProperty or SetText, and a null or empty text resets it to "[PASSPORT]". Only the folder flag
 * and the settings are stored, so a loaded item keeps whatever text it already had. Clear disposes
 * the settings' ImageData when that object is disposable.
 */
using System;

namespace DocumentCapture
{
    /// <summary>
    /// PassportBlock結果を文字列として導く名前ブロック
    /// </summary>
    public class PassportCharacterNamingItem : INamingSchemeItem, ICloneable, IImageFilterSettingFactory
    {
        /// <summary>
        /// フォルダかどうか
        /// </summary>
        private bool isDirectory;

        /// <summary>
        /// パスポート設定
        /// </summary>
        public PassportSetting PassportSettings { get; set; }

        /// <summary>
        /// 文字列
        /// </summary>
        private string passportCharacter = "[PASSPORT]";

        /// <summary>
        /// ファイル用コンストラクタ
        /// </summary>
        public PassportCharacterNamingItem()
        {
            // The settings exist from construction, so Save, Load, Clone and CreateFilterSetting
            // use them without a null check.
            this.PassportSettings = new PassportSetting();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="isDirectory">フォルダ形式のブロックかどうか</param>
        public PassportCharacterNamingItem(bool isDirectory)
        {
            this.isDirectory = isDirectory;
            this.PassportSettings = new PassportSetting();
        }

        /// <summary>
        /// 文字列表現
        /// </summary>
        /// <returns>文字列表現</returns>
        public override string ToString()
        {
            // Unlike the form segment, there is no length limit and no lazy default, because the
            // field already starts as the placeholder.
            return passportCharacter;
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
            get { return PassportCharacterNamingItem.typeId; }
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
            // The caller's fileName is passed on to the settings; e.g. section "Scheme.Item0"
            // writes the settings under "Scheme.Item0.PASSPORT".
            PassportSettings.Save(document, $"{sectionName}.PASSPORT", fileName);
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
            // Must use the same ".PASSPORT" suffix as Save, or the settings read back as whatever
            // PassportSetting.Load does with an absent section.
            PassportSettings.Load(document, $"{sectionName}.PASSPORT", fileName);
        }

        /// <summary>
        /// プロパティを設定する
        /// </summary>
        /// <param name="key">設定するプロパティ名</param>
        /// <param name="value">設定する値</param>
        public void SetProperty(string key, Object value)
        {
            // The key is ignored. A non-string value fails the cast and is swallowed, which keeps
            // the current text. Null passes the cast and restores "[PASSPORT]".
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
            // The text field is copied directly and the settings are cloned, so the copy renders
            // the same text but owns separate settings.
            return new PassportCharacterNamingItem { isDirectory = IsDirectory, PassportSettings = (PassportSetting)PassportSettings.Clone(), passportCharacter = passportCharacter };
        }

        /// <summary>
        /// クリア処理
        /// </summary>
        public void Clear()
        {
            (this.PassportSettings.ImageData as IDisposable)?.Dispose();
        }

        /// <summary>
        /// テキストを設定
        /// </summary>
        /// <param name="text">テキスト</param>
        public void SetText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                // Null and empty both restore the default, so ToString never returns an empty
                // string.
                this.passportCharacter = "[PASSPORT]";
                return;
            }

            this.passportCharacter = text;
        }

        /// <summary>
        /// このブロックを識別するためのID
        /// </summary>
        private static readonly Guid typeId = new Guid("a43db0e6-c094-46fc-8f77-79a8428f91c0");

        /// <summary>
        /// このブロックを識別するためのID取得
        /// </summary>
        /// <returns>ID</returns>
        public static Guid GetTypeId()
        {
            return typeId;
        }

        /// <summary>
        /// Virtual, so a derived class can return a different filter. The filter receives its own
        /// settings clone, so later edits here do not change it.
        /// </summary>
        public virtual IImageFilterSetting CreateFilterSetting()
        {
            var result = new PassportFilterSetting { PassportSettings = (PassportSetting)PassportSettings.Clone() };
            return result;
        }
    }
}
