/*
 * Runs the start screen: it picks a scanning device through a ScanController, builds a
 * StartWindowViewModel, and switches between job-scan, simple-scan and job-setting modes by
 * toggling the visibility and enabled state of child controls. Until the view model exists,
 * InitializeEmptyView sets a placeholder DataContext that shows a loading state, and
 * InitializeViewModel later replaces it. Job and simple-scan clicks share the isJobProcessing
 * flag, so only one scan runs at a time. Window size, maximized state and the last chosen launch
 * mode are written to AppGlobalSettings and read back at the next start. After loading, pending
 * encrypted job files are imported with password prompts, and the job list is rebuilt when an
 * import matched the current driver.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Security;
using DocumentCapture.Utility;
using Microsoft.WindowsAPICodePack.Dialogs;
using DocumentCaptureCore;
using LicenseManager = DocumentCaptureCore.LicenseManager;
using Mivolix.DocumentCaptureCore;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using DocumentCapture.Scanner;

namespace DocumentCapture
{
    /// <summary>
    /// Interaction logic for StartWindow.xaml
    /// </summary>
    public partial class StartWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// PropertyChangedイベントハンドラ
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Created in the constructor and replaced by an initialized controller in Window_Loaded;
        /// its ProjectManager.Device is the device that most handlers read.
        /// </summary>
        private ScanController scanController;
        /// <summary>
        /// Null until InitializeViewModel runs and replaced on every call to it; job_Click,
        /// SimpleScanClick, UpdateProjects and UpdateConnectInfo dereference it without a null
        /// check.
        /// </summary>
        private StartWindowViewModel viewModel;
        /// <summary>
        /// A saved window width and height are restored only when both are greater than this value
        /// in pixels.
        /// </summary>
        private const int WindowSizeThreshold = 100;
        /// <summary>
        /// Guard shared by job_Click and SimpleScanClick: set before the awaited scan and cleared
        /// in finally, so a second click while a scan dialog is open returns at once.
        /// </summary>
        private bool isJobProcessing = false;
        /// <summary>
        /// True only after setJobSettingMode; both other mode setters reset it. It is read by the
        /// close button (to ask about saving) and by the help button.
        /// </summary>
        private bool IsJobSettingMode { get; set; } = false;

        public StartWindow()
        {
            // Must run first so that the named controls used below (JobScanControl,
            // SimpleScanControl, LayoutRoot and others) exist.
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            ProjectUtility.SetMessageBoxOptions(this);

            // DataContextを保持するために
            // InitializeComponentの後にInitializeEmptyViewを呼び出す
            InitializeEmptyView();

            // Gives the field a value from construction until Window_Loaded replaces it with a
            // new, initialized controller.
            scanController = new ScanController();

            // タイトルバーのドラッグでウィンドウの移動を可能にする
            MouseLeftButtonDown += new MouseButtonEventHandler((sender, e) => { DragMove(); });

            // The child controls raise these events; the handlers enter job-setting mode, run a
            // job, run a simple scan, or return from job setting to job-scan mode.
            this.JobScanControl.jobSettingsButtonHandler += jobSettingsButton_Click;
            this.JobScanControl.jobButtonHandler += job_Click;
            this.SimpleScanControl.SimpleScanButtonHandler += SimpleScanClick;
            this.JobManagementControl.JobSettingComplete += JobSettingCompleteDelegate;
            this.JobManagementControl.JobSettingCancel += JobSettingCancelDelegate;
            // Restores the saved size or maximized state before the window is first shown.
            this.SetWindowState();
        }

        /// <summary>
        /// Sets an anonymous object as DataContext with IsBusy and IsLoading true and every scan
        /// feature off, so bindings show a loading state until InitializeViewModel assigns the real
        /// view model. Anonymous-type properties cannot be changed, so this DataContext is replaced
        /// rather than updated.
        /// </summary>
        private void InitializeEmptyView()
        {
            // Always false here, so the job scan button starts hidden.
            bool jobScanEnabled = false;
            // Job settings are allowed only when they are not protected; the AppGlobalSettings
            // handler attached in Window_Loaded keeps the real view model in sync later.
            bool jobSettingLocked = AppGlobalSettings.Instance.IsJobSettingProtected;

            this.DataContext = new
            {
                IsBusy = true,
                ProgressText = AppGlobalSettings.Instance.LastSelectedScanner, // スキャナが接続された状態で起動した場合だけ表示される
                ProgressTitle = DocumentCapture.Properties.Resources.Message_LoadingDevice,
                IsLoading = true,
                IsSimpleScanEnabled = false,
                IsMFPSelected = false,
                IsSupportShowPanel = false,
                IsJobSettingsAllowed = !jobSettingLocked,
                ShowJobSettingButton = false,
                ShowJobScanButton = jobScanEnabled,
                IsIndeterminateProgress = false

                // MEMO:接続方法の表示に関しては、ここではクリアしない
            };
        }

        /// <summary>
        /// 接続状態の更新処理
        /// </summary>
        public void UpdateConnectInfo()
        {
            // Refreshes the device's connection info, then copies it to the view model.
            // IsNetworkConnection is true only for a non-empty value that is neither "USB" nor
            // "Virtual": "USB" gives false, null gives false, and any other text gives true.
            // Requires InitializeViewModel to have run, because viewModel is not null-checked.
            DeviceManager.UpdateConnectInfo(scanController?.ProjectManager?.Device);

            this.viewModel.ConnectInfo = scanController?.ProjectManager?.Device?.ConnectInfo;
            this.viewModel.IsNetworkConnection = !string.IsNullOrEmpty(scanController?.ProjectManager?.Device?.ConnectInfo)
                && (scanController?.ProjectManager?.Device?.ConnectInfo != "USB" && scanController?.ProjectManager?.Device?.ConnectInfo != "Virtual");
        }

        /// <summary>
        /// 前回起動時のウィンドウ状態を復元する
        /// </summary>
        private void SetWindowState()
        {
            if (AppGlobalSettings.Instance.IsMaximized == true)
            {
                WindowState = WindowState.Maximized;
                // ShowMaximizeButton and ShowRestoreButton are computed from WindowState and have
                // no setters, so bindings learn of the change only through these notifications.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowMaximizeButton"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowRestoreButton"));
                // The same margin that Window_StateChanged applies whenever the window becomes
                // maximized.
                LayoutRoot.Margin = new Thickness(9);
            }
            else
            {
                // 閾値の100は適当
                try
                {
                    // Both saved values must exceed the threshold. For example, 800 by 50 keeps
                    // the default XAML size. Any exception while reading or applying the values is
                    // swallowed, so startup continues.
                    if ((AppGlobalSettings.Instance.SimpleModeWindowWidth > WindowSizeThreshold) &&
                        (AppGlobalSettings.Instance.SimpleModeWindowHeight > WindowSizeThreshold))
                    {
                        this.Width = AppGlobalSettings.Instance.SimpleModeWindowWidth;
                        this.Height = AppGlobalSettings.Instance.SimpleModeWindowHeight;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Fetches the connector list, checks versions against it, caches the latest version info,
        /// then stores today's date. The date is stored only if all three steps finish. Any
        /// exception skips the stamp, so Window_Loaded's 14-day test runs the check again at the
        /// next load.
        /// </summary>
        public async Task CacheConnectorInfo(AddConnectorWindowViewModel viewModel, CentralizationWrapper wrapper)
        {
            DCPLog.Info("");

            try
            {
                var connectors = await viewModel.GetConnectors(wrapper);
                await viewModel.CheckVersion(wrapper, connectors);
                viewModel.CacheLatestSoftwareVersionInfo();
                AppGlobalSettings.Instance.LastConnectorVersionConfirmDate = DateTime.Today;
            }
            catch { }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Size is saved only in the Normal state, so maximized or minimized dimensions never
            // overwrite the size that SetWindowState restores. ActualWidth is truncated to int, so
            // 812.6 is saved as 812.
            if (this.WindowState == WindowState.Normal)
            {
                AppGlobalSettings.Instance.SimpleModeWindowWidth = (int)this.ActualWidth;
                AppGlobalSettings.Instance.SimpleModeWindowHeight = (int)this.ActualHeight;
            }
            // 増減した行数を保存（コントロールをDataContextにBindingすればいらない処理）
            this.SimpleScanControl?.Save();

            // The base call raises Closing after the settings above are saved, so a handler that
            // cancels the close still leaves them saved.
            base.OnClosing(e);
        }

        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ApplicationUtility.HideToolBarOverflowGrip(sender);
        }

        private void jobSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            setJobSettingMode();
        }

        /// <summary>
        /// Shows the license activation flow at most once: it needs a distributed key, a device
        /// that supports enhanced OCR and is not a plain scanner, no earlier notice, and activation
        /// being possible. The OCR configuration is refreshed only when ActivateSequence returns 0.
        /// </summary>
        private void ShowDestributedLicenseActivateSequence()
        {
            // Dereferenced without a null check; InitializeViewModel, its only caller, runs only
            // after a device with a non-null Capability was found.
            var device = scanController.ProjectManager.Device;

            // driverから配信ライセンスキーが渡され
            // 拡張OCRをサポートするMFPで
            // ライセンスが有効化されておらず、
            // 前回の起動まででメッセージが表示されていない場合に表示
            if (string.IsNullOrEmpty(AppGlobalSettings.Instance.DistributedLicenseKey) == false &&
                device.IsSupportEnhancedOCR &&
                device.IsScanner == false &&  // Epsonモバイルアプリだけの配信に限定
                AppGlobalSettings.Instance.IsDistributedLicenseNotified == false &&
                LicenseManager.Instance.CanActivate)
            {
                int ret = AppSetting_LicenseControl.ActivateSequence(this, device);

                if (ret == 0)
                {
                    // OCR設定を更新
                    DocumentCaptureCore.OcrEngineConfiguration.Instance.UpdateOcrEngineConfiguration(scanController.ProjectManager?.Device);
                }
                // Set whatever ActivateSequence returned. Because InitializeViewModel runs again
                // on each device change, this flag is what stops the prompt from repeating.
                AppGlobalSettings.Instance.IsDistributedLicenseNotified = true;
            }
        }

        /// <summary>
        /// Startup sequence: initialize the controller with the last scanner (falling back to the
        /// default device), build the view model, run the connector checks, choose the launch mode,
        /// and offer connector updates. If no device was found and no scanner was remembered, the
        /// window closes instead. Encrypted job import runs last unless the window is closing.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DCPLog.Info("StartWindow.Window_Loaded[START]");

            bool cancelled = false;

            // Enables visual styles for any Windows Forms UI shown by this process.
            System.Windows.Forms.Application.EnableVisualStyles();

            // Replaces the constructor's controller, so initialization always starts from a fresh
            // controller.
            this.scanController = new ScanController();

            //ウインドウロード時に前回使用したデバイスドライバ名をもとに既定のデバイスを選択する
            if (!string.IsNullOrEmpty(AppGlobalSettings.Instance.LastSelectedScanner))
            {
                // First attempt uses the remembered driver name; the Capability test below detects
                // failure or cancellation.
                await this.scanController.Initialize(null, this, AppGlobalSettings.Instance.LastSelectedScanner);

                // キャンセルされた場合はデバイスが未選択になると思われるので
                if (this.scanController.ProjectManager?.Device?.Capability == null)
                {
                    // 既定のデバイスを選択する
                    // 前回使用分が見つからなかった場合は、ドライバのデバイス一覧で最初のデバイスが選択される
                    // ドライバのデバイス一覧にデバイスが無い場合はここで選択されない
                    await this.scanController.Initialize(null, this, null);
                }
            }
            else
            {
                await this.scanController.Initialize(null, this, null);
            }

            // ドライバリストがなかった場合にはcancelされて終了する。
            if (this.scanController.ProjectManager?.Device?.Capability != null)
            {
                // Must finish before the mode setters and the IsSimpleScanEnabled read below,
                // which use the new viewModel.
                await this.InitializeViewModel();

                // Cleared only when a device with capabilities was loaded.
                AppGlobalSettings.Instance.IsResrvedUpdateInstall = false;

                // <<<AddConnector起動>>>コネクタバージョンのチェック月日を14日を越した場合、コネクタバージョンのチェックを行う
                if (AppGlobalSettings.Instance.LastConnectorVersionConfirmDate.AddDays(14) < DateTime.Today)
                {
                    // Runs when the last confirmation plus 14 days is strictly before today. For
                    // example, if the check was confirmed on day 1, it runs again from day 16
                    // onward.
                    AddConnectorWindowViewModel addConnectorWindowViewModel = new AddConnectorWindowViewModel();
                    CentralizationWrapper instance = new CentralizationWrapper();

                    await this.CacheConnectorInfo(addConnectorWindowViewModel, instance);
                }

                // Job-scan mode is chosen when it is the saved default, or when the device has
                // simple scan disabled even if simple scan was the saved default.
                if (AppGlobalSettings.Instance.DefaultLaunchMode == AppGlobalSettings.LaunchMode.JobScan || (!viewModel.IsSimpleScanEnabled))
                {
                    setJobScanMode(); // デフォルトのモードとして設定されている場合、もしくはシンプルスキャン機能が有効ではない場合は、ジョブ機能にする
                }
                else
                {
                    setSimpleScanMode();
                }

                // Keeps IsJobSettingsAllowed in sync with the protection setting for as long as
                // this window lives. The lambda reads the viewModel field when the event fires, so
                // it follows the view model that replaced the previous one after a device change.
                AppGlobalSettings.Instance.PropertyChanged += (sndr, arg) =>
                {
                    if (arg.PropertyName == nameof(AppGlobalSettings.IsJobSettingProtected))
                    {
                        viewModel.IsJobSettingsAllowed = !AppGlobalSettings.Instance.IsJobSettingProtected;
                    }
                };

                if (AppGlobalSettings.Instance.IsNotifyCanUpdateConnector)
                {
                    // Becomes true on the first installed connector whose latest known version is
                    // higher than the installed one. Any exception in the search leaves the
                    // current value, usually false. A null version dictionary also passes the
                    // Count test; ContainsKey then throws and is caught.
                    bool isUpdatableConnectorExist = false;

                    // CapabilitiInfoからLatestVersionInfoにあるか？をしらべる
                    // プロセス起動後、最初のドライバ情報取得の時にだけファイル読み込み。（ように既存の仕組みを実装している）
                    // それまで通知するタイミングがなく。設定自体をリセットしたいので、ここにいれる。
                    try
                    {
                        // Connectorの最新版情報のファイルがあったなら（DocumentCaptureCore.LatestSoftwareVersionInfo.InfoFileName）
                        if (AppGlobalSettings.Instance.ConnectorLatestVersionInfo?.Count != 0)
                        {
                            // インストール済みコネクタ取得
                            foreach (var oSoftwareCapabillityInfo in ConnectorUtility.CreateInstalledConnectorList())
                            {
                                // コネクタ最新版情報に含まれているかしらべる
                                if (AppGlobalSettings.Instance.ConnectorLatestVersionInfo.ContainsKey(oSoftwareCapabillityInfo.SoftwareName) || AppGlobalSettings.Instance.ConnectorLatestVersionInfo.ContainsKey(Regex.Replace(oSoftwareCapabillityInfo.SoftwareName, @"\s", "")))
                                {
                                    // Looks up the exact software name first, then the name with
                                    // all whitespace removed. For example, an installed "Foo Bar"
                                    // matches a key "FooBar" when "Foo Bar" itself is absent.
                                    var latestVersionKey = AppGlobalSettings.Instance.ConnectorLatestVersionInfo.ContainsKey(oSoftwareCapabillityInfo.SoftwareName)
                                        ? oSoftwareCapabillityInfo.SoftwareName
                                        : Regex.Replace(oSoftwareCapabillityInfo.SoftwareName, @"\s", "");
                                    // Compares versions numerically, not as text: "2.10.0" is
                                    // greater than "2.9.1". A string that cannot be parsed throws,
                                    // and the catch below ends the search.
                                    if (System.Version.Parse(AppGlobalSettings.Instance.ConnectorLatestVersionInfo[latestVersionKey]) > System.Version.Parse(oSoftwareCapabillityInfo.InstalledVer))
                                    {
                                        isUpdatableConnectorExist = true;
                                        // One updatable connector is enough to show the notice.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch { }

                    if (isUpdatableConnectorExist)
                    {
                        // The resource holds literal backslash-n sequences, which are turned into
                        // real line breaks here.
                        var updateDialog = new UpdateDialog(DocumentCapture.Properties.Resources.MESSAGE_NOTIFY_LATEST_CONNECTOR.Replace("\\n", Environment.NewLine)) { Owner = this };
                        if (updateDialog.ShowDialog() == true) // 開いている間、処理が終了しない
                        {
                            // The add-connector window opens only when the user confirms the
                            // update dialog.
                            new AddConnectorWindow() { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
                        }
                    }
                }
            }
            else
            {
                // ドライバリストが空の場合はcancelされて終了する。
                if (string.IsNullOrEmpty(AppGlobalSettings.Instance.LastSelectedScanner))
                {
                    // The window closes only when no device was found and no scanner was
                    // remembered. If a remembered scanner could not be opened, the window stays
                    // open without a view model.
                    cancelled = true;
                    // The close is queued on the dispatcher instead of running inside the Loaded
                    // handler. cancelled stops the encrypted-job import below.
                    await this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            this.Close();
                        }
                        catch { }
                    }));
                }
            }

            // 暗号化ジョブからのインポートをチェック
            {
                if (!cancelled)
                {
                    // Returns true only when at least one imported job belongs to the current
                    // driver; only then is the project list re-read.
                    if (this.ImportPendingEncryptedJobs())
                    {
                        // ImportPendingEncryptedJobsの中で認証処理に失敗していれば、
                        // ここでのProjectContainerの再構築は不要であり、
                        // 再構築後に SendDeviceEventPullScanCallbackFileReceivedでコールされる
                        // OnPullScanFileReceivedで、既存のprojectManagerの使用でNull参照exceptionが発生するため
                        // 再構築しないこと

                        ProjectManager projectManager = new ProjectManager(scanController.ProjectManager.Device);
                        // A fresh ProjectManager re-reads the stored projects for the same device.
                        // Only its project list is handed to the controller, and UpdateProjects
                        // rebuilds the job menu from it.
                        scanController.SetProjects(projectManager.Projects);
                        UpdateProjects();
                    }
                }
            }
            DCPLog.Info("StartWindow.Window_Loaded[END]");
        }

        /// <summary>
        /// Builds a new view model on each call (at load and after each device change) and shows it
        /// as busy while the simple scan panel loads. It becomes the DataContext, gets its own
        /// PropertyChanged handler, and is released from busy at the end. Always returns true.
        /// </summary>
        private async Task<bool> InitializeViewModel()
        {
            DCPLog.Info("StartWindow.InitializeViewModel[START]");

            this.viewModel = new StartWindowViewModel();
            this.viewModel.IsBusy = true;
            this.viewModel.ProgressTitle = DocumentCapture.Properties.Resources.Message_LoadingDevice;
            this.viewModel.ProgressText = this.scanController?.DriverName ?? string.Empty;
            this.viewModel.ProgressIcon = null;

            // Fills the job list of the new view model before it becomes the DataContext.
            this.UpdateProjects();

            this.viewModel.DriverName = this.scanController?.DriverName ?? string.Empty;
            this.viewModel.ConnectInfo = this.scanController?.ProjectManager?.Device?.ConnectInfo;
            this.viewModel.IsSupportShowPanel = this.scanController?.ProjectManager?.Device?.IsSupportShowPanelFunction ?? false;
            // Same rule as UpdateConnectInfo: any non-empty connection string other than "USB" or
            // "Virtual" counts as a network connection.
            this.viewModel.IsNetworkConnection = !string.IsNullOrEmpty(this.scanController?.ProjectManager?.Device?.ConnectInfo)
                && this.scanController?.ProjectManager?.Device?.ConnectInfo != "USB" && this.scanController?.ProjectManager?.Device?.ConnectInfo != "Virtual";

            this.DataContext = this.viewModel;

            // When the device turns simple scan off, the window is forced into job-scan mode so
            // that no disabled simple-scan panel stays visible.
            this.viewModel.PropertyChanged += (sndr, arg) =>
            {
                if (arg.PropertyName == nameof(StartWindowViewModel.IsSimpleScanEnabled))
                {
                    if (!this.viewModel.IsSimpleScanEnabled)
                    {
                        this.setJobScanMode();
                    }
                }
            };

            // シンプルスキャンパネル更新
            await this.SimpleScanControl.Update(this.scanController?.ProjectManager?.Device);

            // シンプルスキャンが有効かどうかは、キャパシティから取得しないとだめ
            this.viewModel.IsSimpleScanEnabled = this.scanController?.ProjectManager?.Device?.DeviceStting?.IsSimpleScanEnabled ?? true;
            // ジョブスキャン、ジョブ設定ボタン
            this.viewModel.IsMFPSelected = this.scanController.ProjectManager?.Device?.IsScanner == false;
            // Cleared only after the awaited panel update, so the loading overlay covers the whole
            // device setup.
            this.viewModel.IsBusy = false;

            // 拡張OCRを有効化する方法を表示する、　駆動時にしか表示しないため起動時
            ShowDestributedLicenseActivateSequence();

            DCPLog.Info("StartWindow.InitializeViewModel[END]");
            return true;
        }

        /// <summary>
        /// Runs the job whose Guid is stored in the clicked button's Tag, after a license check.
        /// Jobs that use the preview window go through ScanPreviewWindow; other jobs run on a
        /// background task behind a modal JobProgressDialog. Cancellation exceptions are ignored,
        /// other exceptions are logged, and isJobProcessing is always cleared.
        /// </summary>
        private async void job_Click(object sender, RoutedEventArgs e)
        {
            if (isJobProcessing == true)
            {
                return;
            }

            isJobProcessing = true;
            try
            {
                // A Tag that is not a Guid makes this cast throw; the general catch below logs the
                // error.
                var projectId = (Guid)(((Button)sender).Tag);


                var project = this.scanController.ProjectManager.CreateProject(projectId);

                //Device有効性チェック
                if (!DocumentCaptureCore.Utility.CheckJobLicenseStatus(this.scanController.ProjectManager.Device, project))
                {
                    // Returning here still runs the finally block, so the guard flag is cleared.
                    _ = MessageBox.Show(DocumentCapture.Properties.Resources.ERROR_RUNJOB_INVALID_LICENSE, DocumentCapture.Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
                    return;
                }

                // Analytics labels are set before the scan. The connection detail is 0 for USB and
                // 1 otherwise; the scan and method details are fixed for pulled job scans.
                GoogleAnalytics4.GA_LabelScanner = this.scanController.ProjectManager.Device.DriverInfo.Name;
                GoogleAnalytics4.GA_LabelConnection = this.scanController.ProjectManager.Device.isConnectUSB
                                                        ? GALabel.CONNECTION_USB
                                                        : GALabel.CONNECTION_NETWORK;
                GoogleAnalytics4.GA_CategoryScan = GALabel.SCAN_JOB;
                GoogleAnalytics4.GA_LabelMethod = GALabel.METHOD_PULL;

                GoogleAnalytics4.SCAN_DETAIL_SCAN = 0;
                GoogleAnalytics4.SCAN_DETAIL_CONNECTION = GoogleAnalytics4.GA_LabelConnection == GALabel.CONNECTION_USB
                                                        ? 0
                                                        : 1;
                GoogleAnalytics4.SCAN_DETAIL_METHOD = 1;


                // Chooses the preview-window path or the progress-dialog path for this project.
                if (JobContext.GetIsPreviewWindowMode(project))
                {
                    // The busy overlay is shown only when the preview will not be displayed; the
                    // same condition clears it after the dialog returns.
                    if (project.ScanProfile.ShowScanPreview == false) // 表示しないが、プレビュー起動ならここ
                    {
                        this.viewModel.ProgressTitle = DocumentCapture.Properties.Resources.String_Scanning;   //スキャン中
                        this.viewModel.ProgressText = project.Name;
                        this.viewModel.IsIndeterminateProgress = true;
                        this.viewModel.IsBusy = true;
                    }
                    // ジョブプレビューウィンドウ起動
                    var dialog = new ScanPreviewWindow();

                    var isSucceededResult = await dialog.StartJobAsDialog(this.scanController.ProjectManager.Device, project, Window.GetWindow(this)); // 開いている間、処理が終了しない

                    // プレビューウィンドウが出ずに、即DC転送になった場合を考慮
                    var newProject = dialog.ViewModel?.JobContext?.Project;
                    if (newProject != null)
                    {
                        // The page counter is saved with the project held by the preview's job
                        // context, keyed by the original project's Uid. It is skipped when no job
                        // context was created.
                        ApplicationUtility.SavePageCounterIfRequired(scanController.ProjectManager, newProject, project.Uid);
                    }

                    if (project.ScanProfile.ShowScanPreview == false) // 表示しないが、プレビュー起動ならここ
                    {
                        this.viewModel.IsIndeterminateProgress = false;
                        this.viewModel.IsBusy = false;
                    }
                }
                else
                {
                    var dialog = new JobProgressDialog
                    {
                        Owner = this,
                    };

                    // A separate CreateProject call for the same id; its scan profile receives the
                    // rewritten driver data below.
                    var projectForJobContext = this.scanController.ProjectManager.CreateProject(projectId);

                    // The driver profile is rebuilt only when the driver info flag is true;
                    // otherwise scanProfile is null and the project's stored profile is used
                    // unchanged.
                    var scanProfile = scanController?.ProjectManager?.Device?.DriverInfo?.IsMivolixScan2 == true
                        ? MivolixScanProfile.Create(projectForJobContext.ScanProfile.CustomDSData, null) : null;
                    if (scanProfile != null)
                    {
                        // ScanSizeは取得不可能なので、
                        // SourceはEPSON PERFECTION V39は平置きが無いので、ADFに置き換える
                        if (scanProfile.Stitching == StitchingMode.None)
                        {
                            // With no stitching, two specific driver names get ADFUsingSensor as
                            // the source; all other drivers copy the project's own source.
                            if (scanController?.DriverName == "MIVOLIX Perfection V39II" || scanController?.DriverName == "MIVOLIX GT-S660")
                            {
                                scanProfile.DocumentSource = DocumentSource.ADFUsingSensor;
                            }
                            else
                            {
                                scanProfile.DocumentSource = projectForJobContext.ScanProfile.DocumentSource;
                            }
                        }

                        // The changed profile is serialized back into the project that the job
                        // context uses.
                        projectForJobContext.ScanProfile.CustomDSData = scanProfile.ToString();
                    }

                    // The job context reports progress through the dialog's view model.
                    var jobContext = ApplicationUtility.CreateJobContext(this, this.scanController.ProjectManager.Device, projectForJobContext, dialog.ViewModel);

                    // The close button ends the modal dialog; the job task may still be running
                    // and is awaited below.
                    dialog.ViewModel.CloseButtonClicked += (o, a) => { dialog.DialogResult = true; };

                    // The job runs on a thread-pool task so that ShowDialog can keep the UI
                    // responsive. When the job ends, the dialog is closed on the UI thread, but
                    // only if it is still loaded, because setting DialogResult on a closed dialog
                    // throws.
                    var t = Task.Run(async () =>
                    {
                        await ApplicationUtility.DoStartJob(jobContext, this.scanController.ProjectManager, dialog.ViewModel);

                        await this.Dispatcher.InvokeAsync(() =>
                        {
                            if (dialog.IsLoaded)
                            {
                                dialog.DialogResult = true;
                            }
                        });
                    });

                    // Blocks in a nested message loop until the job finishes or the user closes
                    // the dialog.
                    dialog.ShowDialog(); // 開いている間、処理が終了しない

                    // Awaited after the dialog closes, so exceptions from the job reach the catch
                    // blocks below.
                    await t;
                }
            }
            catch (OperationCanceledException) { }
            catch (AggregateException ae) when (ae.InnerException?.GetType() == typeof(TaskCanceledException) || ae.InnerException.GetType() == typeof(OperationCanceledException)) { }
            catch (Exception ex)
            {
                // Any other failure, including a failed cast of the button Tag, is logged and not
                // shown to the user.
                DCPLog.Error(ex);
            }
            finally
            {
                // Runs on every exit path, including the early return after a failed license
                // check.
                isJobProcessing = false;
            }
        }

        /// <summary>
        /// Here the sender is the ProjectInfo itself, not a button; any other sender is ignored.
        /// The busy check comes before the null check, so a click during a scan is ignored either
        /// way.
        /// </summary>
        private async void SimpleScanClick(object sender, RoutedEventArgs e)
        {
            if (isJobProcessing == true)
            {
                return;
            }
            ProjectInfo project = (sender as ProjectInfo);
            if (project == null)
            {
                return;
            }
            isJobProcessing = true;

            // Same overlay rule as job_Click: shown only when no preview window will be visible.
            if (project.ScanProfile.ShowScanPreview == false)
            {
                this.viewModel.ProgressTitle = DocumentCapture.Properties.Resources.String_Scanning;
                this.viewModel.ProgressText = DocumentCapture.Properties.Resources.String_SimpleScan_Title;
                this.viewModel.IsIndeterminateProgress = true;
                this.viewModel.IsBusy = true;
            }

            try
            {
                //シンプルスキャン
                var dialog = new ScanPreviewWindow
                {
                    Owner = this,
                };

                // Uses the device held by the simple scan panel's view model, not the controller's
                // device.
                var isSucceededResult = await dialog.StartJobAsDialog(this.SimpleScanControl.ViewModel.DeviceInfo, project, this); // 開いている間、処理が終了しない

                // Skipped when the scan throws, since the exception jumps to the empty catch.
                this.SimpleScanControl.UpdateSettings();

            }
            catch (Exception) { }
            finally
            {
                isJobProcessing = false;

            }
            // Outside the try block, so the overlay is cleared even after a swallowed exception.
            if (project.ScanProfile.ShowScanPreview == false)
            {
                this.viewModel.IsIndeterminateProgress = false;
                this.viewModel.IsBusy = false;
            }

            // Re-enables the window whether or not the scan succeeded.
            this.IsEnabled = true;
        }

        private void OpenFileButton_Click(object sender, RoutedEventArgs e)
        {
            this.SimpleScanControl.StartLoadFileAsDialog(this);
        }

        /// <summary>
        /// Takes the edited project list from the job management control, returns to job-scan mode
        /// and rebuilds the job menu. IsPressed reports whether the button is held down, not
        /// whether it is checked. If it is not held, the toggle is flipped through its automation
        /// pattern and a Click event is raised to run the button's Click handlers.
        /// </summary>
        private void JobSettingCompleteDelegate()
        {
            scanController.SetProjects(this.JobManagementControl.ProjectManager.Projects);
            setJobScanMode();
            UpdateProjects();

            if (JobScanTabButton.IsPressed == false)
            {
                var button = new ToggleButtonAutomationPeer(JobScanTabButton).GetPattern(PatternInterface.Toggle) as IToggleProvider;
                button.Toggle();
                JobScanTabButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void JobSettingCancelDelegate()
        {
            // Removes temporary images from the edited projects; the controller's project list is
            // not replaced, so unsaved edits are dropped.
            DeleteTempImages();
            setJobScanMode();

            if (JobScanTabButton.IsPressed == false)
            {
                var button = new ToggleButtonAutomationPeer(JobScanTabButton).GetPattern(PatternInterface.Toggle) as IToggleProvider;
                button.Toggle();
                JobScanTabButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }
        /// <summary>
        /// Rebuilds the job menu from non-predefined, non-simple-scan projects, each with a summary
        /// built by one shared DeviceEventManager. Without a ProjectManager, the view model gets an
        /// empty list. viewModel must already exist.
        /// </summary>
        private void UpdateProjects()
        {
            ObservableCollection<JobMenuItemViewModel> projects = new ObservableCollection<JobMenuItemViewModel>();
            if (this.scanController?.ProjectManager != null)
            {
                DeviceEventManager deviceEventManager = new DeviceEventManager(new EventIdTable(this.scanController.ProjectManager.Device),
                this.scanController.ProjectManager.Device.DriverInfo.Name, this.scanController.ProjectManager.Device.EventType,
                this.scanController.ProjectManager.Device.ModelId);
                projects = new ObservableCollection<JobMenuItemViewModel>(this.scanController?.ProjectManager.Projects.Where(project => project.Predefined == false && project.IsSimpleScan == false).Select(project => new JobMenuItemViewModel(project, 0, DocumentCapture.Utility.JobSummary.CreateJobSummary(project, this.scanController.ProjectManager, deviceEventManager))));
            }

            this.viewModel.SetProjects(projects);
        }
        private void DeleteTempImages()
        {
            // Both save settings are optional per project; a null one is skipped.
            foreach (ProjectInfo projectInfo in this.JobManagementControl.ProjectManager.Projects)
            {
                projectInfo.ScanProfile.SaveSettings?.RemoveTempImage();
                projectInfo.ScanProfile.SaveSettings2?.RemoveTempImage();
            }
        }

        public bool ShowRestoreButton
        {
            // Computed from WindowState; SetWindowState and Window_StateChanged raise the change
            // notification.
            get { return WindowState == WindowState.Maximized; }
        }

        public bool ShowMaximizeButton
        {
            get { return WindowState != WindowState.Maximized; }
        }

        /// <summary>
        /// In job-setting mode, Yes saves and No cancels the edits, and Cancel does nothing. The
        /// window stays open in all three cases because of the return below. Outside that mode, the
        /// window closes at once.
        /// </summary>
        private void closeWindowButton_Click(object sender, RoutedEventArgs e)
        {
            // ジョブ設定中は確認メッセージを表示
            if (IsJobSettingMode)
            {
                MessageBoxResult result = MessageBox.Show(Window.GetWindow(this), DocumentCapture.Properties.Resources.String_SaveConfirm_Message, DocumentCapture.Properties.Resources.String_ChangeSettings, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes, ProjectUtility.GetMessageBoxOptions());
                if (result == MessageBoxResult.Yes)
                {
                    this.JobManagementControl.Save();
                }
                else if (result == MessageBoxResult.No)
                {
                    this.JobManagementControl.Cancel();
                }

                return;
            }

            SystemCommands.CloseWindow(this);
        }

        private void minimizeButton_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void maximizeButton_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void restoreWindowButton_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Reset first, so every state other than Maximized, including Minimized, is saved as
            // not maximized.
            AppGlobalSettings.Instance.IsMaximized = false;
            switch (this.WindowState)
            {
                case WindowState.Maximized:
                    LayoutRoot.Margin = new Thickness(9);
                    AppGlobalSettings.Instance.IsMaximized = true;
                    break;
                default:
                    LayoutRoot.Margin = new Thickness(0);
                    break;
            }

            // Notifies the two computed button properties after every state change.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowMaximizeButton"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowRestoreButton"));
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            // Picks a help topic id by mode: the simple-scan tab takes precedence over job-setting
            // mode, and anything else uses the default.
            int def = 1000;
            if (this.SimpleScanTabButton.IsChecked == true)
            {
                def = 1500;
            }
            else if (IsJobSettingMode == true)
            {
                def = 2000;
            }
            HelpUtility.ShowHelpOnBrowser(def);
        }

        private void jobScanModeButton_Click(object sender, RoutedEventArgs e)
        {
            setJobScanMode();
        }

        private void simpleScanModeButton_Click(object sender, RoutedEventArgs e)
        {
            setSimpleScanMode();
        }

        /// <summary>
        /// Shows the job list and its navigation and hides the other panels. It also saves JobScan
        /// as the launch mode, so whichever of job or simple mode was set last decides the mode at
        /// the next start.
        /// </summary>
        private void setJobScanMode()
        {
            DCPLog.Info("StartWindow.setJobScanMode");

            this.JobScanTabButton.IsChecked = true;
            this.JobScanTabButton.IsEnabled = true;
            this.SimpleScanTabButton.IsChecked = false;
            this.SimpleScanTabButton.IsEnabled = true;
            this.settingsButton.IsEnabled = true;
            this.ShowPanelArea.IsEnabled = true;
            this.deviceSelectorCombo.IsEnabled = true;

            this.JobScanControl.Visibility = Visibility.Visible;
            this.JobManagementControl.Visibility = Visibility.Collapsed;
            this.SimpleScanControl.Visibility = Visibility.Collapsed;
            this.JobScanNavigation.Visibility = Visibility.Visible;
            this.JobSettingNavigation.Visibility = Visibility.Collapsed;
            this.SimpleScanNavigation.Visibility = Visibility.Collapsed;
            this.OpenFileButton.Visibility = Visibility.Collapsed;
            this.IsJobSettingMode = false;

            AppGlobalSettings.Instance.DefaultLaunchMode = AppGlobalSettings.LaunchMode.JobScan;
        }

        /// <summary>
        /// Mirror of setJobScanMode for simple scan: only the simple-scan panel, its navigation and
        /// the open-file button are visible, and SimpleScan is saved as the launch mode.
        /// </summary>
        private void setSimpleScanMode()
        {
            DCPLog.Info("StartWindow.setSimpleScanMode");

            this.JobScanTabButton.IsChecked = false;
            this.JobScanTabButton.IsEnabled = true;
            this.SimpleScanTabButton.IsChecked = true;
            this.SimpleScanTabButton.IsEnabled = true;
            this.settingsButton.IsEnabled = true;
            this.ShowPanelArea.IsEnabled = true;
            this.deviceSelectorCombo.IsEnabled = true;

            this.JobScanControl.Visibility = Visibility.Collapsed;
            this.JobManagementControl.Visibility = Visibility.Collapsed;
            this.SimpleScanControl.Visibility = Visibility.Visible;
            this.JobScanNavigation.Visibility = Visibility.Collapsed;
            this.JobSettingNavigation.Visibility = Visibility.Collapsed;
            this.SimpleScanNavigation.Visibility = Visibility.Visible;
            this.OpenFileButton.Visibility = Visibility.Visible;
            this.IsJobSettingMode = false;

            AppGlobalSettings.Instance.DefaultLaunchMode = AppGlobalSettings.LaunchMode.SimpleScan;
        }

        /// <summary>
        /// Disables the tabs, settings, panel area and device selector, so neither the mode nor the
        /// device can change while jobs are edited. The launch mode is not saved.
        /// JobManagementControl is initialized with the current device each time this mode is
        /// entered.
        /// </summary>
        private void setJobSettingMode()
        {
            DCPLog.Info("StartWindow.setJobSettingMode");

            this.JobScanTabButton.IsChecked = true;
            this.JobScanTabButton.IsEnabled = false;
            this.SimpleScanTabButton.IsChecked = false;
            this.SimpleScanTabButton.IsEnabled = false;
            this.settingsButton.IsEnabled = false;
            this.ShowPanelArea.IsEnabled = false;
            this.deviceSelectorCombo.IsEnabled = false;

            this.JobScanControl.Visibility = Visibility.Visible;
            this.JobManagementControl.Visibility = Visibility.Visible;
            this.SimpleScanControl.Visibility = Visibility.Collapsed;
            this.JobScanNavigation.Visibility = Visibility.Collapsed;
            this.JobSettingNavigation.Visibility = Visibility.Visible;
            this.SimpleScanNavigation.Visibility = Visibility.Collapsed;
            this.OpenFileButton.Visibility = Visibility.Collapsed;

            this.JobManagementControl.Initialize(this.scanController.ProjectManager.Device);
            this.IsJobSettingMode = true;
        }

        private void settingsButton_Click(object sender, RoutedEventArgs e)
        {
            // The third argument is passed as false here; on OK, the panels below are refreshed
            // from the possibly changed device settings.
            var settingsDialog = new EnvironmentSettings(this.scanController.ProjectManager, this.scanController, false)
            {
                Owner = this,
            };

            if (settingsDialog.ShowDialog() == true)
            {
                // シンプルスキャンパネル更新
                this.SimpleScanControl.ViewModel.DeviceInfo = this.SimpleScanControl.ViewModel.DeviceInfo;
                // 【Scanbtn】ジョブ管理画面更新
                this.JobManagementControl.Initialize(this.scanController.ProjectManager.Device);
                // Dereferences the device without null checks, unlike InitializeViewModel.
                this.viewModel.IsSimpleScanEnabled = this.scanController.ProjectManager.Device.DeviceStting.IsSimpleScanEnabled;
            }
        }

        /// <summary>
        /// Compares the controller's current driver with the name bound in the view model; only a
        /// real change selects a new device. On success a new view model replaces the old one;
        /// otherwise the old name is put back into the selection.
        /// </summary>
        private async void driverNameCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DCPLog.Info("StartWindow.driverNameCombo_SelectionChanged");

            var fallback = this.scanController?.DriverName;

            if (fallback != this.viewModel?.DriverName)
            {
                await this.scanController.SelectDevice(this.viewModel, this, this.viewModel.DriverName);

                if (this.scanController?.ProjectManager?.Device?.Capability != null)
                {
                    await this.InitializeViewModel();
                }
                else
                {
                    this.viewModel.DriverName = fallback;
                }
            }
        }

        private void SimpleModeWindow_ContentRendered(object sender, EventArgs e)
        {
        }


        private bool ImportPendingEncryptedJobs()
        {
            bool didImportcurrentVersionJobs = false;

            // appdata配下の一時フォルダを取得
            var importTempPath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MIVOLIX\\Document Capture\\EncryptedJobTemp");

            if (!Directory.Exists(importTempPath))
            {
                return false;
            }

            // Only top-level files with the .jxz extension are considered.
            var encryptedJobPathList = Directory.EnumerateFiles(importTempPath, "*.jxz").ToList();

            if (encryptedJobPathList.Count == 0)
            {
                return false;
            }

            // When both protection settings are active, nothing is imported and the files stay in
            // the folder.
            if (ApplicationUtility.IsJobProtected && ApplicationUtility.IsEnvironmentHasBothProtection())
            {
                return false;
            }

            // The notice is shown until the user turns it off; the import runs either way.
            if (AppGlobalSettings.Instance.ShowJobAuthenticationNotice
                && new AuthConfirmDialog() { Owner = this }.ShowDialog() != true)
            {
                return false;
            }

            // Each file is handled once. The inner loop retries the password after a decryption
            // failure and stops on success, cancel or any other error.
            for (int index = 0; index < encryptedJobPathList.Count; index++)
            {
                var encryptedJobPath = encryptedJobPathList[index];
                var filename = Path.GetFileName(encryptedJobPath);

                // Always reports attempts under the Startup screen to AuthFailManager.
                var failResult = AuthFailManager.AuthScreen.Startup;
                string password = string.Empty;

                // 暗号化ジョブはjxzのみ
                JobListSerializer jsondata = new JobListSerializer();
                // Files that are not encrypted are skipped and left in the folder.
                if (jsondata.IsEncrypted(encryptedJobPath))
                {
                    while (true)
                    {
                        // The window shows the file name and its position, for example 2 of 3.
                        var authPasswordWindow = new AuthPasswordWindow(filename, index + 1, encryptedJobPathList.Count) { Owner = this };

                        // Cancelling moves on to the next file and leaves this one in place.
                        if (authPasswordWindow.ShowDialog() != true)
                        {
                            break;
                        }

                        password = authPasswordWindow.Password;

                        AuthFailManager authFailManager = new AuthFailManager();
                        try
                        {
                            // An empty device name deletes the file and throws
                            // NotSupportedException, which the general catch reports as an unknown
                            // error before the loop ends.
                            var device = jsondata.GetDeviceName(encryptedJobPath, password);

                            if (string.IsNullOrEmpty(device))
                            {
                                File.Delete(encryptedJobPath);
                                throw new NotSupportedException();
                            }

                            // A successful decryption is reported, and any positive wait it
                            // returns is shown as a modal wait window.
                            var waitTime = authFailManager.ProcessResultAndGetWait(failResult, true);
                            if (waitTime > 0)
                            {
                                var waitWindow = new WaitWindow(waitTime)
                                {
                                    Owner = Application.Current.MainWindow
                                };
                                waitWindow.ShowDialog();
                            }

                            // The user must confirm the caution message naming the job's device;
                            // Cancel keeps the file.
                            if (MessageBox.Show(CreateCautionMessage(device), DocumentCapture.Properties.Resources.String_AppName, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel, ProjectUtility.GetMessageBoxOptions()) != MessageBoxResult.OK)
                            {
                                break;
                            }

                            // Returns the device name of the imported jobs; the file is deleted
                            // only when that name is non-empty.
                            device = jsondata.ImportJxzFile(encryptedJobPath, password);

                            if (!string.IsNullOrEmpty(device))
                            {

                                // The compare ignores case, and the |= keeps the result true once
                                // any file matched the current driver.
                                didImportcurrentVersionJobs |= string.Equals(device, scanController?.DriverName, StringComparison.OrdinalIgnoreCase);
                                File.Delete(encryptedJobPath);
                            }

                        }
                        catch (CryptographicException)
                        {
                            // A wrong password counts as a failed attempt, may force a wait, and
                            // shows an error before the password is asked for again.
                            var failedWaitTime = authFailManager.ProcessResultAndGetWait(failResult, false);
                            if (failedWaitTime > 0)
                            {
                                var waitWindow = new WaitWindow(failedWaitTime)
                                {
                                    Owner = Application.Current.MainWindow
                                };
                                waitWindow.ShowDialog();
                            }
                            // パスワードが間違っている場合は復号化段でException
                            MessageBox.Show(DocumentCapture.Properties.Resources.Message_PasswordError, DocumentCapture.Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
                            continue;
                        }
                        catch
                        {
                            // 認証してでなんかおかしい時
                            MessageBox.Show(DocumentCapture.Properties.Resources.Message_UnknownError, DocumentCapture.Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
                        }
                        // Reached after a successful import or an unknown error; either way the
                        // next file is processed.
                        break;
                    }
                }
            }
            return didImportcurrentVersionJobs;
        }

        /// <summary>
        /// Puts the device name into the caution resource and turns literal backslash-n sequences
        /// into line breaks. If string.Format throws, for example on unmatched braces, the raw
        /// resource is returned without those replacements.
        /// </summary>
        private static string CreateCautionMessage(string device)
        {
            string message = DocumentCapture.Properties.Resources.Message_ImportCaution;

            try
            {
                message = string.Format(CultureInfo.CurrentCulture, message, device);
                message = message.Replace("\\n", Environment.NewLine);
                return message;
            }
            catch { }

            return message;
        }
    }
}
