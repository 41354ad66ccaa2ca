/*
 * Holds the state of one push-scan job request built from the command arguments and coordinates it
 * with other running instances over IPC channels. The constructor parses the switch, device port
 * and name, job descriptor, sub-request and timeout, and creates a named application mutex.
 * CreateJob loads the project and applies command-line settings. InitJobContextProperty then
 * starts the channel server and OCR setup in parallel, connects the device, wires dialog
 * callbacks, and opens an event channel whose requests are forwarded to the device connection.
 * SendStartCommand lets a process hand its request to an instance already running on the same
 * device, and Dispose releases the mutexes and channel objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Globalization;

using Mivolix.Action.Print;
using Mivolix.DocumentCaptureCore;
using Mivolix.DocumentCaptureCore.ImagingCore;
using DocumentCaptureCore;
using DocumentCaptureCore.GlobalSettings;

using DocumentCapture;

namespace JobRunner
{
    /// <summary>
    /// Represent the Push Scan request context
    /// </summary>
    class JobRequestContext : IDisposable
    {
        #region Private private

        /// <summary>
        /// Used when the arguments give no timeout, and also passed with Continue in SendClientIpc
        /// when there is no context.
        /// </summary>
        const int DefaultTimeOut = 60;

        /// <summary>
        /// Check whether is network device
        /// </summary>
        /// <param name="devicePort"></param>
        /// <returns></returns>
        private bool IsNetworkDevice(string devicePort)
        {
            if (string.IsNullOrEmpty(devicePort))
            {
                return false;
            }
            return devicePort.StartsWith("ip://", StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Properties

        public string[] Args { get; private set; }

        public PushScanRequestType SubRequestType { get; protected set; }

        public string JobDescriptor { get; protected set; }

        public bool IsNetwork { get; protected set; }

        public int OperationTimeOut { get; set; }

        #endregion

        #region Public properties

        /// <summary>
        /// The first argument is the command switch. /J, /Start and /MJ are compared ignoring case,
        /// so /j also matches.
        /// </summary>
        public bool IsBatchCommand
        {
            get
            {
                return String.Compare("/J", this.JobCommandSwitch, StringComparison.OrdinalIgnoreCase) == 0;
            }
        }

        public bool IsStartCommand
        {
            get
            {
                return String.Compare("/Start", this.JobCommandSwitch, StringComparison.OrdinalIgnoreCase) == 0;
            }
        }

        public bool IsMonitorFolderCommand
        {
            get
            {
                return String.Compare("/MJ", this.JobCommandSwitch, StringComparison.OrdinalIgnoreCase) == 0;
            }
        }

        public bool IsPushScanPanelOperationMode
        {
            get
            {
                // Any non-empty descriptor turns on panel operation mode, and the descriptor then
                // also serves as the IPC port name (see GetIpcPort).
                return !string.IsNullOrEmpty(this.JobDescriptor);
            }
        }

        public readonly string DeviceName = string.Empty;
        public string JobFileName = string.Empty;
        public readonly string DevicePort = string.Empty;
        public string PortName = string.Empty;
        public string EventUid = string.Empty;
        public string ChannelName = string.Empty;
        private readonly string JobCommandSwitch = string.Empty;
        #endregion

        #region Constructor, destructor

        public JobRequestContext(string[] commandArgs)
        {
            this.Args = commandArgs;

            // commandArgs needs at least one element, since the first one is read as the switch;
            // an empty array throws IndexOutOfRangeException.
            this.JobCommandSwitch = commandArgs[0];
            this.DevicePort = CommandParser.GetSource(commandArgs);
            // PortName comes from the device port and is replaced by a new GUID in StartJobServer
            // when it is empty.
            this.PortName = CommandParser.GetPortName(this.DevicePort);
            this.DeviceName = CommandParser.GetDeviceName(commandArgs);
            this.IsNetwork = IsNetworkDevice(this.DevicePort);
            this.JobDescriptor = CommandParser.GetJobDescriptor(commandArgs);
            this.SubRequestType = CommandParser.GetSubRequestType(commandArgs);
            this.OperationTimeOut = CommandParser.GetOperationTimeout(commandArgs, DefaultTimeOut);
            // The application mutex is created without ownership and kept until Dispose closes it.
            this.mutexObject = CreateAppMutex();
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Set by InitJobContextProperty. Until then, ScanStartRequested only logs.
        /// </summary>
        DeviceConnection? connection;

        /// <summary>
        /// Loads the job from the project file, or finds it by job name. The process exits with
        /// code 0 when neither gives a file. A copy count of 0 on a job with a destination is replaced
        /// by the Copies value from the model's saved print action file; if that file cannot be read
        /// as a print action, the count becomes 1.
        /// </summary>
        public ProjectInfo CreateJob()
        {
            // Starts at 1, so a project without an attached Copies property keeps a non-zero count
            // and skips the model lookup.
            int copies = 1;

            this.JobFileName = CommandParser.GetProjectFile(this.Args);
            this.EventUid = CommandParser.GetEventUid(this.Args);
            if (string.IsNullOrEmpty(this.JobFileName))
            {
                // Find the target project by specifying the job name
                this.JobFileName = FindProjectByName(this.Args, this.DeviceName);
            }
            if (string.IsNullOrEmpty(this.JobFileName))
            {
                // Exit code 0 ends the process when neither the project file argument nor the job
                // name lookup gave a path.
                Environment.Exit(0);
            }
            var project = new ProjectInfo(this.JobFileName, predfined: false);

            // With the panel operation lock set, command-line settings and the copy-count lookup
            // are skipped, and the project is returned as loaded.
            if (!project.PanelOperationLock)
            {
                JobCommandManager.ApplyJobProperties(this.Args, project);

                object? copiesProparty = project.GetAttachedActionProperty("Copies");
                if (copiesProparty != null)
                {
                    copies = (int)copiesProparty;
                }

                if (copies == 0 && project.Action != null)
                {
                    var modelID = GetModelId(this.DeviceName);
                    if (modelID != 0)
                    {
                        // Example: model ID 0x1A2 formats as Model01A2, giving
                        // DataFolder\Model01A2\actions\<action uid>.xml.
                        string ModelActionFile = Path.Combine(Path.Combine(Path.Combine(DocumentCapture.SpecialPath.DocumentCaptureDataFolder, "Model" + modelID.ToString("X4", CultureInfo.InvariantCulture)), "actions"), project.Action.Uid.ToString() + ".xml");
                        if (File.Exists(ModelActionFile))
                        {
                            var serializer = new XmlSerializer(typeof(PrintActionImpl));
                            using (Stream stream = new FileStream(ModelActionFile, FileMode.Open, FileAccess.Read))
                            {
                                // With XmlResolver null, external resources referenced by the file
                                // are not resolved while reading.
                                XmlReader reader = new XmlTextReader(stream) { XmlResolver = null };
                                if (serializer.CanDeserialize(reader))
                                {
                                    copies = ((PrintActionImpl?)serializer.Deserialize(reader)).Copies;
                                }
                                else
                                {
                                    copies = 1;
                                }
                            }
                            // Copies is written back only when the model file exists; otherwise
                            // the attached count stays 0.
                            project.SetAttchedActionProperties("Copies", copies);
                        }
                    }
                }
            }
            return project;
        }

        private void StartJobServer(ProjectInfo projectInfo)
        {
            // An empty port name becomes a fresh GUID, so the server has a name when no job
            // descriptor is set. IsServerMode records whether this process became the server.
            if (string.IsNullOrEmpty(this.PortName))
            {
                this.PortName = Guid.NewGuid().ToString();
            }

            this.IsServerMode = this.CreateServer();
        }

        private static Mutex CreateJobMutex(string name)
        {
            // Returns null when the named mutex cannot be created, because the exception is
            // swallowed.
            Mutex? jobMutex = null;
            try
            {
                jobMutex = new Mutex(initiallyOwned: false, name);
            }
            catch (Exception)
            {
            }
            return jobMutex;
        }

        private static string FindProjectByName(string[] args, string deviceName)
        {
            // Without a job name, or without a model ID for the device, the search returns an
            // empty string and CreateJob exits.
            string jobName = CommandParser.GetJobName(args);
            if (string.IsNullOrEmpty(jobName))
            {
                return string.Empty;
            }

            int modelID = GetModelId(deviceName);
            if (modelID != 0)
            {
                string path = Path.Combine(Path.Combine(SpecialPath.DocumentCaptureDataFolder, "Model" + modelID.ToString("X4", CultureInfo.InvariantCulture)), "AppInfo1");
                // Each .plg file is loaded in the order Directory.GetFiles returns them, and the
                // first one whose Name equals the job name exactly, case-sensitive, wins.
                foreach (string projectFile in Directory.GetFiles(path, "*.plg"))
                {
                    var projectInfo = new ProjectInfo(projectFile, predfined: false);
                    if (projectInfo.Name == jobName)
                    {
                        return projectFile;
                    }
                }
            }
            return string.Empty;
        }

        private static int GetModelId(string deviceName)
        {
            var ini = new IniDocument();
            ini.Load(SpecialPath.DeviceInfoFile);
            // The device name is the INI section and ModelID is the key. A missing entry gives 0,
            // which callers treat as no model.
            return ini.GetValueAsInt(deviceName, "ModelID", 0);
        }

        /// <summary>
        /// Prompts only when the mode is ShowConfirmDialog. Closing the dialog, or having no
        /// application dispatcher, gives DontSave, so nothing is saved by default.
        /// </summary>
        private FileNameCreationMode DoFileNamePrompt(FileNameCreationMode defaultFileNameCreationMode)
        {
            var fileNameCreationMode = defaultFileNameCreationMode;
            if (fileNameCreationMode == FileNameCreationMode.ShowConfirmDialog)
            {
                fileNameCreationMode = FileNameCreationMode.DontSave;
        
                // Invoke blocks until the dialog closes on the UI thread, so the mode set inside
                // the lambda is read back before returning.
                System.Windows.Application.Current?.Dispatcher?.Invoke(
                    new Action(() =>
                    {
                        var win = new FileNameConfirmationWindow();
                        win.Topmost = true;
                        var result = win.ShowDialog();
                        // OK with none of the three options checked keeps the DontSave set above.
                        if (result == true)
                        {
                            if (win.AddCounter == true)
                            {
                                fileNameCreationMode = FileNameCreationMode.Counter;
                            }
                            else if (win.OverwriteFile == true)
                            {
                                fileNameCreationMode = FileNameCreationMode.Overwrite;
                            }
                            else if (win.CancelSaving == true)
                            {
                                fileNameCreationMode = FileNameCreationMode.DontSave;
                            }
                        }
                    }));    
            }
            return fileNameCreationMode;
        }

        private void SetupJobContextDelegate(JobContext jobContext)
        {
            jobContext.FileNamePromptCallback = ((FileNameCreationMode defaultFileNameCreationMode) =>
            {
                return DoFileNamePrompt(defaultFileNameCreationMode);
            }
            );
            // The window must be created on the UI thread, so it is built inside Dispatcher.Invoke
            // and handed back through the captured variable.
            jobContext.ConfirmationDialogFactoryMethod = (() =>
            {
                JobCompletionWindow? window = null;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    window = new JobCompletionWindow();
                }));
                return window;
            }
            );
        }

        public void InitJobContextProperty(JobContext jobContext)
        {
            Mivolix.DocumentCaptureCore.DCPLog.Info("JobRunnerContext.InitJobContextProperty[START]");

            // Server startup and OCR setup run on thread-pool tasks while the connection and job
            // context are set up here. Task.WaitAll then waits for both, so
            // CreateAsyncEventChannel sees the PortName that StartJobServer may have set.
            var tasks = new List<Task>();
            tasks.Add(
                Task.Run(() =>
                {
                    this.StartJobServer(jobContext.Project);
                })
            );
            tasks.Add(
                Task.Run(() =>
                {
                    OcrEngineConfiguration.Instance.SetupOcrEngineConfiguration(jobContext.Device);
                })
            );

            this.connection = new DeviceConnection(IsPushScanPanelOperationMode);
            this.connection.SetWaitTimeout(CommandParser.GetOperationTimeout(this.Args, DefaultTimeOut));

            jobContext.Connect(this.connection);
            // Silent progress is on if either the argument or the configuration asks for it. The
            // non-short-circuit | always calls IsSilentConfig, so its log line is always written.
            jobContext.IsSilentProgress = CommandParser.GetIsSilentProgress(Args) | IsSilentConfig();
            // Network devices, and connections whose operations can wait, run without dialogs.
            jobContext.IsSilent = this.IsNetwork || (jobContext.DeviceConnection?.CanOperationWaitable ?? false);
            jobContext.EventUid = this.EventUid;
            DCPLog.Info("InitJobContextProperty.JobContext.isSilent = {0}", jobContext.IsSilent);
            DCPLog.Info("InitJobContextProperty.JobContext.CanOperationWaitable = {0}", (jobContext.DeviceConnection?.CanOperationWaitable ?? false));
            SetupJobContextDelegate(jobContext);

            Task.WaitAll(tasks.ToArray());

            this.CreateAsyncEventChannel();

            Mivolix.DocumentCaptureCore.DCPLog.Info("JobRunnerContext.InitJobContextProperty[END]");
        }

        /// <summary>
        /// Either the stored option or an IsSilent app setting equal to true, in any case, enables
        /// silent progress. An exception keeps whatever was found before it was thrown.
        /// </summary>
        private static bool IsSilentConfig()
        {
            bool isSilent = false;

            try
            {
                var witsOptions = new DocumentCaptureOption();
                isSilent |= witsOptions.IsSilentProgress();
                isSilent |= string.Compare(System.Configuration.ConfigurationManager.AppSettings["IsSilent"] ?? string.Empty, "true", StringComparison.OrdinalIgnoreCase) == 0;
            }
            catch
            {
            }
            Mivolix.DocumentCaptureCore.DCPLog.Info("JobRequestContext.IsSilentConfig:{0}", isSilent);
            return isSilent;
        }
        private void CreateAsyncEventChannel()
        {
            // Connects a client to the IPC port, creates its channel object, and registers
            // ScanStartRequested under the channel name so requests from other processes reach
            // this instance. ChannelName is kept for removal in Dispose, and the elapsed
            // milliseconds are logged.
            var startTick = Environment.TickCount;
            JobChannel? channel = null;
            var ipcPort = this.GetIpcPort();
            this.RegisterJobChannel(ipcPort);
            channel = JobChannel.CreateObject(ipcPort);
            if (channel != null)
            {
                ChannelMethods.AddMethod(channel.ChannelName, ScanStartRequested);
                ChannelName = channel.ChannelName;
            }
            Mivolix.DocumentCaptureCore.DCPLog.Info("JobRequestContext.CreateAsyncEventChannel:{0}", (Environment.TickCount - startTick).ToString());
        }
        // Divert the processing currently being executed to handle the command received from the associated channel
        public void ScanStartRequested(object? sender, EventArgs e)
        {
            // A PushScanEventArgs carries a request relayed from another process. Any other
            // EventArgs is treated as a start from the button and sends Start.
            if (e is PushScanEventArgs)
            {
                Mivolix.DocumentCaptureCore.DCPLog.Info("JobRequestContext.ScanStartRequested(e:{0})", ((PushScanEventArgs)e).RequestType.ToString());
                if (connection != null)
                {
                    switch (((PushScanEventArgs)e).RequestType)
                    {
                        // Continue and Cancel apply the sender's timeout before forwarding.
                        // History and Preview forward without changing the timeout, Wait only
                        // changes it, and other request types are ignored.
                        case PushScanRequestType.Continue:
                            connection.SetWaitTimeout(((PushScanEventArgs)e).OperationTimeOut);
                            connection.SendRequest(((PushScanEventArgs)e).RequestType);
                            break;
                        case PushScanRequestType.Cancel:
                            connection.SetWaitTimeout(((PushScanEventArgs)e).OperationTimeOut);
                            connection.SendRequest(((PushScanEventArgs)e).RequestType);
                            break;
                        case PushScanRequestType.History:
                            connection.SendRequest(((PushScanEventArgs)e).RequestType);
                            break;
                        case PushScanRequestType.Wait:
                            connection.SetWaitTimeout(((PushScanEventArgs)e).OperationTimeOut);
                            break;
                        case PushScanRequestType.Preview:
                            connection.SendRequest(((PushScanEventArgs)e).RequestType);
                            break;
                    }
                }
                else
                {
                    Mivolix.DocumentCaptureCore.DCPLog.Info("JobRequestContext.ScanStartRequested =>{0}", ("No connection for environment"));
                }
            }
            else
            {
                Mivolix.DocumentCaptureCore.DCPLog.Info("JobRequestContext.ScanStartRequested =>{0}", "Scanning is requested from button.");
                if (connection != null)
                {
                    connection?.SendRequest(PushScanRequestType.Start);
                }
            }
        }
        public DeviceInfo CreateDeviceInfo()
        {
            // DriverProperty gets zero values, and the port is parsed from the arguments again
            // rather than taken from the DevicePort field.
            return new DeviceInfo
            {
                DriverInfo = new DriverProperty(this.DeviceName, 0, 0, false),
                DevicePort = CommandParser.GetSource(this.Args)
            };
        }

        internal void CreateJobLock()
        {
            // When running in asynchronous mode, lock the job if it is allowed to lock.
            if (!string.IsNullOrEmpty(this.JobDescriptor))
            {
                this.jobMutex = CreateJobMutex(JobDescriptor);
            }
        }

        void Dispose(IDisposable? obj)
        {
            // Exceptions from Dispose are swallowed so one failing object does not stop the rest
            // of the cleanup.
            try
            {
                if( obj != null ) {
                    obj.Dispose();
                }
            }
            catch {
            }
        }
        private static Mutex CreateAppMutex()
        {
            Mutex? mutexObject = null;
            try
            {
                // Every instance opens the same named mutex. A creation failure leaves null.
                mutexObject = new Mutex(initiallyOwned: false, "DCP.JobRunner");
            }
            catch (Exception)
            {
            }

            return mutexObject;
        }

        private bool CreateServer()
        {
            // Becomes the server only when a port name exists and the server is created on it. The
            // channel is then marked running for this device, and isFirstTime is set only after
            // that returns.
            string ipcPort = this.GetIpcPort();
            if (string.IsNullOrEmpty(ipcPort))
            {
                return false;
            }

            bool isFirstTime = false;

            this.jobChannelServer = new JobChannelServer();
            if (this.jobChannelServer.CreateServer(ipcPort))
            {
                // Change DCU status to busy and IPC channel for JobRunner.
                // When any Data Capture Push Scan (EventManager) starts, only jobs in the same port are available.
                // In addition, when DCU is pushing, other jobs update job list, but the start button is disabled.
                try
                {
                    SetServerStatus(this.DeviceName, ipcPort);
                    isFirstTime = true;
                }
                catch (Exception)
                {
                }

            }
            return isFirstTime;
        }

        // Start execution requested by button operation only when this Process is in Server mode
        public bool IsServerMode = false;
        /// <summary>
        /// Each one is created in the constructor, CreateJobLock, CreateServer or
        /// RegisterJobChannel, and all of them are released in Dispose.
        /// </summary>
        Mutex? mutexObject;
        JobChannelServer? jobChannelServer;
        JobChannelClient? jobChannelClient;
        Mutex? jobMutex;

        /// <summary>
        /// Send command information to the server side
        /// </summary>
        internal void SendStartCommand()
        {
            // When it fails to start with exception when sending startup information.
            try
            {
                // Local devices first notify the fixed DCU_RootPort channel with no context, so a
                // running instance for this device receives Continue with the default timeout.
                if (!this.IsNetwork)
                {
                    this.SendIpcMessage(this.DeviceName, isServerMode: false, portName: "DCU_RootPort", context: null);
                }

                // The job's own port is then notified. As the server this marks the channel
                // running; as a client, a running instance for the same device receives this
                // request's sub-request and timeout, and this process exits with code 1.
                var ipcPort = this.GetIpcPort();
                if (!string.IsNullOrEmpty(ipcPort))
                {
                    this.SendIpcMessage(this.DeviceName, this.IsServerMode, ipcPort, context: this);
                }
            }
            catch (Exception)
            {
            }
        }

        #region Via channel methods

        /// <summary>
        /// Get the port name.
        /// </summary>
        private string GetIpcPort()
        {
            string ipcPort = string.Empty;
            // The descriptor takes priority. Without one, PortName is used, which may be the GUID
            // set by StartJobServer.
            if (!string.IsNullOrEmpty(this.JobDescriptor))
            {
                ipcPort = this.JobDescriptor;
            }
            else
            {
                ipcPort = this.PortName;
            }
            return ipcPort;
        }

        /// <summary>
        /// Send inter process message (IPC) for DCU
        /// </summary>
        /// <param name="deviceName"></param>
        /// <param name="isServerMode"></param>
        /// <param name="portName"></param>
        /// <param name="context"></param>
        private void SendIpcMessage(string deviceName, bool isServerMode, string portName, JobRequestContext? context)
        {
            // Each call replaces jobChannelClient with a new client connected to the port before
            // the message is handled.
            this.RegisterJobChannel(portName);

            if (isServerMode)
            {
                SetServerStatus(deviceName, portName);
            }
            else
            {
                SendClientIpc(deviceName, portName, context);
            }
        }

        /// <summary>
        /// Register job channel
        /// </summary>
        /// <param name="portName"></param>
        private void RegisterJobChannel(string portName)
        {
            this.jobChannelClient = new JobChannelClient();
            this.jobChannelClient.TryConnect(portName);
        }

        /// <summary>
        /// Send the command
        /// </summary>
        /// <param name="deviceName"></param>
        /// <param name="portName"></param>
        /// <param name="context"></param>
        private static void SendClientIpc(string deviceName, string portName, JobRequestContext? context)
        {
            try
            {
                Mivolix.DocumentCaptureCore.DCPLog.Info("JobRequestContext.SendClientIpc(deviceName:{0}, portName:{1})", deviceName?.ToString(), portName?.ToString());
                var channel = JobChannel.CreateObject(portName);
                if (channel == null)
                {
                    Mivolix.DocumentCaptureCore.DCPLog.Info("JobRequestContext.SendClientIpc => JobChannel is not recognized");
                    return;
                }
                Mivolix.DocumentCaptureCore.DCPLog.Info("JobRequestContext.SendClientIpc :{0}", channel?.CurrentDevice.ToString());
                //When your mechanism is in current operation of that device, a message will be send to it.
                if (channel.IsRunning && channel.CurrentDevice == deviceName)
                {
                    // If an argument is not specified, Continue is sent by default
                    if (context != null)
                    {
                        // An argument (such as 'Pause') to send is specified by the command argument.
                        channel.Start(context.SubRequestType, context.OperationTimeOut);
                        Mivolix.DocumentCaptureCore.DCPLog.Info("JobRequestContext.SendClientIpc =>  channel.Start(context.SubRequestType, context.OperationTimeOut)");
                    }
                    else
                    {
                        channel.Start(PushScanRequestType.Continue, DefaultTimeOut);
                        Mivolix.DocumentCaptureCore.DCPLog.Info("JobRequestContext.SendClientIpc =>   channel.Start(PushScanRequestType.Continue, DefaultTimeOut)");
                    }

                    // After processing, the main process will be shut down normally, so the JobRunner started from DCU is not active.
                    Environment.Exit(1);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Set the server mode information.
        /// </summary>
        /// <param name="deviceName"></param>
        /// <param name="portName"></param>
        private void SetServerStatus(string deviceName, string portName)
        {
            try
            {
                RegisterJobChannel(portName);
                // Marks the port's channel as busy with this device, which SendClientIpc in other
                // processes checks before forwarding. Any failure is ignored.
                var channel = JobChannel.CreateObject(portName);
                channel.IsRunning = true;
                channel.CurrentDevice = deviceName;
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// Release managed resources or unmanaged resources (slightly delayed)
        /// </summary>
        public void Dispose()
        {
            // Mutexes are closed first, then the channel method is removed so no further requests
            // reach ScanStartRequested, then the channel objects are disposed. The fields are
            // cleared afterwards so the null-conditional calls skip them on a repeated call.
            this.jobMutex?.Close();
            this.mutexObject?.Close();
            ChannelMethods.RemoveMethod(this.ChannelName);
            this.Dispose(this.jobChannelServer);
            this.Dispose(this.jobChannelClient);

            this.jobMutex = null;
            this.mutexObject = null;
            this.jobChannelClient = null;
            this.jobChannelServer = null;
        }

        #endregion
    }
}
