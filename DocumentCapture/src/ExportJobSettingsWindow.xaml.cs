/*
 * Dialog for exporting job settings with an optional password, bound to itself as DataContext.
 * Destination account info or PDF security settings in the export make protection required and
 * pick the message shown. Once the window has loaded, they also lock the protect check box. A
 * password counts as valid only at 8 or more characters, and only while the password option is
 * enabled.
 */
using DocumentCapture.Properties;
using System.ComponentModel;
using System.Windows;

namespace DocumentCapture
{
    /// <summary>
    /// ExportJobSettingsWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ExportJobSettingsWindow : Window, INotifyPropertyChanged
    {
        public ExportJobSettingsWindow()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            DataContext = this;

            // Occur Window_Loaded after this method, so link to the event.
            Loaded += this.Window_Loaded;
        }

        #region IsProtectionRequired

        private bool hasDestinationAccountInfo = false;
        private bool hasPdfSecuritySettings = false;

        public bool HasDestinationAccountInfo
        {
            get { return hasDestinationAccountInfo; }
            set
            {
                // Setters ignore assignments that change nothing. Each real change also notifies
                // IsProtectionRequired and ProtectionMessage, which are derived from both flags.
                if (hasDestinationAccountInfo == value)
                {
                    return;
                }

                hasDestinationAccountInfo = value;
                NotifyProtectionInfoChanged("HasDestinationAccountInfo");
            }
        }

        public bool HasPdfSecuritySettings
        {
            get { return hasPdfSecuritySettings; }
            set
            {
                if (hasPdfSecuritySettings == value)
                {
                    return;
                }

                hasPdfSecuritySettings = value;
                NotifyProtectionInfoChanged("HasPdfSecuritySettings");
            }
        }

        public bool IsProtectionRequired
        {
            get
            {
                return HasDestinationAccountInfo || HasPdfSecuritySettings;
            }
        }

        /// <summary>
        /// Account info takes priority: with both flags set, the account info message is returned.
        /// </summary>
        public string ProtectionMessage
        {
            get
            {
                if (HasDestinationAccountInfo)
                {
                    return Properties.Resources.Message_ExportAccountInfoPassword;
                }

                if (HasPdfSecuritySettings)
                {
                    return Properties.Resources.Message_SetPasswordForExportedPdfSecuritySettings;
                }

                return Properties.Resources.String_JobFileProtection;
            }
        }

        private void NotifyProtectionInfoChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsProtectionRequired"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProtectionMessage"));
        }
        #endregion

        #region bindable properties

        /// <summary>
        /// PasswordBox.Password is not a dependency property, so it is read directly here rather
        /// than bound. An empty string is returned when the password option is off.
        /// </summary>
        public string Password
        {
            get
            {
                if (IsPasswordEnabled == false)
                {
                    return string.Empty;
                }
                return this.passwordBox.Password;
            }
        }

        private bool isPasswordEnabled = true;
        public bool IsPasswordEnabled
        {
            get { return isPasswordEnabled; }
            // Raises notifications on every set, even an unchanged one, and also for
            // IsPasswordAvailable, which depends on this value.
            set
            {
                isPasswordEnabled = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsPasswordEnabled"));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsPasswordAvailable"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Reads IsProtectionRequired once when the window loads, so both protection flags must be
        /// set before the window is shown. Later changes do not update the check box.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Disable the check box for the password option.
            this.protectCheckBox.IsEnabled = IsProtectionRequired == false;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        public bool IsPasswordAvailable
        {
            get
            {
                if (IsPasswordEnabled == false)
                {
                    return true; // because password is not used.
                }
                // Length counts UTF-16 characters: 7 gives false, 8 gives true.
                return this.passwordBox.Password.Length >= 8;
            }
        }

        /// <summary>
        /// The password box cannot notify through binding, so this handler raises
        /// IsPasswordAvailable on every edit.
        /// </summary>
        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsPasswordAvailable"));
        }
    }
}
