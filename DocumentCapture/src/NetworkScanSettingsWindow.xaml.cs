/*
 * Code-behind for the network scan settings dialog. On OK it writes the scanner name, group number
 * and keyword settings to NSMInfo.ini in the event manager data folder, then the enable flag to
 * the event settings file. It then asks DeviceManager to update the network service and closes
 * with a true result. The keyword lives in a PasswordBox, so it is copied in from the view model
 * at start and read back as a SecureString when saving.
 */
using System;
using System.IO;
using DocumentCaptureCore;
using System.Runtime.InteropServices;

using System.Windows.Controls;
using System.Windows.Input;

namespace DocumentCapture
{
    /// <summary>
    /// NetworkScanSettingsWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class NetworkScanSettingsWindow
    {
        private NetworkScanSettingsWindowViewModel viewModel;
        /// <summary>
        /// NetworkScanSettingsWindowクラスのデフォルト・コンストラクタ。
        /// </summary>
        public NetworkScanSettingsWindow()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);

            // IME input is turned off on these boxes so typed text arrives directly, without
            // composition.
            groupNumberTextBox.SetValue(InputMethod.IsInputMethodEnabledProperty, false);
            keywordTextBox.SetValue(InputMethod.IsInputMethodEnabledProperty, false);
            computerNameTextBox.SetValue(InputMethod.IsInputMethodEnabledProperty, false);

            viewModel = new NetworkScanSettingsWindowViewModel();
            DataContext = viewModel;
            // PasswordBox.Password cannot be data-bound in WPF, so the keyword is set here by
            // hand.
            keywordTextBox.Password = viewModel.Keyword;
        }

        private void okButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The scanner INI is written before the enable flag and the service update.
            this.UpdateSettings();
            string eventFile = SpecialPath.EventSettingFile;
            IniDocument eventDocument = new IniDocument();
            eventDocument.Load(eventFile);
            eventDocument.SetValueAsInt("NetWork", "bEnable", this.viewModel.IsNetworkScanEnabled ? 1 : 0);
            eventDocument.Save(eventFile);

            DeviceManager.UpdateNetworkService();
            this.DialogResult = true;
        }

        private string SecureStringToString(System.Security.SecureString value)
        {
            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                // The string is copied into unmanaged memory to read it, and the finally block
                // zeroes and frees that buffer even when the conversion throws.
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }

        private void UpdateSettings()
        {
            string scannerFilePath = Path.Combine(SpecialPath.EventManagerDataFolder, "NSMInfo.ini");
            IniDocument scannerDocument = new IniDocument();
            scannerDocument.Load(scannerFilePath);
            scannerDocument.SetValueAsString("NSM", "Name", viewModel.ScanName);
            scannerDocument.SetValueAsInt("NSM", "GroupEnabled", this.viewModel.UseGroupNumber ? 1 : 0);
            scannerDocument.SetValueAsInt("NSM", "GroupNumber", this.viewModel.GroupNumber);
            scannerDocument.SetValueAsInt("NSM", "KeywordLock", this.viewModel.UseKeyword ? 1 : 0);
            scannerDocument.SetValueAsString("NSM", "Keyword", this.SecureStringToString(this.keywordTextBox.SecurePassword));
            scannerDocument.Save(scannerFilePath);
        }

        private void cancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        // イベント入力時のホスト名制限確認
        private void computerNameTextBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Blocks the whole input if any character is outside the ASCII letters, digits and the
            // listed symbols. For example, "ab1" passes, while a full-width letter sets Handled
            // and the text is not entered.
            var ch = e.Text;
            const string acceptSymbol = @" !# &${}*+-./@:;<>?[]\?^_'|~";
            for (var index = 0; index < ch.Length; ++index)
            {
                // 半角英文字(大文字小文字)
                if (ch[index] >= 'a' && ch[index] <= 'z')
                {
                    continue;
                }
                if (ch[index] >= 'A' && ch[index] <= 'Z')
                {
                    continue;
                }

                // 半角数字
                if (ch[index] >= '0' && ch[index] <= '9')
                {
                    continue;
                }

                // 半角記号
                if (acceptSymbol.IndexOf(ch[index]) >= 0)
                {
                    continue;
                }

                // 半角スペース以外の空白文字
                // 全角文字
                // 全角記号
                e.Handled = true;
                break;
            }
        }

        private void helpButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            HelpUtility.ShowHelp(this, 20736);
        }
    }
}
