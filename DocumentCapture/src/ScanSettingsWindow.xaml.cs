/*
 * Dialog that hosts the scan settings control. It binds either to a new settings view model built
 * from a device or to one the caller passes in, so edits land directly on the caller's object. OK
 * saves the profiles to file and returns true, Cancel returns false, and closing is refused while
 * the window is disabled.
 */
using System.ComponentModel;
using System.Windows;

using DocumentCaptureCore;

using DocumentCapture.Properties;


namespace DocumentCapture
{
    /// <summary>
    /// Interaction logic for ScanSettingsWindow.xaml
    /// </summary>
    public partial class ScanSettingsWindow : Window
    {
        public ScanSettingsWindow(DeviceInfo deviceInfo)
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            this.scanSettingsControl.ViewModel = new ScanSettingsControlViewModel(deviceInfo, false);
        }

        public ScanSettingsWindow(ScanSettingsControlViewModel sacanSettingViewModel)
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            this.scanSettingsControl.ViewModel = sacanSettingViewModel;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Profiles are written before DialogResult is set, because setting DialogResult on a
            // modal window closes it.
            scanSettingsControl.ViewModel.SaveProfilesToFile();
            this.DialogResult = true;
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            HelpUtility.ShowHelpOnBrowser(3210);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Every close attempt, including the title-bar button, is cancelled while the window
            // is disabled, so a disabled dialog stays open.
            if (!this.IsEnabled)
            {
                e.Cancel = true;
            }
        }
    }
}
