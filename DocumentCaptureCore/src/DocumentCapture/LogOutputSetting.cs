/*
 * Holds the settings for the index log: whether to write it, where, in which format, per job or
 * per document, which items go in it, and the naming scheme for its file name. Load and Save read
 * and write the same keys in an INI section, with items stored as numbered Item, Name, Colume and
 * Element keys. GetOutputFilePath builds a file name from a naming scheme, numbers it from a
 * counter this instance keeps between calls, replaces job-name and file-name placeholders from the
 * image database, and appends an extension chosen by LogFormat.
 */
using Mivolix.Imaging.IO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;


namespace DocumentCapture
{
    /// <summary>
    /// ユーザー操作記録出力設定を表すクラスです。
    /// </summary>
    public class LogOutputSetting
    {
        public const string DefaultSectionKey = "LogOutputSettings";

        /// <summary>
        ///ログ出力形式を表します。
        /// </summary>
        public enum LogFormatIndex
        {
            /// <summary>
            /// Stored in the INI as the integer position (CSV is 0), so reordering members changes
            /// how saved settings load; GetOutputFilePath gives .txt to TXT, .xml to XML and .csv
            /// to every other value.
            /// </summary>
            CSV,
            XML,
            TXT,
            // The index window's Excel and unified choices; the log is written as CSV for them.
            SeparateExcel,
            UnifyExcel,
            UnifyCSV,
        }

        /// <summary>
        /// ログファイルの出力場所を表します。
        /// </summary>
        public enum LogLocationIndex
        {
            /// <summary>
            /// Saved and loaded as an integer position, so member order must stay fixed.
            /// </summary>
            ImageFolder,
            SeparationFolder,
            CustomFolder,
            Other,
        }

        public enum RepetitiveSettingIndex
        {
            Append,
            Overwrite,
        }

        /// <summary>
        /// ログファイル出力単位。
        /// </summary>
        public enum LogUnitIndex
        {
            /// <summary>
            /// ジョブ単位でログ出力する。
            /// </summary>
            Job,
            /// <summary>
            /// ドキュメント単位でログ出力する。
            /// </summary>
            Document
        }

        /// <summary>
        /// ログファイル名を取得・設定します。
        /// </summary>
        public string LogFileName { get; set; }
        /// <summary>
        /// ログファイルの出力を行うかどうかを設定します。
        /// </summary>
        public bool CreateLog { get; set; }
        /// <summary>
        /// ユーザー操作記録ファイルの出力先を取得・設定します。
        /// </summary>
        public string LogPath { get; set; }

        /// <summary>
        /// GetIndexList hands out this same list object, so callers that add or remove through it
        /// change this setting directly, as DisableUserIndexOutput does.
        /// </summary>
        private List<IndexItem> IndexList { get; set; } = new List<IndexItem>();

        /// <summary>
        /// ログファイルの出力場所を取得・設定します。
        /// </summary>
        public LogLocationIndex LogLocation { get; set; }

        /// <summary>
        /// ログファイルの出力形式を取得・設定します。
        /// </summary>
        public LogFormatIndex LogFormat { get; set; }

        /// <summary>
        /// ログファイル出力単位を取得・設定します。
        /// </summary>
        public LogUnitIndex LogUnit { get; set; }

        /// <summary>
        /// ログ出力ファイル名の上書きを許可する。
        /// </summary>
        public bool OverwriteFile { get; set; }

        /// <summary>
        /// ログ出力ファイル名
        /// </summary>
        public FileNamingScheme FileNamingScheme { get; set; }

        /// <summary>
        /// ユーザー操作記録の出力項目一覧を取得・設定します。
        /// </summary>
        public List<IndexItem> GetIndexList()
        {
            return IndexList;
        }

        public LogOutputSetting()
        {
            this.LogLocation = LogLocationIndex.ImageFolder;
            this.LogFileName = "Index";
            this.LogFormat = LogFormatIndex.CSV;
            this.LogPath = string.Empty;
            this.LogUnit = LogUnitIndex.Job;

            // The default name is the fixed text Index, then a date-time item, then a counter of 4
            // digits whose value starts at 1.
            ResetFileNamingScheme();
        }

        public void ResetFileNamingScheme()
        {
            FileNamingScheme = new FileNamingScheme();
            FileNamingScheme.Add(new FixedStringCharacterNamingItem("Index", false));
            FileNamingScheme.Add(new DateTimeCharacterNamingItem());
            FileNamingScheme.Add(new CounterCharacterNamingItem(4, 1));
        }

        /// <summary>
        /// Element is optional and stays null when omitted; Save writes a null Element as an empty
        /// string, so it loads back as empty rather than null.
        /// </summary>
        public void AddIndex(string key, string name, string colume, string element = null)
        {
            this.IndexList.Add(new IndexItem(key, name, colume, element));
        }

        /// <summary>
        /// Copies every public setting and creates new IndexItem objects, so edits to the copy's
        /// list do not reach the original; the private LogCounter is not copied, so the copy starts
        /// its numbering from the stored counter value.
        /// </summary>
        public LogOutputSetting(LogOutputSetting logOutputSettings)
        {
            this.LogFormat = logOutputSettings.LogFormat;
            this.LogLocation = logOutputSettings.LogLocation;
            this.LogFileName = logOutputSettings.LogFileName;
            this.LogPath = logOutputSettings.LogPath;
            this.CreateLog = logOutputSettings.CreateLog;
            this.OverwriteFile = logOutputSettings.OverwriteFile;
            foreach (var index in logOutputSettings.IndexList)
                this.IndexList.Add(new IndexItem(index.Key, index.Name, index.Colume, index.Element));
            this.LogUnit = logOutputSettings.LogUnit;

            this.FileNamingScheme = new FileNamingScheme(logOutputSettings.FileNamingScheme);
        }

        /// <summary>
        /// GetKeys, GetColumes and GetNames return parallel arrays in IndexList order, so element i
        /// of each describes the same item; an empty list gives empty arrays.
        /// </summary>
        public string[] GetKeys()
        {
            string[] results = new string[this.IndexList.Count];
            for (int index = 0; index < this.IndexList.Count; index++)
                results[index] = this.IndexList[index].Key;
            return results;
        }

        public string[] GetColumes()
        {
            string[] results = new string[this.IndexList.Count];
            for (int index = 0; index < this.IndexList.Count; index++)
                results[index] = this.IndexList[index].Colume;
            return results;
        }

        public string[] GetNames()
        {
            string[] results = new string[this.IndexList.Count];
            for (int index = 0; index < this.IndexList.Count; index++)
                results[index] = this.IndexList[index].Name;
            return results;
        }

        public void Load(IniDocument document, string sectionName, string fileName)
        {
            // Missing keys fall back to the constructor's defaults; flags are true only for stored
            // values above 0, so 1 is true and 0 or -1 is false.
            this.CreateLog = document.GetValueAsInt(sectionName, "CreateLog", 0) > 0;
            this.LogPath = document.GetValueAsString(sectionName, "LogPath", string.Empty);
            this.LogFileName = document.GetValueAsString(sectionName, "LogFileName", "Index");
            // Integers are cast to the enums without range checks, so a stored value such as 9
            // loads as an enum value with no named member.
            this.LogLocation = (LogLocationIndex)document.GetValueAsInt(sectionName, "LogLocation", (int)LogLocationIndex.ImageFolder);
            this.LogFormat = (LogFormatIndex)document.GetValueAsInt(sectionName, "LogFormat", (int)LogFormatIndex.CSV);
            this.OverwriteFile = document.GetValueAsInt(sectionName, "OverwriteFile", 0) > 0;
            this.LogUnit = (LogUnitIndex)document.GetValueAsInt(sectionName, "LogUnit", (int)LogUnitIndex.Job);

            // The naming scheme is loaded by FileNamingScheme itself from fileName and
            // sectionName, not through document.
            this.FileNamingScheme = new FileNamingScheme();
            this.FileNamingScheme.Load(fileName, sectionName);
            try
            {
                // Used as a probe: if reading the first item throws, a fixed item made from
                // LogFileName is added so the scheme has something to name files with.
                this.FileNamingScheme.GetItem(0);
            }
            catch
            {
                this.FileNamingScheme.Add(new FixedStringCharacterNamingItem(this.LogFileName, false));
            }

            // A negative count is skipped; items are appended to whatever IndexList already holds,
            // so loading into an instance that has items adds to them. Keys use three-digit
            // indexes, e.g. item 7 reads Item007, Name007, Colume007 and Element007.
            int keyCount = document.GetValueAsInt(sectionName, "KeyCount", 0);
            if (keyCount >= 0)
            {
                for (int index = 0; index < keyCount; index++)
                {
                    string key = "Item" + index.ToString("D3", CultureInfo.InvariantCulture);
                    string item = document.GetValueAsString(sectionName, key, string.Empty);

                    key = "Name" + index.ToString("D3", CultureInfo.InvariantCulture);
                    string name = document.GetValueAsString(sectionName, key, string.Empty);

                    key = "Colume" + index.ToString("D3", CultureInfo.InvariantCulture);
                    string colume = document.GetValueAsString(sectionName, key, string.Empty);

                    key = "Element" + index.ToString("D3", CultureInfo.InvariantCulture);
                    string element = document.GetValueAsString(sectionName, key, string.Empty);

                    this.IndexList.Add(new IndexItem(item, name, colume, element));
                }
            }
        }

        /// <summary>
        /// Writes the same keys Load reads; the naming scheme is saved through FileNamingScheme to
        /// fileName, while everything else goes into document.
        /// </summary>
        public void Save(IniDocument document, string sectionName, string fileName)
        {
            document.SetValueAsInt(sectionName, "CreateLog", this.CreateLog ? 1 : 0);
            document.SetValueAsString(sectionName, "LogPath", this.LogPath);
            document.SetValueAsString(sectionName, "LogFileName", this.LogFileName);
            document.SetValueAsInt(sectionName, "LogLocation", (int)this.LogLocation);
            document.SetValueAsInt(sectionName, "OverwriteFile", this.OverwriteFile ? 1 : 0);

            document.SetValueAsInt(sectionName, "LogFormat", (int)this.LogFormat);
            document.SetValueAsInt(sectionName, "LogUnit", (int)this.LogUnit);

            this.FileNamingScheme.Save(fileName, sectionName);

            // Element is written with the other fields, so it survives a save-load round trip.
            document.SetValueAsInt(sectionName, "KeyCount", this.IndexList.Count);
            // Keys under higher indexes left from a longer earlier list are not removed here; Load
            // reads only KeyCount entries, so they are ignored.
            for (int index = 0; index < this.IndexList.Count; index++)
            {
                string key = "Item" + index.ToString("D3", CultureInfo.InvariantCulture);
                document.SetValueAsString(sectionName, key, this.IndexList[index].Key);

                key = "Name" + index.ToString("D3", CultureInfo.InvariantCulture);
                document.SetValueAsString(sectionName, key, this.IndexList[index].Name);

                key = "Colume" + index.ToString("D3", CultureInfo.InvariantCulture);
                document.SetValueAsString(sectionName, key, this.IndexList[index].Colume);

                key = "Element" + index.ToString("D3", CultureInfo.InvariantCulture);
                document.SetValueAsString(sectionName, key, this.IndexList[index].Element ?? string.Empty);
            }
        }

        /// <summary>
        /// Holds the counter item for the next file name; null until the first UpdateCounterItem
        /// call and kept for the life of this instance, so consecutive calls give consecutive
        /// numbers.
        /// </summary>
        private CounterCharacterNamingItem LogCounter { get; set; }  //カウンター 連番の数字を取得する為

        /// <summary>
        /// The naming scheme and counter come from logSettings, but the extension comes from this
        /// instance's LogFormat; pageNum picks the page whose file name fills the file-name
        /// placeholder.
        /// </summary>
        public string GetOutputFilePath(string folder, LogOutputSetting logSettings, IImageDatabase imageDb, int pageNum = 0)
        {
            //指定されているカウンター 連番項目を見つける
            FileNamingScheme fileNamingScheme = UpdateCounterItem(logSettings);
            //プロダクト名用のアイテムを作る
            fileNamingScheme.SetFormNameItem();
            
            string fileName = string.Empty;
            // An empty scheme text falls back to Index without placeholder replacement; otherwise
            // job-name placeholders are replaced before file-name ones.
            fileName = fileNamingScheme.ToString();

            if (string.IsNullOrEmpty(fileName))
            {
                fileName = "Index";
            }
            else
            {
                fileName = ReplaceJobNameToValue_ByImageProperty(fileName, logSettings, imageDb);
                fileName = ReplaceFileNameToValue_ByImageProperty(fileName, logSettings, imageDb, pageNum);
            }

            // Example: folder "out", name "Index0001" and LogFormat XML give Path.Combine("out",
            // "Index0001") + ".xml"; CSV and the Excel and unified formats all get .csv.
            if (this.LogFormat == LogFormatIndex.TXT)
            {
                fileName = Path.Combine(folder, fileName) + ".txt";
            }
            else if (this.LogFormat == LogFormatIndex.XML)
            {
                fileName = Path.Combine(folder, fileName) + ".xml";
            }
            else
            {
                fileName = Path.Combine(folder, fileName) + ".csv";
            }

            return fileName;
        }

        /// <summary>
        /// カウンター 連番項目を探し、固有のパラメータが加算された物に更新する。
        /// （ログ出力単位毎に連番が増える）
        /// </summary>
        /// <param name="logSettings"></param>
        /// <returns></returns>
        /// 
        private FileNamingScheme UpdateCounterItem(LogOutputSetting logSettings)
        {
            //カウンター  連番の新しいパラメータを設定する
            FileNamingScheme fileNamingScheme = new FileNamingScheme();

            //カウンターの現在値を確認
            int fileNameCounter = LogCounter?.Counter ?? 0;
            
            // 指定されているカウンター 連番項目を見つける
            // カウンター 連番はグループ化されたアイテムの中にある
            // カウンター 連番が見つかったらパラメータを変更した後、元の場所へ格納し直す
            // それ以外のアイテムはそのまま格納し直す
            foreach (INamingSchemeItem item in logSettings.FileNamingScheme.Items)
            {
                // Builds a new scheme mirroring logSettings' items, with each counter item
                // replaced by the current LogCounter; groups are rebuilt item by item and other
                // items are added as the same objects. Trace with a stored counter of 1: on the
                // first call LogCounter is null so fileNameCounter is 0, the value 1 is used and
                // LogCounter moves to 2; the next call uses 2 and moves to 3.
                if (item is NamingGroupSchemeItem naming)
                {
                    // A new group object is created for each group in the source scheme, so each
                    // group keeps only its own items.
                    NamingGroupSchemeItem newGroup = new NamingGroupSchemeItem();
                    //グループの中
                    foreach (var subItem in naming.Items)
                    {
                        // Several counter items share one sequence: only while fileNameCounter is
                        // 0 is the stored value read, so two counters starting at 1 receive 1 and
                        // 2 in the same call.
                        if (subItem is CounterCharacterNamingItem csItem)
                        {
                            //抽出したパラメータから、更新用データ作成
                            if (fileNameCounter == 0)
                            {
                                //初回は格納されている数値を使う
                                LogCounter = new CounterCharacterNamingItem(csItem.NumberOfDigit, csItem.Counter);  
                            }
                            // This LogCounter object goes into the new scheme and a new object
                            // replaces LogCounter afterwards, so the returned scheme keeps the
                            // value it was built with.
                            newGroup.AddItem(LogCounter);                       //格納
                            fileNameCounter = LogCounter.Counter + 1;           //次回用にカウンタをインクリメント
                            // The next-value item keeps the source item's digit count; when
                            // SaveCounter is set it is also handed to the source item through
                            // SetCounterSource.
                            LogCounter = new CounterCharacterNamingItem(csItem.NumberOfDigit, fileNameCounter);  //抽出したパラメータと更新カウンターから、次回用の更新データ作成

                            //SaveCounter=trueの場合に更新情報をコピー（Citirixなど他でクリアされてしまうので、レジストリにカウント数を保持して起動時に引き継ぐ）
                            if (csItem.SaveCounter)
                            {
                                //格納されているカウンター 連番の内容を上書き
                                csItem.SetCounterSource(LogCounter);
                            }
                        }
                        else
                        {
                            newGroup.AddItem(subItem);                         //格納
                        }
                    }
                    fileNamingScheme.Add(newGroup);
                }
                else
                {
                    // Top-level counters follow the same steps as grouped ones and draw from the
                    // same sequence.
                    if (item is CounterCharacterNamingItem csItem)
                    {
                        // 抽出したパラメータから、更新用データ作成
                        if (fileNameCounter == 0)
                        {
                            //初回は格納されている数値を使う
                            LogCounter = new CounterCharacterNamingItem(csItem.NumberOfDigit, csItem.Counter);  
                        }
                        fileNamingScheme.Add(LogCounter);                       //格納
                        fileNameCounter = LogCounter.Counter + 1;               //次回用にカウンターをインクリメント
                        LogCounter = new CounterCharacterNamingItem(csItem.NumberOfDigit, fileNameCounter);  //抽出したパラメータと更新カウンターから、次回用の更新データ作成

                        //SaveCounter=trueの場合に更新情報をコピー（Citirixなど他でクリアされてしまうので、レジストリにカウント数を保持して起動時に引き継ぐ）
                        if (csItem.SaveCounter)
                        {
                            //格納されているカウンター 連番の内容を上書き
                            csItem.SetCounterSource(LogCounter);
                        }
                    }
                    else
                    {
                        fileNamingScheme.Add(item);
                    }
                }
            }

            return fileNamingScheme;
        }

        /// <summary>
        /// "ジョブ名"情報を一旦テキスト置換でジョブ名に置き換える。
        /// </summary>
        /// <param name="fileName">ログ名</param>
        /// <param name="setting">ログ設定</param>
        /// <param name="imageDb">仮想イメージDB</param>
        /// <returns></returns>
        private static string ReplaceJobNameToValue_ByImageProperty(string fileName, LogOutputSetting setting, IImageDatabase imageDb)
        {
            // Only JobNameNamingItem entries inside groups are replaced; each one's ToString text
            // is replaced everywhere in fileName by page 0's JobName property, and a null JobName
            // removes that text, as string.Replace does with a null replacement.
            foreach (INamingSchemeItem item in setting.FileNamingScheme.Items)
            {
                if (item is NamingGroupSchemeItem naming)
                {
                    foreach (var subItem in naming.Items)
                    {
                        if (subItem is JobNameNamingItem jnItem)
                        {
                            var jobName = (string)imageDb.GetImageProperty(0, "JobName");
                            //"ジョブ名"文字列をジョブ名に置き換える
                            fileName = fileName.Replace(jnItem.ToString(), jobName);
                        } 
                    }
                }
            }
            return fileName;
        }

        /// <summary>
        /// "ファイル名"情報を一旦テキスト置換でファイル名に置き換える。
        /// </summary>
        /// <param name="fileName">ログ名</param>
        /// <param name="setting">ログ設定</param>
        /// <param name="imageDb">仮想イメージDB</param>
        /// <returns></returns>
        private static string ReplaceFileNameToValue_ByImageProperty(string fileName, LogOutputSetting setting, IImageDatabase imageDb, int pageNum)
        {
            // Works like the job-name replacement but reads the FileName property of page pageNum,
            // falling back to that page's image file name when the property is null.
            foreach (INamingSchemeItem item in setting.FileNamingScheme.Items)
            {
                if (item is NamingGroupSchemeItem naming)
                {
                    foreach (var subItem in naming.Items)
                    {
                        if (subItem is FileNameNamingItem fnItem)
                        {
                            var name = (string)imageDb.GetImageProperty(pageNum, "FileName");
                            //対象のドキュメントを取得する　プロパティにファイル名が無かったら取得し直す("RampOutputWithoutSwitch"等で印刷ログを先に出力している時に発生)
                            if (name == null) {
                                name = Path.GetFileName(imageDb.GetImageFile(pageNum).FileName);
                            }
                            // Example: scan01.tif becomes scan01, which then replaces each
                            // occurrence of the item's ToString text.
                            name = Path.GetFileNameWithoutExtension(name); //拡張子を除いたファイル名にする

                            //"ファイル名"文字列をファイル名に置き換える
                            fileName = fileName.Replace(fnItem.ToString(), name);
                        }
                    }
                }
            }
            return fileName;
        }

        //------------------------------------------------------     //EPSON個別ログ

        public string GetOutputFilePath(string folder)      //EPSON個別ログ
        {
            // Builds the path from LogFileName alone, without the naming scheme, counter or
            // placeholders.
            string fileName = this.LogFileName;
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = "Index";
            }
            try
            {
                // Strips both directory and extension, e.g. Index.csv becomes Index; if the call
                // throws, the name is used as it stands.
                fileName = Path.GetFileNameWithoutExtension(fileName);
            }
            catch { }

            // Same extension choice as the other overload: TXT and XML get their own, every other
            // format gets .csv.
            if (this.LogFormat == LogFormatIndex.TXT)
            {
                fileName = Path.Combine(folder, fileName) + ".txt";
            }
            else if (this.LogFormat == LogFormatIndex.XML)
            {
                fileName = Path.Combine(folder, fileName) + ".xml";
            }
            else
            {
                fileName = Path.Combine(folder, fileName) + ".csv";
            }

            return fileName;
        }

        public void DisableUserIndexOutput()
        {
            // An exception, such as one from a null Key, ends the loop silently and leaves the
            // entries not yet visited in place.
            try
            {
                // Walks from the end so removing an item does not shift the entries still to be
                // visited; every entry whose key starts with User. is removed.
                for (int i = this.GetIndexList().Count; i > 0; i--)
                {
                    IndexItem indexItem = this.GetIndexList().ElementAt(i - 1);

                    if (indexItem.Key.StartsWith("User."))
                    {
                        // ClientInfo出力しない場合はClientInfoKeyで始まるIndexをリストから除外する
                        this.GetIndexList().Remove(indexItem);
                    }
                }
            }
            catch { }
        }
    }
}
