/*
 * Loads an action plugin assembly, asks it for an action built from a type id and a settings file,
 * passes it the target files listed in an INI-style list file, runs it, and forwards its progress
 * events. IniDocument parses that list file into a section-to-key-to-value map, and its typed
 * getters fall back to a caller-supplied default. ActionExecImpl checks that both files exist when
 * it is constructed. DoAction then loads the assembly, creates the factory and the action,
 * subscribes to progress, reads the list through LoadListFile, and finally runs the action.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using Mivolix.Action;
using System.Globalization;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ActionExec
{
    /// <summary>
    /// INIファイル操作クラス
    /// </summary>
    class IniDocument
    {
        /// <summary>
        /// Section name given to key=value lines that appear before any [section] header, because
        /// Load starts every parse in this section.
        /// </summary>
        public const string RootSectionKey = "-";

        /// <summary>
        /// Maps each section name to its key/value pairs, with the default case-sensitive string
        /// comparison; a repeated key keeps its last value.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> iniData =
            new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// ファイルから読み込みます
        /// </summary>
        public void Load(string fileName)
        {
            // Clearing first means that a missing file leaves the document empty instead of
            // keeping data from an earlier Load.
            iniData.Clear();

            if (!File.Exists(fileName))
            {
                return;
            }

            string section = RootSectionKey;
            // Byte-order-mark detection is on, so a file with a BOM (such as the UTF-16 output of
            // Save) is read in that encoding instead of the system default code page.
            using (StreamReader sr = new StreamReader(fileName, Encoding.Default, true))
            {
                string line = sr.ReadLine();
                while (line != null)
                {
                    if (line.Length > 0)
                    {
                        switch (line[0])
                        {
                            // A line is a comment only when ';' is its very first character; "
                            // ;x=1" falls through to the default branch as data.
                            case ';':
                                break;
                            case '[':
                                int closeIndex = line.IndexOf(']');
                                // A header without ']' keeps the current section. "[ file ]"
                                // becomes "file", while "[]" gives an empty name whose lines
                                // AddSectionValue then drops.
                                if (closeIndex > 0)
                                {
                                    section = line.Substring(1, closeIndex - 1);
                                    section = section.Trim();
                                }
                                break;
                            default:
                                AddSectionValue(section, line);
                                break;
                        }
                    }
                    line = sr.ReadLine();
                }
            }
        }

        private void AddSectionValue(string sectionName, string line)
        {
            int separator;
            string valueString = string.Empty, key = string.Empty;

            // Drops lines under an empty section name, which comes from a "[]" header.
            if (string.IsNullOrEmpty(sectionName))
            {
                return;
            }

            separator = line.IndexOf('=');
            // Skips lines with no '=' and lines whose first character is '='.
            if (separator <= 0)
            {
                return;
            }

            key = line.Substring(0, separator);
            // Splits at the first '=', so "a = b=c" gives key "a" and value "b=c".
            valueString = line.Substring(separator + 1, line.Length - separator - 1);
            key = key.Trim();
            valueString = valueString.Trim();
            // An entry with an empty value is not stored at all, so the getters treat it as
            // missing and return their default.
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(valueString))
            {
                return;
            }

            if (!this.iniData.ContainsKey(sectionName))
            {
                this.iniData[sectionName] = new Dictionary<string, string>();
            }

            this.iniData[sectionName][key] = valueString;
        }

        /// <summary>
        /// Returns defaultValue when the section or key is missing or the text does not parse; for
        /// example "-1" raises OverflowException and "abc" raises FormatException.
        /// </summary>
        internal uint GetValueAsUint(string sectionName, string valueKey, uint defaultValue)
        {
            uint result;

            if (!(this.iniData.ContainsKey(sectionName) && this.iniData[sectionName].ContainsKey(valueKey)))
            {
                return defaultValue;
            }

            try
            {
                result = uint.Parse(this.iniData[sectionName][valueKey], CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                result = defaultValue;
            }
            catch (OverflowException)
            {
                result = defaultValue;
            }

            return result;
        }

        /// <summary>
        /// Same lookup and fallback as GetValueAsUint; "3000000000" exceeds int and yields
        /// defaultValue.
        /// </summary>
        public int GetValueAsInt(string sectionName, string valueKey, int defaultValue)
        {
            int result;

            if (!(this.iniData.ContainsKey(sectionName) && this.iniData[sectionName].ContainsKey(valueKey)))
            {
                return defaultValue;
            }

            try
            {
                result = int.Parse(this.iniData[sectionName][valueKey], CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                result = defaultValue;
            }
            catch (OverflowException)
            {
                result = defaultValue;
            }

            return result;
        }

        /// <summary>
        /// Parsing uses the invariant culture, so the decimal separator must be '.' whatever the
        /// machine's locale.
        /// </summary>
        public double GetValueAsDouble(string sectionName, string valueKey, double defaultValue)
        {
            double result;

            if (!(this.iniData.ContainsKey(sectionName) && this.iniData[sectionName].ContainsKey(valueKey)))
            {
                return defaultValue;
            }

            try
            {
                result = double.Parse(this.iniData[sectionName][valueKey], CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                result = defaultValue;
            }
            catch (OverflowException)
            {
                result = defaultValue;
            }

            return result;
        }

        /// <summary>
        /// Returns the stored text unparsed, or defaultValue when the section or key is absent.
        /// </summary>
        public string GetValueAsString(string sectionName, string valueKey, string defaultValue)
        {
            return this.iniData.ContainsKey(sectionName)
                        && this.iniData[sectionName].ContainsKey(valueKey)
                        ? this.iniData[sectionName][valueKey]
                        : defaultValue;
        }

        /// <summary>
        /// The setters create the section on demand and overwrite any existing value for the key.
        /// </summary>
        public void SetValueAsInt(string sectionName, string valueKey, int value)
        {
            if (!this.iniData.ContainsKey(sectionName))
            {
                this.iniData[sectionName] = new Dictionary<string, string>();
            }

            this.iniData[sectionName][valueKey] = value.ToString(CultureInfo.InvariantCulture);
        }

        public void SetValueAsDouble(string sectionName, string valueKey, double value)
        {
            if (!this.iniData.ContainsKey(sectionName))
            {
                this.iniData[sectionName] = new Dictionary<string, string>();
            }

            this.iniData[sectionName][valueKey] = value.ToString(CultureInfo.InvariantCulture);
        }

        public void SetValueAsString(string sectionName, string valueKey, string value)
        {
            if (!this.iniData.ContainsKey(sectionName))
            {
                this.iniData[sectionName] = new Dictionary<string, string>();
            }

            this.iniData[sectionName][valueKey] = value;
        }

        public void Save(string fileName)
        {
            // Overwrites the file as UTF-16 with a BOM. Every section, including "-", gets a
            // header, so root values come back in section "-" after a reload; comment lines read
            // by Load are not kept.
            using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.Unicode))
            {
                foreach (string key in this.iniData.Keys)
                {
                    sw.WriteLine("[" + key + "]");
                    foreach (string subkey in iniData[key].Keys)
                    {
                        sw.WriteLine(subkey + "=" + iniData[key][subkey]);
                    }
                }
            }
        }
    }

    public class ActionExecImpl
    {
        /// <summary>
        /// イベント
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// The properties are assigned before the checks. The module file is checked before the
        /// settings file, so when both are missing the exception names the module.
        /// </summary>
        public ActionExecImpl(Guid typeId, string moduleFile, string actionSettingFile)
        {
            this.ActionTypeId = typeId;
            this.ActionSettingFile = actionSettingFile;
            this.ActionModuleFile = moduleFile;
            if (!File.Exists(moduleFile))
            {
                throw new FileNotFoundException("Cannot find action module :" + moduleFile, moduleFile);
            }

            if (!File.Exists(actionSettingFile))
            {
                throw new FileNotFoundException("Cannot load setting :" + actionSettingFile, actionSettingFile);
            }
        }

        /// <summary>
        /// The properties stay settable, so later changes bypass the existence checks done in the
        /// constructor.
        /// </summary>
        public string ActionModuleFile { get; set; }

        public Guid ActionTypeId { get; set; }

        public string ActionSettingFile { get; set; }

        public void DoAction(string listFile)
        {
            try
            {
                // Assembly.LoadFile needs an absolute path; an invalid image raises
                // BadImageFormatException, which is rewrapped below.
                Assembly assembly = Assembly.LoadFile(this.ActionModuleFile);
                // The factory is found by this fixed full type name, and the created object must
                // implement IActionFactory for the cast to succeed.
                IActionFactory factory = (IActionFactory)assembly.CreateInstance("Mivolix.Action.ActionFactory");
                IAction action = factory.Create(this.ActionTypeId, this.ActionSettingFile);
                // A null action from the factory is reported as a FileLoadException.
                if (action == null)
                {
                    throw new FileLoadException("Cannot load module.");
                }

                // The subscription is made before the list is loaded and the action runs, so
                // progress raised during either step reaches this object's subscribers.
                action.ProgressChanged += new ProgressChangedEventHandler(action_ProgressChanged);
                LoadListFile(action, listFile);
                action.DoAction();
            }
            catch (BadImageFormatException e)
            {
                // Only these two exception types are wrapped, with the original kept as the inner
                // exception; everything else propagates unchanged.
                throw new FileLoadException("Error occured during loading file(s)", e);
            }
            catch (FormatException e)
            {
                throw new FileLoadException("Error occured during loading file(s)", e);
            }
        }

        /// <summary>
        /// 進捗
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void action_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // With no subscribers the event is dropped; the action, not this object, is passed on
            // as the sender.
            if (ProgressChanged != null)
            {
                ProgressChanged(sender, e);
            }
        }

        /// <summary>
        /// 対象ファイル情報
        /// </summary>
        private class TargetFileInfo : IFileInfo
        {
            /// <summary>
            /// The path from the list file is stored exactly as read, and GetProperty answers null
            /// for every name.
            /// </summary>
            private string fileName;
            public TargetFileInfo(string fileName)
            {
                this.fileName = fileName;
            }
            public string FileName
            {
                get
                {
                    return this.fileName;
                }
            }

            /// <summary>
            /// プロパティ取得処理
            /// </summary>
            /// <param name="name">プロパティ名</param>
            /// <returns>プロパティ値</returns>
            public object GetProperty(string name)
            {
                return null;
            }
        }

        /// <summary>
        /// リストファイルの読み込み
        /// </summary>
        private static void LoadListFile(IAction action, string listFile)
        {
            IniDocument ini = new IniDocument();
            ini.Load(listFile);
            const string section = "file";
            // A missing, non-numeric or negative count leaves the loop at zero iterations, so no
            // files are added.
            int count = ini.GetValueAsInt(section, "count", 0);
            for (int i = 0; i < count; ++i)
            {
                 // Entries are numbered from 1. With count=3 the keys "1", "2" and "3" are read,
                 // and any key above count is ignored.
                 string keyName = (i + 1).ToString(CultureInfo.InvariantCulture);
                 string valueName = ini.GetValueAsString(section, keyName, "");
                 // Missing or empty entries are skipped, so gaps in the numbering just reduce the
                 // number of files added.
                 if (!string.IsNullOrEmpty(valueName))
                 {
                     action.AddFile(new TargetFileInfo(valueName));
                 }
            }
        }
    }
}
