using System;
using System.Linq;

namespace DocumentCapture
{
    /// <summary>
    /// The OCR filter setting.
    /// オーシーアールフィルタの設定
    /// </summary>
    public class OcrFilterSetting : IImageFilterSetting, ICloneable
    {
        /// <summary>
        /// Fixed identifier written to the INI section by Save as TypeId, so changing it stops
        /// saved sections from being recognised as this filter type.
        /// </summary>
        static private readonly Guid typeId = new Guid("1372EBA2-8927-4F88-88E6-77AF2395E300");

        private Mivolix.Imaging.Filter.IImageFilter filter = null;

        /// <summary>
        /// Gets or sets the ocr setting.
        /// OCRの設定を取得または設定
        /// </summary>
        public OcrSetting OcrSettings { get; set; }

        /// <summary>
        /// Instantiates a new instance.
        /// インスタンス化
        /// </summary>
        public OcrFilterSetting()
        {
            this.OcrSettings = new OcrSetting();
        }

        /// <summary>
        /// Sets the index key.
        /// インデックスキーを設定
        /// </summary>
        /// <param name="indexKey">The index key. インデックスキー</param>
        public void SetIndexKey(Guid indexKey)
        {
            this.IndexKey = indexKey;
        }

        /// <summary>
        /// Gets the index key.
        /// インデックスキーを取得
        /// </summary>
        public Guid IndexKey { get; private set; }

        /// <summary>
        /// Creates the unique index key.
        /// ユニークインデックスキーを作成
        /// </summary>
        public void CreateUniqueIndexKey()
        {
            this.IndexKey = Guid.NewGuid();
        }

        /// <summary>
        /// Instantiates a new instance.
        /// フィルタを作成
        /// </summary>
        /// <returns>a filter. フィルタ</returns>
        public virtual Mivolix.Imaging.Filter.IImageFilter CreateFilter()
        {
            // A new filter instance is created on every call and replaces the one kept in the
            // field; the properties below are pushed onto it each time.
            this.filter = (Mivolix.Imaging.Filter.IImageFilter)ProjectUtility.CreateInstance("OCRFilter.dll", "Mivolix.Imaging.Filter.OCRFilter");

            // Engine mode and language are applied first and only in multi-language mode; any
            // other mode leaves the filter's engine at its own default.
            SetOcrEngineMode(this.filter, this.OcrSettings);
            this.filter.SetFilterProperty("DetectAllArea_Enabled", OcrSettings.DetectAllArea);
            this.filter.SetFilterProperty("TargetArea", OcrSettings.TargetArea);

            // OCR-A maps to OcrMode 0; every other font type maps to 1.
            if (OcrSettings.FontType == OcrFontType.OCRA)
            {
                this.filter.SetFilterProperty("OcrMode", 0);
            }
            else
            {
                this.filter.SetFilterProperty("OcrMode", 1);
            }

            // True only when the flags are exactly the four character classes together; a value
            // carrying any extra bit, or missing one, gives false even if the individual flags
            // below are all set.
            this.filter.SetFilterProperty("AllCharacterType_Enabled", OcrSettings.TargetCharacter == (OcrTargetCharacter.SmallAlphabet | OcrTargetCharacter.CapitalAlphabet | OcrTargetCharacter.Numeric | OcrTargetCharacter.Symbol));
            this.filter.SetFilterProperty("NumericCharacter_Enabled", OcrSettings.TargetCharacter.HasFlag(OcrTargetCharacter.Numeric));
            this.filter.SetFilterProperty("SmallAlphabetType_Enabled", OcrSettings.TargetCharacter.HasFlag(OcrTargetCharacter.SmallAlphabet));
            this.filter.SetFilterProperty("CapitalAlphabetCharacter_Enabled", OcrSettings.TargetCharacter.HasFlag(OcrTargetCharacter.CapitalAlphabet));
            this.filter.SetFilterProperty("SymbolCharacter_Enabled", OcrSettings.TargetCharacter.HasFlag(OcrTargetCharacter.Symbol));
            this.filter.SetFilterProperty("MaxTextLength", OcrSettings.MaxTextLength);

            return this.filter;
        }

        /// <summary>
        /// ocrエンジンモードを設定する
        /// </summary>
        /// <param name="filter">OCRのフィルタ</param>
        /// <param name="ocrSettings">OCR設定</param>
        public static void SetOcrEngineMode(Mivolix.Imaging.Filter.IImageFilter filter, OcrSetting ocrSettings)
        {
            try
            {
                // Exceptions from the engine configuration or from setting these properties are
                // swallowed, so a failure here leaves CreateFilter to go on with whatever engine
                // the filter had.
                if (ocrSettings.OcrMode == OcrMode.MultiLang)
                {
                    if (DocumentCaptureCore.OcrEngineConfiguration.Instance.IsNuanceOcrEnabled)
                    {
                        filter.SetFilterProperty("EngineMode", "NuanceMultiLanguageOcr");
                    }
                    else
                    {
                        filter.SetFilterProperty("EngineMode", "MultiLanguageOcr");
                    }
                    // The language enum is passed as its underlying integer value.
                    filter.SetFilterProperty("Language", (int)ocrSettings.Language);
                }
            }
            catch { }
        }

        /// <summary>
        /// Gets the type id.
        /// タイプIDを取得
        /// </summary>
        public Guid TypeId
        {
            get
            {
                return typeId;
            }
        }

        /// <summary>
        /// Saves the specified file name.
        /// 指定したファイル名で保存
        /// </summary>
        /// <param name="fileName">Name of the file. ファイル名</param>
        /// <param name="sectionName">Name of the section. セクション名</param>
        public void Save(string fileName, string sectionName)
        {
            IniDocument iniDocument = new IniDocument();
            iniDocument.Load(fileName);

            iniDocument.SetValueAsString(sectionName, nameof(TypeId), this.TypeId.ToString());

            iniDocument.Save(fileName);

            this.OcrSettings.Save(fileName, sectionName);
        }

        /// <summary>
        /// Loads the specified file name.
        /// 指定したファイル名で読込
        /// </summary>
        /// <param name="fileName">Name of the file. ファイル名</param>
        /// <param name="sectionName">Name of the section. セクション名</param>
        public void Load(string fileName, string sectionName)
        {
            IniDocument iniDocument = new IniDocument();
            iniDocument.Load(fileName);

            // Replaces the settings object; the document loaded above is not read here.
            this.OcrSettings = new OcrSetting(fileName, sectionName);
        }

        /// <summary>
        /// Gets the Index.
        /// Indexの取り出し
        /// </summary>
        /// <returns>a Index. Index</returns>
        public int GetIndex()
        {
            // Throws InvalidOperationException when OcrSettings is null, since the
            // null-conditional yields a null int? before .Value.
            return (this.OcrSettings?.Index).Value;
        }

        /// <summary>
        /// Get a copy of the current instance.
        /// 現在のインスタンスのコピーを取得
        /// </summary>
        /// <returns>Copy of the current instance. 現在のインスタンスのコピー</returns>
        public object Clone()
        {
            OcrFilterSetting clone = new OcrFilterSetting();
            // Only the settings are copied; the clone's IndexKey keeps its default and its filter
            // field stays null until CreateFilter runs.
            clone.OcrSettings = new OcrSetting(this.OcrSettings);
            return clone;
        }

        /// <summary>
        /// Gets the type id of the filter.
        /// フィルタのタイプIDを取得
        /// </summary>
        /// <returns>the type id of the filter. フィルタのタイプID</returns>
        public static Guid GetTypeId()
        {
            return typeId;
        }
    }
}
