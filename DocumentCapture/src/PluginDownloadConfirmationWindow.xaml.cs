/*
 * Asks whether to download a plugin and returns the choice both as DialogResult and as Result.
 * Cancel leaves the settings untouched, while No and Yes also save ShowOfficeUpdateNotice.
 */
using System.Windows;
using Localization = DocumentCapture.Properties.Resources;

namespace DocumentCapture
{
    /// <summary>
    /// PluginDownloadConfirmationWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PluginDownloadConfirmationWindow : Window
    {
        public PluginDownloadConfirmationWindow()
        {
            InitializeComponent();
        }

        public MessageBoxResult Result { get; set; }

        static DocumentCaptureCore.AppGlobalSettings Settings => DocumentCaptureCore.AppGlobalSettings.Instance;

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Result = MessageBoxResult.Cancel;
        }

        private void noButton_Click(object sender, RoutedEventArgs e)
        {
            // An unchecked box saves true. A checked or indeterminate box saves false, because
            // negating a null bool? stays null and ?? turns that into false.
            Settings.ShowOfficeUpdateNotice = !disableMessageCheck.IsChecked ?? false;
            DialogResult = true;
            Result = MessageBoxResult.No;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            Settings.ShowOfficeUpdateNotice = !disableMessageCheck.IsChecked ?? false;
            DialogResult = true;
            Result = MessageBoxResult.Yes;
        }
    }
}
