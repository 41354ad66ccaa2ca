namespace JobProtectionTool
{
    using System;
    using System.IO;
    using Microsoft.Win32;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Default PBKDF2 iterations.
        /// </summary>
        private const int Iterations = 200000;

        /// <summary>
        /// Default derived key length in bytes (256-bit).
        /// </summary>
        private const int KeySize = 32;

        /// <summary>
        /// Registry key path for the protection settings.
        /// </summary>
        private static string SubKey = @"Software\MIVOLIX\Document Capture\IntegrityState\PIBKUP";

        /// <summary>
        /// Gets ProgramData protection file path.
        /// </summary>
        private static string DataPath
        {
            get
            {
                // Machine-wide folder shared by all users, whereas the registry copy is per user.
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Mivolix\\Document Capture\\protect.ini");
            }
        }

        /// <summary>
        /// Program entrance; /delete and /update modes.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Any exception ends the run with exit code 1; every other path returns 0, so a
            // caller can tell success from failure by it.
            try
            {
                if (args.Length == 0)
                {
                    return 0;
                }

                // Only args[0] selects the mode; the value switches are searched across all
                // arguments.
                if (string.Compare(args[0], "/delete", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    string path = DataPath;
                    if (File.Exists(path))
                    {
                        // The file is removed before the registry key; if deletion throws, the
                        // registry key stays because the catch skips the rest.
                        File.Delete(path);
                    }

                    DeleteRegistry();

                    return 0;
                }

                if (string.Compare(args[0], "/update", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(DataPath));

                    string salt = GetSalt(args);
                    string hash = GetHash(args);
                    string ver = GetVersion(args);

                    // Without /ver: only Salt and Hash are written and the registry is not
                    // touched. The file is rebuilt from a new document, so earlier Ver, Iter and
                    // DkLen entries are removed.
                    if (string.IsNullOrEmpty(ver))
                    {
                        DocumentCapture.IniDocument iniDocument = new DocumentCapture.IniDocument();
                        iniDocument.SetValueAsString("JobProtection", "Salt", salt);
                        iniDocument.SetValueAsString("JobProtection", "Hash", hash);
                        iniDocument.Save(DataPath);
                        return 0;
                    }

                    // Iter and DkLen fall back to 200000 and 32 when absent or not a whole number.
                    string iter = GetIter(args).ToString();
                    string dkLen = GetDkLen(args).ToString();

                    DocumentCapture.IniDocument iniV2 = new DocumentCapture.IniDocument();
                    iniV2.SetValueAsString("JobProtection", "Ver", ver);
                    iniV2.SetValueAsString("JobProtection", "Salt", salt);
                    iniV2.SetValueAsString("JobProtection", "Hash", hash);
                    iniV2.SetValueAsString("JobProtection", "Iter", iter);
                    iniV2.SetValueAsString("JobProtection", "DkLen", dkLen);
                    iniV2.Save(DataPath);

                    // The registry is written after the file; if it throws, the file already holds
                    // the new values.
                    RegistRegistry(args);
                }
            }
            catch
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Gets hash from /hash: argument.
        /// </summary>
        private static string GetHash(string[] args)
        {
            foreach (string arg in args)
            {
                // The first matching argument wins. An absent switch gives an empty string, which
                // is still written.
                if (arg.StartsWith("/hash:", StringComparison.OrdinalIgnoreCase))
                {
                    return arg.Substring("/hash:".Length);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets salt from /salt: argument.
        /// </summary>
        private static string GetSalt(string[] args)
        {
            foreach (string arg in args)
            {
                if (arg.StartsWith("/salt:", StringComparison.OrdinalIgnoreCase))
                {
                    return arg.Substring("/salt:".Length);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets format version from /ver: argument.
        /// </summary>
        private static string GetVersion(string[] args)
        {
            foreach (string arg in args)
            {
                if (arg.StartsWith("/ver:", StringComparison.OrdinalIgnoreCase))
                {
                    return arg.Substring("/ver:".Length);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets iteration count from /iter: argument or default.
        /// </summary>
        private static int GetIter(string[] args)
        {
            foreach (string arg in args)
            {
                // "/iter:abc" is skipped and the search goes on. No range check applies, so
                // "/iter:0" returns 0.
                if (arg.StartsWith("/iter:", StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(arg.Substring("/iter:".Length), out int value))
                {
                    return value;
                }
            }

            return Iterations;
        }

        /// <summary>
        /// Gets derived key length from /dkLen: argument or default.
        /// </summary>
        private static int GetDkLen(string[] args)
        {
            foreach (string arg in args)
            {
                // The prefix is matched case-insensitively, so "/DKLEN:64" also counts.
                if (arg.StartsWith("/dkLen:", StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(arg.Substring("/dkLen:".Length), out int value))
                {
                    return value;
                }
            }

            return KeySize;
        }

        /// <summary>
        /// Writes Ver, Salt, Hash, Iter, DkLen to HKCU SubKey.
        /// </summary>
        private static void RegistRegistry(string[] args)
        {
            // CreateSubKey opens the key if it exists; the five values are overwritten and any
            // others are left.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SubKey))
            {
                // Strings are stored as REG_SZ; Iter and DkLen as DWORD.
                key.SetValue("Ver", GetVersion(args));
                key.SetValue("Salt", GetSalt(args));
                key.SetValue("Hash", GetHash(args));
                key.SetValue("Iter", GetIter(args), RegistryValueKind.DWord);
                key.SetValue("DkLen", GetDkLen(args), RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Deletes SubKey tree from HKCU.
        /// </summary>
        private static void DeleteRegistry()
        {
            // false makes an absent key no error, so /delete also succeeds when nothing is stored.
            Registry.CurrentUser.DeleteSubKeyTree(SubKey, false);
        }
    }
}
