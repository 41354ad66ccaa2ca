/*
 * Modal password prompt for one job in a sequence. The constructor fills the prompt text from a
 * resource format string. OK and Cancel set DialogResult, which closes the window when it was
 * opened with ShowDialog, after which the caller reads Password.
 */
using DocumentCapture.Properties;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    public partial class AuthPasswordWindow
    {
        public string Password => passwordBox.Password;

        public AuthPasswordWindow(string fileName, int count, int totalCount)
        {
            this.InitializeComponent();

            string AskInputPasswordMessage = Properties.Resources.Message_EnterPasswordForJob;
            string displayMessage = string.Format(CultureInfo.CurrentCulture, AskInputPasswordMessage, fileName, count.ToString(), totalCount.ToString());
            textPassword.Text = displayMessage;
        }
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
