/*
 * Discovers scanners and reads their details by launching DeviceRunner.exe, which sits beside this
 * assembly, with command-line switches, then reading the INI files it writes (device list, device
 * info, capability). The first DeviceManager created in a process runs the enumeration, and every
 * constructor rebuilds deviceList from the list file. GetDeviceInfo asks the runner to refresh a
 * device's info section when that section is incomplete, builds a DeviceInfo from it, and gets the
 * capability through GetCapability. GetCapability caches results per device name in a static
 * dictionary, and for IsMivolixScan2 devices also queries ES2ScannerController for extra
 * capabilities and merged default data. The remaining static methods start the runner with single
 * switches, some waiting for it to exit and some not.
 */
using FennoMex.Scanner;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Globalization;
using System.Threading.Tasks;
using System.IO;
using Mivolix.DocumentCaptureCore;

namespace DocumentCapture
{
    [SuppressMessage("Microsoft.Usage", "CA2210:AssembliesShouldHaveValidStrongNames")]
    class DeviceManager
    {
        /// <summary>
        /// Per-instance map from device name to DriverProperty, rebuilt from scratch by
        /// LoadTwainDevices; a repeated name overwrites the earlier entry.
        /// </summary>
        private Dictionary<string, DriverProperty> deviceList = new Dictionary<string, DriverProperty>();
        /// <summary>
        /// Static capability cache shared by all instances, keyed by driver name; this class only
        /// adds to it, so a cached device is not enumerated again in this process.
        /// </summary>
        private static Dictionary<string, ScannerCapability> scannerCaps = new Dictionary<string, ScannerCapability>();

        /// <summary>
        /// AllowSetForegroundWindow is given the runner's process id before its UI runs, so the
        /// runner may bring its own window to the front.
        /// </summary>
        private static class UnsafeNativeMethods
        {
            [DllImport("user32.dll")]
            public static extern bool AllowSetForegroundWindow(int dwProcessId);
        }

        /// <summary>
        /// Set after the first Initialize call whatever the enumeration returned, so a failed
        /// enumeration is not repeated by later constructors.
        /// </summary>
        private static bool isInitialized;
        /// <summary>
        /// Runner exit code for an offline device; it is checked after the /M, /P and /S runs.
        /// </summary>
        private const int P_ERR_DEVICE_NOT_ONLINE = -5;
        private const string interpreterSlowModel = "MIVOLIX DS-30";

        /// <summary>
        /// Runs the device enumeration at most once per process, on the first DeviceManager
        /// construction.
        /// </summary>
        private static void Initialize()
        {
            if (!isInitialized)
            {
                EnumerateScannerWithRunner();
            }
            isInitialized = true;
        }

        /// <summary>
        /// Calls to this method are compiled only into DEBUG builds; it throws unless the process
        /// is 32-bit (IntPtr.Size 4).
        /// </summary>
        [Conditional("DEBUG")]
        private static void DebugConfirmPointerSize()
        {
            if (IntPtr.Size != 4)
                throw new InvalidOperationException();
        }

        [PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        private static bool EnumerateScannerWithRunner()
        {
            // TickCount values in milliseconds; the difference below is only logged, and int
            // subtraction still gives the elapsed time across a wrap.
            int start = Environment.TickCount;
            int exitCode;
            string runnerExePath = GetDeviceRunnerPath();
            using (Process proc = new Process())
            {
                // The runner writes the list into this folder, so the folder is created first;
                // CreateDirectory also creates any missing parent folders.
                string directory = Path.GetDirectoryName(SpecialPath.DeviceListFile);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                // /E asks for enumeration and /F names the output file; the path is quoted so
                // spaces survive argument splitting.
                proc.StartInfo.Arguments = "/E " + "/F:\"" + SpecialPath.DeviceListFile + "\"";
                proc.StartInfo.FileName = runnerExePath;
                proc.Start();
                // Blocks the calling thread until the runner exits, with no timeout.
                proc.WaitForExit();
                exitCode = proc.ExitCode;
            }
            int end = Environment.TickCount;
            DCPLog.Info("DeviceManager.EnumerateScannerWithRunner [{0}ms] => {1}",
                (end - start).ToString(CultureInfo.InvariantCulture), exitCode);
            return exitCode == 0;
        }

        private static string GetDeviceRunnerPath()
        {
            return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) +
               Path.DirectorySeparatorChar + "DeviceRunner.exe";
        }

        /// <summary>
        /// Runs /M for one device, writing its section into DeviceInfoFile; the raw exit code also
        /// goes out through lReturnCode so the caller can tell P_ERR_DEVICE_NOT_ONLINE (-5) from
        /// other failures.
        /// </summary>
        [PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        private static bool GetModelInfoWithRunner(string deviceName, ref int lReturnCode)
        {
            int start = Environment.TickCount;
            int exitCode;
            string runnerExePath = GetDeviceRunnerPath();
            using (Process proc = new Process())
            {
                proc.StartInfo.Arguments = "/M /DS:\"" + deviceName + "\" " + "/F:\"" + SpecialPath.DeviceInfoFile + "\"";
                proc.StartInfo.FileName = runnerExePath;
                proc.Start();
                proc.WaitForExit();
                exitCode = proc.ExitCode;
                lReturnCode = exitCode;
            }
            int end = Environment.TickCount;
            DCPLog.Info("DeviceManager.GetModelInfoWithRunner [{0}ms] => {1}",
                (end - start).ToString(CultureInfo.InvariantCulture), exitCode);
            return exitCode == 0;
        }

        /// <summary>
        /// Starts the runner with the deployment switch and waits for it; the exit code is not
        /// read.
        /// </summary>
        [PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        internal static void DeployCustomProject()
        {
            string runnerExePath = GetDeviceRunnerPath();
            using (Process proc = new Process())
            {
                proc.StartInfo.Arguments = "/DeployCustomProject";
                proc.StartInfo.FileName = runnerExePath;
                proc.Start();
                proc.WaitForExit();
            }
        }

        /// <summary>
        /// Sends /MC when closeMonitor is true and /MU otherwise, followed by nID in invariant
        /// digits; for example nID 3 with closeMonitor true gives "/MC 3". It waits for exit and
        /// ignores the exit code.
        /// </summary>
        [PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        internal static void UpdateFolderMonitor(int nID, bool closeMonitor)
        {
            string runnerExePath = GetDeviceRunnerPath();
            using (Process proc = new Process())
            {
                if(true == closeMonitor)
                {
                    proc.StartInfo.Arguments = "/MC " + nID.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    proc.StartInfo.Arguments = "/MU " + nID.ToString(CultureInfo.InvariantCulture);
                }
                
                proc.StartInfo.FileName = runnerExePath;
                proc.Start();
                proc.WaitForExit();
            }
        }

        public DeviceManager()
        {
            // Enumeration runs only for the first instance, but the list below is reread from the
            // file on every construction.
            Initialize();
            LoadTwainDevices();
        }

        /// <summary>
        /// Builds deviceList from the AllMivolixDS section's count and its name0, name1, ... keys.
        /// With count=2, name0 and name1 are read. Missing version keys default to major 3, minor
        /// 0.
        /// </summary>
        private void LoadTwainDevices()
        {
            // Cleared first so devices missing from the current file do not survive a reload.
            deviceList.Clear();
            IniDocument deviceListDoc = new IniDocument();
            deviceListDoc.Load(SpecialPath.DeviceListFile);
            IniDocument deviceInfo = new IniDocument();
            deviceInfo.Load(SpecialPath.DeviceInfoFile);
            // A missing file, section or count key gives 0, leaving deviceList empty.
            int count = deviceListDoc.GetValueAsInt("AllMivolixDS", "count", 0);
            for (int i = 0; i < count; ++i)
            {
                string name = deviceListDoc.GetValueAsString("AllMivolixDS", "name" + i.ToString(CultureInfo.InvariantCulture), "");
                // Version numbers come from the list file, while IsMivolixScan2 comes from the
                // info file.
                DriverProperty driverProperty = new DriverProperty(
                    name,
                    deviceListDoc.GetValueAsInt(name, "MajorNum", 3),
                    deviceListDoc.GetValueAsInt(name, "MinorNum", 0),
                    deviceInfo.GetValueAsInt(name, "IsMivolixScan2", 0) != 0);
                deviceList[name] = driverProperty;
            }
        }

        /// <summary>
        /// True only for a device listed with major version 6 or higher whose info section reports
        /// that it is not IsMivolixScan2. Such a section is treated as outdated and read again.
        /// </summary>
        private bool IsInvalidMivolixScan2Section(string deviceName, IniDocument doc)
        {
            // Built from the info file's section, as opposed to deviceList, which reflects the
            // list file.
            DeviceInfo deviceInfo = DeviceInfo.Create(deviceName, doc);
            bool invalidMivolixScan2 = false;
            // Device Ten Ton Tai
            if (this.deviceList?.ContainsKey(deviceName) == true)
            {
                // A null entry makes the comparison false; for example, major 6 with an info
                // section reporting IsMivolixScan2 as false yields true, while major 5 yields
                // false whatever the section says.
                if (this.deviceList[deviceName]?.MajorVersion >= 6)
                {
                    // IniSection Chi'ra Rang Khong Phai Phien Ban Mivolix Hien Thoi
                    invalidMivolixScan2 = deviceInfo?.DriverInfo?.IsMivolixScan2 == false;
                }
            }
            return invalidMivolixScan2;
        }


        /// <summary>
        /// Asks ES2ScannerController for the device's connection type and address, using the
        /// display name.
        /// </summary>
        public static ES2ScannerController.ConnectionInfo GetConnectInfo(string displayName)
        {
            return ES2ScannerController.Execute(new ES2ScannerController.ConnectInfo(displayName));
        }

        /// <summary>
        /// Only IsMivolixScan2 devices that support the show-panel function are queried; Network
        /// stores the address, USB, PCSocket and PCShared all store "USB", and any other type
        /// leaves ConnectInfo unchanged. di.DriverInfo must not be null.
        /// </summary>
        public static void UpdateConnectInfo(DeviceInfo di)
        {
            if (di.DriverInfo.IsMivolixScan2 && di.IsSupportShowPanelFunction)
            {
                // Kiem Tra Xem Connect Type Co Phai NET Khong
                ES2ScannerController.ConnectionInfo conInfo = GetConnectInfo(di.DriverInfo.Name);
                switch (conInfo.ConnectType)
                {
                    case ES2ScannerController.ConnectType.Network:
                        di.ConnectInfo = conInfo.Address;
                        break;
                    case ES2ScannerController.ConnectType.USB:
                        di.ConnectInfo = "USB";
                        break;
                    case ES2ScannerController.ConnectType.PCSocket:
                        di.ConnectInfo = "USB";
                        break;
                    case ES2ScannerController.ConnectType.PCShared:
                        di.ConnectInfo = "USB";
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns null when the device has no ModelID and the runner did not report it offline;
        /// otherwise returns a DeviceInfo with settings and ConnectInfo filled in.
        /// </summary>
        public DeviceInfo GetDeviceInfo(string deviceName)
        {
            DCPLog.Info("DeviceManager.GetDeviceInfo[START]");
            DeviceInfo di = null;
            IniDocument doc = new IniDocument();
             doc.Load(SpecialPath.DeviceInfoFile);
            bool invalidMivolixScan2Section = this.IsInvalidMivolixScan2Section(deviceName, doc);
            // USB is the default, so devices that are never queried end up with ConnectInfo "USB".
            ES2ScannerController.ConnectionInfo conInfo = new ES2ScannerController.ConnectionInfo
            {
                ConnectType = ES2ScannerController.ConnectType.USB
            };
            // The runner is asked again when any of ModelID, InfoExist or DCUSupport is missing or
            // zero, or when the section counts as outdated for a version 6+ device.
            if ((doc.GetValueAsInt(deviceName, "ModelID", 0 ) == 0
               || doc.GetValueAsInt(deviceName, "InfoExist", 0 ) == 0
               || doc.GetValueAsInt(deviceName, "DCUSupport", 0 ) == 0)
               || invalidMivolixScan2Section)
            {
                // With DCUSupport zero, the old section is removed and saved before the runner
                // writes, so keys from the previous section do not remain after the reload.
                if (doc.GetValueAsInt(deviceName, "DCUSupport", 0) == 0)
                {
                    doc.DeleteSection(deviceName);
                    doc.Save(SpecialPath.DeviceInfoFile);
                }
                // Read Device Information.
                int lReturnCode = 0;
                // The boolean result is ignored; only the exit code in lReturnCode is checked.
                GetModelInfoWithRunner(deviceName, ref lReturnCode);
                // The NotOnline placeholder is returned only if ModelID is still zero below;
                // otherwise ReadDeviceInfo replaces it.
                if (lReturnCode == P_ERR_DEVICE_NOT_ONLINE)
                {
                    // Goto NotOnline
                    di = new DeviceInfo
                    {
                        DeviceStatus = DeviceStatus.NotOnline
                    };
                }

                // The 500 ms pause happens only for the model named in interpreterSlowModel, and
                // only when di has DriverInfo reporting not IsMivolixScan2.
                if (deviceName == interpreterSlowModel && di?.DriverInfo?.IsMivolixScan2 == false)
                {
                    System.Threading.Thread.Sleep(500);
                }
                // Reloaded so the following reads see what the runner wrote.
                doc.Load(SpecialPath.DeviceInfoFile);
            }
            if (doc.GetValueAsInt(deviceName, "ModelID", 0) != 0)
            {
                // Only IsMivolixScan2 devices are asked for their connection. All other devices
                // keep the USB default set above.
                if (doc.GetValueAsInt(deviceName, "IsMivolixScan2", 0) == 1)
                {
                    conInfo = GetConnectInfo(deviceName);
                }
                // Also fetches or reuses the cached capability, which may mark the device
                // NotOnline.
                di = ReadDeviceInfo(deviceName, conInfo, doc);

                // For an online IsMivolixScan2 device, the connection is queried again after the
                // capability read, and the switch below uses this newer result.
                if (di.DeviceStatus != DeviceStatus.NotOnline
                    && doc.GetValueAsInt(deviceName, "IsMivolixScan2", 0) == 1)
                {
                    conInfo = GetConnectInfo(deviceName);
                }
                // The list file is reread so that DriverInfo carries the version and
                // IsMivolixScan2 values from both files.
                LoadTwainDevices();
                if (deviceList.ContainsKey(deviceName))
                {
                    // If the name is missing from the list, DriverInfo keeps the value
                    // DeviceInfo.Create set.
                    di.DriverInfo = deviceList[deviceName];
                }
            }

            if (null == di)
            {
                DCPLog.Info("DeviceManager.GetDeviceInfo[END]");
                return null;
            }
            // Any exception while reading the settings XML is swallowed, so an unreadable file
            // falls back to the default settings created just below.
            if (DocumentCaptureCore.DeviceSettings.IsSettingExists(di))
            {
                try
                {
                    di.DeviceStting = DocumentCaptureCore.DeviceSettings.CreateFromXmlFile(di);
                }
                catch
                {
                    // Nothing to do.
                }
            }
            if (null == di.DeviceStting)
            {
                di.DeviceStting = new DocumentCaptureCore.DeviceSettings(di);
            }

            // Same mapping as UpdateConnectInfo; in addition, a network device in Error status
            // that supports the show panel gets its IP address updated through PairingController.
            switch (conInfo.ConnectType)
            {
                case ES2ScannerController.ConnectType.Network:
                    di.ConnectInfo = conInfo.Address;
                    if (di.DeviceStatus == DeviceStatus.Error)
                    {
                        if (di.IsSupportShowPanelFunction)
                        {
                            // Update IP address.
                            new PairingController().UpdateIPAddressinDevice(di.ConnectInfo);
                        }
                    }
                    break;
                case ES2ScannerController.ConnectType.USB:
                    di.ConnectInfo = "USB";
                    break;
                case ES2ScannerController.ConnectType.PCSocket:
                    di.ConnectInfo = "USB";
                    break;
                case ES2ScannerController.ConnectType.PCShared:
                    di.ConnectInfo = "USB";
                    break;
                default:
                    break;
            }
            DCPLog.Info("DeviceManager.GetDeviceInfo[END]");
            return di;
        }

        /// <summary>
        /// deviceStatus starts at 0 and changes only when GetCapability runs the runner; a cache
        /// hit leaves it 0, so the device is not marked NotOnline.
        /// </summary>
        private static DeviceInfo ReadDeviceInfo(string deviceName, ES2ScannerController.ConnectionInfo connectInfo, IniDocument doc)
        {
            DeviceInfo devInfo = DeviceInfo.Create(deviceName, doc);

            long deviceStatus = 0;
            devInfo.Capability = GetCapability(devInfo, connectInfo, ref deviceStatus);
            if (deviceStatus == P_ERR_DEVICE_NOT_ONLINE)
            {
                devInfo.DeviceStatus = DeviceStatus.NotOnline;
            }
            return devInfo;
        }

        /// <summary>
        /// Constructs a new DeviceManager, which rereads the list file, then searches it linearly
        /// by exact name; returns null when no entry matches.
        /// </summary>
        private static DriverProperty GetDevice(string deviceName)
        {
            DeviceManager deviceManager = new DeviceManager();
            foreach (DriverProperty entry in deviceManager.Devices)
            {
                if (entry.Name == deviceName)
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// /P writes the device's capability section into ScannerCapabilityFile; the exit code is
        /// passed back, widened to long, through deviceStatus. Unlike the other runner calls,
        /// nothing is logged.
        /// </summary>
        [PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        private static bool EnumerateCapabiritiesWithRunner(string deviceName, ref long deviceStatus)
        {
            int start = Environment.TickCount;
            int exitCode;
            string runnerExePath = GetDeviceRunnerPath();
            using (Process proc = new Process())
            {
                proc.StartInfo.Arguments = "/P " + "/DS:\"" + deviceName + "\" " + "/F:\"" + SpecialPath.ScannerCapabilityFile + "\"";
                proc.StartInfo.FileName = runnerExePath;
                proc.Start();
                proc.WaitForExit();
                exitCode = proc.ExitCode;
                deviceStatus = exitCode;
            }
            _ = Environment.TickCount;
            return exitCode == 0;
        }

        /// <summary>
        /// Phan Hoi Boolean Thong Tin Cua Bat Ky Section Chua Key
        /// </summary>
        private static bool IsSupportFunc(Dictionary<DrvFunctionalUnitType, Dictionary<string, object>> dic, string strKey)
        {
            // Each DrvFunctionalUnitType value is checked in turn, and the result is true as soon
            // as any unit's dictionary contains the key; the key's value is not looked at, so a
            // key present with a false value still counts as supported.
            bool enable = false;
            foreach (var i in Enum.GetValues(typeof(DrvFunctionalUnitType)))
            {
                if (dic.ContainsKey((DrvFunctionalUnitType)i) && dic[(DrvFunctionalUnitType)i].ContainsKey(strKey))
                {
                    enable = true;
                    break;
                }
            }
            return enable;
        }

        /// <summary>
        /// Uses "LOCAL" as the connection name unless the connection is Network, in which case it
        /// uses the address. It requests five driver keys, derives one support flag per key, and
        /// saves them to the device's capability XML. It returns false and saves nothing when
        /// Execute returns null.
        /// </summary>
        private static bool EnumerateCapabilitiesWithES2ProjectRunner(string displayName, ES2ScannerController.ConnectionInfo connectInfo, DeviceInfo devinfo)
        {
            string connectName = @"LOCAL";
            if (ES2ScannerController.ConnectType.Network == connectInfo.ConnectType)
            {
                connectName = connectInfo.Address;
            }
            var vals = ES2ScannerController.Execute(new ES2ScannerController.GetVals(displayName, connectName)
                {
                    CpasKeys = new List<string>
                    {
                        ES2ScannerController.kDrvDoubleFeedDetectionKey,
                        ES2ScannerController.kDrvLengthDoubleFeedDetectionKey,
                        ES2ScannerController.kDrvImageDoubleFeedDetectionKey,
                        ES2ScannerController.kDrvContentDeskewKey,
                        ES2ScannerController.kDrvPaperDeskewKey,
                    }
                }
            );

            if (null != vals)
            {
                bool supportContentDeskew = IsSupportFunc(vals, ES2ScannerController.kDrvContentDeskewKey);
                bool supportDoubleFeedDetectionLength = IsSupportFunc(vals, ES2ScannerController.kDrvLengthDoubleFeedDetectionKey);
                bool supportDoubleFeedDetectionImage = IsSupportFunc(vals, ES2ScannerController.kDrvImageDoubleFeedDetectionKey);
                bool supportDoubleFeedDetectionUltrasonic = IsSupportFunc(vals, ES2ScannerController.kDrvDoubleFeedDetectionKey);
                bool supportPaperDeskew = IsSupportFunc(vals, ES2ScannerController.kDrvPaperDeskewKey);

                DocumentCaptureCore.ScannerCaps2 caps2 = new DocumentCaptureCore.ScannerCaps2(devinfo)
                {
                    SupportContentDeskew = supportContentDeskew,
                    SupportDoubleFeedDetectionLength = supportDoubleFeedDetectionLength,
                    SupportDoubleFeedDetectionImage = supportDoubleFeedDetectionImage,
                    SupportDoubleFeedDetectionUltrasonic = supportDoubleFeedDetectionUltrasonic,
                    SupportPaperDeskew = supportPaperDeskew
                };
                caps2.SaveToXmlFile();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs GetCDSData with Reset set, from the device's DefaultSSF2FilePath into the
        /// per-device merged path. On success that path is stored in MergedDefaultSSF2FilePath; on
        /// failure the property becomes an empty string.
        /// </summary>
        private static bool GetMergedDefaultCustomDSData(ES2ScannerController.ConnectionInfo connectInfo, DeviceInfo devinfo)
        {
            string defaultDSDataBuffPathFile = SpecialPath.GetDeviceMargedSSF2FilePath(devinfo);
            string connectName = @"LOCAL";
            if (ES2ScannerController.ConnectType.Network == connectInfo.ConnectType)
            {
                connectName = connectInfo.Address;
            }

            if (ES2ScannerController.Result.Success ==
                ES2ScannerController.Execute(new ES2ScannerController.GetCDSData(devinfo.DriverInfo.Name, connectName, devinfo.DefaultSSF2FilePath, defaultDSDataBuffPathFile)
                    {
                        Reset = true
                    }))
            {
                devinfo.MergedDefaultSSF2FilePath = defaultDSDataBuffPathFile;
                return true;
            }
            else
            {
                devinfo.MergedDefaultSSF2FilePath = String.Empty;
            }

            return false;
        }

        /// <summary>
        /// Returns the cached capability when there is one. IsMivolixScan2 devices also get the
        /// merged path again, but only if that file still exists.
        /// </summary>
        public static ScannerCapability GetCapability(DeviceInfo deviceInfo, ES2ScannerController.ConnectionInfo connectInfo, ref long deviceStatus)
        {
            // ID cua Thiet Bi
            string deviceName = deviceInfo.DriverInfo.Name;
            if (scannerCaps.ContainsKey(deviceName))
            {
                if (deviceInfo.DriverInfo.IsMivolixScan2)
                {
                    string defaultDSDataBuffPathFile = SpecialPath.GetDeviceMargedSSF2FilePath(deviceInfo);
                    if (File.Exists(defaultDSDataBuffPathFile))
                    {
                        deviceInfo.MergedDefaultSSF2FilePath = defaultDSDataBuffPathFile;
                    }
                }
                return scannerCaps[deviceName];
            }

            // A cache miss always runs the runner, which also fills deviceStatus for
            // ReadDeviceInfo.
            bool bCapa = EnumerateCapabiritiesWithRunner(deviceName, ref deviceStatus);
            if (!bCapa)
            {
                // If the runner failed, HasCapability throws when the device's section in the
                // capability file has fewer than two keys; otherwise the existing file contents
                // are used.
                HasCapability(deviceInfo.DriverInfo.Name);
            }

            if (deviceInfo.DriverInfo.IsMivolixScan2)
            {
                // Neu` Bj Loi, va?n Chua Co File
                if (!bCapa || !EnumerateCapabilitiesWithES2ProjectRunner(deviceName, connectInfo, deviceInfo))
                {
                    if (!File.Exists(SpecialPath.ScannerCapabilityXML(deviceInfo)))
                    {
                        return null;
                    }
                }

                // The same pattern applies to merged data: a failed runner or a failed GetCDSData
                // falls back to an existing merged file.
                if (!bCapa || !GetMergedDefaultCustomDSData(connectInfo, deviceInfo))
                {
                    // Phong Truong Hop Su Dung File Merged Cu
                    if (!File.Exists(SpecialPath.GetDeviceMargedSSF2FilePath(deviceInfo)))
                    {
                        return null;
                    }
                    else
                    {
                        deviceInfo.MergedDefaultSSF2FilePath = SpecialPath.GetDeviceMargedSSF2FilePath(deviceInfo);
                    }
                }
            }

            // Built from the INI capability file and the device's XML, then cached;
            // non-IsMivolixScan2 devices reach this point even after a runner failure, provided
            // HasCapability did not throw.
            var cap = new ScannerCapability(SpecialPath.ScannerCapabilityFile, SpecialPath.ScannerCapabilityXML(deviceInfo), deviceInfo);
            scannerCaps.Add(deviceName, cap);
            return cap;
        }

        private static void HasCapability(string deviceName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(SpecialPath.ScannerCapabilityFile);
            // For example, a section with only one key throws an ArgumentException naming the
            // device.
            if (doc.GetSectionKeys(deviceName).Count<string>() < 2)
                throw new ArgumentException("Cannot load device info", deviceName);
        }

        /// <summary>
        /// Lazily yields the current deviceList values in dictionary order; callers that need an
        /// order sort the result themselves.
        /// </summary>
        public IEnumerable<DriverProperty> Devices
        {
            get
            {
                foreach (DriverProperty entry in deviceList.Values)
                    yield return entry;
            }
        }

        /// <summary>
        /// Starts the runner with /U without waiting; disposing the Process object only releases
        /// the handle, and the runner keeps running.
        /// </summary>
        public static void UpdateScannerLCD()
        {
            string runnerExePath = GetDeviceRunnerPath();
            using (Process proc = new Process())
            {
                proc.StartInfo.Arguments = "/U";
                proc.StartInfo.FileName = runnerExePath;
                proc.Start();
            }
        }

        /// <summary>
        /// Same fire-and-forget pattern as UpdateScannerLCD, using /T.
        /// </summary>
        public static void UpdateTaskTray()
        {
            string runnerExePath = GetDeviceRunnerPath();
            using (Process proc = new Process())
            {
                proc.StartInfo.Arguments = "/T";
                proc.StartInfo.FileName = runnerExePath;
                proc.Start();
            }
        }

        /// <summary>
        /// Unlike /U and /T, this run waits for the runner to exit; the exit code is not read.
        /// </summary>
        internal static void UpdateNetworkService()
        {
            string runnerExePath = GetDeviceRunnerPath();
            using (Process proc = new Process())
            {
                proc.StartInfo.Arguments = "/N";
                proc.StartInfo.FileName = runnerExePath;
                proc.Start();
                proc.WaitForExit();
            }
        }

        /// <summary>
        /// Passes the device name, the settings path and the parent window handle as hex (handle
        /// 0x1A2B becomes "/WH:1A2B"). It returns (exit code is 0, exit code is not -5); for
        /// example, -5 gives (false, false) and 1 gives (false, true).
        /// </summary>
        public async Task<Tuple<bool, bool>> ShowDeviceUI(System.Windows.Forms.IWin32Window parentWnd, string driverName, string ssfPath)
        {
            _ = Environment.TickCount;
            bool wasDeviceOnline = true;
            string runnerExePath = GetDeviceRunnerPath();
            using (Process proc = new Process())
            {
                proc.StartInfo.Arguments = "/S /DS:\"" + driverName + "\" /F:\"" + ssfPath + 
                    "\" /WH:" + parentWnd.Handle.ToInt32().ToString("X", CultureInfo.InvariantCulture) + "\"";
                proc.StartInfo.FileName = runnerExePath;
                proc.Start();
                UnsafeNativeMethods.AllowSetForegroundWindow(proc.Id);
                // The blocking wait runs on a thread-pool thread, so the calling UI thread stays
                // free while the runner's window is open.
                await Task.Run(() =>
                {
                    proc.WaitForExit();
                });

                int exitCode = proc.ExitCode;
                
                if (exitCode == P_ERR_DEVICE_NOT_ONLINE)
                {
                    wasDeviceOnline = false;
                }
                return Tuple.Create(exitCode == 0, wasDeviceOnline);
            }
        }

        /// <summary>
        /// Same launch and wait as ShowDeviceUI with the /I switch and a raw handle; the exit code
        /// and timings are collected but nothing is returned.
        /// </summary>
        internal async Task GetCustomData(IntPtr parentWnd, string driverName, string ssfPath)
        {
            int start = Environment.TickCount;
            int exitCode;
            string runnerExePath = GetDeviceRunnerPath();
            using (Process proc = new Process())
            {
                proc.StartInfo.Arguments = "/I /DS:\"" + driverName + "\" /F:\"" + ssfPath +
                    "\" /WH:" + parentWnd.ToInt32().ToString("X", CultureInfo.InvariantCulture) + "\"";
                proc.StartInfo.FileName = runnerExePath;
                proc.Start();
                UnsafeNativeMethods.AllowSetForegroundWindow(proc.Id);
                await Task.Run(() =>
                {
                    proc.WaitForExit();
                });
                exitCode = proc.ExitCode;
            }
            int end = Environment.TickCount;
        }
    }
} 
