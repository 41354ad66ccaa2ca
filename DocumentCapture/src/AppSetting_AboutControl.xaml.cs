using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// AppSetting_AboutControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AppSetting_AboutControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public AppSetting_AboutControl()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            this.DataContext = this;
            // Read in the constructor as well, so the first binding pass already has a value
            // before Loaded refreshes it.
            this.IsNuanceOCRSupported = DocumentCaptureCore.OcrEngineConfiguration.Instance.IsNuanceOcrSupported;
        }

        /// <summary>
        /// Nuance OCRのサポート有無
        /// </summary>
        public bool IsNuanceOCRSupported { get; set; }
        public string VersionText
        {
            get
            {
                try
                {
                    // Assemblyで、AssemblyVersionプロパティは、真実。Visual Studioの、設定値
                    Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                    string buildInfo =
                        version.Major.ToString(CultureInfo.InvariantCulture) + "." +
                        version.Minor.ToString(CultureInfo.InvariantCulture) + "." +
                        version.Build.ToString(CultureInfo.InvariantCulture);
                    return buildInfo;
                }
                catch
                {
                }
                // Fallback used only if reading the assembly version throws.
                return "3.0.0";
            }
        }
        public string CopyrightText
        {
            get
            {
                try
                {
                    AssemblyCopyrightAttribute attr =
                    (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(
                        Assembly.GetExecutingAssembly(),
                        typeof(AssemblyCopyrightAttribute));

                    // If the attribute is absent or reading it throws, the fixed text below is
                    // returned.
                    if(attr != null)
                    {
                        return attr.Copyright;
                    }
                }
                catch
                {
                }
                return "© 2011 Ixvomex Mivolix Corporation";
            }
        }

        public List<SoftwareInfo> InstalledConnectorList { get; set; }

        /// <summary>
        /// コネクターがインストールされているかどうか
        /// </summary>
        public bool IsConnectorInstalled
        {
            get
            {
                // A null list gives a null count, and null compared with zero is false, so no list
                // means no connectors.
                return this.InstalledConnectorList?.Count > 0;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.IsNuanceOCRSupported = DocumentCaptureCore.OcrEngineConfiguration.Instance.IsNuanceOcrSupported;

            // Rebuilt on each Loaded, so the page shows the connectors installed at that moment.
            this.InstalledConnectorList = Utility.ConnectorUtility.CreateInstalledConnectorList();

            // These properties are auto-properties or computed, so these notifications make the
            // bindings read the new values. IsConnectorInstalled is announced too because it
            // depends on the list.
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsNuanceOCRSupported)));
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(InstalledConnectorList)));
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(this.IsConnectorInstalled)));
        }
    }
}
