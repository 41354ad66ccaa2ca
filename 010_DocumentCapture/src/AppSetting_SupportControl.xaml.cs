using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// The support tab of the settings: exports the diagnostic log (the program's log folder,
    /// zipped) for the support desk.
    /// </summary>
    public partial class AppSetting_SupportControl : UserControl
    {
        public AppSetting_SupportControl()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
        }

        private void ExportLogButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "ZIP (*.zip)|*.zip", FileName = "DiagnosticLog.zip" };
            if (dialog.ShowDialog(Window.GetWindow(this)) == true)
            {
                System.IO.File.Delete(dialog.FileName);
                if (!ApplicationUtility.ExportDiagnosticLog(dialog.FileName))
                {
                    MessageBox.Show(Window.GetWindow(this), Properties.Resources.Message_UnknownError, Properties.Resources.String_AppName,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// The tab has no setting of its own to keep.
        /// </summary>
        public void Save()
        {
        }
    }
}
