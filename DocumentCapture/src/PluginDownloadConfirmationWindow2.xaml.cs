/*
 * Dialog asking whether to download a plugin. Both buttons close it with DialogResult true, so
 * callers read Result (Yes or No) to learn the choice. Each click also stores, from the checkbox,
 * whether the notice should show again. A small holder for text with a bold flag is declared
 * alongside.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DocumentCaptureCore;

namespace DocumentCapture
{
    /// <summary>
    /// ダウンロードが必要なプラグインがある場合に表示するウィンドウ
    /// </summary>
    public partial class PluginDownloadConfirmationWindow2 : Window
    {
        public MessageBoxResult Result
        {
            get;
            set;
        }

        public PluginDownloadConfirmationWindow2()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
        }

        private void noButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            // Only an explicitly unchecked box keeps the notice on; a checked or null state turns
            // it off.
            AppGlobalSettings.Instance.ShowOCRComponentProDownloadNotice = disableMessageCheck.IsChecked == false;
            Result = MessageBoxResult.No;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            AppGlobalSettings.Instance.ShowOCRComponentProDownloadNotice = disableMessageCheck.IsChecked == false;
            Result = MessageBoxResult.Yes;
        }
    }

    public class AnalizedTextElement
    {
        public string Text { get; set; }
        public bool IsBold { get; set; }
    }
}
