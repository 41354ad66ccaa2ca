using DocumentCaptureCore;
using System.Windows;

namespace DocumentCapture
{
    /// <summary>
    /// A dialog to input the job-settings password; in new-password mode it asks for it twice.
    /// </summary>
    public partial class PasswordWindow : Window
    {
        private bool isNewPasswordMode;

        public PasswordWindow()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            NewPasswordMode = false;
        }

        /// <summary>
        /// Gets or sets whether the confirmation field is shown. Set it before showing the dialog.
        /// </summary>
        public bool NewPasswordMode
        {
            get { return this.isNewPasswordMode; }
            set
            {
                this.confirmPasswordLabel.Visibility =
                    this.confirmPasswordBox.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                this.isNewPasswordMode = value;
            }
        }

        /// <summary>
        /// Gets the password entered. Returned even after Cancel, so check DialogResult first.
        /// </summary>
        public string NewPassword
        {
            get { return this.passwordBox.Password; }
        }

        /// <summary>
        /// Closes with DialogResult true once the two fields match (new-password mode) or at once.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.NewPasswordMode && this.confirmPasswordBox.Password != this.passwordBox.Password)
            {
                MessageBox.Show(this, Properties.Resources.Message_ConfirmPasswordError,
                    Properties.Resources.String_AppName,
                    MessageBoxButton.OK, MessageBoxImage.Warning,
                    MessageBoxResult.OK,
                    ProjectUtility.GetMessageBoxOptions());
                return;
            }
            this.DialogResult = true;
        }

        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // OK stays enabled only while a password is entered.
            this.okButton.IsEnabled = this.passwordBox.Password.Length > 0;
        }
    }
}
