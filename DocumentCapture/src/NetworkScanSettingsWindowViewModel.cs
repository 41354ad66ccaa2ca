/*
 * Holds the network-scan settings for the settings control. They are loaded once in the
 * constructor from NSMInfo.ini in the event manager data folder and from the event settings file.
 * Missing values fall back to defaults: group and keyword off, group number 1, empty keyword and
 * network scan on. When no name is stored, the machine name is used with disallowed characters
 * removed. Only UseGroupNumber, UseKeyword and IsNetworkScanEnabled raise PropertyChanged; the
 * other properties are plain auto-properties, and writing the files back is done by the control.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.IO;
using System.ComponentModel;
using System.Windows;
using DocumentCaptureCore;

namespace DocumentCapture
{
    public class NetworkScanSettingsWindowViewModel : INotifyPropertyChanged
    {
        private bool isKeywordEnabled;
        private bool isGroupEnabled;
        private bool isNetworkScanEnabled;

        /// <summary>
        /// NetworkScanSettingsWindowViewModel のコンストラクタ。
        /// </summary>
        public NetworkScanSettingsWindowViewModel()
        {
            // クライアント情報の読み込み
            string iniFilePath = Path.Combine(SpecialPath.EventManagerDataFolder, "NSMInfo.ini");
            var ini = new IniDocument();
            ini.Load(iniFilePath);
            var name = ini.GetValueAsString("NSM", "Name", string.Empty);
            // An empty stored name is treated the same as a missing one.
            if (!string.IsNullOrEmpty(name))
            {
                this.ScanName = name;
            }
            else
            {
                this.ScanName = this.ValidatePCNameText(Environment.MachineName);
            }
            // Any positive stored value counts as enabled. Zero, a negative value or a missing key
            // means off.
            this.UseGroupNumber = ini.GetValueAsInt("NSM", "GroupEnabled", 0) > 0;
            this.GroupNumber = ini.GetValueAsInt("NSM", "GroupNumber", 1);
            this.UseKeyword = ini.GetValueAsInt("NSM", "KeywordLock", 0) > 0;
            this.Keyword = ini.GetValueAsString("NSM", "Keyword", string.Empty);

            // ネットワークスキャンの有効化状態の読み込み
            iniFilePath = SpecialPath.EventSettingFile;
            ini = new IniDocument();
            ini.Load(iniFilePath);
            // Network scanning defaults to enabled when the bEnable key is absent.
            this.IsNetworkScanEnabled = ini.GetValueAsInt("NetWork", "bEnable", 1) > 0;
        }

        /// <summary>
        /// Keyword
        /// </summary>
        public string Keyword { get; set; }

        /// <summary>
        /// Like the other notifying properties, the setter raises PropertyChanged even when the
        /// value is unchanged.
        /// </summary>
        public bool UseGroupNumber
        {
            get { return this.isGroupEnabled; }
            set
            {
                this.isGroupEnabled = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("UseGroupNumber"));
                }
            }
        }

        public bool UseKeyword
        {
            get { return this.isKeywordEnabled; }
            set
            {
                this.isKeywordEnabled = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("UseKeyword"));
                }
            }
        }

        /// <summary>
        /// GroupNumber
        /// </summary>
        public int GroupNumber { get; set; }

        /// <summary>
        /// ネットワークスキャンの有効化状態のプロパティ
        /// </summary>
        public bool IsNetworkScanEnabled
        {
            get { return this.isNetworkScanEnabled; }
            set
            {
                this.isNetworkScanEnabled = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("IsNetworkScanEnabled"));
                }
            }
        }

        /// <summary>
        /// Validating computer name
        /// </summary>
        /// <param name="name">name</param>
        /// <returns>validating name</returns>
        private String ValidatePCNameText(String name)
        {
            // Removes each character that is not an ASCII letter, digit or listed symbol, and
            // returns the rest in order. For example, 'PC-Ü1' loses 'Ü' and becomes 'PC-1'. A name
            // with no allowed characters becomes empty.
            String t = name;
            String Symbols = " !# &${}*+-./@:;<>?[]\\?^_'|~";
            int i = 0;
            while (i < t.Length)
            {
                if ((t[i] >= 'a' && t[i] <= 'z') ||   // alphabet
                    (t[i] >= 'A' && t[i] <= 'Z') ||
                    (t[i] >= '0' && t[i] <= '9'))    // number
                {
                    i++;
                    continue;
                }
                else if (Symbols.IndexOf(t[i]) >= 0)
                {
                    i++;
                    continue;
                }
                else
                {
                    // Resetting i to 0 rechecks the shortened string from the start. The
                    // characters before the removal point were already accepted, so the result is
                    // the same as continuing from i.
                    t = t.Remove(i, 1);
                    i = 0;
                    continue;
                }
            }
            return t;
        }

        /// <summary>
        /// ScanName
        /// </summary>
        public string ScanName { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
