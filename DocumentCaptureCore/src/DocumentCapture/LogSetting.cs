/*
 * Holds the settings for writing an index log and persists them to one section of an IniDocument.
 * Save writes the flags, file name, folder choice and format, then the built-in key names and the
 * ordered user index entries under numbered item names. Load reads the same names back.
 * GetOutputFilePath turns the file name and format into the log file's path inside a given folder.
 * The user entry list is edited in place by position through the move, rename and delete methods,
 * so callers need indexes that match its current order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace DocumentCapture
{
    public class LogSetting
    {
        /// <summary>Default section name for the initialization file. </summary>
        public const string DefaultSectionKey = "LogSettings";

        public enum LogFormatIndex
        {
            CSV,
            XML
        }

        public enum LogLocationIndex
        {
            ImageFolder,
            CustomFolder
        }


        /// <summary>
        /// Used by the parameterless constructor; Load replaces _keys with whatever the section
        /// lists.
        /// </summary>
        private static readonly String[] defaultKeys = {
            "JobName",
            "ScanPageNumber",
            "TotalScanPageCount",
            "DocumentPageNumber",
            "TotalDocumentPageCount",
            "FilePath" };

        private String[] _keys = new String[0];

        private List<IndexItem> UserIndexList { get; set; } = new List<IndexItem>();

        /// <summary>
        /// CreateLog and OverwriteFile are left false here.
        /// </summary>
        public LogSetting()
        {
            LogLocation = LogLocationIndex.ImageFolder;
            LogFileName = "indexlog";
            LogFormat = LogFormatIndex.CSV;
            LogPath = string.Empty;
            _keys = defaultKeys;
        }

        /// <summary>
        /// _keys is assigned by reference, so both instances share one array. Each user entry is
        /// copied into a new IndexItem, so renaming or reselecting in one instance does not touch
        /// the other.
        /// </summary>
        public LogSetting(LogSetting logSettings)
        {
            LogFormat = logSettings.LogFormat;
            LogLocation = logSettings.LogLocation;
            LogFileName = logSettings.LogFileName;
            LogPath = logSettings.LogPath;
            CreateLog = logSettings.CreateLog;
            OverwriteFile = logSettings.OverwriteFile;
            _keys = logSettings._keys;
            foreach(IndexItem item in logSettings.UserIndexList)
            {
                UserIndexList.Add(new IndexItem(item.Key, item.Name, item.Colume, item.Element));
            }
        }

        public String LogFileName { get; set; }

        public bool CreateLog { get; set; }

        public string LogPath { get; set; }

        public LogLocationIndex LogLocation { get; set; }

        public LogFormatIndex LogFormat { get; set; }

        public bool OverwriteFile { get; set; }

        /// <summary>
        /// Stores the caller's array itself rather than a copy, so later changes to it show in
        /// GetKeys and Save.
        /// </summary>
        public void SetLogKeys(String[] keys)
        {
            _keys = keys;
        }

        public String[] GetKeys()
        {
            return _keys;
        }

        /// <summary>
        /// Returns the live list, so changes made by the caller alter this setting and what Save
        /// writes.
        /// </summary>
        public List<IndexItem> GetUserIndexList()
        {
            return UserIndexList;
        }

        public void AddUserIndex(string key,string name,string colume,string element=null)
        {
            UserIndexList.Add(new IndexItem(key, name, colume, element));
        }

        public void ResetUesrIndex()
        {
            UserIndexList.Clear();
        }

        public void DeleteUserIndex(string key)
        {
            // Keys are compared with ordinal string equality, and only the first match is removed;
            // no match leaves the list unchanged.
            var item = UserIndexList.Find(o => o.Key == key);
            if (item != null)
            {
                UserIndexList.Remove(item);
            }
        }

        public void DeleteUserIndex(int index )
        {
            UserIndexList.RemoveAt(index);
        }

        public void RenameUserIndex(int index,string name)
        {
            UserIndexList[index].Name = name;
        }

        public void ReSelectElementUserIndex(int index,string element)
        {
            UserIndexList[index].Element = element;
        }

        /// <summary>
        /// Swaps the entry with the previous one; at index 0, index-1 is negative and the list
        /// indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public void MoveUpUserIndex(int index)
        {
            var temp = UserIndexList[index];
            UserIndexList[index] = UserIndexList[index-1];
            UserIndexList[index - 1] = temp;
        }

        /// <summary>
        /// Swaps the entry with the next one; the last index has no successor, so the indexer
        /// throws.
        /// </summary>
        public void MoveDownUserIndex(int index)
        {
            var temp = UserIndexList[index];
            UserIndexList[index] = UserIndexList[index + 1];
            UserIndexList[index + 1] = temp;
        }

        /// <param name="document"></param>
        /// <param name="sectionName"></param>
        public void Load(IniDocument document, string sectionName)
        {
            // A flag is true for any positive stored value, which matches the 1 or 0 that Save
            // writes; a missing key gives the default shown.
            CreateLog = document.GetValueAsInt(sectionName, "CreateLog", 0) > 0;
            LogPath = document.GetValueAsString(sectionName, "LogPath", string.Empty);
            LogFileName = document.GetValueAsString(sectionName, "LogFileName", "indexlog");
            // The stored integer is cast to the enum without a range check, so 0 and 1 map to the
            // declared members and other numbers pass through as unnamed values.
            LogLocation = (LogLocationIndex)document.GetValueAsInt(sectionName, "LogLocation", 0);
            LogFormat = (LogFormatIndex)document.GetValueAsInt(sectionName, "LogFormat", 0);
            OverwriteFile = document.GetValueAsInt(sectionName, "OverwriteFile", 0) > 0;

            int keyCount = document.GetValueAsInt(sectionName, "KeyCount", 0);
            // Keys are read as Item000, Item001 and so on, up to KeyCount entries. A KeyCount of 0
            // yields an empty array, and a negative count leaves _keys as it was.
            if (keyCount >= 0)
            {
                _keys = new String[keyCount];
                for (int i = 0; i < _keys.Length; ++i)
                {
                    string keyItem = "Item" + i.ToString("D3", CultureInfo.InvariantCulture);
                    _keys[i] = document.GetValueAsString(sectionName, keyItem, string.Empty);
                }
            }
            // User entries are appended to the list as it stands; it is not cleared first. Colume
            // is not stored in the section, so each loaded entry gets an empty Colume.
            keyCount = document.GetValueAsInt(sectionName, "UserKeyCount", 0);
            if (keyCount >= 0)
            {
                for (int i = 0; i < keyCount; ++i)
                {
                    string keyItem = "UserItem" + i.ToString("D3", CultureInfo.InvariantCulture);
                    string key = document.GetValueAsString(sectionName, keyItem, string.Empty);

                    string nameItem = "UserName" + i.ToString("D3", CultureInfo.InvariantCulture);
                    string name = document.GetValueAsString(sectionName, nameItem, string.Empty);

                    string elementItem = "UserElement" + i.ToString("D3", CultureInfo.InvariantCulture);
                    string element = document.GetValueAsString(sectionName, elementItem, string.Empty);

                    UserIndexList.Add(new IndexItem(key, name,string.Empty, element));
                }
            }
        }

        /// <param name="document"></param>
        /// <param name="sectionName"></param>
        public void Save(IniDocument document, string sectionName)
        {
            document.SetValueAsInt(sectionName, "CreateLog", CreateLog ? 1 : 0);
            document.SetValueAsString(sectionName, "LogPath", LogPath);
            document.SetValueAsString(sectionName, "LogFileName", LogFileName);
            document.SetValueAsInt(sectionName, "LogLocation", (int)LogLocation);
            document.SetValueAsInt(sectionName, "OverwriteFile", OverwriteFile ? 1 : 0);
            document.SetValueAsInt(sectionName, "LogFormat", (int)LogFormat);
            // KeyCount is written first so that Load knows how many numbered keys to read; D3
            // gives three digits, so index 7 becomes Item007.
            document.SetValueAsInt(sectionName, "KeyCount", _keys.Length);
            for (int i = 0; i < _keys.Length; ++i)
            {
                string item = "Item" + i.ToString("D3", CultureInfo.InvariantCulture);
                // A null key is written as an empty string, which Load reads back as empty, not
                // null.
                if (string.IsNullOrEmpty(_keys[i]))
                {
                    document.SetValueAsString(sectionName, item, string.Empty);
                }
                else
                {
                    document.SetValueAsString(sectionName, item, _keys[i]);
                }
            }
            // Each user entry is written as three keys that share one number (UserItemNNN,
            // UserNameNNN and UserElementNNN), matching what Load reads.
            document.SetValueAsInt(sectionName, "UserKeyCount", UserIndexList.Count);
            for (int i = 0; i < UserIndexList.Count; ++i)
            {
                string keyItem = "UserItem" + i.ToString("D3", CultureInfo.InvariantCulture);
                document.SetValueAsString(sectionName, keyItem, UserIndexList[i].Key);
                string nameItem = "UserName" + i.ToString("D3", CultureInfo.InvariantCulture);
                document.SetValueAsString(sectionName, nameItem, UserIndexList[i].Name);
                string elementItem = "UserElement" + i.ToString("D3", CultureInfo.InvariantCulture);
                document.SetValueAsString(sectionName, elementItem, UserIndexList[i].Element);
            }
        }

        /// <param name="folder"></param>
        public string GetOutputFilePath( string folder)
        {
            // A null or empty name falls back to indexlog.
            var fileName = LogFileName;
            if ( string.IsNullOrEmpty( fileName))
            {
                fileName = "indexlog";
            }

            try
            {
                // Strips any directory part and extension, so scan.txt becomes scan; if this
                // throws, the name is kept as it was.
                fileName = Path.GetFileNameWithoutExtension(fileName);
            }
            catch { }
            // The extension follows LogFormat, so folder logs with name scan in CSV gives logs, a
            // separator and scan.csv. LogPath and LogLocation are not consulted here.
            if (LogFormat == LogFormatIndex.CSV)
            {
                fileName = Path.Combine(folder, fileName) + ".csv";
            }
            else
            {
                fileName = Path.Combine(folder, fileName) + ".xml";
            }
            return fileName;
        }
    }
}
