/*
 * User control for quick scanning. Update hands the device to the view model, which rebuilds its
 * settings model; if the current setting has no custom data, Update creates and saves it, then
 * makes the view model the DataContext. Each scan button builds a new project for the device,
 * switches its document source to the one-sided or two-sided variant, fills in analytics labels,
 * and raises SimpleScanButtonHandler with the project. StartLoadFileAsDialog keeps the control
 * disabled while a preview window loads files.
 */
using DocumentCapture.Properties;
using DocumentCaptureCore;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// SimpleScanControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SimpleScanControl : UserControl
    {
        public SimpleScanControlViewModel ViewModel { get { return this.viewModel; } }

        private SimpleScanControlViewModel viewModel;

        public SimpleScanControl()
        {
            InitializeComponent();

            Initialize();
        }

        private void Initialize()
        {
            this.viewModel = new SimpleScanControlViewModel();
        }

        /// <summary>
        /// The result is always true. Awaiting the custom-data step means DataContext is assigned
        /// only after that data exists.
        /// </summary>
        internal async Task<bool> Update(DeviceInfo deviceInfo)
        {
            viewModel.DeviceInfo = deviceInfo;

            // Runs only when the current setting has no custom data. The created data is saved at
            // once, so the next Update finds it and skips this step.
            if (string.IsNullOrEmpty(viewModel?.scanSettingsControlViewModel?.ScanSetting?.CustomDSData))
            {
                // CustomDSDataが空ならカスタムDSIF情報設定処理を実行
                await viewModel?.scanSettingsControlViewModel?.CreateCustomDSData(Window.GetWindow(this));

                //カスタムDSIF情報をセットしたスキャン設定を保存しておく
                viewModel?.scanSettingsControlViewModel?.SaveProfilesToFile();
            }

            this.DataContext = this.viewModel;

            return true;
        }

        internal void UpdateSettings()
        {
            // Assigning the same device again reruns the DeviceInfo setter. That rebuilds the
            // settings view model and recomputes which scan buttons are shown.
            viewModel.DeviceInfo = viewModel.DeviceInfo;
        }

        private void scanSettingButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any error from the settings dialog is ignored, and the control's window is
                // brought to the front either way.
                viewModel.ShowScanSettings(Window.GetWindow(this));
            }
            catch { }

            ApplicationUtility.BringToFront(this);
        }

        private void singleSideScanButton_Click(object sender, RoutedEventArgs e)
        {
            startSimpleScan(false);
        }

        private void duplexSideScanButton_Click(object sender, RoutedEventArgs e)
        {
            startSimpleScan(true);
        }

        private void scanButton_Click(object sender, RoutedEventArgs e)
        {
            // 片面でスキャン
            startSimpleScan(false);
        }


        /// <summary>
        /// 簡易スキャンの開始通知ハンドラー
        /// </summary>
        public event RoutedEventHandler SimpleScanButtonHandler;

        /// <summary>
        /// Picks, from the sources the device offers, the entry whose value equals the given
        /// DocumentSource.
        /// </summary>
        private void UpdateDocumentSource(ScanSettingsControlViewModel viewModel, DocumentSource source)
        {
            viewModel.DocumentSource = EnumInfo.Find(viewModel.AvailableDocumentSource, (int)source);
        }


        /// <summary>
        /// A separate settings view model is pointed at the new project's profile, so the document
        /// source change does not go through the panel's own view model.
        /// </summary>
        private void startSimpleScan(bool isDuplex = false)
        {
            ProjectInfo newProject = new ProjectInfo();
            SimpleScanController.SetSimpleScanProjectParam(newProject, viewModel.DeviceInfo);

            var ScanSettingsControlViewModel = new ScanSettingsControlViewModel(viewModel.DeviceInfo, true);

            ScanSettingsControlViewModel.DeviceInfo = viewModel.DeviceInfo;
            ScanSettingsControlViewModel.ScanSetting = newProject.ScanProfile;

            // For example, the duplex button with a Feeder profile selects DuplexFeeder, and the
            // single-side button with an ADFFrontAndBack profile selects ADFFront.
            UpdateDocumentSource(ScanSettingsControlViewModel, ApplyDocumentSourceSideSetting(newProject.ScanProfile, isDuplex));



            #region GA情報

            GoogleAnalytics4.GA_LabelScanner = viewModel.DeviceInfo.DriverInfo.Name;
            GoogleAnalytics4.GA_LabelConnection = viewModel.DeviceInfo.isConnectUSB ? GALabel.CONNECTION_USB : GALabel.CONNECTION_NETWORK;
            GoogleAnalytics4.GA_CategoryScan = GALabel.SCAN_SIMPLE;
            GoogleAnalytics4.GA_LabelMethod = GALabel.METHOD_PULL;

            GoogleAnalytics4.SCAN_DETAIL_SCAN = 1;
            // The connection detail is 0 for USB and 1 for any other connection.
            GoogleAnalytics4.SCAN_DETAIL_CONNECTION = GoogleAnalytics4.GA_LabelConnection == GALabel.CONNECTION_USB ? 0 : 1;
            GoogleAnalytics4.SCAN_DETAIL_METHOD = 1;

            #endregion GA情報




            if (SimpleScanButtonHandler != null)
            {
                // Subscribers receive the project as the sender and null event args.
                SimpleScanButtonHandler(newProject, null);
            }
        }


        public async void StartLoadFileAsDialog(Window parent)
        {
            var newProject = new ProjectInfo();
            SimpleScanController.SetSimpleScanProjectParam(newProject, viewModel.DeviceInfo);
            // Replaces the profile set by SetSimpleScanProjectParam with the view model's current
            // setting.
            newProject.ScanProfile = viewModel.GetCurrentScanSetting();

            // Exceptions from the preview are caught, so the control is always re-enabled once the
            // dialog task ends.
            IsEnabled = false;
            try
            {
                ScanPreviewWindow window = new ScanPreviewWindow();

                await window.StartLoadFileAsDialog(viewModel.DeviceInfo, newProject, parent);
            }
            catch { }
            IsEnabled = true;
        }

        private void EnableWindow()
        {
            // Errors are swallowed, for example when the control is not inside any window and
            // GetWindow returns null.
            try
            {
                Window.GetWindow(this).IsEnabled = true;

            }
            catch { }
        }

        private void DisableWindow()
        {
            try
            {
                Window.GetWindow(this).IsEnabled = false;
            }
            catch { }
        }

        /// <summary>
        /// Converts a source to its duplex or one-sided counterpart. Sources with no counterpart,
        /// such as Flatbed, come back unchanged, as does a source already on the requested side.
        /// </summary>
        private static DocumentSource ApplyDocumentSourceSideSetting(ScanSetting scanSetting, bool duplex)
        {
            DocumentSource docSource = scanSetting.DocumentSource;

            DocumentSource setSource = docSource;
            if (duplex)
            {
                switch (docSource)
                {
                    case DocumentSource.Feeder:
                        setSource = DocumentSource.DuplexFeeder;
                        break;

                    case DocumentSource.OneSidedAutomaticDocumentFeeder:
                        setSource = DocumentSource.AutomaticDocumentDuplexFeeder;
                        break;

                    case DocumentSource.ADFFront:
                        setSource = DocumentSource.ADFFrontAndBack;
                        break;
                }
            }
            else
            {
                switch (docSource)
                {
                    case DocumentSource.DuplexFeeder:
                        setSource = DocumentSource.Feeder;
                        break;

                    case DocumentSource.AutomaticDocumentDuplexFeeder:
                        setSource = DocumentSource.OneSidedAutomaticDocumentFeeder;
                        break;

                    case DocumentSource.ADFFrontAndBack:
                        setSource = DocumentSource.ADFFront;
                        break;
                }
            }

            return setSource;
        }

        public void Save()
        {
            // Does nothing when there is no view model.
            viewModel?.Save();
        }
    }
}
