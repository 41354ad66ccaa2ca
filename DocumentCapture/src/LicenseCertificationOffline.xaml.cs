/*
 * Guides the user through offline activation and shows the serial number and hardware key for that
 * process. Localized instruction strings are built once in the constructor. On Window_Loaded,
 * LicenseManager supplies a hardware key for the caller-set SerialNumber. Both values are then
 * replaced with display text, and PropertyChanged is raised so bindings refresh. Next converts the
 * displayed serial back with ConvertTextToKey and opens the activation-key dialog modally; any
 * result other than 100 closes this window with DialogResult true and that value in Result.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;


namespace DocumentCapture
{
    using DocumentCaptureCore;
using LicenseManager = DocumentCaptureCore.LicenseManager;

    /// <summary>
    /// LicenseCertificationOffline.xaml の相互作用ロジック
    /// </summary>
    public partial class LicenseCertificationOffline : Window, INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// These instruction strings raise no change notification, which is why they are filled
        /// once in the constructor.
        /// </summary>
        public string OfflineDescription { get; private set; }
        public string OfflineProcess1 { get; private set; }
        public string OfflineProcess2 { get; private set; }
        public string OfflineProcess2_Description { get; private set; }
        public string OfflineActivateQR { get; private set; }
        public string OfflineActivateURL { get; private set; }

        /// <summary>
        /// シリアルナンバー
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// ハードウェアキー
        /// </summary>
        public string HardwareKey { get; set; }

        /// <summary>
        /// Activate結果
        /// </summary>
        public int Result { get; set; } = 100;
        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LicenseCertificationOffline()
        {
            InitializeComponent();
            DataContext = this;
            InitializeText();
        }

        /// <summary>
        /// テキスト項目初期化
        /// </summary>
        private void InitializeText()
        {
            // Two resource strings are joined across a line break to form one description block.
            OfflineDescription = Properties.Resources.License_Activate_Offline_Description1 + Environment.NewLine + Properties.Resources.License_Activate_Offline_Description2;
            OfflineProcess1 = Properties.Resources.License_Activate_Offline_Proccess1;
            OfflineProcess2 = Properties.Resources.License_Activate_Offline_Proccess2;
            OfflineProcess2_Description = Properties.Resources.License_Activate_Offline_Proccess2_Description1 + Environment.NewLine + Properties.Resources.License_Activate_Offline_Proccess2_Description2 + Properties.Resources.License_Activate_Offline_Proccess2_Description3;
            OfflineActivateQR = Properties.Resources.License_Activate_Offline_Proccess1_Description;
            OfflineActivateURL = "https://activation.vendor.example/";
        }

        #endregion

        #region Private Method

        /// <summary>
        /// ウィンドウが読み込まれた
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The raw SerialNumber set by the caller is used here, before it is overwritten below
            // with its display form.
            string hardwareKey = await LicenseManager.Instance.GetHardwareKey(SerialNumber);

            HardwareKey = ApplicationUtility.ConvertHardwareKeyToText(hardwareKey);
            string serialNumber = ApplicationUtility.ConvertSerialNumberToText(SerialNumber);

            // From here on, SerialNumber holds display text, which NextButton_Click relies on when
            // it converts it back.
            SerialNumber = serialNumber;

            // Both properties are plain auto-properties, so these events are what make bindings
            // show the new values.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SerialNumber"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HardwareKey"));
        }

        /// <summary>
        /// Previousボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Nextボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Converts the display form stored at load back into key form; it assumes
            // Window_Loaded has already run.
            string activationKey = ApplicationUtility.ConvertTextToKey(SerialNumber);

            Result = ShowActivationKeyDialog(GetWindow(this), activationKey);
            // Only a confirmed key dialog yields a value other than 100; cancelling returns here
            // and leaves this window open.
            if (Result != 100)
            {
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Hyperlinkを押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // On failure the exception is swallowed and e.Handled stays false.
                Process.Start(e.Uri.AbsoluteUri);
                e.Handled = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// アクティベーションキー設定ダイアログの表示
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        private int ShowActivationKeyDialog(Window owner, string serialNumber)
        {
            LicenseCertificationActivationKey licenseCertificationActivationKeyDialog = new LicenseCertificationActivationKey()
            {
                Owner = owner,
                SerialNumber = serialNumber
            };

            var ret = licenseCertificationActivationKeyDialog.ShowDialog();

            // ShowDialog returns bool?, so comparing with true treats both false and null as not
            // confirmed, giving 100.
            if (ret == true)
            {
                return licenseCertificationActivationKeyDialog.Result;
            }

            return 100;
        }
        #endregion
    }
}
