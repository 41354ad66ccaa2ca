// Stands in for DeviceRunner.exe, the device helper the program's DeviceManager starts:
//   /E /F:"<list>"            device list: [AllMivolixDS] count, name0…; [name] MajorNum, MinorNum
//   /M /DS:"<name>" /F:"<ini>" the device's section of ScanModule.ini ([ModelInfo] of the device)
//   /P /DS:"<name>" /F:"<ini>" the device's capability section ([Capability] of the device)
//   /S|/I /DS:"<name>" /F:"<file>" /WH:<hwnd>  the driver's settings / custom data screen: the
//                              settings the device keeps go into the file, as after OK
//   /U /T /N /MC n /MU n /DeployCustomProject  panel, tray, network and folder-monitor services,
//                              which the stand-in device has none of: nothing to do
// A device name the stand-in device (Device.cs) does not answer to exits -5 (not online).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using StandInScanner;

namespace DeviceRunner
{
    internal static class Program
    {
        private const int Success = 0;
        private const int Failure = -1;
        private const int DeviceNotOnline = -5;

        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                return Failure;
            }
            var opts = Device.ParseOptions(args.Skip(1));
            string Opt(string name) => opts.TryGetValue(name, out var v) ? v : string.Empty;

            var device = new Device();
            string name = device["dispName"];
            switch (args[0].ToUpperInvariant())
            {
                case "/E":
                    UpdateIni(Opt("/F"), "AllMivolixDS", new Dictionary<string, string> { { "count", "1" }, { "name0", name } });
                    UpdateIni(Opt("/F"), name, new Dictionary<string, string> { { "MajorNum", device.Get("Devices", "DriverMajor") }, { "MinorNum", device.Get("Devices", "DriverMinor") } });
                    return Success;
                case "/M":
                    return device.IsNamed(Opt("/DS")) ? UpdateIni(Opt("/F"), name, device.Section("ModelInfo")) : DeviceNotOnline;
                case "/P":
                    return device.IsNamed(Opt("/DS")) ? UpdateIni(Opt("/F"), name, device.Section("Capability")) : DeviceNotOnline;
                case "/S":
                case "/I":
                    if (!device.IsNamed(Opt("/DS")))
                    {
                        return DeviceNotOnline;
                    }
                    File.WriteAllText(Opt("/F"), device.ProfileJson(), Encoding.Unicode);
                    return Success;
                case "/U":
                case "/T":
                case "/N":
                case "/MC":
                case "/MU":
                case "/DEPLOYCUSTOMPROJECT":
                    return Success;
                default:
                    return Failure;
            }
        }

        /// <summary>Replaces one section of an INI file and keeps the others.</summary>
        private static int UpdateIni(string path, string section, Dictionary<string, string> values)
        {
            var ini = Device.ReadIni(path);
            ini[section] = values;
            Device.WriteIni(path, ini.Select(s => new KeyValuePair<string, List<KeyValuePair<string, string>>>(s.Key, s.Value.ToList())));
            return Success;
        }
    }
}
