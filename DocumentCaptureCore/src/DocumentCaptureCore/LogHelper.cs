using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml;
using DocumentCapture;

namespace DocumentCaptureCore
{
    /// <summary>
    /// Writes the index information of scanned pages (the image properties named by the log
    /// settings) to CSV, TXT or XML files.
    /// </summary>
    public static class LogHelper
    {
        private enum Format { Csv, Txt, Xml }

        /// <summary>
        /// Writes the global log: one row per page of the database, with the keys of the setting
        /// and its user index items.
        /// </summary>
        public static void WriteLog(LogSetting setting, string saveFolder, IImageDatabase imageDb)
        {
            string folder = setting.LogLocation == LogSetting.LogLocationIndex.CustomFolder ? setting.LogPath : saveFolder;
            var columns = new List<KeyValuePair<string, string>>();
            foreach (var key in setting.GetKeys() ?? new string[0])
            {
                columns.Add(new KeyValuePair<string, string>(key, key));
            }
            foreach (var item in setting.GetUserIndexList() ?? new List<IndexItem>())
            {
                columns.Add(new KeyValuePair<string, string>(item.Key, string.IsNullOrEmpty(item.Colume) ? item.Name : item.Colume));
            }
            Write(setting.GetOutputFilePath(folder), setting.LogFormat == LogSetting.LogFormatIndex.CSV ? Format.Csv : Format.Xml,
                !setting.OverwriteFile, columns, imageDb, 0, imageDb.ItemCount);
        }

        /// <summary>
        /// Writes one index file for the whole job.
        /// </summary>
        public static void OutputIndexInfoPerJob(LogOutputSetting setting, string saveFolder, IImageDatabase imageDb)
        {
            string folder = setting.LogLocation == LogOutputSetting.LogLocationIndex.CustomFolder ? setting.LogPath : saveFolder;
            Write(setting.GetOutputFilePath(folder, setting, imageDb), GetFormat(setting), !setting.OverwriteFile,
                GetColumns(setting), imageDb, 0, imageDb.ItemCount);
        }

        /// <summary>
        /// Writes the index file of one document: numberOfPage pages from firstPageIndex on.
        /// </summary>
        public static void OutputIndexInfoPerDocument(LogOutputSetting setting, string saveFolder, IImageDatabase imageDb, int numberOfPage, int firstPageIndex)
        {
            int count = Math.Max(0, Math.Min(numberOfPage, imageDb.ItemCount - firstPageIndex));
            Write(setting.GetOutputFilePath(saveFolder, setting, imageDb, firstPageIndex), GetFormat(setting), !setting.OverwriteFile,
                GetColumns(setting), imageDb, firstPageIndex, count);
        }

        private static Format GetFormat(LogOutputSetting setting)
        {
            switch (setting.LogFormat)
            {
                case LogOutputSetting.LogFormatIndex.TXT:
                    return Format.Txt;
                case LogOutputSetting.LogFormatIndex.XML:
                    return Format.Xml;
                default:
                    return Format.Csv;
            }
        }

        private static List<KeyValuePair<string, string>> GetColumns(LogOutputSetting setting)
        {
            var keys = setting.GetKeys();
            var columes = setting.GetColumes();
            var names = setting.GetNames();
            var columns = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < keys.Length; i++)
            {
                string title = !string.IsNullOrEmpty(columes[i]) ? columes[i] : names[i];
                columns.Add(new KeyValuePair<string, string>(keys[i], title ?? keys[i]));
            }
            return columns;
        }

        /// <summary>
        /// Writes the rows. In append mode rows go after those already in the file and the header
        /// is written only into a new file.
        /// </summary>
        private static void Write(string path, Format format, bool append, List<KeyValuePair<string, string>> columns,
            IImageDatabase imageDb, int firstPage, int pageCount)
        {
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            var rows = new List<string[]>();
            for (int page = firstPage; page < firstPage + pageCount; page++)
            {
                rows.Add(columns.Select(c => Convert.ToString(imageDb.GetImageProperty(page, c.Key), CultureInfo.InvariantCulture) ?? string.Empty).ToArray());
            }

            bool exists = File.Exists(path);
            if (format == Format.Xml)
            {
                XDocument doc = append && exists ? XDocument.Load(path) : new XDocument(new XElement("Index"));
                foreach (var row in rows)
                {
                    var page = new XElement("Page");
                    for (int i = 0; i < columns.Count; i++)
                    {
                        page.Add(new XElement(XmlConvert.EncodeLocalName(columns[i].Value), row[i]));
                    }
                    doc.Root.Add(page);
                }
                doc.Save(path);
                return;
            }

            string separator = format == Format.Csv ? "," : "\t";
            using (var writer = new StreamWriter(path, append && exists, new UTF8Encoding(true)))
            {
                if (!(append && exists))
                {
                    writer.WriteLine(string.Join(separator, columns.Select(c => Quote(c.Value, format))));
                }
                foreach (var row in rows)
                {
                    writer.WriteLine(string.Join(separator, row.Select(v => Quote(v, format))));
                }
            }
        }

        private static string Quote(string value, Format format)
        {
            value = value ?? string.Empty;
            if (format == Format.Csv)
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }
            return value.Replace("\t", " ").Replace("\r", " ").Replace("\n", " ");
        }

        /// <summary>
        /// The default column name for an index key: the key with each character that a column
        /// name may not hold (anything but letters, digits, '-' and '_') made '_'.
        /// </summary>
        public static string ConvertColume(string key)
        {
            return string.IsNullOrEmpty(key) ? string.Empty : System.Text.RegularExpressions.Regex.Replace(key, "[^a-zA-Z0-9_-]", "_");
        }
    }
}
