using DocumentCapture.Utility;
using DocumentCaptureCore;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DocumentCapture
{
    /// <summary>
    /// Chooses the basic index items (the page and job properties the index log writes) of a
    /// job's log settings.
    /// </summary>
    public partial class BasicIndexSettingsWindow : Window
    {
        private LogSetting logSettings = new LogSetting();
        private List<IndexItemChoice> items = new List<IndexItemChoice>();

        public BasicIndexSettingsWindow()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
        }

        /// <summary>
        /// The log settings edited; the chosen keys are written into them on OK.
        /// </summary>
        public LogSetting LogSettings
        {
            get { return this.logSettings; }
            set
            {
                this.logSettings = value ?? new LogSetting();
                var chosen = this.logSettings.GetKeys() ?? new string[0];
                this.items = IndexKeys.GetKeys(AppEnvironment.IsPremiumMode)
                    .Select(key => new IndexItemChoice { Key = key, Name = key.GetFriendlyName(), IsSelected = chosen.Contains(key) })
                    .ToList();
                this.indexList.ItemsSource = this.items;
            }
        }

        /// <summary>
        /// The chosen keys go into the log settings in the order of the list.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            this.logSettings.SetLogKeys(this.items.Where(item => item.IsSelected).Select(item => item.Key).ToArray());
            this.DialogResult = true;
        }

        public class IndexItemChoice
        {
            public string Key { get; set; }

            public string Name { get; set; }

            public bool IsSelected { get; set; }
        }
    }
}
