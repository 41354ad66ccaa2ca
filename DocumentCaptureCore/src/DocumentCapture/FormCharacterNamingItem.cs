/*
 * Supplies a name segment for a form-recognition result, holding a FormSetting that is stored
 * under a ".Form" subsection and copied into a FormFilterSetting by CreateFilterSetting. The text
 * is set through SetProperty or SetText and is capped at 100 characters. When the text is empty,
 * it is replaced by a placeholder chosen from FormSettings.GenerateUnclassifiedForm. Save does not
 * write the text, so after Load an empty text becomes that placeholder the first time ToString
 * runs.
 */
using System;
using DocumentCaptureCore.Properties;

namespace DocumentCapture
{
    /// <summary>
    /// FormBlock結果を文字列として導く名前ブロック
    /// </summary>
    public class FormCharacterNamingItem : INamingSchemeItem, ICloneable, IImageFilterSettingFactory
    {
        /// <summary>
        /// フォルダかどうか
        /// </summary>
        private bool isDirectory;

        /// <summary>
        /// FormSettings
        /// </summary>
        public FormSetting FormSettings { get; set; }

        /// <summary>
        /// 文字列
        /// </summary>
        private string formCharacter = string.Empty;

        /// <summary>
        /// ファイル用コンストラクタ
        /// </summary>
        public FormCharacterNamingItem()
        {
            // Both constructors create the settings, so Save, Load, ToString and Clone use
            // FormSettings without a null check.
            FormSettings = new FormSetting();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="isDirectory">フォルダ形式のブロックかどうか</param>
        public FormCharacterNamingItem(bool isDirectory)
        {
            this.isDirectory = isDirectory;
            FormSettings = new FormSetting();
        }

        /// <summary>
        /// 文字列表現
        /// </summary>
        /// <returns>文字列表現</returns>
        public override string ToString()
        {
            // Fills the placeholder lazily, so calling ToString changes state. The placeholder
            // reflects GenerateUnclassifiedForm at the first call and is not recomputed if that
            // setting changes later.
            if (string.IsNullOrEmpty(this.formCharacter))
            {
                this.formCharacter = GetDefaultText(this.FormSettings);
            }
            return this.formCharacter;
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
            get { return FormCharacterNamingItem.typeId; }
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
            // The settings go into a child section; e.g. section "Scheme.Item2" stores them under
            // "Scheme.Item2.Form", and Load reads the same name.
            this.FormSettings.Save(document, $"{sectionName}.Form");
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
            // Load leaves the current text as it is; only the flag and the settings change.
            this.FormSettings.Load(document, $"{sectionName}.Form");
        }

        /// <summary>
        /// 複製
        /// </summary>
        /// <returns>複製されたオブジェクト</returns>
        public object Clone()
        {
            // The settings are cloned, so editing the copy's settings does not change this item.
            FormCharacterNamingItem result = new FormCharacterNamingItem {
                isDirectory = IsDirectory,
                FormSettings = (FormSetting)this.FormSettings.Clone()
            };
            // Going through SetText means an empty source text becomes the placeholder computed
            // from the cloned settings.
            result.SetText(this.formCharacter);
            return result;
        }

        /// <summary>
        /// プロパティを設定する
        /// </summary>
        /// <param name="key">設定するプロパティ名</param>
        /// <param name="value">設定する値</param>
        public void SetProperty(string key, Object value)
        {
            // The key is not examined. A non-string value makes the cast throw and is ignored,
            // which leaves the text unchanged. Null casts without error and resets the text to the
            // placeholder.
            try
            {
                this.SetText((string)value);
            }
            catch
            {
            }
        }

        /// <summary>
        /// テキストを設定
        /// </summary>
        /// <param name="text">テキスト</param>
        public void SetText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                this.formCharacter = GetDefaultText(this.FormSettings);
                return;
            }

            this.formCharacter = text;

            // Text longer than 100 characters is cut to its first 100; e.g. a 130-character result
            // keeps characters 0 to 99.
            if (text.Length > 100)
            {
                this.formCharacter = text.Substring(0, 100);
            }
        }

        private static string GetDefaultText(FormSetting formSettings)
        {
            // The unclassified placeholder wraps a localized resource string in brackets;
            // otherwise the placeholder is "[Form]".
            if (formSettings.GenerateUnclassifiedForm)
            {
                return "[" + Resources.String_Unsorted + "]";
            }

            return "[Form]";
        }

        /// <summary>
        /// このブロックを識別するためのID
        /// </summary>
        private static readonly Guid typeId = new Guid("FF7236FB-7773-4947-9877-AA3F6DF09397");

        /// <summary>
        /// このブロックを識別するためのID取得
        /// </summary>
        /// <returns>ID</returns>
        public static Guid GetTypeId()
        {
            return typeId;
        }

        /// <summary>
        /// IImageFilterSettingの生成
        /// </summary>
        /// <returns>IImageFilterSetting</returns>
        public IImageFilterSetting CreateFilterSetting()
        {
            // The filter gets its own clone of the settings, so later changes to this item do not
            // reach a filter that already exists.
            FormFilterSetting result = new FormFilterSetting {
                FormSettings = (FormSetting)this.FormSettings.Clone()
            };
            return result;
        }
    }
}
