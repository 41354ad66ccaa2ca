// Stands in for ES2ProjectRunner.exe, the scanner vendor's helper that FennoMex.Scanner
// (ES2ScannerController), the core's ScanSetting and DeviceRunner start to talk to the scanner.
// It answers each command with the result file and exit code the callers read, for the device
// StandInScanner.ini describes (see Device.cs). "/install" stands in for the vendor's installer:
// it records this program's base folder (the parent of "core") in the registry key the callers
// read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using StandInScanner;

// The callers compare file versions when a copy of the runner sits beside them.
[assembly: System.Reflection.AssemblyFileVersion("1.0.0.0")]

namespace ES2ProjectRunner
{
    internal static class Program
    {
        // exit codes: ES2ScannerController.Result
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

            string command = args[0].ToLowerInvariant();
            if (command == "/install")
            {
                return Install();
            }

            var device = new Device();
            if (command == "/d")
            {
                WriteIni(Opt("/out"), "Devices",
                    "DriverMajor", device.Get("Devices", "DriverMajor"),
                    "DriverMinor", device.Get("Devices", "DriverMinor"),
                    "DeviceCount", "1",
                    "1.dispName", device["dispName"],
                    "1.scannerID", device["scannerID"],
                    "1.productID", device["productID"],
                    "1.deviceID", device["deviceID"]);
                return Success;
            }

            // Every other command is for one device, named by /ds or by /modelId.
            bool online = opts.ContainsKey("/modelId") ? device.HasModelId(Opt("/modelId")) : device.IsNamed(Opt("/ds"));
            if (!online && command != "/s" && command != "/su")
            {
                return DeviceNotOnline;
            }
            switch (command)
            {
                case "/getconnectinfo":
                    WriteIni(Opt("/out"), "Info", "ConnectType", device["ConnectType"], "AddressType", device["AddressType"], "Address", device["Address"]);
                    return Success;
                case "/getvals":
                    File.WriteAllText(Opt("/out"), GetVals(device, SplitList(Opt("/keys")).Concat(SplitList(Opt("/capskeys"))).ToList()));
                    return Success;
                case "/getval":
                    File.WriteAllText(Opt("/out"), GetVal(device, Opt("/key")));
                    return Success;
                case "/getcdsdata":
                case "/u":
                    // The settings the device keeps go into the settings file (/out), as when the
                    // user closes the driver's settings screen with OK.
                    File.WriteAllText(Opt("/out"), device.ProfileJson(), Encoding.Unicode);
                    return Success;
                case "/utility":
                    return Success;
                case "/s":
                case "/su":
                    return Scan(online ? device : null, Opt("/out"), Opt("/duplex") == "1", Opt("/serverPipe"));
                default:
                    return Failure;
            }
        }

        private static int Install()
        {
            string baseDir = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey key = hklm.CreateSubKey("Software\\MIVOLIX\\Mivolix Scan 2\\"))
            {
                key.SetValue("BaseModulePath", baseDir);
            }
            return Success;
        }

        private static IEnumerable<string> SplitList(string list)
        {
            return list.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(k => k.Trim());
        }

        /// <summary>
        /// {"kDrvFunctionalUnitType":{"array":[0,1]},"0":[{"kDrvResolution":{"int":300},…}],…};
        /// with keys asked for, each unit lists only those it has.
        /// </summary>
        private static string GetVals(Device device, List<string> keys)
        {
            var units = device.Units.ToList();
            var sb = new StringBuilder("{\"kDrvFunctionalUnitType\":{\"array\":[" + string.Join(",", units) + "]}");
            foreach (string unit in units)
            {
                var values = device.Section("Unit." + unit).Where(v => keys.Count == 0 || keys.Contains(v.Key));
                sb.Append(",\"").Append(unit).Append("\":[{");
                sb.Append(string.Join(",", values.Select(v => Device.JsonString(v.Key) + ":" + Device.JsonValue(v.Value))));
                sb.Append("}]");
            }
            return sb.Append('}').ToString();
        }

        /// <summary>One value of the first unit; kDrvSerializedAllValues is the whole kept profile as text.</summary>
        private static string GetVal(Device device, string key)
        {
            string value = key == "kDrvSerializedAllValues"
                ? Device.JsonValue("string:" + device.ProfileJson())
                : Device.JsonValue(device.Section("Unit." + device.Units.First()).TryGetValue(key, out var v) ? v : "string:");
            return "{" + Device.JsonString(key) + ":" + value + "}";
        }

        /// <summary>
        /// Hands back the device's pages beside the result file: [file] count, 1..n = path;
        /// [prop] n.ActualPageIndex (the sheet), n.IsBackside (duplex: every second page);
        /// [ScanResult] ReturnCode. No pages in the feeder is a failure; no device (null), not online.
        /// </summary>
        private static int Scan(Device device, string resultFile, bool duplex, string pipeHandle)
        {
            // progress: one UTF-16 message of 1024 bytes per page as it is handed back
            var pages = new List<string>();
            using (var pipe = Device.OpenPipe(pipeHandle))
            {
                pages = device?.Scan(Path.GetDirectoryName(Path.GetFullPath(resultFile)), false,
                    page => Device.WriteFrame(pipe, Encoding.Unicode.GetBytes("{\"filename\":" + Device.JsonString(page) + "}"))) ?? pages;
            }
            int code = device == null ? DeviceNotOnline : pages.Count == 0 ? Failure : Success;
            var files = new List<KeyValuePair<string, string>> { Pair("count", pages.Count) };
            var props = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < pages.Count; i++)
            {
                string n = (i + 1).ToString(CultureInfo.InvariantCulture);
                files.Add(Pair(n, pages[i]));
                props.Add(Pair(n + ".ActualPageIndex", duplex ? i / 2 : i));
                props.Add(Pair(n + ".IsBackside", duplex ? i % 2 : 0));
            }
            Device.WriteScanResult(resultFile, files, props, code);
            return code;
        }

        private static KeyValuePair<string, string> Pair(string key, object value) => Device.Pair(key, value);

        private static void WriteIni(string path, string section, params string[] keyValues)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            for (int i = 0; i + 1 < keyValues.Length; i += 2)
            {
                pairs.Add(Pair(keyValues[i], keyValues[i + 1]));
            }
            Device.WriteIni(path, new[] { new KeyValuePair<string, List<KeyValuePair<string, string>>>(section, pairs) });
        }
    }
}
