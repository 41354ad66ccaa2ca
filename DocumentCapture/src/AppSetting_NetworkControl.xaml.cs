/*
 * Edits the network-scan settings: a scan name, an optional group number, an optional keyword, and
 * whether network scanning is enabled at all. A NetworkScanSettingsWindowViewModel loads the
 * current values from two INI files and serves as the data context. The keyword is handled only
 * through the password box, because PasswordBox.Password cannot be bound. Save writes the NSM
 * values back to NSMInfo.ini, writes the enable flag to the event settings file, and then has the
 * device manager update the network service. The computer-name box rejects typed or pasted text
 * containing anything other than ASCII letters, digits and a fixed symbol list.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using DocumentCaptureCore;
using System.Runtime.InteropServices;
using System.Security;


namespace DocumentCapture
{
	/// <summary>
	/// AppSetting_NetworkControl.xaml の相互作用ロジック
	/// </summary>
	public partial class AppSetting_NetworkControl : UserControl, INotifyPropertyChanged
	{
        /// <summary>
        /// Created in the constructor and used for every value except the keyword, which is read
        /// from the password box when saving.
        /// </summary>
        private NetworkScanSettingsWindowViewModel viewModel;
        public event PropertyChangedEventHandler PropertyChanged;

        #region constructor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AppSetting_NetworkControl()
        {
			InitializeComponent();

			ApplicationUtility.SetLayout(this);
			// Turns off IME input for the group-number, keyword and computer-name boxes.
			System.Windows.Input.InputMethod.SetIsInputMethodEnabled(groupNumberTextBox, false);
			System.Windows.Input.InputMethod.SetIsInputMethodEnabled(keywordTextBox, false);
            System.Windows.Input.InputMethod.SetIsInputMethodEnabled(computerNameTextBox, false);

			viewModel = new NetworkScanSettingsWindowViewModel();

            this.DataContext = viewModel;
            // The stored keyword is copied into the box once. Later edits remain in SecurePassword
            // and are not written back to the view model.
            keywordTextBox.Password = viewModel.Keyword;
        }
        #endregion

        /// <summary>
        /// Convert secure string to string.
        /// </summary>
        /// <param name="value">The secure string.</param>
        /// <returns>The string which is converted from secure string.</returns>
        private string SecureStringToString(SecureString value)
        {
            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                // The unmanaged copy is zeroed and freed in finally, so it is released whether or
                // not the conversion to a managed string succeeds.
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }

        #region Private

        /// <summary>
        /// Loads NSMInfo.ini, overwrites its five NSM keys from the view model and the current
        /// password-box keyword, and saves the file. Booleans are stored as 1 or 0.
        /// </summary>
        private void UpdateSettings()
        {
            // update iniparser file (NSMInfo.ini)
            string iniFilePath = System.IO.Path.Combine(SpecialPath.EventManagerDataFolder, "NSMInfo.ini");
            var ini = new IniDocument();
            ini.Load(iniFilePath);
            ini.SetValueAsString("NSM", "Name", viewModel.ScanName);
            ini.SetValueAsInt("NSM", "GroupEnabled", viewModel.UseGroupNumber ? 1 : 0);
            ini.SetValueAsInt("NSM", "GroupNumber", viewModel.GroupNumber);
            ini.SetValueAsInt("NSM", "KeywordLock", viewModel.UseKeyword ? 1 : 0);
            ini.SetValueAsString("NSM", "Keyword", SecureStringToString(keywordTextBox.SecurePassword));
            ini.Save(iniFilePath);
        }

        /// <summary>
        /// Cancels the whole input if any character is outside a–z, A–Z, 0–9 and the symbol list.
        /// For example, typing 'é' sets Handled and nothing is inserted, while '_' passes.
        /// </summary>
        private void computerNameTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            string t = e.Text;
            string Symbols = " !# &${}*+-./@:;<>?[]\\?^_'|~";
            for (int i = 0; i < t.Length; i++)
            {
                if ((t[i] >= 'a' && t[i] <= 'z') ||
                    (t[i] >= 'A' && t[i] <= 'Z') ||
                    (t[i] >= '0' && t[i] <= '9'))
                {
                }
                else if (Symbols.IndexOf(t[i]) >= 0)
                {
                }
                else
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        private void computerNameTextBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Only paste is screened. If any clipboard character fails the same test as typed
            // input, the command is marked handled and does not run; for example, 'ab,c' is
            // blocked by the comma.
            if (e.Command == ApplicationCommands.Paste)
            {
                string t = Clipboard.GetText();
                string Symbols = " !# &${}*+-./@:;<>?[]\\?^_'|~";
                for (int i = 0; i < t.Length; i++)
                {
                    if ((t[i] >= 'a' && t[i] <= 'z') ||   // alphabet
                        (t[i] >= 'A' && t[i] <= 'Z') ||
                        (t[i] >= '0' && t[i] <= '9'))    // number
                    {
                    }
                    else if (Symbols.IndexOf(t[i]) >= 0)
                    {
                    }
                    else
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }
        }

        private void UseScanKeyword_Checked(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// set save param.
        /// </summary>
        public void Save()
        {
            // user setting
            this.UpdateSettings();

            // register setting
            string iniFile = SpecialPath.EventSettingFile;
            // Both INI files are saved before the network service update is called.
            IniDocument document = new IniDocument();
            document.Load(iniFile);
            document.SetValueAsInt("NetWork", "bEnable",
                    viewModel.IsNetworkScanEnabled ? 1 : 0);

            document.Save(iniFile);

            // update network service
            DeviceManager.UpdateNetworkService();
        }
    }
}
