/*
 * Drives a compact scanning window from which the user picks a scanner, scans, and either runs a
 * stand-alone action or starts a saved job. The window binds to a placeholder anonymous object
 * until Window_Loaded initializes the scan controller, then swaps in a SimpleModeUIViewModel
 * filled with actions and non-predefined projects. That view model also serves as the progress
 * sink handed to scanning, actions and jobs: their progress events feed Progress, and cancellation
 * goes out through CancelRequested. Window size, maximized state and which of the two panes is
 * collapsed are restored from AppGlobalSettings at construction and written back when the window
 * closes or changes state.
 */
using DocumentCaptureCore;
using ImageIO;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Application = System.Windows.Application;

namespace DocumentCapture
{
    /// <summary>
    /// Bindable state for the progress overlay and the action and job lists; each setter raises
    /// PropertyChanged so the XAML refreshes.
    /// </summary>
    class SimpleModeUIViewModel: INotifyPropertyChanged, IProjectProgressCallback, IProgressInfo
    {
        /// <summary>
        /// Read once when the view model is built; a change to job protection later is not
        /// reflected until a new view model is created.
        /// </summary>
        public bool IsJobSettingsAllowed { get; set; } = !ApplicationUtility.IsJobProtected;

        public ObservableCollection<DcpAction> AvailableActions { get; set; } = new ObservableCollection<DcpAction>();
        public ObservableCollection<JobMenuItemViewModel> AvailableProjects { get; set; } = new ObservableCollection<JobMenuItemViewModel>();

        public ICommand ProgressCancellationCommand { get; private set; }
        public ICommand ProgressCloseCommand { get; private set; }

        private bool showCloseButton;
        public bool ShowCloseButton
        {
            get { return showCloseButton; }
            set
            {
                this.showCloseButton = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowCloseButton"));
            }
        }

        private ImageSource progressImage;
        public ImageSource ProgressImage
        {
            get { return this.progressImage; }
            set
            {
                this.progressImage = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressImage"));
                // HasProgressImage is computed from ProgressImage, so its change notification is
                // raised here alongside it.
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasProgressImage"));
            }
        }

        public bool HasProgressImage => this.ProgressImage != null;

        public SimpleModeUIViewModel()
        {
            // Any exception thrown by a CancelRequested handler is swallowed so pressing cancel
            // cannot break the overlay.
            this.ProgressCancellationCommand = new DelegateCommand(_ =>
            {
                try
                {
                    this.CancelRequested?.Invoke(this, EventArgs.Empty);
                }
                catch
                {
                }
            }, () => true);

            this.ProgressCloseCommand = new DelegateCommand(_ =>
            {
                // Going through the IsBusy setter also resets Progress to 0 and turns
                // indeterminate mode off.
                this.IsBusy = false;
            }, () => true);
        }

        /// <summary>
        /// A plain delegate property rather than an event, so assigning it replaces any handler set
        /// before.
        /// </summary>
        public EventHandler CancelRequested { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private int progress;
        public int Progress
        {
            get
            {
                return this.progress;
            }
            set
            {
                // Any explicit progress value switches the bar from indeterminate to determinate
                // before the value is stored.
                if (IsIndeterminateProgress)
                {
                    this.IsIndeterminateProgress = false;
                }
                this.progress = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Progress"));
            }
        }

        private bool showCancelButton;
        public bool ShowCancelButton
        {
            get { return this.showCancelButton; }
            set
            {
                this.showCancelButton = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowCancelButton"));
            }
        }

        private bool isBusy;
        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }
            set
            {
                this.isBusy = value;
                // Order matters: setting Progress clears the indeterminate flag, so the flag is
                // assigned afterwards to end up equal to isBusy. Example: IsBusy = true while
                // indeterminate is true, Progress = 0 turns it false, then the next line sets it
                // back to true.
                this.Progress = 0;
                this.IsIndeterminateProgress = this.isBusy;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsBusy"));
            }
        }

        private ImageSource progressIcon;
        public ImageSource ProgressIcon
        {
            get { return this.progressIcon; }
            set
            {
                this.progressIcon = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressIcon"));
            }
        }

        /// <summary>
        /// Defaults to "Transparent", so the icon has no visible background until a caller sets a
        /// colour.
        /// </summary>
        private string color = "Transparent";
        public string IconBackgroundColor
        {
            get { return this.color; }
            set
            {
                this.color = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IconBackgroundColor"));
            }
        }

        private string progressText;
        public string ProgressText
        {
            get { return this.progressText; }
            set
            {
                this.progressText = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressText"));
            }
        }

        private string progressTitle;
        public string ProgressTitle
        {
            get { return this.progressTitle; }
            set
            {
                this.progressTitle = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressTitle"));
            }
        }

        private bool isIntermediateProgress;
        public bool IsIndeterminateProgress
        {
            get
            {
                return this.isIntermediateProgress;
            }
            set
            {
                this.isIntermediateProgress = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsIndeterminateProgress"));
            }
        }

        public string DriverName { get; set; }

        /// <summary>
        /// Save, action and prefilter progress all route to OnProgressChanged; each read of these
        /// properties wraps that method in a new delegate.
        /// </summary>
        public ProgressChangedEventHandler SaveProgressChangedEvent => new ProgressChangedEventHandler(this.OnProgressChanged);

        public ProgressChangedEventHandler ActionProgressChangedEvent => new ProgressChangedEventHandler(this.OnProgressChanged);

        public ProgressChangedEventHandler PrefilterProgressChangedEvent => new ProgressChangedEventHandler(this.OnProgressChanged);

        /// <summary>
        /// Builds the result window on the UI thread through a synchronous Dispatcher.Invoke, so
        /// the caller gets a window usable from the dispatcher's thread. Returns null when there is
        /// no current application or when the setting is none of the OCR, barcode or form types.
        /// </summary>
        public IRecognitionResultWindow CreateRecognitionResultWindow(IImageFilterSetting setting)
        {
            IRecognitionResultWindow result = null;

            Application.Current?.Dispatcher?.Invoke(new Action(() =>
            {
                // OCR and barcode settings share the image result window; form settings get the
                // form result window.
                if (setting is OcrFilterSetting || setting is BarcodeFilterSetting)
                {
                    var window = new ImageRecognitionResultWindow();
                    result = window;
                }

                if (setting is FormFilterSetting)
                {
                    var window = new FormRecognitionResultWindow();
                    result = window;
                }
            }));

            return result;
        }

        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Reports carry a percentage, so indeterminate mode is turned off first; e.g. a report
            // of 40 shows a 40% bar.
            this.IsIndeterminateProgress = false;
            this.Progress = e.ProgressPercentage;
        }

        /// <summary>
        /// Replaces the whole collection rather than editing it, so the change is announced under
        /// AvailableActions for bindings to pick up the new instance.
        /// </summary>
        internal void SetActions(ObservableCollection<DcpAction> observableCollection)
        {
            this.AvailableActions = observableCollection;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AvailableActions"));
        }

        internal void SetProjects(ObservableCollection<JobMenuItemViewModel> jobMenuModel)
        {
            this.AvailableProjects = jobMenuModel;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AvailableProjects"));
        }
    }

    public partial class SimpleModeUI : System.Windows.Window, INotifyPropertyChanged
    {
        #region lifecycle
        public SimpleModeUI()
        {
            // The generated controls must exist before layout and message box options are applied
            // to this window.
            InitializeComponent();

            ApplicationUtility.SetLayout(this);
            ProjectUtility.SetMessageBoxOptions(this);

            // A placeholder binding shows the loading-device overlay until the real view model
            // exists.
            InitializeEmptyView();

            this.scanController = new ScanController();

            // hook up window dragging
            this.MouseLeftButtonDown += (sender, e) => this.DragMove();

            // Runs after InitializeComponent because it reads and changes named elements such as
            // LayoutRoot and the pane rows.
            SetWindowState();
        }

        /// <summary>
        /// Set initial view.
        /// </summary>
        private void InitializeEmptyView()
        {
            // An anonymous object is enough here because it only feeds one-way bindings while the
            // device loads; it is replaced in InitializeViewModel.
            this.DataContext = new
            {
                IsBusy = true,
                DriverName = AppGlobalSettings.Instance.LastSelectedScanner,
                ProgressText = Properties.Resources.Message_LoadingDevice,
                IsIndeterminateProgress = true,
                ShowCancelButton = false,
                ShowCloseButton = false,
                HasProgressImage = false,
                IsJobSettingsAllowed = !ApplicationUtility.IsJobProtected
            };
        }

        /// <summary>
        /// Applies the saved window state: maximized wins over saved size, and saved sizes are
        /// applied only when both exceed WindowSizeThreshold.
        /// </summary>
        private void SetWindowState()
        {
            if (AppGlobalSettings.Instance.IsMaximized)
            {
                this.WindowState = WindowState.Maximized;
                // ShowMaximizeButton and ShowRestoreButton are computed from WindowState, so their
                // bindings must be told explicitly after WindowState changes.
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowMaximizeButton"));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowRestoreButton"));
                // Same margin as Window_StateChanged applies when the window is maximized.
                this.LayoutRoot.Margin = new Thickness(9);
            }
            else
            {
                try
                {
                    if (AppGlobalSettings.Instance.SimpleModeWindowWidth > WindowSizeThreshold
                        && AppGlobalSettings.Instance.SimpleModeWindowHeight > WindowSizeThreshold)
                    {
                        this.Width = AppGlobalSettings.Instance.SimpleModeWindowWidth;
                        this.Height = AppGlobalSettings.Instance.SimpleModeWindowHeight;
                    }
                }
                catch
                {
                }
            }

            // The else-if lets at most one pane start collapsed, so restoring never hides both job
            // and scan areas.
            if (AppGlobalSettings.Instance.IsJobAreaCollaseInSimpleMode)
            {
                HideJobArea();
            }
            else if (AppGlobalSettings.Instance.IsScanAreaCollapseInSimpleMode)
            {
                HideScanArea();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Size is saved only in Normal state so a maximized or minimized size never overwrites
            // the restorable size; ActualWidth is truncated to int.
            if (this.WindowState == WindowState.Normal)
            {
                AppGlobalSettings.Instance.SimpleModeWindowWidth = (int)this.ActualWidth;
                AppGlobalSettings.Instance.SimpleModeWindowHeight = (int)this.ActualHeight;
            }
            // Pane collapse flags are saved in every state and read back by SetWindowState on the
            // next start.
            AppGlobalSettings.Instance.IsScanAreaCollapseInSimpleMode = this.scanArea.Visibility == Visibility.Collapsed;
            AppGlobalSettings.Instance.IsJobAreaCollaseInSimpleMode = this.jobCmdArea.Visibility == Visibility.Collapsed;
            base.OnClosing(e);
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private ScanController scanController;

        private SimpleModeUIViewModel viewModel;

        private void ToolBar_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ApplicationUtility.HideToolBarOverflowGrip(sender);
        }
        #endregion

        #region command handler
        private void scanSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts on the profile chosen last in this window and writes its choice
            // back only when the user confirms with true.
            var dialog = new ScanSettingsWindow(this.scanController.ProjectManager.Device);
            dialog.scanSettingsControl.ViewModel.SelectedProfileId = selectedProfileId;
            dialog.Owner = this;
            if (true == dialog.ShowDialog())
            {
                this.selectedProfileId = dialog.scanSettingsControl.ViewModel.SelectedProfileId;
                // The device setting stores the profile id as its string form.
                this.scanController.ProjectManager.Device.DeviceStting.SelectedSimpleScanProfileId = this.selectedProfileId.ToString();
            }
        }

        /// <summary>
        /// Saved sizes at or below this are ignored; e.g. a stored width of 80 leaves the window at
        /// its XAML size.
        /// </summary>
        const int WindowSizeThreshold = 100;

        private void jobSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            var jobManagementWindow = new JobManagementWindow(scanController.ProjectManager.Device);
            jobManagementWindow.Owner = this;
            // Projects are reloaded even when the dialog is cancelled if a job was imported, since
            // an import changes the project list either way.
            if (jobManagementWindow.ShowDialog() == true
                || jobManagementWindow.JobImported)
            {
                this.scanController.SetProjects(jobManagementWindow.ProjectManager.Projects);
                this.UpdateProjects();
            }
        }

        private void switchToStandardModeButton_Click(object sender, RoutedEventArgs e)
        {
            // The mode is saved first so the mode choice is recorded before the new window is
            // created.
            AppGlobalSettings.Instance.TaskLauncherMode = TaskLauncherMode.StandardMode;
            try
            {
                var mainWindow = new MainWindow();
                // The new window becomes the application's main window before this one closes; any
                // failure is swallowed and the current window stays as it is.
                Application.Current.MainWindow = mainWindow;
                Close();
                mainWindow.Show();
            }
            catch
            {
            }
        }

        private async void deviceSelectorButton_Click(object sender, RoutedEventArgs e)
        {
            // The view model is rebuilt only when the selector reports a change, so actions,
            // projects and driver name follow the new device.
            if (await this.scanController.ShowDeviceSelecter(this.viewModel, this))
            {
                this.InitializeViewModel();
            }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Enables visual styles for Windows Forms components used by the scan controller.
                System.Windows.Forms.Application.EnableVisualStyles();
                scanController = new ScanController();
                // Initialization takes the last selected scanner; a device without capability data
                // means nothing can be scanned, so the window closes.
                await scanController.Initialize(this, this, AppGlobalSettings.Instance.LastSelectedScanner);
                if (scanController.ProjectManager?.Device?.Capability != null)
                {
                    InitializeViewModel();
                }
                else
                {
                    // Close is queued on the dispatcher so it runs after the Loaded handler
                    // returns rather than inside it.
                    await Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            Close();
                        }
                        catch
                        {
                        }
                    }));
                }
            }
            catch
            {
                // Initialization failed, so the window closes the same way as when no device is
                // available.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        Close();
                    }
                    catch
                    {
                    }
                }));
            }
        }

        /// <summary>
        /// Order matters: UpdateProjects and InitializeAction write into this.viewModel, so it must
        /// be created first, and DataContext is switched last so bindings see the filled model at
        /// once.
        /// </summary>
        private void InitializeViewModel()
        {
            this.viewModel = new SimpleModeUIViewModel();
            this.UpdateProjects();
            this.InitializeAction();
            this.viewModel.DriverName = scanController?.DriverName ?? string.Empty;
            this.DataContext = this.viewModel;
            return;
        }

        /// <summary>
        /// The button's Tag must hold the project Guid; a wrong Tag or a failure while starting the
        /// job is swallowed and nothing happens.
        /// </summary>
        private async void job_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var button = (Button)sender;
                var projectId = (Guid)button.Tag;
                // The view model is passed as the progress sink so the job drives the same overlay
                // as scanning.
                await ApplicationUtility.DoStartJob(ApplicationUtility.CreateJobContext(this, scanController.ProjectManager.Device, scanController.ProjectManager.CreateProject(projectId), this.viewModel), scanController.ProjectManager, this.viewModel);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Initialize action setting
        /// </summary>
        private void InitializeAction()
        {
            // Actions come straight from the scan controller and are copied into a new collection
            // for binding.
            this.viewModel.SetActions(new ObservableCollection<DcpAction>(scanController?.Actions));
            return;
        }

        /// <summary>
        /// Update job list.
        /// </summary>
        private void UpdateProjects()
        {
            // Starts empty so the job list is cleared when no project manager is available.
            var jobMenuModel = new ObservableCollection<JobMenuItemViewModel>();
            if (scanController?.ProjectManager != null)
            {
                // Predefined projects are left out; only the remaining projects become job
                // buttons.
                jobMenuModel = new ObservableCollection<JobMenuItemViewModel>(scanController?.ProjectManager.Projects.Where(project => !project.Predefined).Select(project => new JobMenuItemViewModel(project, 0, null)));
            }

            this.viewModel.SetProjects(jobMenuModel);
            return;
        }

        /// <summary>
        /// Uses the saved transfer settings file when it exists, otherwise a SaveSetting built with
        /// false.
        /// </summary>
        private static SaveSetting CreateTransferSaveSetting()
        {
            var path = ApplicationUtility.GetSaveSettingPath();
            SaveSetting defaultSaveSetting = null;
            if (File.Exists(path))
            {
                defaultSaveSetting = new SaveSetting(path);
            }
            else
            {
                defaultSaveSetting = new SaveSetting(false);
            }
            return defaultSaveSetting;
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private async void actionButton_Click(object sender, RoutedEventArgs e)
        {
            // Only buttons whose Tag is a DcpAction start anything; other senders are ignored.
            if ((sender as System.Windows.Controls.Button)?.Tag is DcpAction action)
            {
                await StartAction(action);
            }
        }

        private Guid selectedProfileId = Guid.Empty;

        private async Task StartAction(DcpAction action)
        {
            // Clears the icon left over from an earlier run before the new scan reports progress.
            this.viewModel.ProgressIcon = null;

            // 画像取得
            ScanResponse response = await scanController.StartScan(this, this.selectedProfileId, viewModel);

            // 画像取得に成功しなければ処理を中止
            if (response.ScanResult != ScanResult.Succeeded)
            {
                return;
            }


            // The image database owns the scanned files only for the lifetime of this action and
            // is disposed when it ends, including when no files were returned.
            using (var innerDb = new InnerImageDB(response.FileNames))
            {
                // ScanResult.Succeeded && count > 0のケースのみアクション実行
                if (response.ScanResult == ScanResult.Succeeded && response.FileNames.Count > 0)
                {
                    // Action処理
                    var taskController = new TransferController(this, innerDb, scanController.ProjectManager, CreateTransferSaveSetting());
                    // The transfer uses a fresh save setting on every run, so edits to the
                    // settings file apply to the next action.
                    await taskController.DoAction(action.ActionTypeId, this.viewModel);
                }
            }
        }

        /// <summary>
        /// Hiding the job pane forces the scan pane visible if it was collapsed, so at least one
        /// pane always remains shown.
        /// </summary>
        private void jobAreaVisibilityButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.jobCmdArea.Visibility == Visibility.Visible)
            {
                HideJobArea();
                if (this.scanArea.Visibility == Visibility.Collapsed)
                {
                    this.ShowScanArea();
                }
            }
            else
            {
                ShowJobArea();
            }
        }

        /// <summary>
        /// The splitter appears only when both panes are visible. The job row gets 1 star against
        /// the scan row's 2, so both shown start at a one-to-two height split.
        /// </summary>
        private void ShowJobArea()
        {
            this.jobCmdArea.Visibility = Visibility.Visible;
            this.collapseJobHeaderArea.Visibility = Visibility.Collapsed;
            this.jobHeaderArea.Visibility = Visibility.Visible;
            if (this.scanArea.Visibility == Visibility.Visible)
            {
                this.areaSplitter.Visibility = Visibility.Visible;
            }
            this.jobAreaRowDefinition.Height = new System.Windows.GridLength(1, GridUnitType.Star);
        }

        /// <summary>
        /// Auto height lets the row shrink to the collapsed header once the pane itself is
        /// collapsed.
        /// </summary>
        private void HideJobArea()
        {
            this.jobCmdArea.Visibility = Visibility.Collapsed;
            this.areaSplitter.Visibility = Visibility.Collapsed;
            this.collapseJobHeaderArea.Visibility = Visibility.Visible;
            this.jobHeaderArea.Visibility = Visibility.Collapsed;
            this.jobAreaRowDefinition.Height = new System.Windows.GridLength(1, GridUnitType.Auto);
        }

        /// <summary>
        /// Mirror of the job pane toggle: hiding the scan pane reopens the job pane if it was
        /// collapsed.
        /// </summary>
        private void scanAreaVisibilityButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.scanArea.Visibility == Visibility.Visible)
            {
                HideScanArea();
                if (this.jobCmdArea.Visibility == Visibility.Collapsed)
                {
                    this.ShowJobArea();
                }
            }
            else
            {
                this.ShowScanArea();
            }

        }

        private void ShowScanArea()
        {
            this.scanArea.Visibility = Visibility.Visible;
            this.collapseScanHeaderArea.Visibility = Visibility.Collapsed;
            this.scanHeaderArea.Visibility = Visibility.Visible;
            if (this.jobCmdArea.Visibility == Visibility.Visible)
            {
                this.areaSplitter.Visibility = Visibility.Visible;
            }
            // Weight 2 gives the scan pane twice the job pane's share when both are visible.
            this.scanAreaRowDefinition.Height = new System.Windows.GridLength(2, GridUnitType.Star);
        }

        private void HideScanArea()
        {
            this.scanArea.Visibility = Visibility.Collapsed;
            this.scanHeaderArea.Visibility = Visibility.Collapsed;
            this.collapseScanHeaderArea.Visibility = Visibility.Visible;
            this.areaSplitter.Visibility = Visibility.Collapsed;
            // The splitter is hidden whenever either pane collapses, since there is nothing to
            // resize.
            this.scanAreaRowDefinition.Height = new System.Windows.GridLength(1, GridUnitType.Auto);
        }

        #region Property

        #region ShowMaximizeButton
        /// <summary>
        /// 元に戻すボタン表示
        /// </summary>
        public bool ShowRestoreButton
        {
            get
            {
                // Computed from WindowState without its own change notification; SetWindowState
                // and Window_StateChanged raise it.
                return this.WindowState == WindowState.Maximized;
            }
        }

        /// <summary>
        /// 最大化ボタン表示
        /// </summary>
        public bool ShowMaximizeButton
        {
            get
            {
                return this.WindowState != WindowState.Maximized;
            }
        }
        #endregion

        #endregion

        private void closeWindowButton_Click(object sender, RoutedEventArgs e)
        {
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

        /// <summary>
        /// ウィンドウ状態変更時
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Reset first so any non-maximized state, minimized included, is stored as not
            // maximized.
            AppGlobalSettings.Instance.IsMaximized = false;

            WindowState state = this.WindowState;
            if (state == WindowState.Maximized)
            {
                // Matches the margin SetWindowState uses when it restores a maximized window.
                this.LayoutRoot.Margin = new Thickness(9);
                AppGlobalSettings.Instance.IsMaximized = true;
            }
            else
            {
                this.LayoutRoot.Margin = new Thickness(0);
            }

            //最大化ボタン状態変更
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowMaximizeButton"));
            // Both button bindings are refreshed on every state change since each depends only on
            // WindowState.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowRestoreButton"));
        }
        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            HelpUtility.ShowHelp(this, HelpUtility.HelpFileIndex.TaskLauncherSimples);
        }
    }
}
