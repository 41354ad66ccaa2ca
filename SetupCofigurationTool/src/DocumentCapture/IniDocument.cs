/*
 * Holds INI-style text as a two-level map from section name to key to value. The map is filled by
 * parsing a file or string line by line and read back through typed getters that fall back to a
 * caller default. Each load clears the map before parsing, so it replaces earlier contents instead
 * of merging with them. Parsing carries the current section name from line to line: a bracketed
 * header changes it, and key=value lines are stored under it, starting from the root section key.
 * Setters create sections on demand, and Save and ToString write each section as a header followed
 * by its key=value lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DocumentCapture
{
    public class IniDocument
    {// iniDataの外向け取得関係
        /// <summary>
        /// Section used for key=value lines that come before any bracketed header; Save writes it
        /// as a literal [-] header, which parses back to this same name on the next load.
        /// </summary>
        public const string RootSectionKey = "-";

        /// <summary>
        /// The outer key is the section name and the inner key the value name; both use the default
        /// case-sensitive string comparison, so "Main" and "main" are separate sections.
        /// </summary>
        Dictionary<string, Dictionary<string, string> > iniData =
            new Dictionary<string, Dictionary<string, string> >();

        public void Load(string fileName)
        {
            // A missing file returns before the map is cleared, so the existing contents stay as
            // they were.
            if (!File.Exists(fileName) )
            {
                return;
            }

            // The system default encoding is used unless a byte order mark names another, so files
            // written by Save in UTF-16 are read back correctly.
            using (StreamReader sr = new StreamReader(fileName, Encoding.Default, detectEncodingFromByteOrderMarks:true))
            {
                Load(sr);
            }
        }

        public void CreateFromString(string data)
        {
            // Text held in memory is parsed with the same rules as a file and replaces all current
            // contents.
            using (TextReader sr = new StringReader(data))
            {
                Load(sr);
            }
        }

        public IEnumerable<string> GetSectionKeys(string sectionName)
        {
            // The method is an iterator, so this check runs only when enumeration starts; an
            // unknown section yields an empty sequence instead of an error.
            if ( !iniData.ContainsKey(sectionName) )
            {
                yield break;
            }

            Dictionary<string, string>.KeyCollection keys = iniData[sectionName].Keys;
            foreach( string key in keys)
            {
                yield return key;
            }
        }

        private void Load(TextReader sr)
        {
            // Clearing first also discards any values set earlier through the setters.
            iniData.Clear();

            string currentSectionName = RootSectionKey;

            // １行ずつ解析していく
            for (string currentLine = sr.ReadLine();  currentLine  != null;  currentLine = sr.ReadLine())
            {
                // 空行は飛ばす
                if ( 0 == currentLine.Length )
                {
                    // Empty lines must be skipped here because ParseString reads line[0], which
                    // would throw on an empty string.
                    continue;
                }

                // ParseString returns the section name to use for the next line, which is how a
                // header's effect carries forward.
                currentSectionName = ParseString(currentSectionName, currentLine);
            }
        }

        private string ParseString(string sectionName, string line)
        {
            // コメントは飛ばす
            if (line[0] == ';' )
            {
                // Only the first character is tested, so a ';' or '[' preceded by spaces goes on
                // to key=value handling instead.
                return sectionName;
            }

            if (line[0] == '[' )
            {
                // []で囲まれた領域を抜く
                int endPos = line.IndexOf(']');
                // endPos is at least 1 whenever it is found, because line[0] is '['. A header with
                // no ']' keeps the previous section, and "[]" gives an empty name, under which
                // AddSectionValue drops every line until the next header.
                if (endPos > 0)
                {
                    // For "[ Main ]" endPos is 7, so Substring(1, 6) gives " Main ", trimmed to
                    // "Main"; any text after the ']' is ignored.
                    sectionName = line.Substring(1, endPos - 1);
                    sectionName = sectionName.Trim();
                }

                return sectionName;
            }

            // =が非０であるかで判定する
            AddSectionValue(sectionName, line);
            return sectionName;
        }

        private void AddSectionValue(string sectionName, string line)
        {
            string value = String.Empty;
            string key = String.Empty;

            if (String.IsNullOrEmpty(sectionName))
            {
                // An empty section name comes only from a "[]" header; values under it are
                // discarded.
                return;
            }

            int splitPos = line.IndexOf('=');

            // splitPos > 0 rejects both a line with no '=' and a line starting with '='. Only the
            // first '=' splits, so for "a = b=c" the key is "a" and the value is "b=c".
            if (splitPos > 0)
            {
                key = line.Substring(0, splitPos);
                value = line.Substring(splitPos + 1, line.Length - splitPos - 1);
            }
            else
            {
                return;
            }

            key = key.Trim();
            value = value.Trim();

            // Entries whose key or value trims to empty are dropped, so "name=" stores nothing and
            // a later read returns the caller's default.
            if (String.IsNullOrEmpty(key) || String.IsNullOrEmpty(value))
            {
                return;
            }

            // すでに同じセクション名があるか確認し、なければ作る
            if (!iniData.ContainsKey(sectionName))
            {
                iniData[sectionName] = new Dictionary<string, string>();
            }

            // A repeated key in the same section overwrites the earlier value, so the last
            // occurrence wins.
            iniData[sectionName][key] = value;
        }


        /// <summary>
        /// Parses with the invariant culture and returns the default when the section or key is
        /// absent, the text is not a number, or the number lies outside 0 to 4294967295, so "-1"
        /// yields the default.
        /// </summary>
        public uint GetValueAsUint(string sectionName, string valueKey, uint defaultValue)
        {
            uint returnVal;

            if (iniData.ContainsKey(sectionName) && iniData[sectionName].ContainsKey(valueKey))
            {

                try
                {
                    returnVal = UInt32.Parse(iniData[sectionName][valueKey], CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    returnVal = defaultValue;
                }
                catch (OverflowException)
                {
                    returnVal = defaultValue;
                }
            }
            else
            {
                return defaultValue;
            }

            return returnVal;
        }

        /// <summary>
        /// Same lookup and fallback as GetValueAsUint but over the Int32 range, so "2147483648"
        /// yields the default.
        /// </summary>
        public int GetValueAsInt(string sectionName, string valueKey, int defaultValue)
        {
            int returnVal;

            if (iniData.ContainsKey(sectionName) && iniData[sectionName].ContainsKey(valueKey))
            {

                try
                {
                    returnVal = Int32.Parse(iniData[sectionName][valueKey], CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    returnVal = defaultValue;
                }
                catch (OverflowException)
                {
                    returnVal = defaultValue;
                }
            }
            else
            {
                return defaultValue;
            }

            return returnVal;
        }

        public double GetValueAsDouble(string sectionName, string valueKey, double defaultValue)
        {
            double returnVal;

            if (iniData.ContainsKey(sectionName) && iniData[sectionName].ContainsKey(valueKey))
            {

                try
                {
                    // The invariant culture reads "1.5" as 1.5 on any machine locale, matching the
                    // form SetValueAsDouble writes.
                    returnVal = Double.Parse(iniData[sectionName][valueKey], CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    returnVal = defaultValue;
                }
                catch (OverflowException)
                {
                    returnVal = defaultValue;
                }
            }
            else
            {
                return defaultValue;
            }

            return returnVal;
        }

        public string GetValueAsString(string sectionName, string valueKey, string defaultValue)
        {
            if (iniData.ContainsKey(sectionName) && iniData[sectionName].ContainsKey(valueKey))
            {
                // The stored text is returned as is; parsed values are already trimmed and never
                // empty.
                return iniData[sectionName][valueKey];
            }
            else
            {
                return defaultValue;
            }
        }

        public void SetValueAsInt(string sectionName, string valueKey, int value)
        {
            if (!iniData.ContainsKey(sectionName))
            {
                iniData[sectionName] = new Dictionary<string, string>();
            }

            // Invariant-culture text reads back through GetValueAsInt regardless of the current
            // locale.
            iniData[sectionName][valueKey] = value.ToString(CultureInfo.InvariantCulture);
        }

        public void SetValueAsDouble(string sectionName, string valueKey, double value)
        {
            if (!iniData.ContainsKey(sectionName))
            {
                iniData[sectionName] = new Dictionary<string, string>();
            }

            // The invariant culture writes '.' as the decimal separator, which matches
            // GetValueAsDouble.
            iniData[sectionName][valueKey] = value.ToString(CultureInfo.InvariantCulture);
        }

        public void SetValueAsString(string sectionName, string valueKey, string value)
        {
            if (!iniData.ContainsKey(sectionName))
            {
                iniData[sectionName] = new Dictionary<string, string>();
            }

            // Unlike parsed values, the value is stored without trimming or any emptiness check.
            iniData[sectionName][valueKey] = value;
        }

        public void Save(string fileName)
        {
            try
            {
                // The directory is created only when the file does not exist yet.
                if (!File.Exists(fileName))
                {
                    string directoryName = System.IO.Path.GetDirectoryName(fileName);
                    if (!String.IsNullOrEmpty(directoryName))
                    {
                        Directory.CreateDirectory(directoryName);
                    }
                }
                // false means the file is replaced rather than appended to, and Encoding.Unicode
                // writes UTF-16 with a byte order mark that Load detects. An IOException stops the
                // write and is not passed on to the caller.
                using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.Unicode))
                {
                    // Sections follow the dictionary's enumeration order; comments and blank lines
                    // from the loaded file are not written.
                    foreach (string sectionName in iniData.Keys)
                    {
                        sw.WriteLine("[" + sectionName + "]");
                        foreach (string valueKey in iniData[sectionName].Keys)
                        {
                            sw.WriteLine( valueKey + "=" + iniData[sectionName][valueKey] );
                        }
                    }
                }
            }
            catch (System.IO.IOException)
            {
            }
        }

        public override string ToString()
        {
            // Builds the same text that Save writes, using Environment.NewLine line ends, in a
            // form that CreateFromString can parse.
            StringBuilder s_stream = new StringBuilder();
            foreach (string sectionName in iniData.Keys)
            {
                s_stream.Append("[" + sectionName + "]" + System.Environment.NewLine);
                foreach (string valueKey in iniData[sectionName].Keys)
                {
                    s_stream.Append(valueKey + "=" + iniData[sectionName][valueKey] + System.Environment.NewLine);
                }
            }

            return s_stream.ToString();
        }

        public bool HasSection(string sectionName)
        {
            return iniData.ContainsKey(sectionName);
        }

        public void DeleteSection(string sectionName)
        {
            if (this.HasSection(sectionName))
            {
                // Deleting a section that does not exist does nothing.
                iniData.Remove(sectionName);
            }
        }
    }
}
