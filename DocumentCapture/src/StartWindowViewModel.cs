using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using DocumentCapture.Properties;
using DocumentCaptureCore;
using Mivolix.DocumentCaptureCore;

namespace DocumentCapture
{
    /// <summary>
    /// class StartWindowViewModel
    /// </summary>
    internal class StartWindowViewModel : INotifyPropertyChanged, IProjectProgressCallback, IProgressInfo
    {
        /// <summary>Event fires when PropertyChanged</summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Cancel button on off(true or false)
        /// </summary>
        private bool showCancelButton;

        /// <summary>Title shown while progressing</summary>
        private string progressTitle;

        /// <summary>Text shown while progressing</summary>
        private string progressText;

        /// <summary>Icon shown while progressing</summary>
        private ImageSource? progressIcon;

        /// <summary>
        /// Backs IconBackgroundColor. Starts as "Transparent", so the icon has no visible
        /// background until a caller sets a color.
        /// </summary>
        private string color = "Transparent";

        /// <summary>Background color of the progress icon</summary>
        private string conBackgroundColor;

        /// <summary>/// Image indicating progress /// </summary>
        private ImageSource? progressImage;

        /// <summary>Overall progress counter</summary>
        private int progress;

        /// <summary>Whether the *overall* progress is indeterminate</summary>
        private bool isIntermediateProgress;

        /// <summary>Is an operation in progress?</summary>
        private bool isBusy;

        /// <summary>
        /// Has close button on
        /// </summary>
        private bool showCloseButton;

        /// <summary>
        /// Is IsSupportShowPanel visible?
        /// </summary>
        private bool isSupportShowPanel;

        /// <summary>
        /// Connected device Information strings
        /// </summary>
        private string connectInfo;

        /// <summary>
        /// Connected device is Network Connection?
        /// </summary>
        private bool isNetworkConnection;

        /// <summary>
        /// Its related to MFP
        /// </summary>
        private bool isSimpleScanEnabled;
        /// <summary>
        /// Backs IsMFPSelected. It is set only through the property, which always raises a
        /// notification.
        /// </summary>
        private bool isMFPSelected;

        /// <summary>
        /// Constructor
        /// </summary>
        public StartWindowViewModel()
        {
            // Raises CancelRequested. Any exception from a handler is discarded, so the cancel
            // click never throws back into the UI.
            ProgressCancellationCommand = new DelegateCommand(delegate(object _)
            {
                try
                {
                    CancelRequested?.Invoke(this, EventArgs.Empty);
                }
                catch
                {
                }
            }, () => true);
            // Clearing IsBusy also resets Progress to 0 and turns indeterminate mode off, through
            // the IsBusy setter.
            ProgressCloseCommand = new DelegateCommand(delegate
            {
                IsBusy = false;
            }, () => true);
            // Shows the app on the device panel and reports the result. The view parameter must be
            // the StartWindow, because it becomes the owner of any dialog shown here.
            ShowPanelCommand = new DelegateCommand(async delegate(object view)
            {
                StartWindow wnd = view as StartWindow;
                // IsBusy must be set first, because its setter resets Progress and turns on
                // indeterminate mode.
                IsBusy = true;
                ProgressTitle = DriverName;
                ProgressText = Resources.ShowOnPanel_Progress_Setting;
                isIntermediateProgress = true;
                PairingController pc = new PairingController();
                // Results not listed below have no handling of their own. Every result reaches the
                // common reset after the switch.
                switch (await pc.ShowInDevicePanel(connectInfo))
                {
                    case PairingController.PAIRING_RESULT.Pairing_Success:
                        ProgressText = Resources.ShowOnPanel_Progress_Success;
                        // The Progress setter leaves indeterminate mode, so the bar shows as full
                        // rather than as a wait animation.
                        Progress = 100;
                        ShowCancelButton = false;
                        ShowCloseButton = true;
                        // The close button replaces the cancel button while the success message
                        // waits for confirmation.
                        await ApplicationUtility.WaitConfirmation(this, 5);
                        break;
                    case PairingController.PAIRING_RESULT.Pairing_Offilne:
                        // The progress overlay is cleared before the modal PairingFail dialog
                        // opens.
                        IsBusy = false;
                        if (new PairingFail
                        {
                            Owner = wnd
                        }.ShowDialog() == true)
                        {
                            // ChangeDeviceCommand is assigned later in this constructor. It is set
                            // by the time this runs, because this runs only on a click after
                            // construction.
                            ChangeDeviceCommand.Execute(wnd);
                        }
                        break;
                    case PairingController.PAIRING_RESULT.Pairing_OtherGroup:
                        MessageBox.Show(wnd, Resources.Message_Pairing_Fail_OtherGroup, Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
                        break;
                    case PairingController.PAIRING_RESULT.Pairing_NoUpdate:
                        break;
                }
                // Runs for every pairing result. It clears busy state and both progress strings.
                IsBusy = false;
                ProgressTitle = string.Empty;
                ProgressText = string.Empty;
            }, () => true);
            ShowPanelMenuCommand = new DelegateCommand(delegate
            {
                IsBusy = false;
            }, () => true);
            // Runs the external device-change utility and waits for it to exit. When the path is
            // empty or the file is missing, this only toggles IsBusy.
            ChangeDeviceCommand = new DelegateCommand(async delegate(object view)
            {
                IsBusy = true;
                StartWindow wnd = view as StartWindow;
                string utilityPath = SpecialPath.ES2UtilityPath;
                if (!string.IsNullOrEmpty(utilityPath) && File.Exists(utilityPath))
                {
                    // The parent window handle goes in as invariant decimal digits. For example,
                    // handle 1234 gives "/SKIPPREFDEV 1 /CHGDEVONLY 1 /PARENT 1234".
                    string args = "/SKIPPREFDEV 1 /CHGDEVONLY 1 /PARENT " + new WindowInteropHelper(wnd).Handle.ToInt32().ToString("D", CultureInfo.InvariantCulture);
                    // WaitForExit blocks, so it runs on a pool thread to keep the window
                    // responsive. The await then resumes on the UI thread before UpdateConnectInfo
                    // touches the window.
                    await Task.Run(delegate
                    {
                        Process.Start(utilityPath, args).WaitForExit();
                    });
                    wnd.UpdateConnectInfo();
                }
                IsBusy = false;
            }, () => true);
            // The driver list is built once here and is not refreshed for the life of this view
            // model.
            InitializeDriverLists();
        }

        /// <summary>
        /// Gets the command executed when the user cancels the progress
        /// </summary>
        public ICommand ProgressCancellationCommand { get; private set; }

        /// <summary>
        /// Gets the command executed when the user closes the progress
        /// </summary>
        public ICommand ProgressCloseCommand { get; private set; }

        /// <summary>
        /// Gets the command that shows the application on the device panel
        /// </summary>
        public ICommand ShowPanelCommand { get; private set; }

        /// <summary>
        /// Gets the command executed from the show panel menu
        /// </summary>
        public ICommand ShowPanelMenuCommand { get; private set; }

        /// <summary>
        /// Gets the command that changes the connected device
        /// </summary>
        public ICommand ChangeDeviceCommand { get; private set; }

        /// <summary>
        /// Get close button is visible?
        /// </summary>
        public bool ShowCloseButton
        {
            get
            {
                return showCloseButton;
            }
            set
            {
                showCloseButton = value;
                // Setters in this class raise PropertyChanged even when the value is unchanged.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowCloseButton"));
            }
        }

        /// <summary>
        /// Gets a value indicating whether scan job setting item can be changed.
        /// </summary>
        public bool IsJobSettingsAllowed
        {
            get
            {
                // Reads the global protection flag on every get, so the value is the inverse of
                // that flag at the time of the read.
                return AppGlobalSettings.Instance.IsJobSettingProtected == false;
            }
            set
            {
                // The value passed in is ignored. Setting any value only tells bindings to read
                // the global flag again.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsJobSettingsAllowed"));
            }
        }

        /// <summary>
        /// Gets the image which indicating progress.
        /// </summary>
        public ImageSource? ProgressImage
        {
            get
            {
                return progressImage;
            }
            set
            {
                progressImage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressImage"));
                // HasProgressImage is derived from ProgressImage, so both are notified together.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasProgressImage"));
            }
        }

        /// <summary>
        /// Get x indicating whether progress image or not
        /// </summary>
        public bool HasProgressImage
        {
            get
            {
                return !(ProgressImage == null);
            }
        }

        /// <summary>
        /// Gets or sets the event raised when the user cancels the operation.
        /// </summary>
        public EventHandler CancelRequested { get; set; }

        /// <summary>
        /// Gets or sets the progress rate between 0 and 100.
        /// </summary>
        public int Progress
        {
            get
            {
                return progress;
            }
            set
            {
                // Assigning any Progress value switches the bar to percentage mode.
                if (IsIndeterminateProgress)
                {
                    IsIndeterminateProgress = false;
                }
                progress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Progress"));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the cancel button is shown.
        /// </summary>
        public bool ShowCancelButton
        {
            get
            {
                return showCancelButton;
            }
            set
            {
                showCancelButton = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowCancelButton"));
            }
        }

        /// <summary>
        /// Get IsSupportShowPanel is visible?
        /// </summary>
        public bool IsSupportShowPanel
        {
            get
            {
                return isSupportShowPanel;
            }
            set
            {
                isSupportShowPanel = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSupportShowPanel"));
            }
        }

        /// <summary>
        /// Get Information strings
        /// </summary>
        public string ConnectInfo
        {
            get
            {
                return connectInfo;
            }
            set
            {
                connectInfo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ConnectInfo"));
            }
        }

        /// <summary>
        /// Get IsNetworkConnection
        /// </summary>
        public bool IsNetworkConnection
        {
            get
            {
                return isNetworkConnection;
            }
            set
            {
                isNetworkConnection = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsNetworkConnection"));
            }
        }

        /// <summary>
        /// Get IsBusy
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                // Logs the old and new values before the change.
                DCPLog.Info("(IProgress)StartWindowViewModel.IsBusy.set[{0} -> {1}]", isBusy, value);
                isBusy = value;
                // Order matters here. Setting Progress turns indeterminate mode off, so the next
                // line must come after it to leave the bar indeterminate while busy.
                Progress = 0;
                IsIndeterminateProgress = isBusy;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsBusy"));
            }
        }

        /// <summary>
        /// Get prosess icon
        /// </summary>
        public ImageSource? ProgressIcon
        {
            get
            {
                return progressIcon;
            }
            set
            {
                progressIcon = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressIcon"));
            }
        }

        /// <summary>
        /// Get prosess icon Background color
        /// </summary>
        public string IconBackgroundColor
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IconBackgroundColor"));
            }
        }

        /// <summary>
        /// Get Display string while progressing
        /// </summary>
        public string ProgressText
        {
            get
            {
                return progressText;
            }
            set
            {
                progressText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressText"));
            }
        }

        /// <summary>
        /// Get Display title while progressing
        /// </summary>
        public string ProgressTitle
        {
            get
            {
                return progressTitle;
            }
            set
            {
                progressTitle = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressTitle"));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the progress bar is in wait state or percentage ready state.
        /// </summary>
        public bool IsIndeterminateProgress
        {
            get
            {
                return isIntermediateProgress;
            }
            set
            {
                isIntermediateProgress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsIndeterminateProgress"));
            }
        }

        /// <summary>
        /// Gets or sets the selected driver name.
        /// </summary>
        public string DriverName { get; set; }

        /// <summary>
        /// Gets the driver name list that indicates device manager has.
        /// </summary>
        public ReadOnlyCollection<string> AvailableDriverNameLists { get; private set; }

        /// <summary>
        /// Gets the job list which contains connected and disconnected jobs.
        /// </summary>
        public ObservableCollection<JobMenuItemViewModel> AvailableProjects { get; set; } = new ObservableCollection<JobMenuItemViewModel>();

        /// <summary>
        /// Initiate the available driver list
        /// </summary>
        private void InitializeDriverLists()
        {
            List<string> list = new List<string>();
            DeviceManager deviceManager = new DeviceManager();
            // Sorted by Name with the default string comparer. Duplicate names are kept, and the
            // list is empty when no devices exist.
            foreach (DriverProperty item in from device in deviceManager.Devices
                                            orderby device.Name
                                            select device)
            {
                list.Add(item.Name);
            }

            // Read-only so that bindings cannot change the snapshot.
            AvailableDriverNameLists = new ReadOnlyCollection<string>(list);
        }

        /// <summary>
        /// Gets the event handler called when the project save progress value changes.
        /// </summary>
        public ProgressChangedEventHandler SaveProgressChangedEvent { get => OnProgressChanged; }

        /// <summary>
        /// Gets the event handler called when the action progress value changes.
        /// </summary>
        public ProgressChangedEventHandler ActionProgressChangedEvent { get => OnProgressChanged; }

        /// <summary>
        /// Gets the event handler called when the prefilter progress value changes.
        /// </summary>
        public ProgressChangedEventHandler PrefilterProgressChangedEvent { get => OnProgressChanged; }

        /// <summary>
        /// Get IsSimpleScanEnabled (Its related to MFP)
        /// </summary>
        public bool IsSimpleScanEnabled
        {
            get
            {
                return isSimpleScanEnabled;
            }
            set
            {
                isSimpleScanEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSimpleScanEnabled"));
            }
        }

        /// <summary>
        /// Is Its related to MFP?
        /// </summary>
        public bool IsMFPSelected
        {
            get
            {
                return isMFPSelected;
            }
            set
            {
                isMFPSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsMFPSelected"));
            }
        }

        /// <summary>
        /// Call when the progress value is changed.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Save, action and prefilter progress all route here, so they drive the same single
            // bar. Each report replaces the previous percentage.
            IsIndeterminateProgress = false;
            Progress = e.ProgressPercentage;
        }

        /// <summary>
        /// Handle the ProjectList of JobMenuModel flow
        /// </summary>
        /// <param name="jobMenuModel">The job menu items to show.</param>
        internal void SetProjects(ObservableCollection<JobMenuItemViewModel> jobMenuModel)
        {
            // The collection instance is replaced rather than edited, so a property notification
            // is needed for bindings to pick up the new list.
            AvailableProjects = jobMenuModel;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AvailableProjects"));
        }
    }
}
