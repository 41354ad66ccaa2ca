/*
 * Holds the options for saving captured output: file format, destination folder, file-name scheme,
 * job separation, per-format options and user index settings. An instance is built from defaults,
 * read from an INI file (the fixed "Save" section or a caller-named section), or copied from
 * another instance. Save writes the scalar values into that section and saves the document, then
 * asks each nested settings object to write its own part of the same file. FileFormatSettingsVer
 * records which format-settings layout the stored values follow.
 */
using System;

namespace DocumentCapture
{
    public class SaveSetting
    {
        public int FileFormatSettingsVer
        {
            get
            {
                return fileformatsettingsver;
            }
            set
            {
                fileformatsettingsver = value;
            }
        }
        /// <summary>
        /// Starts at 1. Only the parameterless constructor raises it to the current value, so an
        /// instance made with the bool constructor keeps 1.
        /// </summary>
        private int fileformatsettingsver = 1;
        /// <summary>
        /// Value stamped by SetCurrentFileFormatSettingVersion(). Files lacking the key load as 1,
        /// so loaded settings can carry an older version than this.
        /// </summary>
        private const int Currentfileformatsettingsver = 2;

        /// <summary>
        /// Default settings stamped with the current version 2.
        /// </summary>
        public SaveSetting()
        {
            SaveSetting_impl(false);
            SetCurrentFileFormatSettingVersion();
        }
        /// <summary>
        /// Uses the "img2_" prefix when isSecond is true and "img" otherwise. It leaves
        /// FileFormatSettingsVer at the initializer's 1, unlike the parameterless constructor.
        /// </summary>
        public SaveSetting(bool isSecond)
        {
            SaveSetting_impl(isSecond);
        }

        public void SetCurrentFileFormatSettingVersion()
        {
            this.fileformatsettingsver = Currentfileformatsettingsver;
        }

        /// <summary>
        /// Copies only the version number from the given instance. A null argument throws
        /// NullReferenceException.
        /// </summary>
        public void SetCurrentFileFormatSettingVersion(SaveSetting savesettings)
        {
            this.fileformatsettingsver = savesettings.fileformatsettingsver;
        }

        /// <summary>
        /// Resets every member except ShowConfirmation, which keeps its initializer value true, and
        /// FileFormatSettingsVer. The default name scheme is built in order: a fixed prefix, then a
        /// date/time item, then a counter item.
        /// </summary>
        private void SaveSetting_impl(bool isSecond = false)
        {
            Format = SaveFormat.PDF;
            TargetFolderIndex = TargetFolderIndex.Documents;
            TargetFolder = string.Empty;
            FileNamingScheme = new FileNamingScheme();
            if (isSecond)
            { FileNamingScheme.Add(new FixedStringCharacterNamingItem("img2_", false)); }
            else
            { FileNamingScheme.Add(new FixedStringCharacterNamingItem("img", false)); }
            FileNamingScheme.Add(new DateTimeCharacterNamingItem());
            FileNamingScheme.Add(new CounterCharacterNamingItem(4, 1));
            JobSeparationSettings = new JobSeparationSetting();
            FileFormatSettings = new FileFormatSetting();
            FileNameCreationMode = DocumentCaptureCore.FileNameCreationMode.None;
            UserIndexSettings = new UserIndexSetting();
        }
        const string SaveKey = "Save";

        public SaveFormat Format { set; get; }
        /// <summary>
        /// Derived from Format plus the per-format options in FileFormatSettings, so changing
        /// either changes the answer. MultiTiff and PPTX are always true, and the single-image
        /// formats are always false.
        /// </summary>
        public bool IsMultiPageFormat
        {
            get
            {
                switch (this.Format)
                {
                    case SaveFormat.BMP:
                    case SaveFormat.JPEG:
                    case SaveFormat.JPEG2000:
                    case SaveFormat.PNG:
                    case SaveFormat.TIFF:
                        return false;
                    case SaveFormat.DOCX:
                    case SaveFormat.XLSX:
                        {
                            int savetype = 0;
                            // A missing or unparsable SaveType becomes 0. Only exactly 1 gives
                            // false. For example, "1" yields false, while "2" or "x" yields true.
                            var savekind = (int.TryParse(FileFormatSettings.GetData(this.Format, "SaveType", "0"), out savetype)) ? savetype : 0;
                            if (savekind != 1) return true;
                            return false;
                        }
                    
                    case SaveFormat.MultiTiff:
                    case SaveFormat.PPTX:
                    
                        return true;
                    case SaveFormat.PDF:
                        var createall = true;
                        bool all = false;
                        // Defaults to true. Only a value that bool.TryParse reads as false turns
                        // it off, so a malformed value such as "no" still counts as multi-page.
                        if (bool.TryParse(FileFormatSettings.GetData(SaveFormat.PDF, "CreateAll", "true"), out all))
                        {
                            if (!all) createall = false;
                        }
                        
                        return createall;
                }
                // Reached by any format not listed above, such as an out-of-range integer read
                // from a file.
                return false;
            }
        }
        public TargetFolderIndex TargetFolderIndex { set; get; }
        public string TargetFolder { set; get; }
        public DocumentCaptureCore.FileNameCreationMode FileNameCreationMode { set; get; }
        public bool ShowConfirmation { set; get; } = true;

        public FileNamingScheme FileNamingScheme { set; get; }
        public JobSeparationSetting JobSeparationSettings { set; get; }
        public FileFormatSetting FileFormatSettings { set; get; }
        public UserIndexSetting UserIndexSettings { set; get; }

        /// <summary>
        /// Documents maps to SpecialFolder.Personal and Pictures maps to MyPictures. Every other
        /// index returns TargetFolder unchanged, which may be the empty default.
        /// </summary>
        public string GetSaveFolder()
        {
            var folder = string.Empty;
            switch (TargetFolderIndex)
            {
                case DocumentCapture.TargetFolderIndex.Documents:
                    {
                        folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        break;
                    }
                case DocumentCapture.TargetFolderIndex.Pictures:
                    {
                        folder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                        break;
                    }
                default:
                    {
                        folder = TargetFolder;
                        break;
                    }
            }
            return folder;
        }

        /// <summary>
        /// Reads the fixed "Save" section. Missing keys fall back to 0 for the enums and 1 for the
        /// version. ShowConfirmation falls back to false here, although a default-built instance
        /// has true. FileNamingScheme, JobSeparationSettings and UserIndexSettings load through
        /// their single-argument Load. FileFormatSettings is given "Save" explicitly.
        /// </summary>
        public SaveSetting(string fileName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);
            Format = (SaveFormat)doc.GetValueAsInt(SaveKey, "FileFormat", 0);
            TargetFolderIndex = (TargetFolderIndex)doc.GetValueAsInt(SaveKey, "TargetFolderIndex", 0);
            TargetFolder = doc.GetValueAsString(SaveKey, "TargetFolder", string.Empty);
            FileNameCreationMode = (DocumentCaptureCore.FileNameCreationMode)doc.GetValueAsInt(SaveKey, "FileNameCreationMode", 0);
            FileFormatSettingsVer = doc.GetValueAsInt(SaveKey, "FileFormatSettingsVer", 1);

            FileNamingScheme = new FileNamingScheme();
            FileNamingScheme.Load(fileName);
            JobSeparationSettings = new JobSeparationSetting();
            JobSeparationSettings.Load(fileName);
            FileFormatSettings = new FileFormatSetting(fileName, SaveKey);
            ShowConfirmation = doc.GetValueAsInt(SaveKey, "ShowConfirmation", 0) != 0;
            UserIndexSettings = new UserIndexSetting();
            UserIndexSettings.Load(fileName);
        }
    
        /// <summary>
        /// Same as the file-only constructor, but every part, including the nested objects, uses
        /// sectionName. A section missing from the file yields the same fallbacks, including
        /// ShowConfirmation false.
        /// </summary>
        public SaveSetting(string fileName, string sectionName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);
            var section = sectionName;
            Format = (SaveFormat)doc.GetValueAsInt(section, "FileFormat", 0);
            TargetFolderIndex = (TargetFolderIndex)doc.GetValueAsInt(section, "TargetFolderIndex", 0);
            TargetFolder = doc.GetValueAsString(section, "TargetFolder", string.Empty);
            FileNameCreationMode = (DocumentCaptureCore.FileNameCreationMode)doc.GetValueAsInt(section, "FileNameCreationMode", 0);
            FileFormatSettingsVer = doc.GetValueAsInt(section, "FileFormatSettingsVer", 1);
            FileNamingScheme = new FileNamingScheme();
            FileNamingScheme.Load(fileName, sectionName);
            JobSeparationSettings = new JobSeparationSetting();
            JobSeparationSettings.Load(fileName, sectionName);
            FileFormatSettings = new FileFormatSetting(fileName, sectionName);
            ShowConfirmation = doc.GetValueAsInt(section, "ShowConfirmation", 0) != 0;
            UserIndexSettings = new UserIndexSetting();
            UserIndexSettings.Load(fileName, sectionName);
        }
        /// <summary>
        /// Scalars are assigned directly. Each nested settings object is a new instance built from
        /// the source's object, not the same reference. A null setting throws
        /// NullReferenceException.
        /// </summary>
        public SaveSetting(SaveSetting setting)
        {
            Format = setting.Format;
            TargetFolder = setting.TargetFolder;
            TargetFolderIndex = setting.TargetFolderIndex;
            FileNamingScheme = new FileNamingScheme(setting.FileNamingScheme);
            JobSeparationSettings = new JobSeparationSetting(setting.JobSeparationSettings);
            FileFormatSettings = new FileFormatSetting(setting.FileFormatSettings);
            FileNameCreationMode = setting.FileNameCreationMode;
            FileFormatSettingsVer = setting.FileFormatSettingsVer;
            ShowConfirmation = setting.ShowConfirmation;
            UserIndexSettings = new UserIndexSetting(setting.UserIndexSettings);
        }

        /// <summary>
        /// Writes to the "Save" section, so it pairs with the SaveSetting(string) constructor. The
        /// scalar keys are loaded, updated and saved first. After that, each nested object writes
        /// the same file itself, and FileFormatSettings receives "Save" as its section. Load and
        /// Save must use the same key names for a round trip to keep its values.
        /// </summary>
        public void Save(string fileName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);
            doc.SetValueAsInt(SaveKey, "FileFormat", (int)Format);
            doc.SetValueAsInt(SaveKey, "TargetFolderIndex", (int)TargetFolderIndex);
            doc.SetValueAsString(SaveKey, "TargetFolder", TargetFolder);
            doc.SetValueAsInt(SaveKey, "FileNameCreationMode", (int)FileNameCreationMode);
            doc.SetValueAsInt(SaveKey, "ShowConfirmation", ShowConfirmation ? 1 : 0);
            doc.SetValueAsInt(SaveKey, "FileFormatSettingsVer", FileFormatSettingsVer);
            doc.Save(fileName);
            FileNamingScheme.Save(fileName);
            JobSeparationSettings.Save(fileName);
            FileFormatSettings.Save(fileName, SaveKey);
            UserIndexSettings.Save(fileName);
        }
        /// <summary>
        /// Section-based counterpart of Save(string), which pairs with SaveSetting(string, string).
        /// Every nested object receives the section, so one file can hold several independent
        /// setting sets.
        /// </summary>
        internal void Save(string file,string section)
        {
            IniDocument doc = new IniDocument();
            doc.Load(file);
            doc.SetValueAsInt(section, "FileFormat", (int)Format);
            doc.SetValueAsInt(section, "TargetFolderIndex", (int)TargetFolderIndex);
            doc.SetValueAsString(section, "TargetFolder", TargetFolder);
            doc.SetValueAsInt(section, "FileNameCreationMode", (int)FileNameCreationMode);
            doc.SetValueAsInt(section, "ShowConfirmation", ShowConfirmation ? 1 : 0);
            doc.SetValueAsInt(section, "FileFormatSettingsVer", FileFormatSettingsVer);
            doc.Save(file);
            FileNamingScheme.Save(file, section);
            JobSeparationSettings.Save(file, section);
            FileFormatSettings.Save(file, section);
            UserIndexSettings.Save(file, section);
        }

        /// <summary>
        /// TIFF and MultiTiff both map to ".tif". Any value not listed returns an empty string
        /// rather than throwing.
        /// </summary>
        static public string GetFileExtension(SaveFormat format)
        {
            switch (format)
            {
                case SaveFormat.BMP: return @".bmp";
                case SaveFormat.JPEG: return @".jpg";
                case SaveFormat.TIFF: return @".tif";
                case SaveFormat.MultiTiff: return @".tif";
                case SaveFormat.PDF: return @".pdf";
                case SaveFormat.PNG: return @".png";
                case SaveFormat.DOCX: return @".docx";
                case SaveFormat.XLSX: return @".xlsx";
                case SaveFormat.PPTX: return @".pptx";
                case SaveFormat.JPEG2000: return @".jp2";
            }
            return string.Empty;
        }
        /// <summary>
        /// Has each nested settings object run its own temporary-image cleanup: naming scheme
        /// first, then job separation, then user index.
        /// </summary>
        public void RemoveTempImage()
        {
            FileNamingScheme.RemoveTempImages();
            JobSeparationSettings.RemoveTempImages();
            UserIndexSettings.RemoveTempImages();
        }
    }
}
