// Stands in for the scanner the runner programs drive: the one device described by
// StandInScanner.ini beside the program. It answers to its display name or model id, reports its
// connection and driver values, and "scans" by handing back copies of the page images in the
// folder its Pages setting names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;

namespace StandInScanner
{
    internal sealed class Device
    {
        private readonly Dictionary<string, Dictionary<string, string>> ini;
        private readonly string baseDir;

        public Device()
        {
            baseDir = AppDomain.CurrentDomain.BaseDirectory;
            ini = ReadIni(Path.Combine(baseDir, "StandInScanner.ini"));
        }

        public string this[string key] => Get("Device", key);

        public string Get(string section, string key)
        {
            return ini.TryGetValue(section, out var s) && s.TryGetValue(key, out var v) ? v : string.Empty;
        }

        public Dictionary<string, string> Section(string name)
        {
            return ini.TryGetValue(name, out var s) ? s : new Dictionary<string, string>();
        }

        public IEnumerable<string> Units => ini.Keys.Where(k => k.StartsWith("Unit.", StringComparison.Ordinal)).Select(k => k.Substring(5));

        /// <summary>The device answers to its display name; an empty name means "the device".</summary>
        public bool IsNamed(string dispName)
        {
            return string.IsNullOrEmpty(dispName) || string.Equals(dispName, this["dispName"], StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The model id is the scanner id after "ES", as hexadecimal ("ES0160" is model 160).</summary>
        public bool HasModelId(string modelId)
        {
            int.TryParse(modelId, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int asked);
            string id = this["scannerID"];
            return id.Length > 2 && int.TryParse(id.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int own) && own == asked;
        }

        /// <summary>
        /// Copies every page image of the Pages folder, in name order, into outDir under new names,
        /// and returns the copies, announcing each to pageDone as it is made. A preview takes only
        /// the first sheet.
        /// </summary>
        public List<string> Scan(string outDir, bool preview, Action<string> pageDone)
        {
            string pagesDir = Path.Combine(baseDir, this["Pages"]);
            var pages = Directory.Exists(pagesDir) ? Directory.GetFiles(pagesDir).OrderBy(f => f, StringComparer.Ordinal).ToList() : new List<string>();
            if (preview && pages.Count > 1)
            {
                pages.RemoveRange(1, pages.Count - 1);
            }
            var copies = new List<string>();
            string stamp = DateTime.Now.ToString("HHmmssfff", CultureInfo.InvariantCulture);
            foreach (string page in pages)
            {
                string copy = Path.Combine(outDir, "scan" + stamp + "_" + (copies.Count + 1).ToString(CultureInfo.InvariantCulture) + Path.GetExtension(page));
                File.Copy(page, copy, true);
                copies.Add(copy);
                pageDone(copy);
            }
            return copies;
        }

        /// <summary>
        /// Opens the write end of the caller's anonymous pipe from its handle string. Mono closes
        /// inherited descriptors when it starts a process, so on Unix the caller's descriptor is
        /// reached through /proc instead.
        /// </summary>
        public static Stream OpenPipe(string handle)
        {
            if (string.IsNullOrEmpty(handle))
            {
                return Stream.Null;
            }
            try
            {
                return new AnonymousPipeClientStream(PipeDirection.Out, handle);
            }
            catch (Exception) when (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                string stat = File.ReadAllText("/proc/self/stat");
                string parent = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1];
                return new FileStream("/proc/" + parent + "/fd/" + handle, FileMode.Open, FileAccess.Write);
            }
        }

        /// <summary>Writes one message as a 1024-byte frame, zero-padded.</summary>
        public static void WriteFrame(Stream pipe, byte[] text)
        {
            byte[] message = new byte[1024];
            Buffer.BlockCopy(text, 0, message, 0, Math.Min(text.Length, message.Length));
            pipe.Write(message, 0, message.Length);
            pipe.Flush();
        }

        /// <summary>A driver value "type:value" as the runner's JSON: {"int":300}, {"array":[1,2]}.</summary>
        public static string JsonValue(string typed)
        {
            int colon = typed.IndexOf(':');
            string type = colon < 0 ? "string" : typed.Substring(0, colon);
            string value = colon < 0 ? typed : typed.Substring(colon + 1);
            switch (type)
            {
                case "int":
                case "float":
                    return "{\"" + type + "\":" + value + "}";
                case "array":
                    return "{\"array\":[" + value + "]}";
                default:
                    return "{\"string\":" + JsonString(value) + "}";
            }
        }

        public static string JsonString(string s)
        {
            var sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                else sb.Append(c);
            }
            return sb.Append('"').ToString();
        }

        /// <summary>The kept scan profile as a JSON object of its values: {"ESDocResolution":{"int":300},…}.</summary>
        public string ProfileJson()
        {
            return "{" + string.Join(",", Section("Profile").Select(p => JsonString(p.Key) + ":" + JsonValue(p.Value))) + "}";
        }

        public static Dictionary<string, Dictionary<string, string>> ReadIni(string path)
        {
            var result = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            if (!File.Exists(path))
            {
                return result;
            }
            Dictionary<string, string> section = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == ';')
                {
                    continue;
                }
                if (line[0] == '[' && line.EndsWith("]", StringComparison.Ordinal))
                {
                    string name = line.Substring(1, line.Length - 2);
                    if (!result.TryGetValue(name, out section))
                    {
                        section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        result[name] = section;
                    }
                    continue;
                }
                int eq = line.IndexOf('=');
                if (section != null && eq > 0)
                {
                    section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            return result;
        }

        /// <summary>A runner's "/name:value" switches, names without case; a switch with no value maps to "".</summary>
        public static Dictionary<string, string> ParseOptions(IEnumerable<string> args)
        {
            var opts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string arg in args)
            {
                int colon = arg.IndexOf(':');
                opts[colon < 0 ? arg : arg.Substring(0, colon)] = colon < 0 ? string.Empty : arg.Substring(colon + 1).Trim('"');
            }
            return opts;
        }

        public static KeyValuePair<string, string> Pair(string key, object value)
        {
            return new KeyValuePair<string, string>(key, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <summary>The result file the runners' callers read: [file] count and pages, [prop], [ScanResult] ReturnCode.</summary>
        public static void WriteScanResult(string resultFile, List<KeyValuePair<string, string>> files, List<KeyValuePair<string, string>> props, int code)
        {
            WriteIni(resultFile, new[]
            {
                new KeyValuePair<string, List<KeyValuePair<string, string>>>("file", files),
                new KeyValuePair<string, List<KeyValuePair<string, string>>>("prop", props),
                new KeyValuePair<string, List<KeyValuePair<string, string>>>("ScanResult", new List<KeyValuePair<string, string>> { Pair("ReturnCode", code) }),
            });
        }

        /// <summary>Writes sections of "key=value" lines, in the order given.</summary>
        public static void WriteIni(string path, IEnumerable<KeyValuePair<string, List<KeyValuePair<string, string>>>> sections)
        {
            var sb = new StringBuilder();
            foreach (var section in sections)
            {
                sb.Append('[').Append(section.Key).Append("]\r\n");
                foreach (var pair in section.Value)
                {
                    sb.Append(pair.Key).Append('=').Append(pair.Value).Append("\r\n");
                }
            }
            File.WriteAllText(path, sb.ToString(), Encoding.Unicode);
        }
    }
}
