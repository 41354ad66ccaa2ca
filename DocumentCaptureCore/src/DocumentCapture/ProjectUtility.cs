/*
 * Static helpers shared across the capture application. They cover temp file and folder naming,
 * turning paths into placeholder tokens and back, picking a localized string file, building
 * registry key names for per-model save settings, limiting text by byte length, and right-to-left
 * message box options for WPF and WinForms. State lives in static fields: the temp folder path, a
 * temp counter and the stored WPF message box options. GetTempFolder fills its path on first use,
 * and GetMessageBoxOptions returns None until SetMessageBoxOptions has set flags.
 * PathToEnvironmentVariable and EnvironmentVariableToPath form a pair: the first normalizes a path
 * and swaps known folder prefixes for tokens, and the second expands those tokens back. Nothing
 * here locks the static fields.
 */
using Mivolix.DocumentCaptureCore.ImagingCore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    public static class ProjectUtility
    {
        /// <summary>
        /// Counter used by GetTempFileName. It only advances past names that already exist and is
        /// never reset, so repeated calls that never create the file keep returning the same name.
        /// </summary>
        static int tempCounter;
        static Dictionary<int, int> officeInfoCache = new Dictionary<int, int>();
        /// <summary>
        /// Temp folder path, filled on the first GetTempFolder call and reused after that.
        /// </summary>
        static string tempPath;
        // Held as its number, so that this class loads where the WPF assembly is missing (Mono).
        static int messageBoxOptions = (int)MessageBoxOptions.None;

        /// <summary>
        /// Tolerance used by IsAlmostGreater, so a size a fraction short of the paper still counts
        /// as covering it.
        /// </summary>
        private const float Epsilon = 0.1f;

        /// <summary>
        /// Placeholder tokens that PathToEnvironmentVariable writes in place of a folder prefix and
        /// EnvironmentVariableToPath expands again. Both match them ignoring case, and only at the
        /// start of a path.
        /// </summary>
        private const string PicturesFolderKey = "%PICTURES%";
        private const string DocumentsFolderKey = "%DOCUMENTS%";
        private const string DesktopFolderKey = "%DESKTOP%";
        private const string AppDataFolderKey = "%APPDATA%";
        // https://docs.microsoft.com/en-us/dotnet/api/system.environment.specialfolder?redirectedfrom=MSDN&view=net-5.0
        private const string PesonalFolderKey = "%PERSONAL%";   
        private const string TempFolderKey = "%TEMP%";


        /// <summary>
        /// Loads the assembly by file name from the executable's directory and creates the named
        /// type through its parameterless constructor. Assembly.CreateInstance returns null when
        /// the type is not found, while a load failure throws to the caller.
        /// </summary>
        public static object CreateInstance(string assemblyName, string className)
        {
            return Assembly.LoadFile(Path.Combine(SpecialPath.ExecutingAssemblyDirectory, assemblyName)).CreateInstance(className);
        }

        /// <summary>
        /// Swallows any exception, so callers can run this on any platform without a guard.
        /// </summary>
        public static void SetSecurityProtocol()
        {
            try
            {
                SetSecurityProtocolImpl();
            }
            catch { }
        }
        private static void SetSecurityProtocolImpl()
        {
            try
            {
                // ORing keeps every protocol already enabled and adds TLS 1.1 and 1.2, rather than
                // replacing the current setting.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.ServicePointManager.SecurityProtocol | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            }
            catch { }
        }
        /// <summary>
        /// Sets a process-wide callback that accepts a server certificate only when the policy
        /// reports no errors. ServicePointManager is global, so this affects every later HTTPS
        /// request in the process.
        /// </summary>
        private static void IngoreServerCertificateValidation()
        {

            try
            {

                System.Net.ServicePointManager.ServerCertificateValidationCallback =

                        new System.Net.Security.RemoteCertificateValidationCallback(

                        (certsender, certificate, chain, sslPolicyErrors) => { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; });

            }
            catch { }
        }
        /// <summary>
        /// Deletion can finish after Directory.Delete returns, so this polls up to 100 times with 1
        /// ms sleeps while the folder still exists. It returns after that even if the folder
        /// remains. A missing folder makes Directory.Delete throw before the loop starts.
        /// </summary>
        public static void DeleteDirectory(string dir)
        {
            int count = 0;
            Directory.Delete(dir, true);
            while (Directory.Exists(dir) && count < 100)
            {
                Thread.Sleep(1);
                count++;
            }
        }

        /// <summary>
        /// The length test runs before trimming, so strings of three characters or fewer give 0
        /// without parsing. Longer strings are trimmed and parsed as base 16, where Convert also
        /// accepts a "0x" prefix: "0x1A2" gives 418, "0x1" gives 0, and " 1F " gives 31. Non-hex
        /// text throws FormatException.
        /// </summary>
        public static int ReadHex(string value)
        {
            if (value.Length > 3)
            {
                value = value.Trim();
                return Convert.ToInt32(value, 16);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the SaveFormat values in enum order. DOCX, PPTX and XLSX are dropped only when
        /// the OCR engine configuration reports no Office support.
        /// </summary>
        public static SaveFormat[] GetAvailableSaveFormats(int modelId)
        {
            bool isOfficeAvailable = DocumentCaptureCore.OcrEngineConfiguration.Instance.IsOfficeSupported;

            List<SaveFormat> ret = new List<SaveFormat>();

            foreach (SaveFormat item in Enum.GetValues(typeof(SaveFormat)))
            {
                if (isOfficeAvailable)
                    ret.Add(item);
                else
                {
                    switch (item)
                    {
                        case SaveFormat.DOCX:
                        case SaveFormat.PPTX:
                        case SaveFormat.XLSX:
                            break;
                        default:
                            ret.Add(item);
                            break;
                    }
                }
            }

            return ret.ToArray();
        }
        /// <summary>
        /// Catches every exception, so a locked or missing file gives the caller no signal.
        /// </summary>
        public static void DeleteFile(string file)
        {
            try
            {
                File.Delete(file);
            }
            catch
            {
                // It is ok.
            }
        }
        private static bool IsOfficeSupported(int modelId)
        {
            try
            {
                return true;
            }
            catch
            {
                // It is ok.
            }
            return false;
        }

        /// <summary>
        /// Pads to at least four uppercase hex digits: 255 gives "0x00FF", and 0x12345 gives
        /// "0x12345" without truncation.
        /// </summary>
        public static string CreateHexString(int value)
        {
            string ret = string.Empty;
            ret = value.ToString("X4", System.Globalization.CultureInfo.InvariantCulture);
            return "0x" + ret;
        }
        /// <summary>
        /// The path is built once, but existence is checked on every call, so a folder deleted
        /// after the first call is created again.
        /// </summary>
        public static string GetTempFolder()
        {
            if (tempPath == null)
            {
                tempPath = Path.Combine(Path.GetTempPath(), "RaltaRex");
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }
            }
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
            return tempPath;
        }

        /// <summary>
        /// Returns a name that does not exist yet but does not create the file, so two calls before
        /// either file is written return the same name. If temp0.tmp and temp1.tmp exist, the
        /// result is temp2.tmp and the counter stays at 2.
        /// </summary>
        public static string GetTempFileName()
        {
            tempPath = GetTempFolder();
            string fileName = Path.Combine(tempPath, "temp" + tempCounter.ToString(CultureInfo.InvariantCulture) + ".tmp");
            while (File.Exists(fileName))
            {
                tempCounter++;
                fileName = Path.Combine(tempPath, "temp" + tempCounter.ToString(CultureInfo.InvariantCulture) + ".tmp");
            }
            return fileName;
        }

        /// <summary>
        /// The name is a fresh GUID with no folder and no extension, so File.Exists checks it
        /// against the current directory. On a clash the suffix "_2", "_3" and so on is appended to
        /// the GUID text.
        /// </summary>
        public static string GetTempJpegFileName()
        {
            Guid guid = Guid.NewGuid();
            string fileName = guid.ToString();
            int counter = 1;
            while (File.Exists(fileName))
            {
                counter++;
                fileName = guid.ToString() + "_" + counter.ToString(CultureInfo.InvariantCulture);
            }

            return fileName;
        }

        /// <summary>
        /// Counts bytes in Encoding.Default, so the result depends on the platform's default
        /// encoding. Null or empty text fits any limit of zero or more.
        /// </summary>
        public static bool IsValidLengthStringInBytes(string text, int maxLengthInBytes)
        {
            if (string.IsNullOrEmpty(text) == true)
            {
                return maxLengthInBytes >= 0;
            }

            int textLenInBytes = Encoding.Default.GetByteCount(text);

            return textLenInBytes <= maxLengthInBytes;
        }

        /// <summary>
        /// Appends characters while the running byte total stays within the limit and stops at the
        /// first one that would overflow, so no character is cut in half. With a limit of 3 and two
        /// characters of 2 bytes each, only the first is kept. Each UTF-16 char is encoded on its
        /// own, and null text throws.
        /// </summary>
        public static string SubStringWithByteLength(string text, int maxLenInBytes)
        {
            int totalBytes = 0;

            StringBuilder ret = new StringBuilder();

            foreach (char ch in text)
            {
                byte[] bytes = Encoding.Default.GetBytes(new char[] { ch });
                if ((bytes.Length + totalBytes) > maxLenInBytes)
                    break;
                ret.Append(ch);
                totalBytes += bytes.Length;
            }

            return ret.ToString();
        }

        /// <summary>
        /// Reads the file chosen by GetStringFileName and looks the key up in section "String",
        /// then in section "-". It returns an empty string when the file is missing or both lookups
        /// come back empty.
        /// </summary>
        public static string LoadString(string baseDir, string name, string keyName)
        {
            string fileName = GetStringFileName(baseDir, name);
            if (File.Exists(fileName))
            {
                IniDocument iniDocument = new IniDocument();
                iniDocument.Load(fileName);

                string ret = iniDocument.GetValueAsString("String", keyName, string.Empty);
                if (string.IsNullOrEmpty(ret))
                {
                    ret = iniDocument.GetValueAsString("-", keyName, string.Empty);
                }

                return ret;
            }
            return string.Empty;
        }

        /// <summary>
        /// Replaces sz1 only when sz2 is at least as large in both dimensions. If sz2 is wider but
        /// shorter, sz1 is kept.
        /// </summary>
        public static void ReplaceIfLarge(ref DcSizeF sz1, DcSizeF sz2)
        {
            if (sz1.Width <= sz2.Width && sz1.Height <= sz2.Height)
            {
                sz1 = sz2;
            }
        }

        /// <summary>
        /// True when the area reaches the paper size within Epsilon in both dimensions: a width of
        /// 209.95 against 210 passes, and 209.8 fails.
        /// </summary>
        public static bool IsAlmostGreater(DcSizeF szArea, DcRectangleF paperArea)
        {
            return szArea.Width + Epsilon >= paperArea.Width
                && szArea.Height + Epsilon >= paperArea.Height;
        }


        /// <summary>
        /// The model ID is written as four uppercase hex digits, the same form MakeSaveRegistryName
        /// uses for its model part.
        /// </summary>
        public static string GetDocumentCaptureSaveFormatRegsitryKey(DeviceInfo di)
        {
            return "Software\\Mivolix\\Document Capture\\Model" + di.ModelId.ToString("X4", System.Globalization.CultureInfo.InvariantCulture);
        }

        #region private methods

        /// <summary>
        /// Replaces short path components with their long names. When the path is not an existing
        /// file, it recurses on the parent and appends the file name again. Directories also fail
        /// File.Exists, so the recursion reaches the root, where GetDirectoryName gives null, and
        /// rebuilds the path unchanged. Only an existing file path goes through the expanding
        /// branch below. Null or empty input, and an ArgumentException from a malformed path,
        /// return the input unchanged.
        /// </summary>
        public static string GetLongPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            if (!File.Exists(path))
            {
                try
                {
                    string dir = Path.GetDirectoryName(path);
                    if (string.IsNullOrEmpty(dir))
                    {
                        return path;
                    }
                    return Path.Combine(GetLongPath(dir), Path.GetFileName(path));
                }
                catch (ArgumentException)
                {
                    return path;
                }
            }
            else
            {
                string root = Path.GetPathRoot(path);
                // Strips the root, for example "C:\", and walks the rest one component at a time.
                // Each component is used as a search pattern in the folder found so far, and the
                // match's FullName supplies the long spelling.
                string[] parts = path.Substring(root.Length).Split(Path.DirectorySeparatorChar);
                string current = root;

                foreach (string part in parts)
                {
                    DirectoryInfo current2 = new DirectoryInfo(current);
                    FileSystemInfo[] fsis = current2.GetFileSystemInfos(part);
                    if (fsis.Length == 1)
                    { // it can return 2 entries, one with "~" and one without
                        current = fsis[0].FullName;
                    }
                    else
                    {
                        // No match, or more than one, means the name cannot be resolved, so the
                        // original path is returned untouched.
                        return path;
                    }
                }

                return current;
            }
        }

        /// <summary>
        /// Stream 0 gives the base project key, and any other stream adds a two-digit suffix. Model
        /// 0x1A, project 7, stream 3 gives "...\Model001A\CustomProject0007.03".
        /// </summary>
        public static string MakeSaveRegistryName(int modelId, int projectId, int streamNumber)
        {

            if (streamNumber == 0)
            {
                return @"Software\Mivolix\Document Capture\"
                    + "Model" + modelId.ToString("X4", System.Globalization.CultureInfo.InvariantCulture)
                    + "\\CustomProject" + projectId.ToString("D4", System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                return @"Software\Mivolix\Document Capture\"
                    + "Model" + modelId.ToString("X4", System.Globalization.CultureInfo.InvariantCulture)
                    + "\\CustomProject" + projectId.ToString("D4", System.Globalization.CultureInfo.InvariantCulture)
                    + "." + streamNumber.ToString("D2", System.Globalization.CultureInfo.InvariantCulture);
            }
        }


        /// <summary>
        /// Joins baseDir and name with a backslash, then uses the platform separator for the file
        /// part.
        /// </summary>
        private static string GetStringFileName(string baseDir, string name)
        {
            string baseName = baseDir + "\\" + name;

            CultureInfo uiCulture = CultureInfo.CurrentUICulture;

            // First, try to load the string by using the full name with "_" instead of "-" in the Language Name (ex. pt_BR).
            // Next, try to load the string by using the two letter language name (ex. "en", "ja").
            // Last, try load the string from default string file.

            
            string fileName = baseName + Path.DirectorySeparatorChar + "String_" + uiCulture.IetfLanguageTag.Replace('-', '_') + ".def";
            if (!File.Exists(fileName))
            {
                fileName = baseName + Path.DirectorySeparatorChar + "String_" + uiCulture.TwoLetterISOLanguageName + ".def";
                if (!File.Exists(fileName))
                {
                    // The final fallback is returned even if it does not exist; LoadString checks
                    // for the file before reading it.
                    fileName = baseName + Path.DirectorySeparatorChar + "String.def";
                }
            }

            return fileName;
        }

        /// <summary>
        /// Returns the path unchanged when it is null or empty, or when GetFolderPath returns empty
        /// because the special folder is not available on this system.
        /// </summary>
        private static string ReplacePathWithEnvironmentVariable(string path, Environment.SpecialFolder specialFolder, string environmentaValiable)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            string folderPath = Environment.GetFolderPath(specialFolder);
            if (string.IsNullOrEmpty(folderPath))
            {
                return path;
            }
            if (path.StartsWith(folderPath, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace(folderPath, environmentaValiable);
            }

            return path;
        }

        /// <summary>
        /// The replacements run in sequence on the already-changed string. Once a prefix has become
        /// a token, later folders can no longer match it, so the order of these calls decides which
        /// token a path gets.
        /// </summary>
        public static string PathToEnvironmentVariable(string path)
        {
            path = GetLongPath(path);
            // Since Vista is longer in the common environment variables , use the substitute
            path = ReplacePathWithEnvironmentVariable(path, Environment.SpecialFolder.MyPictures, PicturesFolderKey);
            path = ReplacePathWithEnvironmentVariable(path, Environment.SpecialFolder.Personal, DocumentsFolderKey);
            path = ReplacePathWithEnvironmentVariable(path, Environment.SpecialFolder.DesktopDirectory, DesktopFolderKey);
            path = ReplacePathWithEnvironmentVariable(path, Environment.SpecialFolder.ApplicationData, AppDataFolderKey);
            path = ReplacePathWithEnvironmentVariable(path, Environment.SpecialFolder.Personal, PesonalFolderKey);


            // GetTempPath ends with a separator, so GetDirectoryName yields the temp folder
            // itself, for example "C:\Temp\" becomes "C:\Temp". That keeps the separator after the
            // token.
            var tempFolder = Path.GetDirectoryName(Path.GetTempPath());
            if(!string.IsNullOrEmpty(tempFolder) && !string.IsNullOrEmpty(path) && path.StartsWith(tempFolder, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace(tempFolder, TempFolderKey);
            }
            return path;
        }

        /// <summary>
        /// Each token is expanded only when the path starts with it, and a null path throws at the
        /// first StartsWith.
        /// </summary>
        public static string EnvironmentVariableToPath(string path)
        {
            // Since Vista is longer than the usual environment variables, it uses the substitute because of the difference depending on OS.
            path = ExpandEnvironmentalVariable(path, PicturesFolderKey, Environment.SpecialFolder.MyPictures);
            path = ExpandEnvironmentalVariable(path, DocumentsFolderKey, Environment.SpecialFolder.Personal);
            path = ExpandEnvironmentalVariable(path, DesktopFolderKey, Environment.SpecialFolder.DesktopDirectory);
            path = ExpandEnvironmentalVariable(path, AppDataFolderKey, Environment.SpecialFolder.ApplicationData);
            path = ExpandEnvironmentalVariable(path, PesonalFolderKey, Environment.SpecialFolder.Personal);

            if(path.StartsWith(TempFolderKey, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace(TempFolderKey, Path.GetDirectoryName(Path.GetTempPath())); // Convert backwards always 
            }

            return path;
        }

        private static string ExpandEnvironmentalVariable(string path, string envValue, Environment.SpecialFolder specialFolder)
        {
            if (path.StartsWith(envValue, StringComparison.OrdinalIgnoreCase))
            {
                // Convert backwards always  
                path = path.Replace(envValue, Environment.GetFolderPath(specialFolder));
            }

            return path;
        }


        #endregion
        #region PNG Option

        /// <summary>
        /// Under the LinkDemand, the immediate caller must hold unmanaged-code permission where
        /// code access security is enforced.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        
        public static void SaveAsPng(IBitmapImage img, string fileName)
        {
            // After an OutOfMemoryException the save is retried once, following a full collection.
            // A second failure propagates to the caller.
            try
            {
                DcBitmapEncoder.Save(img, fileName, ImageFileType.PNG, new Dictionary<string, string>());
            }
            catch (OutOfMemoryException)
            {
                ForceGC();
                DcBitmapEncoder.Save(img, fileName, ImageFileType.PNG, new Dictionary<string, string>());
            }
        }

        #endregion
        #region Folder

        /// <summary>
        /// Removes every occurrence of each character from Path.GetInvalidFileNameChars, so
        /// "a:b?.txt" becomes "ab.txt". That list depends on the platform, and the result can be
        /// empty.
        /// </summary>
        public static string GetValidFileName(string fileName)
        {
            char[] invalidChars = Path.GetInvalidFileNameChars();
            foreach (char item in invalidChars)
            {
                int index;
                while ((index = fileName.IndexOf(item)) >= 0)
                {
                    fileName = fileName.Remove(index, 1);
                }
            }
            return fileName;
        }
        #endregion

        #region WPF

        /// <summary>
        /// A right-to-left control overwrites the stored value, while a right-to-left UI culture
        /// ORs the same flags in. Neither branch resets to None, so once set the flags stay for the
        /// rest of the process.
        /// </summary>
        public static void SetMessageBoxOptions(FrameworkElement control)
        {
            if (control != null
                && control.FlowDirection == FlowDirection.RightToLeft)
            {
                messageBoxOptions = (int)(MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            }
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft == true)
            {
                messageBoxOptions |= (int)(MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            }
        }

        public static MessageBoxOptions GetMessageBoxOptions()
        {
            return (MessageBoxOptions)messageBoxOptions;
        }

        public static void SetRtlLayout(Control control)
        {
            // Wpf does not update FlowDirection automatically.
            // It will be ignored.
        }

        #endregion

        #region WinForms

        /// <summary>
        /// Right-aligned, right-to-left reading for a right-to-left form or UI culture.
        /// </summary>
        public static System.Windows.Forms.MessageBoxOptions GetMessageBoxOptions(System.Windows.Forms.Control control)
        {
            // Computed fresh on every call with no stored state, unlike the WPF overload. Returns
            // 0, meaning no flags, for a left-to-right control and culture.
            if ((control != null && control.RightToLeft == System.Windows.Forms.RightToLeft.Yes)
                || CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                return System.Windows.Forms.MessageBoxOptions.RightAlign | System.Windows.Forms.MessageBoxOptions.RtlReading;
            }
            return 0;
        }

        /// <summary>
        /// Mirrors the control's children across its width, for a right-to-left form.
        /// </summary>
        public static void SetRtlLayout(System.Windows.Forms.Control control)
        {
            // Only direct children move: a child at Left 10 with Width 50 in a 300-wide parent
            // moves to Left 240. Running it twice restores the original positions.
            foreach (System.Windows.Forms.Control child in control.Controls)
            {
                child.Left = control.Width - (child.Left + child.Width);
            }
        }

        #endregion

        public static void ForceGC()
        {
            try
            {
                // The second Collect reclaims objects whose finalizers ran during the wait.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            catch { }//bool GC frequently occur "AccessViolationException". the GC should not be error
        }
    }
}
