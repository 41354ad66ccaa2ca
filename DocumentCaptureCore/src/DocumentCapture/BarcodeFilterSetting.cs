using System;

namespace DocumentCapture
{
    /// <summary>
    /// The barcode filter setting.
    /// バーコードフィルタの設定
    /// </summary>
    public class BarcodeFilterSetting : IImageFilterSetting, ICloneable
    {
        /// <summary>
        /// Fixed identifier written to the INI section by Save as TypeId.
        /// </summary>
        static private readonly Guid typeId = new Guid("72EFCE4A-8820-40E8-9D41-107E12E292CA");

        private Mivolix.Imaging.Filter.IImageFilter filter = null;

        /// <summary>
        /// Gets or sets the barcode setting.
        /// バーコードの設定を取得または設定
        /// </summary>
        public BarcodeSetting BarcodeSettings { get; set; }

        /// <summary>
        /// Instantiates a new instance.
        /// インスタンス化
        /// </summary>
        public BarcodeFilterSetting()
        {
            this.BarcodeSettings = new BarcodeSetting();
        }

        /// <summary>
        /// Sets the index key.
        /// インデックスキーを設定
        /// </summary>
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
        /// フィルタを作成
        /// </summary>
        public virtual Mivolix.Imaging.Filter.IImageFilter CreateFilter()
        {
            this.filter = (Mivolix.Imaging.Filter.IImageFilter)ProjectUtility.CreateInstance("OBRFilter.dll", "Mivolix.Imaging.Filter.OBRFilter");

            this.filter.SetFilterProperty("DetectAllArea_Enabled", BarcodeSettings.DetectAllArea);
            this.filter.SetFilterProperty("TargetArea", BarcodeSettings.TargetArea);

            BarcodeType type = BarcodeSettings.TargetType;
            this.filter.SetFilterProperty("AllType_Enabled",
                (BarcodeType.CODABAR | BarcodeType.CODE128 | BarcodeType.CODE39 | BarcodeType.UPC |
                 BarcodeType.ITF | BarcodeType.QR | BarcodeType.PDF417) == type);
            this.filter.SetFilterProperty("CODABAR_Enabled", (type & BarcodeType.CODABAR) != 0);
            this.filter.SetFilterProperty("CODE128_Enabled", (type & BarcodeType.CODE128) != 0);
            this.filter.SetFilterProperty("CODE39_Enabled", (type & BarcodeType.CODE39) != 0);
            this.filter.SetFilterProperty("ITF_Enabled", (type & BarcodeType.ITF) != 0);
            this.filter.SetFilterProperty("PDF417_Enabled", (type & BarcodeType.PDF417) != 0);
            this.filter.SetFilterProperty("QR_Enabled", (type & BarcodeType.QR) != 0);
            this.filter.SetFilterProperty("UPC_Enabled", (type & BarcodeType.UPC) != 0);
            this.filter.SetFilterProperty("DataMatrix_Enabled", (type & BarcodeType.DataMatrix) != 0);
            this.filter.SetFilterProperty("MaxTextLength", BarcodeSettings.MaxTextLength);

            return this.filter;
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
        /// 指定したファイル名で保存
        /// </summary>
        public void Save(string fileName, string sectionName)
        {
            IniDocument iniDocument = new IniDocument();
            iniDocument.Load(fileName);

            iniDocument.SetValueAsString(sectionName, nameof(TypeId), this.TypeId.ToString());

            iniDocument.Save(fileName);

            this.BarcodeSettings.Save(fileName, sectionName);
        }

        /// <summary>
        /// 指定したファイル名で読込
        /// </summary>
        public void Load(string fileName, string sectionName)
        {
            this.BarcodeSettings = new BarcodeSetting(fileName, sectionName);
        }

        /// <summary>
        /// Indexの取り出し
        /// </summary>
        public int GetIndex()
        {
            return (this.BarcodeSettings?.Index).Value;
        }

        /// <summary>
        /// 現在のインスタンスのコピーを取得
        /// </summary>
        public object Clone()
        {
            BarcodeFilterSetting clone = new BarcodeFilterSetting();
            clone.BarcodeSettings = (BarcodeSetting)this.BarcodeSettings.Clone();
            return clone;
        }

        /// <summary>
        /// フィルタのタイプIDを取得
        /// </summary>
        public static Guid GetTypeId()
        {
            return typeId;
        }
    }
}
