// Stands in for Windows' reg.exe: only EXPORT of a HKEY_CURRENT_USER key tree to a .reg file and
// IMPORT of such a file, on the registry Mono keeps. The file is the plain .reg text format:
// "Windows Registry Editor Version 5.00", [key] lines, "name"="string" and "name"=dword:xxxxxxxx values.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace RegExe
{
    internal static class Program
    {
        private const string Header = "Windows Registry Editor Version 5.00";
        private const string Root = "HKEY_CURRENT_USER";

        private static int Main(string[] args)
        {
            if (args.Length == 3 && string.Equals(args[0], "EXPORT", StringComparison.OrdinalIgnoreCase))
            {
                return Export(args[1], args[2]);
            }
            if (args.Length == 2 && string.Equals(args[0], "IMPORT", StringComparison.OrdinalIgnoreCase))
            {
                return Import(args[1]);
            }
            Console.Error.WriteLine("ERROR: Invalid syntax. Only REG EXPORT HKEY_CURRENT_USER\\<key> <file> and REG IMPORT <file>.");
            return 1;
        }

        private static string SubKeyPath(string keyName)
        {
            if (!keyName.StartsWith(Root + "\\", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return keyName.Substring(Root.Length + 1);
        }

        private static int Export(string keyName, string file)
        {
            string path = SubKeyPath(keyName);
            using (RegistryKey key = path == null ? null : Registry.CurrentUser.OpenSubKey(path))
            {
                if (key == null)
                {
                    Console.Error.WriteLine("ERROR: The system was unable to find the specified registry key or value.");
                    return 1;
                }
                StringBuilder text = new StringBuilder(Header + "\r\n");
                WriteKey(text, key, Root + "\\" + path);
                File.WriteAllText(file, text.ToString(), Encoding.Unicode);
            }
            Console.WriteLine("The operation completed successfully.");
            return 0;
        }

        private static void WriteKey(StringBuilder text, RegistryKey key, string name)
        {
            text.Append("\r\n[").Append(name).Append("]\r\n");
            foreach (string valueName in key.GetValueNames())
            {
                string quoted = valueName.Length == 0 ? "@" : "\"" + Escape(valueName) + "\"";
                object value = key.GetValue(valueName);
                if (key.GetValueKind(valueName) == RegistryValueKind.DWord)
                {
                    text.Append(quoted).Append("=dword:").Append(((int)value).ToString("x8", CultureInfo.InvariantCulture)).Append("\r\n");
                }
                else
                {
                    text.Append(quoted).Append("=\"").Append(Escape(Convert.ToString(value, CultureInfo.InvariantCulture))).Append("\"\r\n");
                }
            }
            foreach (string subName in key.GetSubKeyNames())
            {
                using (RegistryKey sub = key.OpenSubKey(subName))
                {
                    WriteKey(text, sub, name + "\\" + subName);
                }
            }
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        private static string Unescape(string s)
        {
            return s.Replace("\\\"", "\"").Replace("\\\\", "\\");
        }

        private static int Import(string file)
        {
            if (!File.Exists(file))
            {
                Console.Error.WriteLine("ERROR: Error opening the file.");
                return 1;
            }
            string[] lines = File.ReadAllLines(file);
            if (lines.Length == 0 || lines[0].Trim() != Header)
            {
                Console.Error.WriteLine("ERROR: The specified file is not a registry file.");
                return 1;
            }
            RegistryKey key = null;
            try
            {
                foreach (string raw in lines)
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                    {
                        if (key != null)
                        {
                            key.Close();
                        }
                        string path = SubKeyPath(line.Substring(1, line.Length - 2));
                        key = path == null ? null : Registry.CurrentUser.CreateSubKey(path);
                        continue;
                    }
                    int eq = line.IndexOf("=", line.StartsWith("\"", StringComparison.Ordinal) ? line.IndexOf('"', 1) + 1 : 0, StringComparison.Ordinal);
                    if (key == null || eq < 0)
                    {
                        continue;
                    }
                    string name = line.Substring(0, eq);
                    name = name == "@" ? string.Empty : Unescape(name.Trim('"'));
                    string data = line.Substring(eq + 1);
                    if (data.StartsWith("dword:", StringComparison.OrdinalIgnoreCase))
                    {
                        key.SetValue(name, unchecked((int)uint.Parse(data.Substring(6), NumberStyles.HexNumber, CultureInfo.InvariantCulture)), RegistryValueKind.DWord);
                    }
                    else if (data.StartsWith("\"", StringComparison.Ordinal))
                    {
                        key.SetValue(name, Unescape(data.Substring(1, data.Length - 2)), RegistryValueKind.String);
                    }
                }
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
            Console.WriteLine("The operation completed successfully.");
            return 0;
        }
    }
}
