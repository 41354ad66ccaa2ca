/*
 * Drives scanner selection, project setup and scanning for the capture window. Selecting a device,
 * either by name through Initialize and SelectDevice or through the selector dialog, runs
 * SetDevice, InitializeAction and DeployDefaultProject on a worker thread. These steps replace the
 * shared projectManager field and fill the action store, so later calls read the device from that
 * manager. StartScan takes the window handle on the UI thread, then on a worker thread holds an
 * AppScanIPCConnection while DoScan writes the settings to a temporary file and hands it to
 * DeviceRunner. Static helpers offer, download, unpack and run an OCR add-on installer, and
 * ScanResponse carries a scan's result code and image files back to callers.
 */
using DocumentCaptureCore;
using Mivolix.DocumentCaptureCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

namespace DocumentCapture
{
    /// <summary>
    /// Holds one device's project manager at a time; several members dereference projectManager
    /// without a null check, so a device must be selected before projects, actions or scans are
    /// used.
    /// </summary>
    class ScanController
    {
        /// <summary>
        /// Replaced with a new DeviceConnection on each DoScan call and connected to that scan's
        /// context.
        /// </summary>
        private DeviceConnection connection;
        /// <summary>
        /// Created by SetDevice for the chosen device and rebuilt from the same Device after
        /// projects are deployed or saved.
        /// </summary>
        private ProjectManager projectManager;
        /// <summary>
        /// Filled by InitializeAction from the *.adi extension files and the current model id, then
        /// loaded from the action data folder.
        /// </summary>
        private ActionStore actionDataStore;
        /// <summary>
        /// When non-empty, copied onto each scan's ScanContext in DoScan; null or empty leaves the
        /// context's own value.
        /// </summary>
        public string PipeServerHandleString { get; internal set; } = null;


        /// <summary>
        /// Empty string, not null, when no device is loaded.
        /// </summary>
        public string DriverName =>
            projectManager?.Device?.DriverInfo?.Name ?? String.Empty;

        /// <summary>
        /// Deferred filter over the current manager's projects that drops predefined ones; null
        /// when no manager exists, and it reads whichever manager is current when enumerated.
        /// </summary>
        public IEnumerable<ProjectInfo> Projects =>
            projectManager?.Projects.Where(project => !project.Predefined);

        public ProjectManager ProjectManager =>
            this.projectManager;

        public ScanController()
        {
        }

        /// <summary>
        /// A non-empty device name loads that device directly with no dialog; otherwise the
        /// selector window decides.
        /// </summary>
        public async Task Initialize(IProgressInfo progress, Window parent, string deviceName)
        {
            DCPLog.Info("ScanController.Initialize");

            if (!String.IsNullOrEmpty(deviceName))
            {
                await SelectDevice(progress, parent, deviceName);
                return;
            }

            await ShowDeviceSelecter(progress, parent);
        }

        /// <summary>
        /// Saves a newly created simple-scan project, then binds device button events: when the
        /// device reports more than one event, the first event gets the simple-scan project and the
        /// second gets the project that was the first event's default. Event assignments are saved
        /// even with one event or fewer. Any exception is swallowed, so a failure keeps whatever
        /// part was already saved.
        /// </summary>
        private void AssignSimpleScan(DeviceInfo devInfo)
        {
            try
            {
                var simpleScan = projectManager.CreateSimpleScanProjectInfo();
                // Writes the current non-predefined projects, including the new one, and rebuilds
                // projectManager, so the later project lookup uses the rebuilt manager.
                SetProjects(Projects);
                
                var events = new DeviceEventManager(new EventIdTable(devInfo), devInfo.DriverInfo.Name, devInfo.EventType, devInfo.ModelId);
                if (events.EventCount > 1)
                {
                    var first = events.Events.ElementAt(0);
                    // Looked up before the first event is rebound, so the first event's original
                    // default project moves to the second event.
                    var project = projectManager.GetProjectInfo(first.DefaultProjectId);

                    events.SetProject(events.Events.First(), simpleScan);
                    events.SetProject(events.Events.ElementAt(1), project);
                }
                
                events.Save();
            }
            catch { }
        }

        /// <summary>
        /// Runs on the selection worker thread after LoadDeviceSettings. Deploys the custom project
        /// set when the manager does not report it as deployed, then settles the simple-scan button
        /// assignment once per device: a setting value of -1 marks it as never decided, and either
        /// branch stores a decision and writes it to the XML file so later selections skip this
        /// block.
        /// </summary>
        private void DeployDefaultProject()
        {
            DCPLog.Info("ScanController.DeployDefaultProject[START]");

            if (projectManager?.IsProjectDeployed != true)
            {
                DCPLog.Info("DeviceManager.DeployCustomProject");
                DeviceManager.DeployCustomProject();
                // Rebuilt so the manager sees the projects just deployed.
                projectManager = new ProjectManager(projectManager.Device);
            }

            // have not yet initialized this project
            if (projectManager.Device.DeviceStting.SimpleScanButtonAssignEnabled == -1)
            {
                // if "device support to assign (simple auto assignment() " then "assign simple scan project"
                if (projectManager.Device.SimpleScanButtonAssignDefaultEnabled)
                {
                    AssignSimpleScan(projectManager.Device);
                    projectManager.Device.DeviceStting.IsSimpleScanButtonAssignEnabled = true;
                    projectManager.Device.DeviceStting.SaveToXmlFile();
                }
                // if "device not support to assign (simple auto assignment() " then "do not assign simple scan project"
                else
                {
                    projectManager.Device.DeviceStting.IsSimpleScanButtonAssignEnabled = false;
                    projectManager.Device.DeviceStting.SaveToXmlFile();
                }
            }

            DCPLog.Info("ScanController.DeployDefaultProject[END]");
        }

        /// <summary>
        /// Must run before DeployDefaultProject, because it creates projectManager and the action
        /// store that the later steps read.
        /// </summary>
        private void LoadDeviceSettings(Window parent, string deviceName)
        {
            DCPLog.Info("ScanController.LoadDeviceSettings[START]");
            SetDevice(parent, deviceName, false);
            InitializeAction();
            DCPLog.Info("ScanController.LoadDeviceSettings[END]");            
        }

        /// <summary>
        /// Resolves the named device, validates it, then creates the ProjectManager. A missing
        /// device, or one with model id 0 or no capability, throws ArgumentException; an offline
        /// device only shows a warning and continues. A device without DCU support is rejected when
        /// its minimum app version equals 0.0.0, or when this assembly's version is lower, for
        /// example 1.2 against a minimum of 1.3. Dialogs go through the UI dispatcher because this
        /// runs on a worker thread.
        /// </summary>
        private void SetDevice(Window parent, string deviceName, bool shouldShowSelector)
        {
            DCPLog.Info("ScanController.SetDevice[START](parent:{0}, deviceName:{1}, shouldShowSelector:{2})", parent?.ToString(), deviceName, shouldShowSelector.ToString());
            var dm = new DeviceManager();
            var device = dm.GetDeviceInfo(deviceName);
            if (device == null)
            {
                throw new ArgumentException("Cannot load device info", deviceName);
            }

            if (device.DeviceStatus == DeviceStatus.NotOnline) 
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    string message = DocumentCapture.Properties.Resources.Message_ScannerConnectionError.Replace("\\n", Environment.NewLine);
                    MessageBox.Show(parent, message, DocumentCapture.Properties.Resources.String_AppName,
                        MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
                });
            }

            if (device.ModelId == 0 || device.Capability == null)
            {
                throw new ArgumentException("Cannot load device info", deviceName);
            }

            if (device.DCUSupport == false)
            {
                var appVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                var defaultMinVersion = new Version(0, 0, 0);

                if (device.MinimunSupportAppVer == defaultMinVersion)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        string message = DocumentCapture.Properties.Resources.Message_UnsupportedScanner.Replace("\\n", Environment.NewLine);
                        MessageBox.Show(parent, message, DocumentCapture.Properties.Resources.String_AppName,
                            MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 
                            ProjectUtility.GetMessageBoxOptions());
                    });

                    // After the message, shouldShowSelector picks the exception type;
                    // LoadDeviceSettings passes false, so selection yields
                    // OperationCanceledException.
                    if (shouldShowSelector)
                        throw new NotSupportedException();
                    else
                        throw new OperationCanceledException();
                }
                else if (appVersion < device.MinimunSupportAppVer)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        string message = string.Format(DocumentCapture.Properties.Resources.UnsupportedAPPVersion_Text, "Document Capture Pro").Replace("\\n", Environment.NewLine);
                        MessageBox.Show(parent, message, DocumentCapture.Properties.Resources.String_AppName,
                            MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, 
                            ProjectUtility.GetMessageBoxOptions());
                    });

                    if (shouldShowSelector)
                        throw new NotSupportedException();
                    else
                        throw new OperationCanceledException();
                }
            }

            // OCR Engine Check
            var configuration = new OcrEngineConfiguration();
            // Configures a local OCR configuration for this device only to decide whether to offer
            // the add-on download; the shared instance is configured later in SelectDevice.
            configuration.SetupOcrEngineConfiguration(device);

            if (configuration.IsNuanceOcrSupported
                && !OcrEngineConfiguration.IsExternalOCRInstalled())
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ShowNuanceDownloadConfirmation(parent);
                });
            }

            // Stores the current date, formatted as year;month;day, under the current user's key
            // on every device load.
            Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\MIVOLIX\Software Updater\Control\DCP", "LastBootDate", DateTime.Now.ToString("yyyy;MM;dd"), Microsoft.Win32.RegistryValueKind.String);

            // Check application environment settings
            AppEnvironment.Verify(device);

            // Update Project.
            projectManager = new ProjectManager(device);

            DCPLog.Info("ScanController.SetDevice[END]");
        }

        private void InitializeAction()
        {
            DCPLog.Info("ScanController.InitializeAction[START]");

            // Built from every *.adi file in the action extensions folder together with the
            // device's model id, so projectManager must already exist.
            actionDataStore = new ActionStore(
                Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi"), projectManager.Device.ModelId);

            string actionDataFolder = Path.Combine(SpecialPath.DocumentCaptureDataFolder, "action");
            // CreateDirectory does nothing when the folder already exists, so this only makes sure
            // Load has a location.
            Directory.CreateDirectory(actionDataFolder);

            actionDataStore.Location = actionDataFolder;
            actionDataStore.Load();

            DCPLog.Info("ScanController.InitializeAction[END]");
        }

        /// <summary>
        /// Displays device selection window.
        /// </summary>
        public async Task<bool> ShowDeviceSelecter(IProgressInfo progress, Window parent, string deviceName = null)
        {            
            DCPLog.Info("ScanController.ShowDeviceSelecter");
            var window = new DeviceSelectorWindow() { Owner = parent };

            // An explicit name preselects that entry; otherwise the current device is preferred,
            // then the first listed scanner, then an empty string.
            if(!String.IsNullOrEmpty(deviceName))
            {
                window.SelectedScanner = deviceName;
            }
            else 
            {
                // With no device loaded yet, the first device the window lists is taken.
                window.SelectedScanner = this.projectManager?.Device?.DriverInfo?.Name ?? window.scannerList.Items.OfType<string>().FirstOrDefault() ?? String.Empty;
            }
            
            if (window.ShowDialog() == true)
            {
                await SelectDevice(progress, parent, window.SelectedScanner);
            }
            // True only when a device with capabilities is loaded afterwards; cancelling the
            // dialog still returns true if an earlier device remains loaded.
            return this.ProjectManager?.Device?.Capability != null;
        }

        /// <summary>
        /// Shows a busy state, loads and validates the device and deploys its projects on a worker
        /// thread, then records it as last selected, configures the shared OCR setup and sets
        /// analytics labels. Any exception, including the cancellation thrown by SetDevice, is
        /// logged and not rethrown, so callers learn the outcome only from ProjectManager. The
        /// progress state is cleared in either case.
        /// </summary>
        public async Task SelectDevice(IProgressInfo progress, Window parent, string deviceName)
        {
            DCPLog.Info("ScanController.SelectDevice[START](progress:{0}, parent:{1}, deviceName:{2})", progress?.ToString(), parent?.ToString(), deviceName);

            if (progress != null)
            {
                DCPLog.Info("Show Progress");

                progress.IsBusy = true;
                progress.ProgressTitle = deviceName;
                progress.ProgressText = DocumentCapture.Properties.Resources.Message_LoadingDevice;
                progress.ProgressIcon = null;
            }

			try
			{
				// Device loading does file, registry and driver work, so it runs off the UI
				// thread; its dialogs use the dispatcher.
				await Task.Run(() =>
				{
					LoadDeviceSettings(parent, deviceName);
					DeployDefaultProject();
				});

                AppGlobalSettings.Instance.LastSelectedScanner = deviceName;
                DocumentCaptureCore.OcrEngineConfiguration.Instance.SetupOcrEngineConfiguration(this.ProjectManager?.Device);
                GoogleAnalytics4.GA_LabelScanner = deviceName;
                // A USB connection gives the USB label; anything else is reported as network.
                GoogleAnalytics4.GA_LabelConnection = this.ProjectManager.Device.isConnectUSB ? GALabel.CONNECTION_USB : GALabel.CONNECTION_NETWORK;
            }
            catch (Exception ex)
			{
                DCPLog.Error(ex);
			}

            if (progress != null)
            {
                progress.ProgressText = String.Empty;
                progress.IsBusy = false;
            }

            DCPLog.Info("ScanController.SelectDevice[END]");
        }

        /// <summary>
        /// Starts scanning.
        /// </summary>
        public async Task<ScanResponse> StartScan(Window window, ScanSetting setting)
        {
            ScanResponse response = null;
            // The handle is read before leaving the calling thread; DoScan turns its own failures
            // into a Failure response, so response is normally set when the task completes.
            IntPtr handle = GetWindowHandle(window);

            await Task.Run(async () =>
            {
                response = await BeginScan(window, setting, handle);
            });

            return response;
        }

        /// <summary>
        /// WindowInteropHelper must be used on the dispatcher thread, so off that thread the lookup
        /// is invoked synchronously there. A window whose native window is not yet created yields
        /// IntPtr.Zero.
        /// </summary>
        private static IntPtr GetWindowHandle(Window window)
        {
            IntPtr handle = IntPtr.Zero;

            if (Application.Current.Dispatcher.CheckAccess())
            {
                handle = new WindowInteropHelper(window).Handle;
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    handle = new WindowInteropHelper(window).Handle;
                });
            }

            return handle;
        }

        /// <summary>
        /// Re-reads the device to get its current connection info, writes the scan settings to a
        /// temp file for the driver, configures a ScanContext from the settings and runs it.
        /// Cancellation and other exceptions are logged, while an ApplicationException shows its
        /// message on the UI thread instead. Every failure path returns Failure with an empty file
        /// list, and the temp file is deleted in all cases.
        /// </summary>
        private async Task<ScanResponse> DoScan(ScanSetting setting, IntPtr windowHandle)
        {
            DCPLog.Info("ScanController.DoScan[START]");

            string scanSettingTempPath = string.Empty;

            var device = new DeviceManager().GetDeviceInfo(this.projectManager?.Device?.DriverInfo?.Name);

            try
            {               
                scanSettingTempPath = Path.GetTempFileName();
                setting.Save(scanSettingTempPath);

                var context = new ScanContext(windowHandle, this.projectManager?.Device?.DriverInfo?.Name, scanSettingTempPath, device.ConnectInfo);
                connection = new DeviceConnection(isPushScanPanelOperationMode: false);
                context.IsPreviewScan = false;
                context.IsSilent = false;
                // Continue mode follows ShowConfirmation, auto-feed continue mode is on when
                // either auto-feed flag is set, and a non-empty CustomDSData marks a custom
                // settings file.
                context.IsContinueScanMode = setting.ShowConfirmation;
                context.IsAFMContinueScanMode = setting.AutoFeedMode || setting.ContinueAutoFeedMode; 
                context.IsMultiStream = setting.IsMultiStream;
                context.IsExistsSsfFile = !String.IsNullOrEmpty(setting.CustomDSData);
                context.Connnect(connection);
                                                
                if (setting.ShowConfirmation)
                {
                    // 全部処理し終わったらまとめて見せてくれる
                    context.ConfirmationDialogFactoryMethod = () => new ScanCompletionWindow();
                }

                if(!String.IsNullOrEmpty(PipeServerHandleString))
                {
                    context.PipeServerHandleString = PipeServerHandleString;
                }

                var result = await DeviceRunner.DoScan(context, null, null);

                // A null result maps to Failure; Detail keeps the raw result for callers that need
                // per-image data.
                return new ScanResponse(result?.Code ?? ScanResult.Failure, result?.Files?.ToList()) { Detail = result};
            }
            catch (OperationCanceledException ex)
            {
                DCPLog.Info(ex.ToString());
            }
            catch (ApplicationException ex)
            {
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    MessageBox.Show(ex.Message, DocumentCapture.Properties.Resources.String_AppName,
                        MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
                });
            }
            catch (Exception ex)
            {
                DCPLog.Error(ex.ToString());
            }
            finally
            {
                try
                {
                    // If GetTempFileName itself failed, the path is still empty and Delete throws,
                    // which the empty catch absorbs.
                    File.Delete(scanSettingTempPath);
                }
                catch {}
            }
            
            DCPLog.Info("ScanController.DoScan[END]");
            return new ScanResponse(ScanResult.Failure, new List<string>());
        }

        /// <summary>
        /// The AppScanIPCConnection named after the driver lives for the whole scan and is disposed
        /// when DoScan completes or throws.
        /// </summary>
        private async Task<ScanResponse> BeginScan(Window window, ScanSetting setting, IntPtr windowHandle)
        {
            using (var scanLock = new AppScanIPCConnection(projectManager?.Device?.DriverInfo?.Name,
                scanStarted))
            {                
                ScanResponse response = await DoScan(setting, windowHandle);

                return response;
            }
        }

        private void scanStarted(object sender, EventArgs e)
        {            
        }

        /// <summary>
        /// Sets projects.
        /// </summary>
        internal void SetProjects(IEnumerable<ProjectInfo> projects)
        {
            // Old files are deleted before saving, so a project missing from the passed list
            // leaves no file; the manager is then rebuilt for the same device and the scanner
            // display refreshed. The passed sequence is enumerated after deletion, so a deferred
            // query over Projects still yields the old manager's in-memory objects.
            DeleteProjectFiles();
            SaveProjects(projects);

            projectManager = new ProjectManager(projectManager.Device);
            DeviceManager.UpdateScannerLCD();
        }

        private void SaveProjects(IEnumerable<ProjectInfo> projects)
        {
            foreach (var project in projects)
            {
                // Predefined projects are skipped here and in DeleteProjectFiles, so their files
                // are left alone.
                if (project.Predefined)
                {
                    continue;
                }

                ProjectManager.Save(project);
            }
        }

        private void DeleteProjectFiles()
        {
            foreach (var project in Projects)
            {
                if (project.Predefined)
                {
                    continue;
                }
                project.DeleteProjectFile();
            }
        }

        const string OCRCompProURL = "https://download.example/dsc/du/02/DriverDownloadInfo.do?LG2=E2&CN2=US&CTI=61&PRN=OCR%20Component%20Pro&OSC=S64&DL";

        /// <summary>
        /// Offers the OCR add-on only when the global notice setting allows it. On Yes, the
        /// download runs inside a progress dialog; if that dialog returns true and the file exists,
        /// it is unpacked and its installer run, and the result is whether the external OCR engine
        /// is now detected. Declining, a false dialog result or any exception returns false; an
        /// exception also shows a failure message and tries to delete the downloaded file.
        /// </summary>
        public static bool ShowNuanceDownloadConfirmation(Window owner)
        {
            var windowConfirmation = new PluginDownloadConfirmationWindow2();
            windowConfirmation.Owner = owner;

            if (AppGlobalSettings.Instance.ShowOCRComponentProDownloadNotice)
            {
                if (windowConfirmation.ShowDialog() == true && windowConfirmation.Result == MessageBoxResult.Yes)
                {
                    var downloadedFile = String.Empty;
                    try
                    {
                        ProgressDialog2 dialog = new ProgressDialog2();
                        // The download runs as the dialog's action, and downloadedFile is read
                        // only after ShowDialog returns.
                        dialog.action = new Action(() => { downloadedFile = DownloadAddon(dialog); });
                        dialog.Owner = owner;

                        if (dialog.ShowDialog() == true)
                        {
                            if (!String.IsNullOrEmpty(downloadedFile) && File.Exists(downloadedFile))
                            {
                                InstallOCRAddon(downloadedFile);
                            }
                            return OcrEngineConfiguration.IsExternalOCRInstalled();
                        };
                        return false;

                    }
                    catch
                    {
                        MessageBox.Show(Application.Current.MainWindow, DocumentCapture.Properties.Resources.MESSAGE_DOWNLOAD_OCR_FAIL, 
                            DocumentCapture.Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Information);

                        try
                        {
                            File.Delete(downloadedFile);
                        }
                        catch
                        {
                        }
                        return false;
                    }
                };
            }
            return false;
        }

        /// <summary>
        /// Streams the response in 1 KB chunks into a new temp file, reporting the total and
        /// running size to the dialog. Cancellation is checked after each chunk is written and
        /// returns an empty string, so the caller skips installing. An exception is swallowed and
        /// the temp path is returned as it stands.
        /// </summary>
        private static string DownloadAddon(IProgressDialog2 info)
        {
            var fileName = Path.GetTempFileName();

            try
            {
                System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(OCRCompProURL);
                System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)req.GetResponse();
                // HttpWebResponse reports -1 here when the server sends no length.
                info.TotalSize = response.ContentLength;

                using (var fs = new FileStream(fileName, FileMode.Create))
                using (var stream = response.GetResponseStream())
                {
                    var buffer = new byte[1024];
                    var size = stream.Read(buffer, 0, 1024);
                    while (size > 0)
                    {
                        info.DownloadedSize += size;
                        fs.Write(buffer, 0, size);

                        size = stream.Read(buffer, 0, 1024);

                        if (info.IsCanceled)
                        {
                            fileName = string.Empty;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            { 
            }
            return fileName;
        }

        /// <summary>
        /// Clears a fixed temp folder so files from an earlier attempt are not picked up, extracts
        /// the zip there, and runs the first Setup.exe found in any subfolder. It waits for that
        /// process to exit so the caller's installed check runs afterwards. Any error is swallowed.
        /// </summary>
        private static void InstallOCRAddon(string downloadedFile)
        {
            try
            {
                var tempFolderPath = Path.Combine(Path.GetTempPath(), "EpSSMRT_DL_OCR");
                if (Directory.Exists(tempFolderPath))
                {
                    Directory.Delete(tempFolderPath, true);
                }

                Directory.CreateDirectory(tempFolderPath);
                ZipFile.ExtractToDirectory(downloadedFile, tempFolderPath);
                                
                var guideFileName = "Setup.exe";
                var guideFiles = Directory.GetFileSystemEntries(tempFolderPath, guideFileName, SearchOption.AllDirectories);
                if (guideFiles.Length > 0)
                {
                    var p = System.Diagnostics.Process.Start(guideFiles[0]);
                    p.WaitForExit();
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Result of StartScan: the result code, the image file paths and, when the driver call
    /// returned, its raw result in Detail.
    /// </summary>
    class ScanResponse
    {
        public ScanResponse(ScanResult result, List<string> fileNames) 
        {
            this.FileNames = fileNames;
            this.ScanResult = result;
        }

        /// <summary>
        /// Gets names of files each of which contains a scanned image.
        /// </summary>
        public List<string> FileNames { get; private set; }

        /// <summary>
        /// Gets scan result.
        /// </summary>
        public ScanResult ScanResult { get; private set; }

        /// <summary>
        /// Gets the specific information about the scanned images.
        /// </summary>
        public ScanImageResult Detail { get; internal set; }
    }
}
