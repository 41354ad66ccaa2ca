/*
 * Settings dialog that hosts tabbed panels (General, Network, SimpleScan, Folder, Support,
 * License) bound to itself as DataContext. The internal constructor connects the panels to the
 * current device and project, and fills the SimpleScan tab with the actions available for simple
 * scan. The header text changes with the selected tab. Closing either saves every panel and then
 * the global settings file, or asks whether to save first. A save is refused while a job holds the
 * job runner mutex. HeaderTitle, HeaderDescription and IsVisibleLicense are plain auto-properties,
 * so the code raises PropertyChanged by hand after changing them.
 */
using DocumentCapture.Properties;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DocumentCapture
{
    /// <summary>
    /// EnvironmentSettings.xaml の相互作用ロジック
    /// </summary>
    public partial class EnvironmentSettings : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region プロパティ
        private ScanController ScanCtrl { get; set; }
        private DeviceInfo Device { get; set; }

        public string HeaderTitle { get; set; }

        public string HeaderDescription { get; set; }

        public bool IsVisibleLicense { get; set; }

        public bool IsFromSimpleScan { get; set; }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// This constructor sets up only the layout and data binding. It does not give the panels a
        /// device or project, and it leaves Device null.
        /// </summary>
        public EnvironmentSettings()
        {
            this.InitializeComponent();

            ApplicationUtility.SetLayout(this);

            this.DataContext = this;
        }

        internal EnvironmentSettings(ProjectManager projectManager, ScanController scanController, bool isAddConnector = false)
        {
            this.InitializeComponent();
            ApplicationUtility.SetLayout(this);
            this.SimpleScan.SetProjectManager(projectManager, scanController);
            this.DataContext = this;

            // The action store is refreshed for the device before actions are read, so the list
            // below reflects the current device.
            scanController.ProjectManager.RefreshActionDataStore(scanController.ProjectManager.Device, null);

            var actions = Utility.SimpleScanUtility.GetAvailableActionsForSimpleScan(scanController.ProjectManager);
            var items = Utility.SimpleScanUtility.CreateDcpActionToolBarItemList(actions);
            this.SimpleScan.SetActions(items);

            // When opened to add a connector, the simple-scan on/off switch and the button
            // assignment grid are disabled. IsFromSimpleScan is set, which stops UpdateView from
            // forcing the License tab away.
            if (isAddConnector)
            {
                this.SimpleScan.EnableSimpleScan.IsEnabled = false;
                this.SimpleScan.IsSimpleScanButtonAssignmentGrid.IsEnabled = false;
                this.IsFromSimpleScan = true;
            }

            this.Device = projectManager.Device;
            this.License.SetDevice(this.Device);
            // The License tab shows when a license is already enabled, or when the device supports
            // enhanced OCR and is a license sale target. For example, a device with enhanced OCR
            // that is not a sale target, with no license enabled, hides it.
            this.IsVisibleLicense = DocumentCaptureCore.LicenseManager.Instance.IsLicenseEnabled ||
                                    (this.Device.IsSupportEnhancedOCR && this.Device.IsLicenseSaleTargetModel);
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisibleLicense"));

            this.General.SetDevice(this.Device);
        }
        #endregion

        #region イベント
        /// <summary>
        /// The header text follows the tab index: 0 basic, 1 network, 2 simple scan, 3 monitoring,
        /// 4 license, 5 support, 6 version. Any other index keeps the previous header.
        /// </summary>
        private void settingTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (this.settingTab.SelectedIndex)
            {
                case 0:
                    {
                        this.HeaderTitle = Properties.Resources.String_Preference_BasicSettings_Title;
                        this.HeaderDescription = Properties.Resources.String_Preference_BasicSettings_NavigationText;
                        break;
                    }
                case 1:
                    {
                        this.HeaderTitle = Properties.Resources.NetworkScanSettingWindow_Text;
                        this.HeaderDescription = Properties.Resources.String_Preference_NetworkSettings_NavigationText;
                        break;
                    }
                case 2:
                    {
                        this.HeaderTitle = Properties.Resources.String_Preference_SimpleScanSetting_Title;
                        this.HeaderDescription = Properties.Resources.String_Preference_SimpleScanSetting_NavigationText;
                        break;
                    }
                case 3:
                    {
                        this.HeaderTitle = Properties.Resources.String_Preference_MonitoringSetting_Title;
                        this.HeaderDescription = Properties.Resources.String_Preference_MonitoringSetting_NavigationText;
                        break;
                    }
                case 4:
                    {
                        this.HeaderTitle = Properties.Resources.String_Preference_License_Title;
                        this.HeaderDescription = Properties.Resources.LicenseManagement_Description;

                        // The analytics report is sent each time the License tab is selected. Any
                        // exception from it is swallowed, so a failed report never blocks
                        // switching tabs.
                        try
                        {
                            DocumentCaptureCore.AnalyticsLicenseInfo info = new DocumentCaptureCore.AnalyticsLicenseInfo() { Model = this.Device.DriverInfo.Name, LicenseType = DocumentCaptureCore.GALabel.LICENSE_MANAGEMENT };
                            DocumentCaptureCore.GoogleAnalytics4Manager.GetInstance().SendLicense(info, true);
                        }
                        catch { };
                        break;
                    }
                case 5:
                    {
                        this.HeaderTitle = Properties.Resources.String_Preference_Support_Title;
                        this.HeaderDescription = Properties.Resources.String_Preference_Support_NavigationText;
                        break;
                    }
                case 6:
                    {
                        this.HeaderTitle = Properties.Resources.String_Preference_Version_Title;
                        this.HeaderDescription = Properties.Resources.String_Preference_Version_NavigationText;
                        break;
                    }

            }
            // Both names are raised after every selection change, because the auto-properties send
            // no notification themselves.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HeaderTitle"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HeaderDescription"));
        }

        public SaveSetting SaveSetting { get; set; }

        private void HelpButtonClick(object sender, RoutedEventArgs e)
        {
            DocumentCaptureCore.HelpUtility.ShowHelpOnBrowser(DocumentCaptureCore.HelpUtility.WinAppId.DCP_CONFIGURATION);
        }

        /// <summary>
        /// Setting DialogResult to true closes the dialog and tells Window_Closing to skip the save
        /// prompt. If saving is refused, the dialog stays open.
        /// </summary>
        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            bool ret = SaveSettingsProc();
            if (ret)
            {
                this.DialogResult = true;
            }
            else
            {
                e.Handled = true; // ClickイベントをW10側で拾い続けてしまうため.
            }
        }

        /// <summary>
        /// Closing is blocked while the window is disabled. A close without a successful save
        /// (DialogResult not true) asks Yes/No/Cancel: Yes saves and cancels the close if the save
        /// is refused, No closes without saving, and Cancel keeps the window open.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!this.IsEnabled)
            {
                e.Cancel = true;
                return;
            }

            if (DialogResult != true)
            {

                MessageBoxResult result = MessageBox.Show(
                    Window.GetWindow(this),
                    Properties.Resources.String_SaveConfirm_Message,
                    Properties.Resources.String_ChangeSettings,
                    MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Question,
                    MessageBoxResult.Yes,
                    ProjectUtility.GetMessageBoxOptions());

                if (result == MessageBoxResult.Yes)
                {
                    if (!SaveSettingsProc()) e.Cancel = true;
                }
                else if (result == MessageBoxResult.No)
                {
                    // 何もせずに終了する場合
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Returns false, after an error message and without saving anything, when another job is
        /// running under the mutex. Otherwise each panel saves in turn and then AppGlobalSettings
        /// is written to XML. The wait cursor is shown during the save and the earlier cursor is
        /// put back.
        /// </summary>
        private bool SaveSettingsProc()
        {
            using (DocumentCaptureCore.JobRunnerMutex runner = new DocumentCaptureCore.JobRunnerMutex())
            {
                if (runner != null)
                {
                    if (runner.IsRunning == true)
                    {
                        // Error
                        MessageBox.Show(Window.GetWindow(this), Properties.Resources.String_CannotSaveConfirm_Message, Properties.Resources.String_ChangeSettings);
                        return false;
                    }
                }

                System.Windows.Input.Cursor backup = Cursor;
                Cursor = Cursors.Wait;

                General?.Save();
                Network?.Save();
                SimpleScan?.Save();
                Folder?.Save();
                Support?.Save();

                DocumentCaptureCore.AppGlobalSettings.SaveToXmlFile();
                Cursor = backup;
                return true;
            }
        }

        /// <summary>
        /// Recomputes License tab visibility after outside changes, for example a newly enabled
        /// license. When the tab becomes hidden and the dialog was not opened from simple scan, the
        /// selection moves to the first tab.
        /// </summary>
        public void UpdateView()
        {
            this.General?.Update();
            this.IsVisibleLicense = DocumentCaptureCore.LicenseManager.Instance.IsLicenseEnabled ||
                                    (this.Device.IsSupportEnhancedOCR && this.Device.IsLicenseSaleTargetModel);

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisibleLicense"));

            if (!this.IsVisibleLicense && !this.IsFromSimpleScan)
            {
                this.settingTab.SelectedIndex = 0;
            }
        }
        #endregion
    }
}
