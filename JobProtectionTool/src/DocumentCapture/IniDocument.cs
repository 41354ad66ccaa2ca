namespace DocumentCapture
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Ini file read and write class.
    /// </summary>
    public class IniDocument
    {
        /// <summary>
        ///  If section key is none, this key is used.
        /// </summary>
        public const string RootSectionKey = "-";

        /// <summary>
        /// Ini-format dictionary.
        /// [key][section] = value.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> iniData = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Empty ini object create.
        /// </summary>
        public IniDocument()
        {
        }

        /// <summary>
        /// Load from file.
        /// </summary>
        /// <param name="fileName">Read from filename.</param>
        public void Load(string fileName)
        {
            // A missing file is not an error and leaves the current data untouched, because the
            // clearing step runs only once a file is opened.
            if (!File.Exists(fileName))
            {
                return;
            }

            // Encoding.Default applies only when no byte order mark is found; the UTF-16 mark that
            // Save writes is detected here, so a saved file reads back correctly.
            using (StreamReader sr = new StreamReader(fileName, Encoding.Default, true))
            {
                this.Load(sr);
            }
        }

        /// <summary>
        /// Load from string.
        /// </summary>
        /// <param name="data">Contain ini-format data.</param>
        public void CreateFromString(string data)
        {
            // Accepts text in the layout ToString produces; any data already held is replaced, not
            // merged.
            using (TextReader sr = new StringReader(data))
            {
                this.Load(sr);
            }
        }

        /// <summary>
        /// Get section-keys.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <returns>Key list.</returns>
        public IEnumerable<string> GetSectionKeys(string sectionName)
        {
            // An unknown section yields an empty sequence rather than an exception. As an
            // iterator, this check runs only when the caller starts enumerating.
            if (!this.iniData.ContainsKey(sectionName))
            {
                yield break;
            }

            Dictionary<string, string>.KeyCollection keys = this.iniData[sectionName].Keys;

            foreach (string key in keys)
            {
                yield return key;
            }
        }

        /// <summary>
        /// Load main-procedure.
        /// </summary>
        /// <param name="sr">Input text.</param>
        private void Load(TextReader sr)
        {
            // Each load replaces all data; entries from an earlier load are not kept.
            this.iniData.Clear();
            // Records before any section header go to RootSectionKey, so "Salt=x" on the first
            // line is stored under section "-".
            string sectionName = IniDocument.RootSectionKey;
            while (sr.ReadLine() is string line)
            {
                // Empty lines must be skipped because ParseString reads line[0]. Whitespace-only
                // lines still pass and are dropped later for lacking '='.
                if (line.Length <= 0)
                {
                    continue;
                }

                sectionName = this.ParseString(sectionName, line);
            }
        }

        /// <summary>
        /// Parse this string.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <param name="line">Text-Line string.</param>
        /// <returns>Section name.</returns>
        private string ParseString(string sectionName, string line)
        {
            // Only the first character is tested, so a line with leading spaces before ';' or '['
            // is treated as a record.
            switch (line[0])
            {
                case ';':
                    break;
                case '[':
                    int index = line.IndexOf(']');
                    // A header without ']' keeps the previous section. "[]" or "[ ]" gives an
                    // empty name, and records under it are dropped until the next header.
                    if (index > 0)
                    {
                        sectionName = line.Substring(1, index - 1);
                        sectionName = sectionName.Trim();
                    }

                    break;
                default:
                    this.AddSectionValue(sectionName, line);
                    break;
            }

            // The returned name carries over to the next line.
            return sectionName;
        }

        /// <summary>
        /// Add a record in the 'iniData' dictionary.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <param name="line">Text-Line string.</param>
        private void AddSectionValue(string sectionName, string line)
        {
            string valueString = string.Empty;
            string valueKey = string.Empty;

            if (!string.IsNullOrEmpty(sectionName))
            {
                // Record found?
                int index = line.IndexOf('=');
                // index > 0 requires at least one character before '='. The split is at the first
                // '=', so "Hash=a=b" stores key "Hash" with value "a=b".
                if (index > 0)
                {
                    valueKey = line.Substring(0, index);
                    valueString = line.Substring(index + 1, line.Length - index - 1);
                    valueKey = valueKey.Trim();
                    valueString = valueString.Trim();
                    // Entries whose key or value is empty after trimming are discarded, so "Salt="
                    // loads as absent and the getters return their default.
                    if (!string.IsNullOrEmpty(valueKey) && !string.IsNullOrEmpty(valueString))
                    {
                        // Sections are created on the first valid record, so a header with no
                        // valid records leaves HasSection false.
                        if (!this.iniData.ContainsKey(sectionName))
                        {
                            this.iniData[sectionName] = new Dictionary<string, string>();
                        }

                        // A duplicate key in the same section overwrites the earlier one; the last
                        // line wins.
                        this.iniData[sectionName][valueKey] = valueString;
                    }
                }
            }
        }

        /// <summary>
        /// Read value data in unsigned integer.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <param name="valueKey">Value key.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Return value.</returns>
        public uint GetValueAsUint(string sectionName, string valueKey, uint defaultValue)
        {
            uint valueUint;

            if (this.iniData.ContainsKey(sectionName)
                && this.iniData[sectionName].ContainsKey(valueKey))
            {
                try
                {
                    // Negative text such as "-1" raises OverflowException and yields the default,
                    // the same as non-numeric text.
                    valueUint = uint.Parse(this.iniData[sectionName][valueKey], CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    valueUint = defaultValue;
                }
                catch (OverflowException)
                {
                    valueUint = defaultValue;
                }
            }
            else
            {
                return defaultValue;
            }

            return valueUint;
        }

        /// <summary>
        /// Read from INI-file value data in signed integer.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <param name="valueKey">Value key.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Return value.</returns>
        public int GetValueAsInt(string sectionName, string valueKey, int defaultValue)
        {
            int valueInt;

            if (this.iniData.ContainsKey(sectionName)
                && this.iniData[sectionName].ContainsKey(valueKey))
            {
                try
                {
                    // Text outside the int range, such as "3000000000", yields the default.
                    valueInt = int.Parse(this.iniData[sectionName][valueKey], CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    valueInt = defaultValue;
                }
                catch (OverflowException)
                {
                    valueInt = defaultValue;
                }
            }
            else
            {
                return defaultValue;
            }

            return valueInt;
        }

        /// <summary>
        /// Read from INI-file value data in signed integer, telling whether the key exists.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <param name="valueKey">Value key.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <param name="exists">Set to whether the key exists in the section.</param>
        /// <returns>Return value.</returns>
        public int GetValueAsInt(string sectionName, string valueKey, int defaultValue, ref bool exists)
        {
            exists = this.HasKey(sectionName, valueKey);
            return this.GetValueAsInt(sectionName, valueKey, defaultValue);
        }

        /// <summary>
        /// Read from INI-file value data in double.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <param name="valueKey">Value key.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Return value.</returns>
        public double GetValueAsDouble(string sectionName, string valueKey, double defaultValue)
        {
            double valueDouble;

            if (this.iniData.ContainsKey(sectionName)
                && this.iniData[sectionName].ContainsKey(valueKey))
            {
                try
                {
                    // Under the invariant culture '.' is the decimal point and ',' is accepted as
                    // a group separator, so "1,5" parses as 15.
                    valueDouble = double.Parse(this.iniData[sectionName][valueKey], CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    valueDouble = defaultValue;
                }
                catch (OverflowException)
                {
                    valueDouble = defaultValue;
                }
            }
            else
            {
                return defaultValue;
            }

            return valueDouble;
        }

        /// <summary>
        /// Read from INI-file value data in string.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <param name="valueKey">Value key.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Return value.</returns>
        public string GetValueAsString(string sectionName, string valueKey, string defaultValue)
        {
            if (this.iniData.ContainsKey(sectionName)
                && this.iniData[sectionName].ContainsKey(valueKey))
            {
                return this.iniData[sectionName][valueKey];
            }

            return defaultValue;
        }

        /// <summary>
        /// Write int value.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <param name="valueKey">Value key.</param>
        /// <param name="value">Value.</param>
        public void SetValueAsInt(string sectionName, string valueKey, int value)
        {
            if (!this.iniData.ContainsKey(sectionName))
            {
                this.iniData[sectionName] = new Dictionary<string, string>();
            }

            // Invariant culture keeps the text readable by GetValueAsInt whatever the system
            // locale.
            this.iniData[sectionName][valueKey] = value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Write double value.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <param name="valueKey">Value key.</param>
        /// <param name="value">Value.</param>
        public void SetValueAsDouble(string sectionName, string valueKey, double value)
        {
            if (!this.iniData.ContainsKey(sectionName))
            {
                this.iniData[sectionName] = new Dictionary<string, string>();
            }

            // Written with '.' as the decimal point. ToString without "R" keeps 15 significant
            // digits, so a reloaded value can differ in its last bits.
            this.iniData[sectionName][valueKey] = value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Write string value.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <param name="valueKey">Value key.</param>
        /// <param name="value">Value.</param>
        public void SetValueAsString(string sectionName, string valueKey, string value)
        {
            if (!this.iniData.ContainsKey(sectionName))
            {
                this.iniData[sectionName] = new Dictionary<string, string>();
            }

            // Stored without trimming or checks. Load trims on read and drops empty values, so an
            // empty string written here does not survive a save and reload.
            this.iniData[sectionName][valueKey] = value;
        }

        /// <summary>
        /// Save this as a INI-file.
        /// </summary>
        /// <param name="fileName">Ini-file name.</param>
        public void Save(string fileName)
        {
            // Only IOException is swallowed, so a failed write is silent; other exceptions such as
            // UnauthorizedAccessException reach the caller.
            try
            {
                // The folder is created only when the file is missing; an existing file implies
                // its folder exists.
                string directoryName = Path.GetDirectoryName(fileName);
                if (!File.Exists(fileName) && !string.IsNullOrEmpty(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }

                // false overwrites the whole file. UTF-16 with a byte order mark, which Load
                // detects.
                using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.Unicode))
                {
                    // All sections
                    foreach (string key in this.iniData.Keys)
                    {
                        // The root section is written as "[-]", so on reload its records return to
                        // RootSectionKey.
                        sw.WriteLine("[" + key + "]");

                        // All records
                        foreach (string keyString in this.iniData[key].Keys)
                        {
                            sw.WriteLine(keyString + "=" + this.iniData[key][keyString]);
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Return all data as INI-Format string.
        /// </summary>
        /// <returns>INI-Format string.</returns>
        public override string ToString()
        {
            StringBuilder strFile = new StringBuilder();

            // all sections
            foreach (string keyString in this.iniData.Keys)
            {
                // Same layout as Save, so CreateFromString can parse the result.
                strFile.Append("[" + keyString + "]" + Environment.NewLine);

                // all records
                foreach (string dataKeyString in this.iniData[keyString].Keys)
                {
                    strFile.Append(dataKeyString + "=" + this.iniData[keyString][dataKeyString] + Environment.NewLine);
                }
            }

            return strFile.ToString();
        }

        /// <summary>
        /// Return whether section name exist or not.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <returns>Existing: true, Not existing: false.</returns>
        public bool HasSection(string sectionName)
        {
            return this.iniData.ContainsKey(sectionName);
        }

        /// <summary>
        /// Return whether the key exists in the section or not.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <param name="valueKey">Value key.</param>
        /// <returns>Existing: true, Not existing: false.</returns>
        public bool HasKey(string sectionName, string valueKey)
        {
            return this.HasSection(sectionName) && this.iniData[sectionName].ContainsKey(valueKey);
        }

        /// <summary>
        /// Delete section in iniData dictionary.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        public void DeleteSection(string sectionName)
        {
            if (this.HasSection(sectionName))
            {
                this.iniData.Remove(sectionName);
            }
        }
    }
}
