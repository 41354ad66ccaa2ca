/*
 * Finds a passport machine-readable zone in OCR text, stores its fields as image properties, reads
 * them back by display name, and builds and persists the settings for the MRZ image filter.
 * GetMatch applies passportRegex to the full OCR text, and OutputElements writes the resulting
 * capture groups under keys made of the processing target, the id and a fixed ".00.Passport_"
 * field name. GetPassportPropertyValue reads the same field names back, but only under "User."
 * plus PassportBaseIndexKey, so it finds values only when OutputElements was called with those two
 * parts. CreateFilter, Save, Load and Clone all work through the PassportSettings object, which
 * the constructor initialises.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DocumentCapture
{
    /// <summary>
    /// The Passport Scanner filter setting.
    /// パスポートスキャナの設定
    /// </summary>
    public class PassportFilterSetting : IImageFilterSetting, ICloneable
    {
        /// <summary>
        /// Shared by every instance: TypeId and GetTypeId both return it, and Save writes its
        /// string form under the "TypeId" key of the section.
        /// </summary>
        static private readonly Guid typeId = new Guid("CAEB5855-7991-4A38-B95B-55D93962123B");
        /// <summary>
        /// GetPassportPropertyValue builds each lookup key from this value, so it must equal the id
        /// that OutputElements received when the properties were written.
        /// </summary>
        public const string PassportBaseIndexKey = "a43db0e6-c094-46fc-8f77-79a8428f91c0";
        /// <summary>
        /// These are the trimmed display names that GetPassportPropertyValue compares
        /// IndexItem.Element against; it trims the same resources itself, so the order of this list
        /// has no effect on lookups.
        /// </summary>
        public static List<string> Elements = new List<string>()
        {
            DocumentCaptureCore.Properties.Resources.String_UpperMachineReadableLine.Trim(),
            DocumentCaptureCore.Properties.Resources.String_LowerMachineReadableLine.Trim(),
            DocumentCaptureCore.Properties.Resources.String_Type.Trim(),
            DocumentCaptureCore.Properties.Resources.String_IssuingState.Trim(),
            DocumentCaptureCore.Properties.Resources.String_Surname.Trim(),
            DocumentCaptureCore.Properties.Resources.String_GivenName.Trim(),
            DocumentCaptureCore.Properties.Resources.String_PassportNumber.Trim(),
            DocumentCaptureCore.Properties.Resources.String_Nationality.Trim(),
            DocumentCaptureCore.Properties.Resources.String_DateOfBirth.Trim(),
            DocumentCaptureCore.Properties.Resources.String_Sex.Trim(),
            DocumentCaptureCore.Properties.Resources.String_DateOfExpiry.Trim(),
            DocumentCaptureCore.Properties.Resources.String_PersonalNumber.Trim(),
        };

        // type: P<,document type number: 2, 1+2, issuning state: 3, 1+2+3, names: 39, 1+2+3+39, 
        // passport number: 9, 1+2+3+39+9, country code: 3, 1+2+3+39+9+3, date of birth: 7,  1+2+3+39+9+3+7
        // sex: 1, 1+2+3+39+9+3+7+1, date of expiry of passport: 7, 1+2+3+39+9+3+7+1+7, dpn: 14, 1+2+3+39+9+3+7+1+7+14
        public static Regex passportRegex = new Regex(
        @"(P[A-Z<]{1})([A-Z<]{3})([A-Z<]{39})([A-Z0-9<]{9})([0-9]{1})([A-Z<]{3})([0-9]{2}(0[1-9]|1[0-2])(0[1-9]|1[0-9]|2[0-9]|3[01]))([0-9]{1})([MFX<]{1})([0-9]{2}(0[1-9]|1[0-2])(0[1-9]|1[0-9]|2[0-9]|3[01]))([0-9]{1})([A-Z0-9<]{14})([0-9<]{1})([0-9]{1})"
    );

        /// <summary>
        /// Holds the last filter created by CreateFilter; each call replaces it.
        /// </summary>
        private Mivolix.Imaging.Filter.IImageFilter filter;

        /// <summary>
        /// Gets or sets the Passport Scanner setting.
        /// パスポートスキャナの設定を取得または設定
        /// </summary>
        public PassportSetting PassportSettings { get; set; }

        /// <summary>
        /// Passport name separator character
        /// </summary>
        public string[] nameSeparatorChar = new string[] { "<<" };

        /// <summary>
        /// Instantiates a new instance.
        /// インスタンス化
        /// </summary>
        public PassportFilterSetting()
        {
            // Starting with default settings means CreateFilter, Save, Clone and GetIndex can be
            // called on a new instance without first calling Load.
            this.PassportSettings = new PassportSetting();
        }

        /// <summary>
        /// Sets the index key.
        /// インデックスキーを設定
        /// </summary>
        /// <param name="indexKey">The index key. インデックスキー</param>
        public void SetIndexKey(Guid indexKey)
        {
            // Clone does not copy IndexKey, so a copy needs this call or CreateUniqueIndexKey to
            // get a key.
            this.IndexKey = indexKey;
        }

        /// <summary>
        /// Analyze the MRZ of the passport.
        /// パスポートのMRZを解析
        /// </summary>
        /// <param name="text">The full text string of the passport scanner OCR.  パスポートスキャナのOCRの全文文字列</param>
        /// <returns>Results of MRZ analysis.  MRZの解析結果</returns>
        public static Match GetMatch(string text)
        {
            // passportRegex matches 88 contiguous characters, 44 for the upper line (groups 1 to
            // 3) and 44 for the lower line, with no room for a line break between them; Match
            // returns the first such run or an unsuccessful Match, and throws
            // ArgumentNullException for null text.
            Match result = passportRegex.Match(text);
            return result;
        }

        /// <summary>
        /// Add the analyzed MRZ to the ImageProperty.
        /// 解析したMRZをイメージプロパティに追加する。
        /// </summary>
        /// <param name="imageDatabase">The image database. 画像データベース</param>
        /// <param name="imageIndex">Index of the image. Imageのindex</param>
        /// <param name="processingTarget">The processing target. 処理対象</param>
        /// <param name="match">Results of MRZ analysis.  MRZの解析結果</param>
        /// <param name="id">ID of passport scanner.  パスポートスキャナのID</param>
        public void OutputElements(IImageDatabase imageDatabase, int imageIndex, string processingTarget, Match match, Guid id)
        {
            // Both branches write under the same key prefix, so a failed scan also clears values
            // left by an earlier successful one for this image.
            if (match.Success)
            {
                // An exception from any write ends the block silently; properties already written
                // keep their new values and the later ones are not written.
                try
                {
                    // Group 0 is the whole 88-character match, covering both lines.
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_AllMRZ", match.Groups[0]?.Value ?? string.Empty);
                    // The upper line is the first 44 characters: group 1 (2) + group 2 (3) + group
                    // 3 (39) = 44.
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_UpperMachineReadableLine", match.Groups[0]?.Value.Substring(0, 44) ?? string.Empty);
                    // The lower line is the other 44: passport number 9, check digit 1,
                    // nationality 3, birth date 6, check digit 1, sex 1, expiry 6, check digit 1,
                    // personal number 14, check digit 1 and final digit 1.
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_LowerMachineReadableLine", match.Groups[0]?.Value.Substring(44, 44) ?? string.Empty);
                    // Group 1 is "P" plus one character; filler "<" is dropped, so "P<" is stored
                    // as "P".
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_Type", match.Groups[1].Value.Replace("<", ""));
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_IssuingState", match.Groups[2].Value);
                    // The 39-character name field is split on "<<": the part before the first "<<"
                    // is the surname, and single "<" inside it become spaces.
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_Surname", match.Groups[3].Value.Split(nameSeparatorChar, StringSplitOptions.None)[0].Replace("<", " "));
                    // If the name field holds no "<<", there are no given names and an empty
                    // string is written.
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_Givennames", match.Groups[3].Value.Split(nameSeparatorChar, StringSplitOptions.None).ElementAtOrDefault(1)?.Replace("<", " ") ?? string.Empty);
                    // Group 5, the check digit after the passport number, is not stored.
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_PassportNumber", match.Groups[4].Value);
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_Nationality", match.Groups[6].Value);
                    // Group 7 is the six-digit YYMMDD string stored as is; groups 8 and 9 are its
                    // nested month and day, which is why sex is group 11 and not 9.
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_DateOfBirth", match.Groups[7].Value);
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_Sex", match.Groups[11].Value);
                    // Group 12 is the expiry YYMMDD; groups 13 and 14 are its nested month and
                    // day.
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_DateOfExpiry", match.Groups[12].Value);
                    // Group 16 keeps its "<" filler; the check digits in groups 15, 17 and 18 are
                    // not stored.
                    imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_PersonalNumber", match.Groups[16].Value);
                }
                catch { }
            }
            else
            {
                // With no match, each of the 13 keys written by the success branch is set to an
                // empty string.
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_AllMRZ", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_UpperMachineReadableLine", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_LowerMachineReadableLine", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_Type", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_IssuingState", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_Surname", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_Givennames", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_PassportNumber", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_Nationality", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_DateOfBirth", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_Sex", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_DateOfExpiry", string.Empty);
                imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".00.Passport_PersonalNumber", string.Empty);
            }
        }

        /// <summary>
        /// Maps a display name from Elements to its stored property and returns it cast to string,
        /// so a missing or non-string property gives null, while an unknown name gives an empty
        /// string.
        /// </summary>
        public static string GetPassportPropertyValue(IndexItem index, int imageIndex, IImageDatabase database)
        {
            if (index.Element == DocumentCaptureCore.Properties.Resources.String_UpperMachineReadableLine.Trim())
            {
                // Each lookup key is "User." + PassportBaseIndexKey + ".00.Passport_" + field, the
                // same shape OutputElements writes when processingTarget is "User" and id is that
                // key.
                return database.GetImageProperty(imageIndex, "User." + PassportBaseIndexKey + ".00.Passport_UpperMachineReadableLine") as string;
            }
            else if (index.Element == DocumentCaptureCore.Properties.Resources.String_LowerMachineReadableLine.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + PassportBaseIndexKey + ".00.Passport_LowerMachineReadableLine") as string;
            }
            else if (index.Element == DocumentCaptureCore.Properties.Resources.String_Type.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + PassportBaseIndexKey + ".00.Passport_Type") as string;
            }
            else if (index.Element == DocumentCaptureCore.Properties.Resources.String_IssuingState.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + PassportBaseIndexKey + ".00.Passport_IssuingState") as string;
            }
            else if (index.Element == DocumentCaptureCore.Properties.Resources.String_Surname.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + PassportBaseIndexKey + ".00.Passport_Surname") as string;
            }
            else if (index.Element == DocumentCaptureCore.Properties.Resources.String_GivenName.Trim())
            {
                // The stored field name is "Passport_Givennames", matching OutputElements and not
                // the resource name String_GivenName.
                return database.GetImageProperty(imageIndex, "User." + PassportBaseIndexKey + ".00.Passport_Givennames") as string;
            }
            else if (index.Element == DocumentCaptureCore.Properties.Resources.String_PassportNumber.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + PassportBaseIndexKey + ".00.Passport_PassportNumber") as string;
            }
            else if (index.Element == DocumentCaptureCore.Properties.Resources.String_Nationality.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + PassportBaseIndexKey + ".00.Passport_Nationality") as string;
            }
            else if (index.Element == DocumentCaptureCore.Properties.Resources.String_DateOfBirth.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + PassportBaseIndexKey + ".00.Passport_DateOfBirth") as string;
            }
            else if (index.Element == DocumentCaptureCore.Properties.Resources.String_Sex.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + PassportBaseIndexKey + ".00.Passport_Sex") as string;
            }
            else if (index.Element == DocumentCaptureCore.Properties.Resources.String_DateOfExpiry.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + PassportBaseIndexKey + ".00.Passport_DateOfExpiry") as string;
            }
            else if (index.Element == DocumentCaptureCore.Properties.Resources.String_PersonalNumber.Trim())
            {
                return database.GetImageProperty(imageIndex, "User." + PassportBaseIndexKey + ".00.Passport_PersonalNumber") as string;
            }
            // Reached when Element equals none of the twelve names; the whole-MRZ property has no
            // display name, so it cannot be read through this method.
            return string.Empty;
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
            // Each call gives a new random Guid, replacing any key set through SetIndexKey.
            this.IndexKey = Guid.NewGuid();
        }

        /// <summary>
        /// Instantiates a new instance.
        /// フィルタを作成
        /// </summary>
        /// <returns>a filter. フィルタ</returns>
        public virtual Mivolix.Imaging.Filter.IImageFilter CreateFilter()
        {
            // The filter is created by DLL file name and type name, so both strings must match the
            // deployed assembly.
            this.filter = (Mivolix.Imaging.Filter.IImageFilter)ProjectUtility.CreateInstance("MRZFilter.dll", "Mivolix.Imaging.Filter.MRZFilter");

            this.filter.SetFilterProperty("DetectAllArea_Enabled", PassportSettings.DetectAllArea);
            this.filter.SetFilterProperty("TargetArea", PassportSettings.TargetArea);
            // MrzType is always set to 0 here; nothing in PassportSettings changes it.
            this.filter.SetFilterProperty("MrzType", 0);

            // The caller receives the same object that is kept in the filter field.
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
                // The same value for every instance, independent of PassportSettings.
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
            // Loading the existing file first keeps its other sections and keys when the file is
            // saved again.
            iniDocument.Load(fileName);

            iniDocument.SetValueAsString(sectionName, nameof(TypeId), this.TypeId.ToString());

            // The TypeId write is saved to disk before PassportSettings.Save, which gets only the
            // file name and section and not this document.
            iniDocument.Save(fileName);

            this.PassportSettings.Save(fileName, sectionName);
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

            // The settings object is replaced as a whole with one built from the file and section;
            // the stored TypeId is not compared with this class's id.
            this.PassportSettings = new PassportSetting(fileName, sectionName);
        }

        /// <summary>
        /// Gets the Index.
        /// Indexの取り出し
        /// </summary>
        /// <returns>a Index. Index</returns>
        public int GetIndex()
        {
            // If PassportSettings is null, the null-conditional gives an empty int? and .Value
            // throws InvalidOperationException.
            return (this.PassportSettings?.Index).Value;
        }

        /// <summary>
        /// Get a copy of the current instance.
        /// 現在のインスタンスのコピーを取得
        /// </summary>
        /// <returns>Copy of the current instance. 現在のインスタンスのコピー</returns>
        public object Clone()
        {
            PassportFilterSetting clone = new PassportFilterSetting();
            // Only the settings are copied, through the PassportSetting copy constructor; IndexKey
            // and the created filter are not carried over.
            clone.PassportSettings = new PassportSetting(this.PassportSettings);
            return clone;
        }

        /// <summary>
        /// Gets the type id of the filter.
        /// フィルタのタイプIDを取得
        /// </summary>
        /// <returns>the type id of the filter. フィルタのタイプID</returns>
        public static Guid GetTypeId()
        {
            // Lets callers get the type id without an instance, for example to compare it with a
            // TypeId read from a settings file.
            return typeId;
        }
    }
}
