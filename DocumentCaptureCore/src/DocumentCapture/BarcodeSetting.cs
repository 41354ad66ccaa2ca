/*
 * Holds the settings for a barcode search (which barcode types, whether to search the whole image
 * or a region, a maximum text length, an index) and an optional page image. It reads and writes
 * them as keys in one INI section through IniDocument. The constructors that take a file go
 * through LoadWithKey to Load(document, section, file), which also records the INI path that
 * ImagePath is built from. Saving runs Save(fileName) to Save(fileName, rootKey) to Save(document,
 * section, fileName): the section's keys are set, the page image is written as a JPEG into a
 * folder named after the INI file, and then the whole document is written back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace DocumentCapture
{
    /// <summary>
    /// バーコード検索のための設定を持つクラスです。
    /// </summary>
    public class BarcodeSetting : IFileNameSetting, ICloneable
    {
        /// <summary>
        /// INI ファイルの項目名です。
        /// </summary>
        private const string KeyName = "BarcodeSetting";

        #region ESDL_SYMBOLOGY シンボロジ


        // ESDL_SYMBOLOGY

        /// <summary>
        /// CODABAR バーコードシンボルです。
        /// </summary>
        public const int ESDL_SYMBOLOGY_CODABAR = 0x00000001; //1

        /// <summary>
        /// CODE128 バーコードシンボルです。
        /// </summary>
        public const int ESDL_SYMBOLOGY_CODE128 = 0x00000002;//2

        /// <summary>
        /// CODE39 バーコードシンボルです。
        /// </summary>
        public const int ESDL_SYMBOLOGY_CODE39 = 0x00000004;//4

        /// <summary>
        /// UPC バーコードシンボルです。
        /// </summary>
        public const int ESDL_SYMBOLOGY_UPC = 0x00000008;//8

        /// <summary>
        /// UPCA バーコードシンボルです。
        /// </summary>
        public const int ESDL_SYMBOLOGY_UPCA = 0x00010008; //65544

        /// <summary>
        /// UPCE バーコードシンボルです。
        /// </summary>
        public const int ESDL_SYMBOLOGY_UPCE = 0x00020008; //131080

        /// <summary>
        /// EAN8 バーコードシンボルです。
        /// </summary>
        public const int ESDL_SYMBOLOGY_EAN8 = 0x00040008;//262152

        /// <summary>
        /// EAN13 バーコードシンボルです。
        /// </summary>
        public const int ESDL_SYMBOLOGY_EAN13 = 0x00080008;//524296

        /// <summary>
        /// ITF バーコードシンボルです。
        /// </summary>
        public const int ESDL_SYMBOLOGY_ITF = 0x00000010;

        /// <summary>
        /// CODE93 バーコードシンボルです。
        /// </summary>
        public const int ESDL_SYMBOLOGY_CODE93 = 0x00000020;

        /// <summary>
        /// RSS バーコードシンボルです。
        /// </summary>
        public const int ESDL_SYMBOLOGY_RSS = 0x00000040;

        /// <summary>
        /// COMPOSITE バーコードシンボルです。
        /// </summary>
        public const int ESDL_SYMBOLOGY_COMPOSITE = 0x00000080;

        /// <summary>
        /// QR バーコードシンボルです。
        /// </summary>
        public const int ESDL_SYMBOLOGY_QR = 0x00000100;

        /// <summary>
        /// PDF417 バーコードシンボルです。
        /// </summary>
        public const int ESDL_SYMBOLOGY_PDF417 = 0x00000200;

        /// <summary>
        /// MICROPDF バーコードシンボルです。
        /// </summary>
        public const int ESDL_SYMBOLOGY_MICROPDF = 0x00000400;

        /// <summary>
        /// MAXICODE バーコードシンボルです。
        /// </summary>
        public const int ESDL_SYMBOLOGY_MAXICODE = 0x00000800;

        /// <summary>
        /// DATA_MATRIX バーコードシンボルです。
        /// </summary>
        public const int ESDL_SYMBOLOGY_DATA_MATRIX = 0x00001000;
        #endregion

        /// <summary>
        /// INI ファイルのパスを保持します。
        /// </summary>
        private string dataPath = String.Empty;

        /// <summary>
        /// 初期化処理を行うコンストラクタです。
        /// </summary>
        public BarcodeSetting()
        {
            // The default constructor searches the whole image, but TargetArea is still given a
            // value, so the instance carries a region either way.
            DetectAllArea = true;
            TargetArea = new DcRectangleF(0.5f, 0.5f, 1.0f, 0.5f);
            // The default set combines eight BarcodeType flags with OR. Instances loaded from an
            // INI do not get this set: Load takes TargetType from the file, with 0 (no flags) when
            // the key is missing.
            TargetType = BarcodeType.CODABAR |
                         BarcodeType.CODE128 | BarcodeType.CODE39 | BarcodeType.UPC |
                         BarcodeType.ITF | BarcodeType.QR | BarcodeType.PDF417 | BarcodeType.DataMatrix;
            // The same DefaultManager value is Load's fallback when the MaxTextLength key is
            // missing.
            MaxTextLength = DocumentCaptureCore.DefaultManager.BarcodeMaxLength;
            ImageData = null;
            PageIndex = 0;
        }

        /// <summary>
        /// Saved and restored under the MaxTextLength key. Every constructor first sets it from
        /// DocumentCaptureCore.DefaultManager.BarcodeMaxLength.
        /// </summary>
        public int MaxTextLength { get; set; }

        /// <summary>
        /// バーコードの種類のフラグを取得/設定します。
        /// </summary>
        public BarcodeType TargetType { get; set; }

        /// <summary>
        /// 確認ダイアログを表示するか否かを取得/設定します。
        /// </summary>
        public bool ShowConfirmationDialog { get; set; }

        /// <summary>
        /// バーコード検索を行う画像上の範囲を画像サイズの割合で取得/設定します。
        /// </summary>
        public DcRectangleF TargetArea { get; set; }

        /// <summary>
        /// 画像全体から検索するかどうかの有無を取得/設定します。
        /// </summary>
        public bool DetectAllArea { get; set; }

        /// <summary>
        /// ファイル名データを取得/設定します。
        /// </summary>
        public string ImageFile { get; set; }

        /// <summary>
        /// 画像データを取得/設定します。
        /// </summary>
        public IImageDatabase ImageData { get; set; }

        /// <summary>
        /// ページインデックスを取得/設定します。
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// インデックスを取得/設定します。
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// イメージファイルパスを取得します。
        /// </summary>
        public string ImagePath
        {
            get
            {
                // dataPath is set only by Load and copied by Clone, so an instance that was never
                // loaded returns an empty path.
                if (String.IsNullOrEmpty(dataPath))
                {
                    return String.Empty;
                }

                // Everything after the last dot is dropped and a backslash is added, so
                // "C:\jobs\job1.ini" gives "C:\jobs\job1\". GetJobFolder uses the same rule to
                // decide where the JPEG is written.
                string fileName = dataPath;
                int index = fileName.LastIndexOf(".");
                return fileName.Substring(0, index) + "\\";
            }
        }

        /// <summary>
        /// 初期化処理を行うコンストラクタです。
        /// </summary>
        /// <param name="fileName">INI ファイルです。</param>
        public BarcodeSetting(string fileName)
        {
            MaxTextLength = DocumentCaptureCore.DefaultManager.BarcodeMaxLength;
            // Reads the fixed section "BarcodeSetting", with no root key in front.
            LoadWithKey(fileName, KeyName);
        }

        /// <summary>
        /// 指定された INI ファイル名と項目名を使用して、バーコード検索設定項目をロードします。
        /// </summary>
        /// <param name="fileName">INI ファイル名です。</param>
        /// <param name="keyName">項目名です。</param>
        private void LoadWithKey(string fileName, string keyName)
        {
            // A new document is filled from the file. Load then reads only the named section, and
            // fileName is passed on so it becomes dataPath.
            IniDocument document = new IniDocument();
            document.Load(fileName);
            Load(document, keyName, fileName);
        }

        /// <summary>
        /// 指定された IniDocument と項目名を使用して、バーコード検索設定項目をロードします。
        /// </summary>
        /// <param name="document">IniDocument です。</param>
        /// <param name="sectionName">項目名です。</param>
        /// <param name="fileName">INI ファイルパスです。</param>
        public void Load(IniDocument document, string sectionName, string fileName)
        {
            // Any nonzero value means true. A missing key gives 1, so whole-image search is on by
            // default.
            DetectAllArea = document.GetValueAsInt(sectionName, "DetectAllArea", 1) != 0;
            // The stored integer is cast back to the flag set, which round-trips the (int) cast in
            // Save.
            TargetType = (BarcodeType)document.GetValueAsInt(sectionName, "TargetType", 0);
            ShowConfirmationDialog = document.GetValueAsInt(sectionName, "ShowConfirmationDialog", 0) != 0;

            TargetArea = DcRectangleF.Empty;
            // Each coordinate is read as a double and narrowed to float. Missing keys give 0, so a
            // section with no area keys yields a zero-size rectangle, not the constructor's
            // default.
            float x = (float)document.GetValueAsDouble(sectionName, "TargetArea.X", 0);
            float y = (float)document.GetValueAsDouble(sectionName, "TargetArea.Y", 0);
            float w = (float)document.GetValueAsDouble(sectionName, "TargetArea.Width", 0);
            float h = (float)document.GetValueAsDouble(sectionName, "TargetArea.Height", 0);
            TargetArea = new DcRectangleF(x, y, w, h);

            MaxTextLength = document.GetValueAsInt(sectionName, "MaxTextLength",
                                                    DocumentCaptureCore.DefaultManager.BarcodeMaxLength);
            // Index defaults to 0 when the key is missing.
            Index = document.GetValueAsInt(sectionName, "Index", 0);

            // ImageFile holds the name written by Save (section name plus ".jpg"). ImageData and
            // PageIndex are not read from the INI.
            dataPath = fileName;
            ImageFile = document.GetValueAsString(sectionName, "ImageFile", String.Empty);
        }

        /// <summary>
        /// INI ファイル名と INI ファイル内の項目名を指定して、インスタンスを初期化します。
        /// </summary>
        /// <param name="fileName">INI ファイル名です。</param>
        /// <param name="sectionName">項目名です。</param>
        public BarcodeSetting(string fileName, string sectionName)
        {
            MaxTextLength = DocumentCaptureCore.DefaultManager.BarcodeMaxLength;
            Load(fileName, sectionName);
        }

        /// <summary>
        /// INI ファイル名と INI ファイル内の項目名を指定して、インスタンスにロードします。
        /// </summary>
        /// <param name="fileName">INI ファイル名です。</param>
        /// <param name="rootKey">ルート項目名です。</param>
        public void Load(string fileName, string rootKey)
        {
            // With rootKey "Job", the section becomes "Job.BarcodeSetting". With a null or empty
            // root key, it is just "BarcodeSetting". Save(string, string) builds the same name, so
            // a load and a save with the same arguments use the same section.
            LoadWithKey(fileName, string.IsNullOrEmpty(rootKey) ? KeyName : rootKey + "." + KeyName);
        }

        /// <summary>
        /// 指定されたINIファイル名を使用して設定内容をINIファイルに保存します。
        /// </summary>
        /// <param name="fileName">INI ファイル名です。</param>
        public void Save(string fileName)
        {
            // An empty root key writes the plain "BarcodeSetting" section, the one the
            // single-argument constructor reads.
            Save(fileName, string.Empty);
        }

        /// <summary>
        /// 指定された IniDocument と項目名を使用して、インメモリ上にバーコード検索設定項目を保持します。
        /// </summary>
        /// <param name="document">IniDocument です。</param>
        /// <param name="sectionName">項目名です。</param>
        /// <param name="fileName">ファイル名です。</param>
        public void Save(IniDocument document, string sectionName, string fileName)
        {
            // Booleans are stored as 1 or 0 so that Load's nonzero test restores them.
            document.SetValueAsInt(sectionName, "DetectAllArea", (DetectAllArea ? 1 : 0));
            document.SetValueAsInt(sectionName, "TargetType", (int)TargetType);
            document.SetValueAsInt(sectionName, "ShowConfirmationDialog", (ShowConfirmationDialog ? 1 : 0));
            // The float coordinates are stored as doubles and narrowed back to float on load.
            document.SetValueAsDouble(sectionName, "TargetArea.X", TargetArea.X);
            document.SetValueAsDouble(sectionName, "TargetArea.Y", TargetArea.Y);
            document.SetValueAsDouble(sectionName, "TargetArea.Width", TargetArea.Width);
            document.SetValueAsDouble(sectionName, "TargetArea.Height", TargetArea.Height);
            document.SetValueAsInt(sectionName, "MaxTextLength", MaxTextLength);
            document.SetValueAsInt(sectionName, "Index", Index);

            // The image name comes from the section name, so "Job.BarcodeSetting" gives
            // "Job.BarcodeSetting.jpg".
            string image = sectionName + ".jpg";
            // The ImageFile key is written only when there is a file name or image data; otherwise
            // any value already in the document stays. SaveImageData is called either way, but it
            // writes a file only when ImageData is set.
            if (!String.IsNullOrEmpty(ImageFile) || (ImageData != null))
            {
                document.SetValueAsString(sectionName, "ImageFile", image);
            }

            //画像ファイルの保存処理
            SaveImageData(image, fileName);
        }

        /// <summary>
        /// 指定されたINIファイル名とINIファイル内のルートの項目名を使用して設定内容をINIファイルに保存します。
        /// </summary>
        /// <param name="fileName">INI ファイル名です。</param>
        /// <param name="rootKey">ルート項目名です。</param>
        public void Save(string fileName, string rootKey)
        {
            // The existing file is loaded first, so other sections and keys survive. Only this
            // section's keys are set before the whole document is written back.
            IniDocument document = new IniDocument();
            document.Load(fileName);
            string key = KeyName;
            if (!String.IsNullOrEmpty(rootKey))
            {
                key = rootKey + "." + key;
            }

            Save(document, key, fileName);
            // By this point Save(document, ...) has already tried to write the JPEG, so the image
            // is written before the INI file.
            document.Save(fileName);
        }

        /// <summary>
        /// 画像データを保存します。
        /// </summary>
        /// <param name="image">ファイル名です。</param>
        /// <param name="fileName">ファイル名です。</param>
        private void SaveImageData(string image, string fileName)
        {
            // Without an INI path there is no job folder, so no image is written.
            if (String.IsNullOrEmpty(fileName))
            {
                return;
            }
            // Any exception while getting, encoding or writing the image is caught and ignored.
            // Save therefore still writes the INI document.
            try
            {
                // Only ImageData produces a file. An ImageFile name alone writes nothing here.
                if (ImageData != null)
                {
                    // PageIndex chooses which page of the image data is saved.
                    IBitmapImage bitmap = ImageData.GetImage(PageIndex);
                    if (bitmap != null)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // The target size is the bitmap's own pixel size, rounded, so the
                            // saved image keeps the source dimensions.
                            float w = bitmap.PixelWidth;
                            float h = bitmap.PixelHeight;
                            bitmap = bitmap.ResizeImage((int)Math.Round(w), (int)Math.Round(h), DcBitmapScalingMode.Fant);
                            // The image is encoded as JPEG into memory, with an empty options
                            // dictionary, before anything touches the disk.
                            DcBitmapEncoder.Save(bitmap, ms, ImageFileType.JPEG, new Dictionary<string, string>());

                            byte[] bytes = ms.ToArray();
                            if (bytes != null)
                            {
                                // With "C:\jobs\job1.ini", the file becomes
                                // "C:\jobs\job1\Job.BarcodeSetting.jpg". FileMode.Create replaces
                                // an existing file. If the folder does not exist, the exception
                                // goes to the empty catch.
                                using (FileStream stream = new FileStream(Path.Combine(GetJobFolder(fileName), image), FileMode.Create))
                                {
                                    stream.Write(bytes, 0, bytes.Length);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// パスからジョブフォルダのパスを取得します。
        /// </summary>
        /// <param name="fileName">ジョブファイルパスです。</param>
        /// <returns>ジョブフォルダのパスです。</returns>
        private string GetJobFolder(string fileName)
        {
            // Drops the extension and adds a backslash, as ImagePath does, so "D:\a\b.ini" gives
            // "D:\a\b\".
            int index = fileName.LastIndexOf(".");
            return fileName.Substring(0, index) + "\\";
        }

        /// <summary>
        /// このインスタンスに関連付けられているリソースをクリアします。
        /// </summary>
        public void Clear()
        {
            // ImageData is disposed only if it implements IDisposable, and the property still
            // refers to it afterwards. Clone shares the same ImageData object, so clearing one
            // instance disposes the image of its clones too.
            if (ImageData != null)
            {
                (ImageData as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        /// 複製処理を実行します。
        /// </summary>
        /// <returns>複製結果です。</returns>
        public object Clone()
        {
            // The default constructor runs first, and then every setting is overwritten. ImageData
            // is an interface-typed reference, so the clone points to the same image object.
            // Copying dataPath gives the clone the same ImagePath.
            return new BarcodeSetting
            {
                TargetType = this.TargetType,
                ShowConfirmationDialog = this.ShowConfirmationDialog,
                TargetArea = this.TargetArea,
                DetectAllArea = this.DetectAllArea,
                MaxTextLength = this.MaxTextLength,
                ImageFile = this.ImageFile,
                ImageData = this.ImageData,
                PageIndex = this.PageIndex,
                Index = this.Index,
                dataPath = dataPath
            };
        }
    }
}
