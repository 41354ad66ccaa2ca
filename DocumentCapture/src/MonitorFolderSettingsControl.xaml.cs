using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// One monitored folder of the Folder tab: the folder, the monitored-folder job run on the
    /// files put there, and how often the folder is checked.
    /// </summary>
    public partial class MonitorFolderSettingsControl : UserControl
    {
        public MonitorFolderSettingsControl()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
        }

        /// <summary>
        /// The folder event this folder raises (WatchFolder2 3000 to 3002).
        /// </summary>
        internal EventInfo EventInfo { get; set; }

        /// <summary>
        /// The monitored folder; empty when the folder is not monitored.
        /// </summary>
        public string TargetFolder
        {
            get { return this.folderText.Text ?? string.Empty; }
            set { this.folderText.Text = value; }
        }

        /// <summary>
        /// Seconds between two checks of the folder.
        /// </summary>
        public int MonitoringInterval
        {
            get { return this.intervalUpDown.Value; }
            set { this.intervalUpDown.Value = value; }
        }

        internal void SetProjectList(FolderActionProjectInfo[] projects)
        {
            var selected = this.SelectedProject;
            this.projectCombo.ItemsSource = projects.Select(project => new FolderJob(project)).ToList();
            this.SelectedProject = selected;
        }

        /// <summary>
        /// The job run for this folder; the "take no action" entry when none is chosen.
        /// </summary>
        internal FolderActionProjectInfo SelectedProject
        {
            get { return (this.projectCombo.SelectedItem as FolderJob)?.project; }
            set
            {
                this.projectCombo.SelectedItem = (this.projectCombo.ItemsSource as System.Collections.Generic.List<FolderJob>)?
                    .FirstOrDefault(job => value != null && job.project.Id == value.Id);
            }
        }

        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var diag = new CommonOpenFileDialog();
                diag.IsFolderPicker = true;
                diag.InitialDirectory = this.TargetFolder;
                if (diag.ShowDialog(Window.GetWindow(this)) == CommonFileDialogResult.Ok)
                {
                    this.TargetFolder = diag.FileName;
                }
            }
            catch (PlatformNotSupportedException)
            {
                using (var diag = new System.Windows.Forms.FolderBrowserDialog())
                {
                    diag.SelectedPath = this.TargetFolder;
                    if (diag.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        this.TargetFolder = diag.SelectedPath;
                    }
                }
            }
        }

        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            this.TargetFolder = string.Empty;
        }
    }
}
