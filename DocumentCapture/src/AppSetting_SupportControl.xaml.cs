using DocumentCaptureCore;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// The support tab of EnvironmentSettings: exports the diagnostic logs as a zip file.
    /// </summary>
    public partial class AppSetting_SupportControl : UserControl
    {
        public AppSetting_SupportControl()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
        }

        /// <summary>
        /// The tab has no setting of its own to save.
        /// </summary>
        public void Save()
        {
        }

        private void exportLogButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog()
            {
                Filter = "ZIP|*.zip",
                DefaultExt = ".zip",
                OverwritePrompt = true,
            };
            if (dialog.ShowDialog(Window.GetWindow(this)) != true)
            {
                return;
            }
            // The zip cannot be written over an existing file, so the confirmed one goes first.
            if (System.IO.File.Exists(dialog.FileName))
            {
                System.IO.File.Delete(dialog.FileName);
            }
            if (!ApplicationUtility.ExportDiagnosticLog(dialog.FileName))
            {
                MessageBox.Show(Window.GetWindow(this), Properties.Resources.Message_UnknownError,
                    Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Warning,
                    MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
            }
        }
    }
}
