using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// One monitored folder of the folder settings: the folder, how often it is checked, and the
    /// job that runs on the files put in it.
    /// </summary>
    public partial class MonitorFolderSettingsControl : UserControl
    {
        public MonitorFolderSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The folder event this folder is mapped through.
        /// </summary>
        internal EventInfo EventInfo { get; set; }

        public string TargetFolder
        {
            get { return folderTextBox.Text; }
            set { folderTextBox.Text = value ?? string.Empty; }
        }

        /// <summary>
        /// Seconds between two checks of the folder.
        /// </summary>
        public int MonitoringInterval
        {
            get { return intervalUpDown.Value; }
            set { intervalUpDown.Value = value; }
        }

        internal FolderActionProjectInfo SelectedProject
        {
            get { return projectCombo.SelectedItem as FolderActionProjectInfo; }
            set { projectCombo.SelectedItem = value; }
        }

        internal void SetProjectList(FolderActionProjectInfo[] projects)
        {
            projectCombo.ItemsSource = projects;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = TargetFolder })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    TargetFolder = dialog.SelectedPath;
                }
            }
        }
    }
}
