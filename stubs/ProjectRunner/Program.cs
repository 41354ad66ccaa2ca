// Stands in for ProjectRunner.exe, the scan process the core's DeviceRunner starts:
//   /s|/preview "<profile>" "<device name>" "<device info file>" "<result file>" "<window>"
//   ["/preview"] ["/silent"] ["/fastBatch"] ["/serverPipe:<handle>"] ["/silentProgress"] …
// It "scans" the stand-in device (Device.cs) and leaves the result file DeviceRunner reads:
// [file] count, 1..n = page path; [prop] n.ActualPageIndex; [ScanResult] ReturnCode.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using StandInScanner;

namespace ProjectRunner
{
    internal static class Program
    {
        // DeviceRunner's codes
        private const int NoErrorCode = 0;
        private const int DeviceNotOnlineCode = 8202;
        private const int FailureCode = 1;

        private static int Main(string[] args)
        {
            if (args.Length < 5)
            {
                return FailureCode;
            }
            string deviceName = args[2];
            string resultFile = args[4];
            var flags = args.Skip(5).ToList();
            bool preview = args[0].Equals("/preview", StringComparison.OrdinalIgnoreCase);
            string pipeHandle = flags.Where(f => f.StartsWith("/serverPipe:", StringComparison.OrdinalIgnoreCase)).Select(f => f.Substring(12)).FirstOrDefault();

            var device = new Device();
            var pages = new List<string>();
            int code = DeviceNotOnlineCode;
            if (device.IsNamed(deviceName))
            {
                // Each page is announced as it is handed back, in the 1024-byte UTF-8 JSON frames
                // DeviceRunner ends with {"filename":"::EndOfData"}.
                using (var pipe = Device.OpenPipe(pipeHandle))
                {
                    pages = device.Scan(Path.GetDirectoryName(Path.GetFullPath(resultFile)), preview,
                        page => Device.WriteFrame(pipe, Encoding.UTF8.GetBytes("{\"filename\":" + Device.JsonString(page) + "}")));
                }
                code = pages.Count == 0 ? FailureCode : NoErrorCode;
            }

            var files = new List<KeyValuePair<string, string>> { Pair("count", pages.Count) };
            var props = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < pages.Count; i++)
            {
                string n = (i + 1).ToString(CultureInfo.InvariantCulture);
                files.Add(Pair(n, pages[i]));
                props.Add(Pair(n + ".ActualPageIndex", i));
                if (i == pages.Count - 1)
                {
                    props.Add(Pair(n + ".IsActualLastPage", 1));
                }
            }
            Device.WriteScanResult(resultFile, files, props, code);

            return code;
        }

        private static KeyValuePair<string, string> Pair(string key, object value) => Device.Pair(key, value);
    }
}
