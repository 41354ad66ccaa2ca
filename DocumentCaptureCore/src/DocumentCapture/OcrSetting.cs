/*
 * OcrSetting holds OCR options (target area, character classes, font, language, OCR mode, maximum
 * text length) and an optional thumbnail image, and stores them in one section of an INI file. For
 * loading, the file-based constructors and Load(fileName, rootKey) go through LoadWithKey, which
 * reads the whole file into an IniDocument and hands it to Load(document, section, fileName); that
 * method assigns every persisted property and remembers the file path in dataPath. Saving runs the
 * other way: Save(fileName, rootKey) reads the file, writes this section's keys and the thumbnail
 * JPEG through Save(document, section, fileName), then writes the document back. The default
 * constructor instead picks Language and OcrMode from the current culture. Clone and the copy
 * constructor share the same ImageData object, and Clear disposes it.
 */
namespace DocumentCapture
{
    using Mivolix.DocumentCaptureCore.ImagingCore;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// Setting class of Ocr.
    /// </summary>
    public class OcrSetting : IFileNameSetting, ICloneable
    {
        /// <summary>
        /// Ocr Key name for Ini File.
        /// </summary>
        private const string KeyName = "OCRSetting";

        /// <summary>
        /// Initializes a new instance of the <see cref="OcrSetting" /> class.
        /// </summary>
        public OcrSetting()
        {
            this.DetectAllArea = false;
            // Default area, with its four values given in the same X, Y, Width, Height order that
            // Load passes to DcRectangleF and that Save writes as TargetArea.* keys.
            this.TargetArea = new DcRectangleF(0.5, 0.5, 1.0, 0.5);

            this.FontType = OcrFontType.OCRB;
            // The character classes are flags combined with bitwise OR; Save stores the combined
            // value as one int and Load casts it back.
            this.TargetCharacter = OcrTargetCharacter.SmallAlphabet | OcrTargetCharacter.CapitalAlphabet | OcrTargetCharacter.Numeric | OcrTargetCharacter.Symbol;

            // This is the same value Load falls back to when the MaxTextLength key is missing, so
            // a fresh instance and one loaded from an empty section agree on it.
            this.MaxTextLength = DocumentCaptureCore.DefaultManager.OcrMaxLength;

            // With no ImageData, SaveImageData writes no JPEG, and Save writes the ImageFile key
            // only if ImageFile is set.
            this.ImageData = null;
            this.PageIndex = 0;

            // SetDefaultLanguage sets both Language and OcrMode from the culture; nothing else in
            // this constructor assigns them.
            this.SetDefaultLanguage();
        }

        /// <summary>
        /// Gets or sets the Ocr language.
        /// </summary>
        public OcrLanguage Language { get; set; }

        /// <summary>
        /// Gets or sets the MaxTextLength
        /// </summary>
        public int MaxTextLength { get; set; }

        /// <summary>
        /// Gets or sets the OcrMode Setting
        /// </summary>
        public OcrMode OcrMode { get; set; }

        /// <summary>
        /// Gets or sets the target area to Ocr process.
        /// </summary>
        public DcRectangleF TargetArea { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the target area is whole.
        /// </summary>
        public bool DetectAllArea { get; set; }

        /// <summary>
        /// Gets or sets the target character type for Ocr process.
        /// </summary>
        public OcrTargetCharacter TargetCharacter { get; set; }

        /// <summary>
        /// Gets or sets the font type for Ocr process.
        /// </summary>
        public OcrFontType FontType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Ocr preview dialog is shown after Ocr process.
        /// </summary>
        public bool ShowConfirmationDialog { get; set; }

        /// <summary>
        /// Gets or sets the image file path of the thumbnails.
        /// </summary>
        public string ImageFile { get; set; }

        /// <summary>
        /// Gets or sets the image of the thumbnail.
        /// </summary>
        public IImageDatabase ImageData { get; set; }

        /// <summary>
        /// Gets or sets the page index of the thumbnail.
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// Gets or sets this setting index
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets the image file path of the thumbnails.
        /// </summary>
        public string ImagePath
        {
            get
            {
                // With no file loaded yet, dataPath is empty and there is no folder to derive.
                if (string.IsNullOrEmpty(this.dataPath))
                {
                    return string.Empty;
                }

                // The folder is the INI path cut at its last '.', plus a backslash. For example,
                // "C:\jobs\scan.ini" gives "C:\jobs\scan\". A path with no '.' makes LastIndexOf
                // return -1, and Substring then throws ArgumentOutOfRangeException.
                int pos = this.dataPath.LastIndexOf(".");
                return this.dataPath.Substring(0, pos) + "\\";
            }
        }

        /// <summary>
        /// Specify the full path for the ini file to create or read 
        /// </summary>
        private string dataPath = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="OcrSetting" /> class.
        /// Read for initialization from ini file.
        /// </summary>
        /// <param name="fileName">Ini file path.</param>
        public OcrSetting(string fileName)
        {
            // Load reassigns MaxTextLength, using this same value as its default, so this line
            // only matters if loading throws first.
            this.MaxTextLength = DocumentCaptureCore.DefaultManager.OcrMaxLength;
            // This overload reads the bare "OCRSetting" section with no root key prefix. ImageData
            // stays null and PageIndex 0, because Load does not touch them.
            this.LoadWithKey(fileName, KeyName);
        }

        /// <summary>
        /// Load from the ini file.
        /// </summary>
        /// <param name="fileName">Ini file name.</param>
        /// <param name="rootKey">Root key value.</param>
        public void Load(string fileName, string rootKey)
        {
            // The section becomes "<rootKey>.OCRSetting". Like Save, this method drops the prefix
            // when rootKey is empty, so an empty rootKey loads "OCRSetting".
            this.LoadWithKey(fileName, string.IsNullOrEmpty(rootKey) ? KeyName : rootKey + "." + KeyName);
        }

        /// <summary>
        /// Load setting from the inifile.
        /// </summary>
        /// <param name="fileName">IniFile path.</param>
        /// <param name="saveKey">Save key name.</param>
        private void LoadWithKey(string fileName, string saveKey)
        {
            // A fresh document is filled from the file on each call, so nothing from an earlier
            // load carries over.
            IniDocument document = new IniDocument();
            document.Load(fileName);

            // The file name is passed on so that Load can record it in dataPath for ImagePath.
            this.Load(document, saveKey, fileName);
        }

        /// <summary>
        /// Load setting from the inifile.
        /// </summary>
        /// <param name="document">IniDocument.</param>
        /// <param name="sectionName">Section name.</param>
        /// <param name="fileName">Ini file name.</param>
        public void Load(IniDocument document, string sectionName, string fileName)
        {
            // Any nonzero stored int counts as true, matching Save's 1/0. A missing key reads as
            // 0, so the flag is false.
            this.DetectAllArea = document.GetValueAsInt(sectionName, "DetectAllArea", 0) != 0;

            // A missing key casts 0 to the enum. This differs from the four combined flags the
            // default constructor sets.
            this.TargetCharacter = (OcrTargetCharacter)document.GetValueAsInt(sectionName, "TargetCharacter", 0);
            // A missing key gives (OcrFontType)0 rather than the OCRB the default constructor
            // chooses.
            this.FontType = (OcrFontType)document.GetValueAsInt(sectionName, "FontType", 0);
            this.ShowConfirmationDialog = document.GetValueAsInt(sectionName, "ShowConfirmationDialog", 0) != 0;

            // If one of the reads below throws, TargetArea is left as Empty instead of keeping its
            // previous value.
            this.TargetArea = DcRectangleF.Empty;
            // Doubles are narrowed to float here. Each missing coordinate reads as 0, so an absent
            // section yields a rectangle of 0, 0, 0, 0.
            float x = (float)document.GetValueAsDouble(sectionName, "TargetArea.X", 0);
            float y = (float)document.GetValueAsDouble(sectionName, "TargetArea.Y", 0);
            float width = (float)document.GetValueAsDouble(sectionName, "TargetArea.Width", 0);
            float height = (float)document.GetValueAsDouble(sectionName, "TargetArea.Height", 0);
            this.TargetArea = new DcRectangleF(x, y, width, height);

            this.MaxTextLength = document.GetValueAsInt(sectionName, "MaxTextLength", DocumentCaptureCore.DefaultManager.OcrMaxLength);
            // The fallbacks LNG_1BYTE_EN and OcrAb are the same pair SetDefaultLanguage uses for
            // unlisted cultures, but the culture is not consulted when loading.
            this.Language = (OcrLanguage)document.GetValueAsInt(sectionName, "Language", (int)OcrLanguage.LNG_1BYTE_EN);
            this.OcrMode = (OcrMode)document.GetValueAsInt(sectionName, "OcrMode", (int)OcrMode.OcrAb);
            this.Index = document.GetValueAsInt(sectionName, "Index", 0);

            // Kept so that ImagePath can later derive the thumbnail folder from the INI file that
            // was read.
            this.dataPath = fileName;
            // ImageFile holds the relative JPEG name that Save wrote, such as "OCRSetting.jpg".
            // The image itself is not read back into ImageData.
            this.ImageFile = document.GetValueAsString(sectionName, "ImageFile", string.Empty);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OcrSetting" /> class.
        /// Read for initialization from ini file.
        /// </summary>
        /// <param name="fileName">Ini file path.</param>
        /// <param name="rootKey">Root key value.</param>
        public OcrSetting(string fileName, string rootKey)
        {
            // These three assignments are overwritten by Load, which applies the same values as
            // defaults when the keys are missing.
            this.Language = OcrLanguage.LNG_1BYTE_EN;
            this.OcrMode = OcrMode.OcrAb;
            this.MaxTextLength = DocumentCaptureCore.DefaultManager.OcrMaxLength;
            // The section name is "<rootKey>.OCRSetting", or "OCRSetting" when rootKey is empty.
            this.Load(fileName, rootKey);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OcrSetting" /> class.
        /// </summary>
        /// <param name="ocrSetting">ocr setting class the your copy.</param>
        public OcrSetting(OcrSetting ocrSetting)
        {
            // Copies every property plus dataPath, so the copy's ImagePath points at the same
            // folder.
            this.MaxTextLength = ocrSetting.MaxTextLength;
            this.TargetArea = ocrSetting.TargetArea;
            this.TargetCharacter = ocrSetting.TargetCharacter;
            this.FontType = ocrSetting.FontType;
            this.ShowConfirmationDialog = ocrSetting.ShowConfirmationDialog;
            this.DetectAllArea = ocrSetting.DetectAllArea;
            this.Language = ocrSetting.Language;
            this.OcrMode = ocrSetting.OcrMode;
            this.ImageFile = ocrSetting.ImageFile;
            // Only the reference is copied, so both instances hold one image object, and Clear on
            // either disposes it for both.
            this.ImageData = ocrSetting.ImageData;
            this.PageIndex = ocrSetting.PageIndex;
            this.Index = ocrSetting.Index;
            this.dataPath = ocrSetting.dataPath;
        }

        /// <summary>
        /// Save to the ini file.
        /// </summary>
        /// <param name="fileName">Ini file path.</param>
        public void Save(string fileName)
        {
            // An empty root key selects the bare "OCRSetting" section, the same one the
            // single-argument constructor reads.
            this.Save(fileName, string.Empty);
        }

        /// <summary>
        /// Saves setting to ini file.
        /// Writes each parameter of the setting to the ini file in the specified section name.
        /// </summary>
        /// <param name="document">IniDocument.</param>
        /// <param name="sectionName">Section name.</param>
        /// <param name="fileName">IniFile path.</param>
        public void Save(IniDocument document, string sectionName, string fileName)
        {
            // Booleans are stored as 1 or 0, which Load turns back into bools with its nonzero
            // test.
            document.SetValueAsInt(sectionName, "DetectAllArea", this.DetectAllArea ? 1 : 0);

            document.SetValueAsInt(sectionName, "TargetCharacter", (int)this.TargetCharacter);
            document.SetValueAsInt(sectionName, "FontType", (int)this.FontType);
            document.SetValueAsInt(sectionName, "ShowConfirmationDialog", this.ShowConfirmationDialog ? 1 : 0);

            // The float coordinates are widened to double for storage and narrowed back to float
            // by Load.
            document.SetValueAsDouble(sectionName, "TargetArea.X", this.TargetArea.X);
            document.SetValueAsDouble(sectionName, "TargetArea.Y", this.TargetArea.Y);
            document.SetValueAsDouble(sectionName, "TargetArea.Width", this.TargetArea.Width);
            document.SetValueAsDouble(sectionName, "TargetArea.Height", this.TargetArea.Height);

            document.SetValueAsInt(sectionName, "MaxTextLength", this.MaxTextLength);
            document.SetValueAsInt(sectionName, "Language", (int)this.Language);
            document.SetValueAsInt(sectionName, "OcrMode", (int)this.OcrMode);

            document.SetValueAsInt(sectionName, "Index", this.Index);

            // The JPEG name is derived from the section name. For example, rootKey "Scan" gives
            // section "Scan.OCRSetting" and file "Scan.OCRSetting.jpg".
            string jpgName = sectionName + ".jpg";
            // When neither ImageFile nor ImageData is set, this method leaves any ImageFile value
            // already in the document untouched.
            if (!string.IsNullOrEmpty(this.ImageFile) || this.ImageData != null)
            {
                document.SetValueAsString(sectionName, "ImageFile", jpgName);
            }

            // Runs even when no key was written; SaveImageData returns without writing anything
            // when ImageData is null. If ImageFile is set but ImageData is null, the key is
            // written but no JPEG is produced here.
            this.SaveImageData(jpgName, fileName);
        }

        /// <summary>
        /// Save to the ini file.
        /// </summary>
        /// <param name="fileName">Ini file path.</param>
        /// <param name="rootKey">Root key value.</param>
        public void Save(string fileName, string rootKey)
        {
            // The existing file is read first, so the document written back starts from the file's
            // current content, not from empty.
            IniDocument document = new IniDocument();
            document.Load(fileName);

            // Uses the same naming rule as Load(fileName, rootKey), so a Save and a Load with
            // equal rootKey values address the same section.
            string key = KeyName;
            if (!string.IsNullOrEmpty(rootKey))
            {
                key = rootKey + "." + KeyName;
            }

            this.Save(document, key, fileName);

            // The thumbnail has already been written inside the Save call above, before the INI
            // document reaches disk.
            document.Save(fileName);
        }

        /// <summary>
        /// set the default langage setting(System's langage).
        /// </summary>
        private void SetDefaultLanguage()
        {
            // Uses CurrentCulture, the formatting culture, not CurrentUICulture.
            CultureInfo info = CultureInfo.CurrentCulture;
            // Chinese is handled apart from the switch because its script choice depends on the
            // full culture name, not only the two-letter code.
            if (info.TwoLetterISOLanguageName.ToLower().Equals("zh"))
            {
                var name = info.Name.ToLower();
                // Compares lowercased names, so "zh-CN" and "zh-SG" both select simplified
                // Chinese.
                if (name.Equals("zh-cn") || name.Equals("zh-sg"))
                {
                    this.Language = OcrLanguage.LNG_2BYTE_ZHS;
                    this.OcrMode = OcrMode.MultiLang;
                }
                else if (name.Equals("zh-tw") || name.Equals("zh-hk"))
                {
                    // "zh-TW" and "zh-HK" select traditional Chinese.
                    this.Language = OcrLanguage.LNG_2BYTE_ZHT;
                    this.OcrMode = OcrMode.MultiLang;
                }
                else
                {
                    // Any other Chinese culture name, for example "zh-mo", also falls back to
                    // traditional Chinese.
                    this.Language = OcrLanguage.LNG_2BYTE_ZHT;
                    this.OcrMode = OcrMode.MultiLang;
                }
            }
            else
            {
                // The two-letter name is lowercased before matching, so each case is compared
                // against a lowercase code.
                switch (info.TwoLetterISOLanguageName.ToLower())
                {
                    case "ja":
                        this.Language = OcrLanguage.LNG_2BYTE_JP;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "ko":
                        this.Language = OcrLanguage.LNG_2BYTE_KO;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "en":
                        this.Language = OcrLanguage.LNG_1BYTE_EN;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "fr":
                        this.Language = OcrLanguage.LNG_1BYTE_FR;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "it":
                        this.Language = OcrLanguage.LNG_1BYTE_IT;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "de":
                        this.Language = OcrLanguage.LNG_1BYTE_DE;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "es":
                        this.Language = OcrLanguage.LNG_1BYTE_ES;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "pt":
                        this.Language = OcrLanguage.LNG_1BYTE_PT;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "nl":
                        this.Language = OcrLanguage.LNG_1BYTE_NL;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "ru":
                        this.Language = OcrLanguage.LNG_1BYTE_RU;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "uk":
                        this.Language = OcrLanguage.LNG_1BYTE_UK;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "pl":
                        this.Language = OcrLanguage.LNG_1BYTE_PL;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "cs":
                        this.Language = OcrLanguage.LNG_1BYTE_CS;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "sk":
                        this.Language = OcrLanguage.LNG_1BYTE_SK;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "ro":
                        this.Language = OcrLanguage.LNG_1BYTE_RO;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "hu":
                        this.Language = OcrLanguage.LNG_1BYTE_HU;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "fi":
                        this.Language = OcrLanguage.LNG_1BYTE_FI;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "sv":
                        this.Language = OcrLanguage.LNG_1BYTE_SV;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "no":
                        this.Language = OcrLanguage.LNG_1BYTE_NO;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "da":
                        this.Language = OcrLanguage.LNG_1BYTE_DA;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "tr":
                        this.Language = OcrLanguage.LNG_1BYTE_TR;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "el":
                        this.Language = OcrLanguage.LNG_1BYTE_EL;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "ar":
                        this.Language = OcrLanguage.LNG_1BYTE_AR;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "he":
                        this.Language = OcrLanguage.LNG_1BYTE_HE;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "th":
                        this.Language = OcrLanguage.LNG_1BYTE_TH;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "vi":
                        this.Language = OcrLanguage.LNG_1BYTE_VI;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "ms":
                        this.Language = OcrLanguage.LNG_1BYTE_MS;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "sr":
                        this.Language = OcrLanguage.LNG_1BYTE_SRP_C;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "sr-Latn":
                        this.Language = OcrLanguage.LNG_1BYTE_SRP_L;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "bg":
                        this.Language = OcrLanguage.LNG_1BYTE_BUL;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "sl":
                        this.Language = OcrLanguage.LNG_1BYTE_SLN;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "hr":
                        this.Language = OcrLanguage.LNG_1BYTE_CRO;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "lt":
                        this.Language = OcrLanguage.LNG_1BYTE_LIT;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "bs-Latn":
                        this.Language = OcrLanguage.LNG_1BYTE_BOS_L;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "bs-cyrl":
                        this.Language = OcrLanguage.LNG_1BYTE_BOS_C;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "lv":
                        this.Language = OcrLanguage.LNG_1BYTE_LAT;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "et":
                        this.Language = OcrLanguage.LNG_1BYTE_EST;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    case "mk":
                        this.Language = OcrLanguage.LNG_1BYTE_MAC;
                        this.OcrMode = OcrMode.MultiLang;
                        break;
                    // Unlisted languages get English with OcrAb; every other branch in this method
                    // selects MultiLang.
                    default:
                        this.Language = OcrLanguage.LNG_1BYTE_EN;
                        this.OcrMode = OcrMode.OcrAb;
                        break;
                }
            }
        }

        /// <summary>
        /// Encodes page PageIndex of ImageData as a JPEG named image and writes it into the job
        /// folder derived from fileName. An empty fileName returns before any image work, so saving
        /// to a document with no file path skips the thumbnail.
        /// </summary>
        private void SaveImageData(string image, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            // Every exception, including a missing folder or a path without '.', is swallowed, so
            // Save continues and writes its keys even when no JPEG was produced.
            try
            {
                if (this.ImageData != null)
                {
                    // A null result from GetImage, for example for a page that yields no image,
                    // leaves no file written.
                    IBitmapImage bitmapSource = this.ImageData.GetImage(this.PageIndex);
                    if (bitmapSource != null)
                    {
                        using (var stream = new MemoryStream())
                        {
                            float width = bitmapSource.PixelWidth;
                            float height = bitmapSource.PixelHeight;
                            // The target size is the image's own pixel size rounded, so dimensions
                            // stay the same. It is the returned bitmap, not the original, that
                            // gets encoded.
                            bitmapSource = bitmapSource.ResizeImage((int)Math.Round(width), (int)Math.Round(height), DcBitmapScalingMode.Fant);
                            // An empty options dictionary passes no encoder settings.
                            DcBitmapEncoder.Save(bitmapSource, stream, ImageFileType.Jpeg, new Dictionary<string, string>());

                            byte[] wkimg = stream.ToArray();

                            if (wkimg != null)
                            {
                                // FileMode.Create overwrites an existing JPEG of the same name.
                                // The folder must already exist, since FileStream does not create
                                // directories, and the resulting exception is absorbed by the
                                // catch.
                                using (FileStream bp = new FileStream(Path.Combine(this.GetJobFolder(fileName), image), FileMode.Create))
                                {
                                    bp.Write(wkimg, 0, wkimg.Length);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                ////nop
            }
        }

        /// <summary>
        /// Applies the same rule as ImagePath but to the path given to Save rather than dataPath.
        /// For example, "D:\job\batch.ini" gives "D:\job\batch\". A name without '.' throws here,
        /// inside SaveImageData's try.
        /// </summary>
        private string GetJobFolder(string fileName)
        {
            int pos = fileName.LastIndexOf(".");
            return fileName.Substring(0, pos) + "\\";
        }

        /// <summary>
        /// Only disposes the image when it implements IDisposable. The ImageData reference itself
        /// is kept, and any clone sharing it sees the disposed object.
        /// </summary>
        public void Clear()
        {
            if (this.ImageData != null)
            {
                (this.ImageData as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        /// Returns a copy made by the copy constructor, so ImageData is shared rather than
        /// duplicated.
        /// </summary>
        public object Clone()
        {
            return new OcrSetting(this);
        }
    }
}
