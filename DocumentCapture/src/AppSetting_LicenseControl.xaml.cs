/*
 * Shows the current license state on a settings page and runs the activate, trial, purchase and
 * deactivate actions from its buttons. The control is its own binding source, so each status
 * string is a read-only property. UpdateLicenseStatus rebuilds these strings from the
 * LicenseManager singleton and then raises PropertyChanged for them. Every action that changes the
 * license calls UpdateLicenseStatus(true) to re-query the manager and then asks the hosting
 * EnvironmentSettings window to refresh. The analytics reports read Device.DriverInfo.Name, so the
 * device should be set through SetDevice first; exceptions thrown while reporting are swallowed.
 */
using DocumentCaptureCore;
using LicenseManager = DocumentCaptureCore.LicenseManager;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
	/// <summary>
	/// AppSetting_LicenseControl.xaml の相互作用ロジック
	/// </summary>
	public partial class AppSetting_LicenseControl : UserControl, INotifyPropertyChanged
	{


        /// <summary>
        /// Mode values for the LicenseCertification dialog: ACTIVATE_ONLINE when no distributed key
        /// is configured, ACTIVATE_SETUP when one is.
        /// </summary>
        private static int ACTIVATE_ONLINE = 0;
        private static int ACTIVATE_SETUP = 1;


        /// <summary>
        /// Raised only from UpdateLicenseStatus, for LicenseManagerInstance and the three label
        /// properties, so that bindings read them again.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set through SetDevice. It is passed to the activation dialog and to the OCR
        /// configuration update, and its driver name is sent with each analytics report.
        /// </summary>
        public DeviceInfo Device { get; private set; }

        /// <summary>
        /// Always returns the shared singleton. Raising PropertyChanged for this name makes
        /// bindings re-read the manager's own properties even though the reference never changes.
        /// </summary>
        public LicenseManager LicenseManagerInstance { get { return LicenseManager.Instance; } }
        public string LicenseType { get; private set; }                 // license type
        public string LicenseStatus { get; private set; }               // license status
        public string TrialStatus { get; private set; }                 // trial status label
        public string SerialNumber { get; private set; } = string.Empty;// serial number

        #region Initialize

        /// <summary>
        /// Class constructor.
        /// </summary>
        public AppSetting_LicenseControl()
        {
            InitializeComponent();

            ApplicationUtility.SetLayout(this);

            // Binding to the control itself lets the XAML reach LicenseType, LicenseStatus,
            // TrialStatus and LicenseManagerInstance directly.
            this.DataContext = this;
        }

        /// <summary>
        /// This function runs when the control is loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without forcing, the labels are built from the status the manager already holds, and
            // no refresh calls are made when the page is shown.
            UpdateLicenseStatus();
        }

        #endregion

        /// <summary>
        /// set device
        /// </summary>
        /// <param name="device">device</param>
        internal void SetDevice(DeviceInfo device)
        {
            Device = device;
        }

        /// <summary>
        /// When AppGlobalSettings holds a distributed key, the dialog opens in setup mode with that
        /// key passed as its serial number. A null or empty key gives mode 0 (online). The serial
        /// number entered in the dialog is discarded and only the result code is returned; callers
        /// treat 0 as success.
        /// </summary>
        public static int ActivateSequence(Window owner, DeviceInfo device)
        {
            string distributedKey = AppGlobalSettings.Instance.DistributedLicenseKey;
            int mode = string.IsNullOrEmpty(distributedKey) ? ACTIVATE_ONLINE : ACTIVATE_SETUP;
            string serialNumber;
            return ShowActivationDialog(owner, mode, distributedKey, device, out serialNumber);
        }

        #region Button Event
        private void EnterLicenseKeyButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // On 0 the unavailable-license flag is cleared, the status is re-queried and the host
            // window is refreshed. Any other code, including the cancel code, changes nothing.
            if (AppSetting_LicenseControl.ActivateSequence(Window.GetWindow(this), Device) == 0)
            {
                AppGlobalSettings.Instance.UnavailableLicense = false;
                UpdateLicenseStatus(true);
                UpdateEnvironmentWindow();
            }
        }

        private void PurchaseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The purchase page is opened first, and the analytics report follows only if that
                // launch does not throw. An exception from either step is ignored.
                Process.Start(GoMivolixURLBuilder.GetURLForPurchase());

                var licenseInfo = new AnalyticsLicenseInfo();
                licenseInfo.Model = Device.DriverInfo.Name;
                licenseInfo.LicenseType = GALabel.LICENSE_PURCHASE;
                GoogleAnalytics4Manager.GetInstance().SendLicense(licenseInfo, true);
            }
            catch { }
        }

        private async void TrialButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Literal \n sequences in the resource text become real line breaks. ShowDialog
            // returning null or false is treated as a decline.
            if (new MessageBoxWithAdminButton()
            {
                Owner = Window.GetWindow(this),
                Title = Properties.Resources.License_TrialStart_Text,
                Message = Properties.Resources.MESSAGE_START_TRIAL.Replace("\\n", Environment.NewLine)
            }.ShowDialog() ?? false)
            {
                // Only a zero result from starting the trial updates state and reports to
                // analytics. A nonzero result leaves the page unchanged and shows no message.
                if (await LicenseManager.Instance.DoStartTrial() == 0)
                {
                    AppGlobalSettings.Instance.UnavailableLicense = false;
                    UpdateLicenseStatus(true);
                    UpdateEnvironmentWindow();
                    try
                    {
                        var licenseInfo = new AnalyticsLicenseInfo();
                        licenseInfo.Model = Device.DriverInfo.Name;
                        licenseInfo.LicenseType = GALabel.LICENSE_TRIAL;
                        GoogleAnalytics4Manager.GetInstance().SendLicense(licenseInfo, true);
                    }
                    catch { }
                }
            }
        }

        private async void DeactivateButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The first activated license is the one deactivated. With no activated licenses this
            // is an empty string, which is still formatted into the prompt and passed to the
            // deactivation call.
            string currentSerialNumber = GetCurrentSerialNumber();
            string serialNumberText = ApplicationUtility.ConvertSerialNumberToText(currentSerialNumber);
            if (new MessageBoxWithAdminButton()
            {    
                Owner = Window.GetWindow(this),
                Title = Properties.Resources.License_Deactivate_Text,
                Message = string.Format(Properties.Resources.MESSAGE_LICENSE_DEACTIVATE.Replace("\\n", Environment.NewLine), serialNumberText)
            }.ShowDialog() ?? false)
            {
                // There are three outcomes. 0 shows a success message, refreshes the page and
                // reports the deactivation. The offline-access and gateway-timeout codes from the
                // license library show a connection warning. Every other code shows a generic
                // failure warning.
                int ret = await LicenseManager.Instance.DoDeactivateOnline(currentSerialNumber);
                if (ret == 0)
                {
                    string message = string.Format(DocumentCapture.Properties.Resources.MESSAGE_LICENSE_DEACTIVATE_SUCCESS.Replace("\\n", Environment.NewLine), serialNumberText);
                    MessageBox.Show(Window.GetWindow(this), message,
                        Properties.Resources.License_Deactivate_Text,
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Forcing re-queries license and trial state so the labels reflect the
                    // deactivation.
                    UpdateLicenseStatus(true);
                    UpdateEnvironmentWindow();

                    try
                    {
                        var licenseInfo = new AnalyticsLicenseInfo();
                        licenseInfo.Model = Device.DriverInfo.Name;
                        licenseInfo.LicenseType = GALabel.LICENSE_DEACTIVATE;
                        GoogleAnalytics4Manager.GetInstance().SendLicense(licenseInfo, true);
                    }
                    catch { }
                }
                else if (ret == (int)Mivolix.OfficeSolution.License.LicenseDll.RegistErrInfo.REGISTER_OFFLINE_ACCESS ||
                         ret == Mivolix.OfficeSolution.License.LicenseDll.EPOSL_ERR_ACTIVATE_SERVER_5XX_GATEWAY_TIME_OUT)
                {
                    string message = DocumentCapture.Properties.Resources.MESSAGE_LICENSE_DEACTIVATE_CONNECTION_ERR.Replace("\\n", Environment.NewLine);
                    MessageBox.Show(Window.GetWindow(this), message,
                        Properties.Resources.License_Deactivate_Text,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    string message = DocumentCapture.Properties.Resources.MESSAGE_LICENSE_DEACTIVATE_FAILED.Replace("\\n", Environment.NewLine);
                    MessageBox.Show(Window.GetWindow(this), message,
                        Properties.Resources.License_Deactivate_Text,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Activation process display
        /// </summary>
        /// <returns>activation result, or the cancel code when the dialog was declined</returns>
        private static int ShowActivationDialog(Window owner, int mode, string serialNumber, DeviceInfo device, out string serialNumer)
        {
            // The out parameter is cleared first so it has a value on the declined path too.
            serialNumer = string.Empty;
            // Input license information dialog
            LicenseCertification certification = new LicenseCertification()
            {
                Owner = owner,
                Mode = mode,
                SerialNumber = serialNumber,
                Device = device,
            };

            // Only a true DialogResult copies the dialog's SerialNumber and Result out.
            if (certification.ShowDialog() ?? false)
            {
                serialNumer = certification.SerialNumber;
                return certification.Result;
            }

            return 100;
        }
        #endregion

        #region Private Method

        /// <summary>
        /// Builds the serial number from the character array of the first ActivatedLicenses entry.
        /// Returns an empty string when the list is null or empty.
        /// </summary>
        private string GetCurrentSerialNumber()
        {
            string serialNoStr = string.Empty;
            var licenses = LicenseManager.Instance.ActivatedLicenses;
            if (licenses != null && licenses.Count > 0)
            {
                serialNoStr = new string(licenses[0].serialNumber);
            }
            return serialNoStr;
        }

        /// <summary>
        /// Sets the three label texts from the manager's flags, optionally refreshing those flags
        /// first, and notifies bindings. Because this is async void, a forced call returns to its
        /// caller at the first await that does not finish at once. The caller's next step, such as
        /// refreshing the host window, may then run before the labels change.
        /// </summary>
        private async void UpdateLicenseStatus(bool isForce = false)
        {
            if (isForce)
            {
                // License status is refreshed before trial status, and both complete before the
                // OCR engine configuration is recomputed for the device.
                await LicenseManager.Instance.UpdateLicenseStatus();
                await LicenseManager.Instance.UpdateTrialLicenseStatus();
                // ライセンスによってはOCRエンジン設定が変わるので更新
                OcrEngineConfiguration.Instance.UpdateOcrEngineConfiguration(Device);
            }

            if (PropertyChanged != null)
            {
                // Bindings that go through LicenseManagerInstance are refreshed here, before the
                // labels are rebuilt below.
                PropertyChanged(this, new PropertyChangedEventArgs("LicenseManagerInstance"));
            }

            // ラベルの更新
            LicenseType = Properties.Resources.License_NotActivated;
            // These defaults describe an unactivated license. They stay when no license is enabled
            // and the trial is neither limited nor running.
            LicenseStatus = string.Empty;
            TrialStatus = Properties.Resources.License_TrialStart_Text;

            // An enabled license takes precedence: the trial label is cleared and the trial flags
            // are not consulted.
            if (LicenseManagerInstance.IsLicenseEnabled)
            {
                LicenseType = Properties.Resources.LicenseType_Label + " " + Properties.Resources.LicenseType_EnhancedOCR_Text;
                LicenseStatus = Properties.Resources.License_Status_Label + " " + Properties.Resources.License_Status_Activated_Text;
                TrialStatus = string.Empty;

                // NFR
                var remainDays = LicenseManagerInstance.LicenseRemainDays;
                // A non-null, non-negative remaining-day count switches the status to an end-date
                // form computed as today plus that count. For example, 30 shows the long-form date
                // thirty days from today, and 0 shows today. A null or negative count keeps the
                // plain activated text.
                if (remainDays != null && remainDays >= 0)
                {
                    var date = DateTime.Today.AddDays(remainDays ?? 0);
                    LicenseStatus = Properties.Resources.License_Status_Label + " " + string.Format(Properties.Resources.LICENSE_STATUS_FORMAT_NFR, date.ToLongDateString());
                }
            }
            else
            {

                // IsTrialLimited is checked before IsInTrial, so an ended trial shows the standard
                // type and the trial-end text even if IsInTrial is also true.
                if (LicenseManagerInstance.IsTrialLimited == true)
                {

                    LicenseType = Properties.Resources.LicenseType_Label + " " + Properties.Resources.LicenseType_Standard_Text;
                    LicenseStatus = Properties.Resources.License_Status_Label + " " + Properties.Resources.License_TrialEnd_Text;
                    TrialStatus = Properties.Resources.License_TrialEnd_Text;
                }
                else if (LicenseManagerInstance.IsInTrial == true)
                {
                    // The remaining trial days are formatted once, and the same text is used for
                    // both the status label and the trial label.
                    string text = string.Format(Properties.Resources.License_Trial_Text, LicenseManagerInstance.TrialRemainDays);
                    LicenseType = Properties.Resources.LicenseType_Label + " " + Properties.Resources.LicenseType_EnhancedOCR_Text;
                    LicenseStatus = Properties.Resources.License_Status_Label + " " + text;
                    TrialStatus = text;
                }
            }

            if (PropertyChanged != null)
            {
                // The label setters are private and raise no notification themselves, so these
                // events are what make the bound labels show the new values.
                PropertyChanged(this, new PropertyChangedEventArgs("LicenseType"));
                PropertyChanged(this, new PropertyChangedEventArgs("LicenseStatus"));
                PropertyChanged(this, new PropertyChangedEventArgs("TrialStatus"));
            }
        }

        /// <summary>
        /// Environment display update.
        /// </summary>
        private void UpdateEnvironmentWindow()
        {
            // Expects the control to be hosted in an EnvironmentSettings window, whose UpdateView
            // redraws it after a license change.
            var environmentWindow = Window.GetWindow(this) as EnvironmentSettings;
            environmentWindow.UpdateView();
        }

        #endregion
    }
}
