/*
 * Runs a scan by starting an external runner process, waiting for it to exit, and reading the INI
 * result file it writes into a ScanImageResult of image paths and per-page properties. The public
 * DoScan calls the private per-pass DoScan in a loop and merges each pass into one accumulated
 * result. Outside preview, after each pass it decides to continue, complete or cancel, using a
 * confirmation dialog, a request polled from the ScanContext, or the pass's own code. Unless fast
 * batch or a pipe server is in use, result files are renamed through a docNNNNN counter kept in
 * static state. Cancelling deletes the gathered files and throws OperationCanceledException, and
 * each run then signals the pipe server and deletes the temporary result file.
 */
using DocumentCapture;
using Mivolix.DocumentCaptureCore;
using Mivolix.DocumentCaptureCore.ImagingCore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace DocumentCaptureCore
{
    #region DeviceRunner class
    /// <summary>
    /// The only mutable static state is the cached ProjectRunner path and the file counter in
    /// ScanFileNameManager, so every scan in the process shares that counter.
    /// </summary>
    public static class DeviceRunner
    {
        #region fields and class

        /// <summary>
        /// An empty value means not yet built; the getter below fills it on first read and keeps it
        /// for the life of the process.
        /// </summary>
        private static string projectRunnerPath = string.Empty;
        private static string ProjectRunnerPath
        {
            get
            {
                if (string.IsNullOrEmpty(projectRunnerPath))
                {
                    // The path is resolved against the directory of the executing assembly, so
                    // ProjectRunner.exe must sit next to it.
                    projectRunnerPath = Path.Combine(SpecialPath.ExecutingAssemblyDirectory, DeviceRunner.ScanProcessName);
                }
                return projectRunnerPath;
            }
        }

        /// <summary>
        /// Recomputed on every read, with no caching, so the version check below runs each time.
        /// DoScan reads this property twice per pass, once to start the process and once to log it.
        /// </summary>
        private static string ES2ProjectRunnerPath
        {
            get
            {
                string path = Path.Combine(SpecialPath.GetMivolixScan2CoreDir(), "ES2ProjectRunner.exe");

                // 同フォルダにあるES2ProjectRunnerのバージョンを確認する
                // NOTE: (Windows OnlyのAppInstaller対策)
                string ES2PR = Path.Combine(SpecialPath.ExecutingAssemblyDirectory, "ES2ProjectRunner.exe");
                // A copy of ES2ProjectRunner next to the executable wins only when its file
                // version is equal to or newer than the one in the MivolixScan2 core folder. new
                // Version throws if FileVersion is missing or malformed.
                if (File.Exists(ES2PR))
                {
                    var local = FileVersionInfo.GetVersionInfo(ES2PR);
                    var nuget = FileVersionInfo.GetVersionInfo(path);
                    Version ver_local = new Version(local.FileVersion);
                    Version ver_nuget = new Version(nuget.FileVersion);
                    if (ver_local >= ver_nuget)
                    {
                        path = ES2PR;
                    }
                }

                return path;
            }
        }

        /// <summary>
        /// Invoked once per pass with that pass's raw result, before the result is merged or
        /// cleared by cancellation.
        /// </summary>
        public delegate void ScanProcessDelegate(ScanProcessResultArgs e);

        /// <summary>
        /// Carries the scan context and the single-pass result to the ScanProcessDelegate callback.
        /// </summary>
        public class ScanProcessResultArgs : EventArgs
        {
            public ScanContext context { get; set; }
            public ScanImageResult result { get; set; }
        }

        /// <summary>
        /// Renames result images to "doc" plus a five-digit counter in their own directory. The
        /// counter is static and persists across scans; it starts at 0, so the first name produced
        /// is doc00001.
        /// </summary>
        private static class ScanFileNameManager
        {
            #region variables
            private const int MaxIndex = 100000;
            private static int FileCounter;
            private const string Prefix = "doc";
            private const int MaxRetryCount = 30;
            #endregion

            #region methods
            /// <summary>
            /// Wraps at MaxIndex: 99999 increments to 100000, which is reset to 0, so doc00000 can
            /// follow doc99999.
            /// </summary>
            private static void IncrementFileCounter()
            {
                FileCounter++;
                if (FileCounter >= MaxIndex)
                {
                    FileCounter = 0;
                }
            }

            /// <summary>
            /// Renames every path in the list and replaces the list contents in place, keeping
            /// order so that property indices built by ParseResultFile still line up. Only
            /// IOException is retried; any other exception from File.Move propagates to the caller.
            /// </summary>
            public static void NormalizeFileName(List<string> fileNameList)
            {
                var fileList = new List<string>();
                for (int i = 0; i < fileNameList.Count; i++)
                {
                    string dir = Path.GetDirectoryName(fileNameList[i]);
                    string extension = Path.GetExtension(fileNameList[i]);
                    // One target name is chosen per file and reused for all of that file's
                    // retries.
                    string newName = CreateNormalizedFileName(dir, extension);

                    bool retry = false;
                    int count = 0;
                    // Each failed move waits 100 ms. With MaxRetryCount 30, the 30th failure
                    // (count 29) keeps the original path and stops, so a locked file is given
                    // about 3 seconds.
                    do
                    {
                        try
                        {
                            retry = false;
                            File.Move(fileNameList[i], newName);
                            fileList.Add(newName);
                        }
                        catch (IOException)
                        {
                            retry = true;
                            Thread.Sleep(100);
                            if (count >= MaxRetryCount - 1)
                            {
                                fileList.Add(fileNameList[i]);
                                break;
                            }
                        }
                        count++;
                    } while (retry && count < MaxRetryCount);
                }

                // Clearing and refilling the same list lets the caller's reference see the new
                // names.
                fileNameList.Clear();
                fileNameList.AddRange(fileList);
            }

            /// <summary>
            /// Advances the counter at least once, then skips names that already exist. Example:
            /// the counter is 41 and doc00042.jpg exists but doc00043.jpg does not; the method
            /// returns doc00043.jpg and the counter is left at 43. After more than MaxIndex skips
            /// it returns the last candidate even if that name exists.
            /// </summary>
            private static string CreateNormalizedFileName(string dir, string extension)
            {
                int index = 0;
                IncrementFileCounter();

                // "D5" with the invariant culture pads to five digits, so 42 becomes "00042".
                string name = Path.Combine(dir, Prefix + FileCounter.ToString("D5", CultureInfo.InvariantCulture) + extension);
                while (File.Exists(name))
                {
                    IncrementFileCounter();
                    name = Path.Combine(dir, Prefix + FileCounter.ToString("D5", CultureInfo.InvariantCulture) + extension);
                    index++;
                    if (index > MaxIndex)
                    {
                        break;
                    }
                }
                return name;
            }

            #endregion
        }
        #endregion


        /// <summary>
        /// ユーザによるスキャンをキャンセルする。
        /// </summary>
        private const int CancelCode = 8205;

        /// <summary>
        /// GetScanResult maps this runner return code to ScanResult.Busy. These constants apply
        /// only to ProjectRunner results, because ES2ProjectRunner codes are cast straight to
        /// ScanResult.
        /// </summary>
        private const int BusyCode = 8207;

        /// <summary>
        /// 指定したデバイスがオンラインにない。
        /// </summary>
        private const int DeviceNotOnlineCode = 8202;

        /// <summary>
        /// エラーが発生していない。
        /// </summary>
        private const int NoErrorCode = 0;
        /// <summary>
        /// Compared with a file's "prop" value in the result INI. JPEG files carrying this value
        /// are converted or tagged IsBW.
        /// </summary>
        private const int ImageBW = 4;
        /// <summary>
        /// File name of the default runner, combined with the assembly directory in
        /// ProjectRunnerPath.
        /// </summary>
        private const string ScanProcessName = "ProjectRunner.exe";

        /// <summary>
        /// Keys shared by the per-page dictionaries built in ParseResultFile and by
        /// ScanImageResult.SetProperty.
        /// </summary>
        public const string ActualPageIndexKey = "ActualPageIndex";
        public const string IsActualLastPageKey = "IsActualLastPage";

        /// <summary>
        /// Its one import grants a started runner the right to bring its window to the foreground.
        /// DoScan ignores the return value.
        /// </summary>
        static class UnsafeNativeMethods
        {
            /// <summary>
            /// 子プロセスに所属するウィンドウが、親プロセスとして
            /// フォアグラウンドに移行することを許可する。
            /// </summary>
            /// <param name="dwProcessId">
            /// フォアグラウンドへの移行を許可する子プロセスのプロセスID。
            /// </param>
            /// <returns>
            /// 成功した場合は true。失敗した場合は false。
            /// </returns>
            [DllImport("user32.dll")]
            public static extern bool AllowSetForegroundWindow(int dwProcessId);
        }

        /// <summary>
        /// Pushes a nested dispatcher frame that ends when a Background-priority callback runs, so
        /// pending higher-priority work on the current thread's dispatcher is processed first.
        /// WaitRequest calls it in its polling loop so the thread keeps pumping messages while it
        /// waits.
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame waitingFrame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(
            DispatcherPriority.Background,
            new DispatcherOperationCallback(ExitFrames), waitingFrame);
            Dispatcher.PushFrame(waitingFrame);
        }

        /// <summary>
        /// Callback queued by DoEvents; setting Continue to false makes Dispatcher.PushFrame
        /// return.
        /// </summary>
        public static object ExitFrames(object frame)
        {
            ((DispatcherFrame)frame).Continue = false;
            return null;
        }


        /// <summary>
        /// Runs one pass: it loads the device info INI, picks a runner and its argument syntax,
        /// starts the process, awaits its exit off the calling thread, then builds the result from
        /// resultFile. The same resultFile path is reused by every pass of the public DoScan.
        /// </summary>
        private static async Task<ScanImageResult> DoScan(string resultFile, ScanContext context, string jobFileName)
        {
            // スキャン処理を起動する
            string strOption = string.Empty;
            ProcessStartInfo pInfo;

            IniDocument iniDocument = new IniDocument();
            iniDocument.Load(SpecialPath.DeviceInfoFile);
            var deviceInfo = DeviceInfo.Create(context.DriverName, iniDocument);
            // A missing DriverInfo counts as false, which sends the pass to ProjectRunner.
            var is_mivolixScan2 = deviceInfo.DriverInfo?.IsMivolixScan2 ?? false;
            // ES2ProjectRunner is used only for MivolixScan2 drivers that have an SSF file and no
            // fast batch or multi-stream. Every other case goes through ProjectRunner with its
            // different argument syntax.
            var useES2ProjectRunner = (is_mivolixScan2 &&
                                       !context.CanFastBatch &&
                                       !context.IsMultiStream &&
                                       context.IsExistsSsfFile);

            if (useES2ProjectRunner)
            {
                // ES2ProjectRunner用引数作成
                strOption = MakeScanCommandToES2ProjectRunner(context, resultFile);
                pInfo = new ProcessStartInfo(ES2ProjectRunnerPath, strOption);
                pInfo.UseShellExecute = false;

                DCPLog.Info("  ES2ProjectRunnerPath = " + ES2ProjectRunnerPath);
                DCPLog.Info("  Args = " + strOption);
            }
            else
            {
                // ProjectRunner用引数作成
                strOption = MakeScanCommandToProjectRunner(context, resultFile, jobFileName);
                pInfo = new ProcessStartInfo(ProjectRunnerPath, strOption);
                pInfo.UseShellExecute = false;

                DCPLog.Info("  ProjectRunnerPath = " + ProjectRunnerPath);
                DCPLog.Info("  Args = " + strOption);
            }

            // The using block disposes the process handle once the result has been read.
            using (Process scanProcess = Process.Start(pInfo))
            {
                // If Process.Start returns no process, an empty Success result comes back and the
                // result file is not read.
                if (scanProcess == null)
                {
                    return new ScanImageResult(ScanResult.Success, new List<string>());
                }

                // Granted right after start and before the wait, so the runner's own window can
                // take focus while it scans.
                UnsafeNativeMethods.AllowSetForegroundWindow(scanProcess.Id);

                DCPLog.Info("DeviceRunner.DoScan.Process[Start]");

                // WaitForExit blocks a thread-pool thread instead of the caller. The code after
                // the await may resume on another thread, which is why the dialog code below
                // checks dispatcher access.
                await Task.Run(() =>
                {
                // 入力オブジェクトをスキャンし、結果をファイルに保存する。
                scanProcess.WaitForExit();
                });

                // Renaming and JPEG conversion are suppressed when fast batch is on or a pipe
                // handle is set; files then keep the names and paths the runner wrote.
                ScanImageResult result = CreateResult(resultFile, (context.CanFastBatch || !string.IsNullOrEmpty(context.PipeServerHandleString)), useES2ProjectRunner);

                DCPLog.Info("DeviceRunner.DoScan.Process[End] ResultCode:" + result.Code.ToString());

                // A DeviceNotOnline result is shown to the user and rewritten to Failure. In
                // silent mode it stays DeviceNotOnline, which the public DoScan checks to skip
                // waiting for further requests.
                if ((result.Code == ScanResult.DeviceNotOnline) && !context.IsSilent)
                {
                    // The message box runs directly when the current thread's dispatcher reports
                    // access; otherwise it is marshalled through the application dispatcher.
                    if (Dispatcher.CurrentDispatcher.CheckAccess())
                    {
                        ShowDeviceNotOnlineError();
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ShowDeviceNotOnlineError();
                        });
                    }
                    result.SetResultCode(ScanResult.Failure);
                }

                DCPLog.Info("DeviceRunner.DoScan.Process[Completed] ResultCode:" + result.Code.ToString());

                return result;
            }
        }


        /// <summary>
        /// Shows the scanner-connection error with options from ProjectUtility. The resource text
        /// holds literal backslash-n pairs, which are turned into real line breaks.
        /// </summary>
        private static void ShowDeviceNotOnlineError()
        {
            MessageBoxOptions options = ProjectUtility.GetMessageBoxOptions();
            // Message.res の\n を改行へ
            MessageBox.Show(Properties.Resources.Message_ScannerConnectionError.Replace(@"\n", Environment.NewLine), Properties.Resources.String_AppName,
                            MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, options);
        }

        /// <summary>
        /// Parses the result file, optionally renames the files, maps the return code and attaches
        /// per-page properties. ES2ProjectRunner codes are cast directly to ScanResult, while
        /// ProjectRunner codes go through GetScanResult. propDict keys are positions in
        /// fileNameList, and renaming keeps those positions.
        /// </summary>
        private static ScanImageResult CreateResult(string resultFile, bool suppressNormalize, bool useES2ProjectRunner)
        {
            List<string> fileNameList = new List<string>();
            Dictionary<int, Dictionary<string, object>> propDict = new Dictionary<int, Dictionary<string, object>>();

            int scanResult = ParseResultFile(resultFile, fileNameList, suppressNormalize, propDict);

            if (!suppressNormalize)
            {
                ScanFileNameManager.NormalizeFileName(fileNameList);
            }

            var result = useES2ProjectRunner ? new ScanImageResult((ScanResult)scanResult, fileNameList)
                                   : new ScanImageResult(GetScanResult(scanResult), fileNameList);
            // Only ActualPageIndex and IsActualLastPage are copied onto the result; an IsBW entry
            // in propDict is not.
            UpdateResultProperty(result, propDict);

            return result;
        }

        /// <summary>
        /// Copies known properties for each image index that has an entry. Any exception is
        /// swallowed, which can leave the properties partly set.
        /// </summary>
        private static void UpdateResultProperty(ScanImageResult result, Dictionary<int, Dictionary<string, object>> propDict)
        {
            try
            {
                for (int i = 0; i < result.ImageCount; i++)
                {
                    if (propDict.ContainsKey(i))
                    {
                        if (propDict[i].ContainsKey(DeviceRunner.ActualPageIndexKey))
                        {
                            result.SetProperty(i, DeviceRunner.ActualPageIndexKey, propDict[i][DeviceRunner.ActualPageIndexKey]);
                        }
                        if (propDict[i].ContainsKey(DeviceRunner.IsActualLastPageKey))
                        {
                            result.SetProperty(i, DeviceRunner.IsActualLastPageKey, propDict[i][DeviceRunner.IsActualLastPageKey]);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Example: 0 gives Success, 8207 gives Busy, and an unknown nonzero code such as 1 gives
        /// Failure.
        /// </summary>
        private static ScanResult GetScanResult(int scanResult)
        {
            if (scanResult == NoErrorCode)
            {
                return ScanResult.Success;
            }

            switch (scanResult)
            {
                case CancelCode:
                    return ScanResult.Cancelled;
                case DeviceNotOnlineCode:
                    return ScanResult.DeviceNotOnline;
                case BusyCode:
                    return ScanResult.Busy;
                default:
                    return ScanResult.Failure;
            }
        }

        /// <summary>
        /// Reads the runner's INI output. The [file] section holds "count" and 1-based keys giving
        /// paths; [prop] holds the image-type value per key plus "N.ActualPageIndex" and
        /// "N.IsActualLastPage"; [ScanResult] holds "ReturnCode". Missing files are skipped. The
        /// returned code is 0 when ReturnCode is absent.
        /// </summary>
        private static int ParseResultFile(string resultFile, List<string> fileNameList, bool suppressNormalize, Dictionary<int, Dictionary<string, object>> propDict)
        {
            IniDocument iniDocument = new IniDocument();
            iniDocument.Load(resultFile);

            // A missing count reads as 0, so no files are collected.
            var fileCount = iniDocument.GetValueAsInt("file", "count", 0);
            Dictionary<string, string> normalizeDictionary = new Dictionary<string, string>();
            for (int i = 0; i < fileCount; i++)
            {
                string fileKeyName = (i + 1).ToString(CultureInfo.InvariantCulture);
                string fileName = iniDocument.GetValueAsString("file", fileKeyName, string.Empty);

                // normalizeDictionary is filled only while normalizing, so skipping an
                // already-recorded name applies only in that mode.
                if (File.Exists(fileName) && !normalizeDictionary.ContainsKey(fileName))
                {
                    try
                    {
                        FileInfo fileInfo = new FileInfo(fileName);
                        // Zero-length outputs are deleted and get no list entry or properties. Any
                        // exception from the size check or the delete is ignored, and the file is
                        // then processed normally.
                        if (fileInfo.Length == 0)
                        {
                            File.Delete(fileName);
                            continue;
                        }
                    }
                    catch { }

                    if (!suppressNormalize)
                    {
                        // Conversion to a 1bpp PNG happens only while normalizing, and only for
                        // .jpg files whose prop value equals ImageBW.
                        if (iniDocument.GetValueAsInt("prop", fileKeyName, -1) == ImageBW && IsJpegFile(fileName))
                        {
                            fileName = ConvertImageFormat(fileName);
                        }

                        // The full path is stored so later comparisons and renames work on
                        // absolute names.
                        fileName = NormalizePathString(fileName);
                        normalizeDictionary[fileName] = string.Empty;
                    }
                    fileNameList.Add(fileName);

                    // Dictionary propDicに値を突っ込む
                    int actualPageIndex = iniDocument.GetValueAsInt("prop", fileKeyName + ".ActualPageIndex", -1);
                    if (actualPageIndex >= 0)
                    {
                        propDict[fileNameList.Count - 1] = new Dictionary<string, object>() { { DeviceRunner.ActualPageIndexKey, actualPageIndex } };

                        // IsActualLastPage is recorded only alongside a non-negative
                        // ActualPageIndex and only for a value above 0.
                        if (iniDocument.GetValueAsInt("prop", fileKeyName + ".IsActualLastPage", -1) > 0)
                        {
                            propDict[fileNameList.Count - 1][DeviceRunner.IsActualLastPageKey] = true;
                        }
                    }
                    // This check uses the current fileName. A file already converted to PNG no
                    // longer matches IsJpegFile, so IsBW is set only for files still in JPEG form,
                    // for example when normalization is suppressed.
                    if (iniDocument.GetValueAsInt("prop", fileKeyName, -1) == ImageBW && IsJpegFile(fileName))
                    {
                        if (!propDict.ContainsKey(fileNameList.Count - 1))
                        {
                            propDict[fileNameList.Count - 1] = new Dictionary<string, object>();
                        }
                        propDict[fileNameList.Count - 1]["IsBW"] = true;
                    }
                }
            }

            // A missing ReturnCode yields 0, which GetScanResult treats as NoErrorCode and so as
            // Success.
            return iniDocument.GetValueAsInt("ScanResult", "ReturnCode", 0);
        }

        /// <summary>
        /// FileInfo.FullName resolves a relative path against the current directory. If the path
        /// cannot be parsed, the input is returned unchanged.
        /// </summary>
        private static string NormalizePathString(string file)
        {
            try
            {
                file = new FileInfo(file).FullName;
            }
            catch
            {
                // Do nothing
            }

            return file;
        }

        /// <summary>
        /// Converts to a 1bpp PNG only when JpegInfoReader.Read returns true for the file;
        /// otherwise the same path is returned.
        /// </summary>
        public static string ConvertImageFormat(string file)
        {
            //DocumentCaptureのJPEG扱いから、BW判定
            JpegInfoReader reader = new JpegInfoReader();
            if (reader.Read(file, true))
            {
                return ConvertAs1bppPng(file);
            }

            return file;
        }

        /// <summary>
        /// Only the ".jpg" extension matches, compared case-insensitively; ".jpeg" does not.
        /// </summary>
        private static bool IsJpegFile(string file)
        {
            return (string.Compare(System.IO.Path.GetExtension(file), ".jpg", StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>
        /// Loads the image, clones it to 1bpp indexed format and saves it as a new file. Any
        /// failure along the way is swallowed and the original path is returned.
        /// </summary>
        private static string ConvertAs1bppPng(string file)
        {
            try
            {
                using (IBitmapImage bmpSour = DcBitmapFactory.CreateBitmap(file))
                using (IBitmapImage bmpDest = bmpSour.Clone(DcPixelFormats.Format1bppIndexed))
                {
                    file = CreateNewImageFile(file, bmpDest);
                }
            }
            catch
            {
            }
            return file;
        }

        /// <summary>
        /// Saves the PNG, copies the source file's creation time onto it, deletes the source and
        /// returns the new path. If the save produced no file, the original path is returned and
        /// the source is kept.
        /// </summary>
        private static string CreateNewImageFile(string file, IBitmapImage bmpDest)
        {
            string newName = GetNewFileName(file);
            DcBitmapEncoder.Save(bmpDest, newName, ImageFileType.Png, new Dictionary<string, string>());
            if (System.IO.File.Exists(newName))
            {
                var fi = new System.IO.FileInfo(file);
                var cfi = new System.IO.FileInfo(newName);
                cfi.CreationTimeUtc = fi.CreationTimeUtc;
                cfi.Refresh();
                System.IO.File.Delete(file);
                file = newName;
            }
            return file;
        }

        /// <summary>
        /// Picks the first free three-digit suffix. Example: C:\s\doc00007.jpg becomes
        /// C:\s\doc00007_001.png, or _002.png if _001 exists. The local named dir is the full path
        /// without its extension.
        /// </summary>
        private static string GetNewFileName(string file)
        {
            string dir = System.IO.Path.Combine(
                             System.IO.Path.GetDirectoryName(file),
                             System.IO.Path.GetFileNameWithoutExtension(file));

            int n = 1;
            while (System.IO.File.Exists(dir + "_" + n.ToString("D3", CultureInfo.InvariantCulture) + ".png"))
            {
                ++n;
            }
            return dir + "_" + n.ToString("D3", CultureInfo.InvariantCulture) + ".png";
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are removed unless DEBUG is
        /// defined.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DebugConfirmPoitnerSize()
        {
            if (IntPtr.Size != 4)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// ProjectRunner.exe (専用プロセス) を起動してスキャンを実行する。
        /// </summary>
        /// <param name="context">スキャン処理を実行するためのコンテキスト情報。</param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public static async Task<ScanImageResult> DoScan(ScanContext context, ScanProcessDelegate processDelegate, string jobFileName)
        {
            // Accumulates the files of every pass. It starts as Success with no files, and its
            // code is overwritten after each pass.
            ScanImageResult imageResult = new ScanImageResult(ScanResult.Success, new List<string>());

            // GetTempFileName creates an empty file whose path every pass passes to the runner as
            // its output. It is deleted before each later pass and once more after the loop.
            string fileName = Path.GetTempFileName();
            DCPLog.Info("DeviceRunner.DoScan[START]");
            int index = 0;

            Exception ex = null;
            try
            {
                while (true)
                {
                    // Each pass starts from Complete, so any branch that sets nothing ends the
                    // loop.
                    var requestType = PushScanRequestType.Complete;
                    if (index > 0)
                    {
                        DeviceRunner.DeleteResultTemp(fileName);
                    }

                    DCPLog.Info($"DeviceRunner.DoScan[{++index}].DoScan");
                    ScanImageResult curScanResult = await DoScan(fileName, context, jobFileName);
                    processDelegate?.Invoke(new ScanProcessResultArgs() { context = context, result = curScanResult });

                    // Success and Failure passes are merged. A cancelled pass is cleared, and it
                    // throws unless a continuous or waitable mode is active. Busy throws unless
                    // silent. The overall code is then set to this pass's code.
                    DeviceRunner.ProcessScanResult(context, imageResult, curScanResult);
                    imageResult.SetResultCode(curScanResult.Code);

                    var scanResult = curScanResult.Code;
                    DCPLog.Info($"DeviceRunner.DoScan[{index}].EndScan ScanResult:[{scanResult}]");

                    // A preview ends after one pass and skips the continue, complete or cancel
                    // logic below.
                    if (context.IsPreviewScan)
                    {
                        DCPLog.Info($"DeviceRunner.DoScan[{index}] context.IsPreviewScan = true");
                        break;
                    }
                    else
                    {
                        // There are three ways to decide: a confirmation dialog for continuous,
                        // non-silent, non-waitable scans; polling the context for waitable
                        // contexts unless the device was offline; otherwise the pass result alone.
                        if (ShouldShowConfirmation(context))
                        {
                            DCPLog.Info($"DeviceRunner.DoScan[{index}].ShouldShowConfirmation = true");
                            // ShowConfirmation runs synchronously on the application dispatcher
                            // thread, and its answer reaches requestType through the out parameter
                            // before Invoke returns.
                            Action act = () => better(context, out requestType);
                            Application.Current.Dispatcher.Invoke(act);
                            void better(ScanContext c, out PushScanRequestType rt)
                            {
                                rt = DeviceRunner.ShowConfirmation(context);
                            }
                            // Choosing Complete with nothing gathered is treated as a cancel,
                            // which throws below.
                            if (requestType == PushScanRequestType.Complete && imageResult.ImageCount == 0) { requestType = PushScanRequestType.Cancel; }
                        }
                        else if (scanResult != ScanResult.DeviceNotOnline && context.CanOperationWaitable)
                        {
                            DCPLog.Info($"DeviceRunner.DoScan[{index}].CanOperationWaitable = true");
                            context.BeginWaiting();
                            // Single-shot modes finish on Success, Cancelled or Busy; a cancelled
                            // single shot deletes its files and throws.
                            if (DeviceRunner.IsOperationCompleted(context, scanResult))
                            {
                                DCPLog.Info($"DeviceRunner.DoScan[{index}].IsOperationComplete");
                                requestType = PushScanRequestType.Complete;
                                if (scanResult == ScanResult.Cancelled)
                                {
                                    DoCancelScan(imageResult, true);
                                }
                            }
                            else
                            {
                                // The panel is switched to its waiting state for the duration of
                                // WaitRequest, then back to scanning.
                                context.FirePanelEvent(ScanOperationPanelEventType.WaitOperationEvent);
                                requestType = DeviceRunner.WaitRequest(scanResult, context);
                                context.FirePanelEvent(ScanOperationPanelEventType.ScanningEvent);
                            }
                        }
                        else
                        {
                            DCPLog.Info($"DeviceRunner.DoScan[{index}].Other");
                            // Cancelling with nothing gathered ends the run as a cancel.
                            if (imageResult.Code == ScanResult.Cancelled && imageResult.ImageCount == 0)
                            {
                                requestType = PushScanRequestType.Cancel;
                            }
                        }

                        // DoCancelScan with cancelAll true deletes every accumulated file and
                        // throws OperationCanceledException. The catch below stores it, runs the
                        // cleanup and then rethrows it.
                        if (requestType == PushScanRequestType.Cancel)
                        {
                            imageResult.SetResultCode(ScanResult.Cancelled);
                            DoCancelScan(imageResult, true);
                        }

                        // Completing with any images forces Success even if the last pass failed.
                        // Example: pass 1 succeeds with 3 images, pass 2 fails, the request is
                        // Complete, so the result is Success with 3 images.
                        if (requestType == PushScanRequestType.Complete && imageResult.ImageCount > 0)
                        {
                            imageResult.SetResultCode(ScanResult.Success);
                        }

                        DCPLog.Info($"DeviceRunner.DoScan[{index}].End   RequestType:[{requestType}]");

                        // Only Continue starts another pass.
                        if (requestType != PushScanRequestType.Continue)
                        {
                            break;
                        }
                    }
                }
                // Analytics are sent only when the loop exits without an exception.
                DeviceRunner.SendScanInformation(context, imageResult);
            }
            // タスク例外対応
            catch (IOException ioex)
            {
                DCPLog.Error(ioex);
            }
            catch (SecurityException secEx)
            {
                DCPLog.Error(secEx);
            }
            catch (Exception fex)
            {
                ex = fex;
            }

            DCPLog.Info("DeviceRunner.DoScan[FINALIZE]");
            // The pipe end signal runs on a thread-pool thread because it blocks until the reader
            // drains the pipe; the temporary result file is deleted after that.
            await Task.Run(() => { DeviceRunner.CloseStreamServer(context); });
            DeviceRunner.DeleteResultTemp(fileName);

            DCPLog.Info("DeviceRunner.DoScan[COMPLETE] ImageResult:" + imageResult?.Code + " FileCount:" + imageResult?.ImageCount);
            if (ex != null)
            {
                ExceptionDispatchInfo.Capture(ex).Throw();
            }
            return imageResult;
        }


        /// <summary>
        /// When a pipe handle is set, writes a single end-of-data JSON message as the last record
        /// for the pipe reader and waits until it has been read. Any exception is logged and not
        /// rethrown.
        /// </summary>
        private static void CloseStreamServer(ScanContext context)
        {
            // AnonymousPipeServerStreamを生成して終了シグナルを送信する
            try
            {
                if (!string.IsNullOrEmpty(context.PipeServerHandleString))
                {
                    using (var stream = new System.IO.Pipes.AnonymousPipeClientStream(System.IO.Pipes.PipeDirection.Out, context.PipeServerHandleString))
                    {
                        var endOfDataJson = "{\"filename\":\"::EndOfData\"}";
                        byte[] bytecommand = Encoding.UTF8.GetBytes(endOfDataJson);
                        // Each message is a fixed 1024-byte block: the UTF-8 JSON followed by zero
                        // bytes. JSON longer than 1024 bytes would make BlockCopy throw.
                        byte[] message = new byte[1024];
                        Buffer.BlockCopy(bytecommand, 0, message, 0, bytecommand.Length);

                        stream.Write(message, 0, 1024);
                        DCPLog.Debug("DeviceRunner.CloseStreamServer.EndOfData");

                        // ストリームを抜ける前に、全てのバイトを処理する必要があります。
                        stream.WaitForPipeDrain();
                    }
                }
            }
            catch (Exception e)
            {
                DCPLog.Error(e);
            }
        }

        /// <summary>
        /// A waitable context never shows the dialog, whatever the other flags say.
        /// </summary>
        private static bool ShouldShowConfirmation(ScanContext context)
        {
            if (context.CanOperationWaitable)
            {
                return false;
            }
            return context.IsContinueScanMode && !context.IsSilent;
        }

        /// <summary>
        /// True only outside both continuous modes and only for Success, Cancelled or Busy; Failure
        /// and DeviceNotOnline keep the loop waiting for a request.
        /// </summary>
        private static bool IsOperationCompleted(ScanContext context, ScanResult result)
        {
            return (!context.IsContinueScanMode && !context.IsAFMContinueScanMode) && (
                result == ScanResult.Success
                || result == ScanResult.Cancelled
                || result == ScanResult.Busy
                );
        }

        /// <summary>
        /// In a continuous or waitable mode, a cancelled pass deletes only its own files without
        /// throwing, leaving the decision to the loop. Otherwise the cancel throws. Silent Busy
        /// merges nothing and does not throw.
        /// </summary>
        private static void ProcessScanResult(ScanContext context, ScanImageResult imageResult, ScanImageResult curScanResult)
        {
            bool continueScanMode = context.IsContinueScanMode || context.CanOperationWaitable || context.IsAFMContinueScanMode;

            switch (curScanResult.Code)
            {
                case ScanResult.Failure:
                case ScanResult.Success:
                    imageResult.Merge(curScanResult);
                    break;
                case ScanResult.Cancelled:
                    DoCancelScan(curScanResult, !continueScanMode);
                    break;
                case ScanResult.Busy:
                    if (!context.IsSilent)
                    {
                        throw new ApplicationException(Properties.Resources.String_ScannerBusy);
                    }
                    break;
                default:
                    break;
            }
        }

        private static void ShowBusyError()
        {
        }

        /// <summary>
        /// スキャンで得られた中間生成物を全て削除する。
        /// </summary>
        private static void DoCancelScan(ScanImageResult result, bool cancelAll)
        {
            // Deletes each listed file and ignores IOException, while other exceptions from
            // File.Delete propagate. The result's list is then cleared, and
            // OperationCanceledException is thrown only when cancelAll is true.
            DCPLog.Info($"DeviceRunner.DoCancelScan(cancelAll:{cancelAll})");
            foreach (string file in result.Files)
            {
                try
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
                catch (IOException)
                {
                    // ファイルの削除に失敗しました。無視します。
                }
            }

            result.Clear();

            if (cancelAll)
            {
                throw new OperationCanceledException();
            }

        }

        /// <summary>
        /// プロジェクトファイル名リストに、結果ファイル名リストの全フィルを加える。
        /// </summary>
        /// <param name="fileNameList">プロジェクトファイル名リスト。</param>
        /// <param name="results">結果ファイル名リスト。</param>
        private static void AddFiles(List<string> fileNameList, IEnumerable<string> results)
        {
            foreach (string file in results)
            {
                fileNameList.Add(file);
            }
        }

        /// <summary>
        /// Tries up to three times, 10 ms apart, and returns as soon as a delete succeeds. If the
        /// file is already absent, it still loops three times, about 30 ms.
        /// </summary>
        private static void DeleteResultTemp(string resultFile)
        {
            int index = 0;
            while (index++ < 3)
            {
                try
                {
                    if (File.Exists(resultFile))
                    {
                        File.Delete(resultFile);
                        return;
                    }
                }
                catch (Exception)
                {
                    // Do nothing;
                }

                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Polls every 10 ms while pumping the dispatcher until the context has a request or times
        /// out. On timeout, a previous Failure or Cancelled gives Cancel and anything else gives
        /// Complete. An EndScan request becomes Complete only after a Success, otherwise Cancel.
        /// The request is reset before returning.
        /// </summary>
        private static PushScanRequestType WaitRequest(ScanResult previousResult, ScanContext context)
        {
            PushScanRequestType requestType = PushScanRequestType.Complete;

            while (true)
            {
                if (context.HasRequest)
                {
                    break;
                }
                if (context.IsTimedOut)
                {
                    context.ResetRequest();
                    DCPLog.Info("DeviceRunner.WaitRequest[Wait Time Out]");
                    if (previousResult == ScanResult.Failure || previousResult == ScanResult.Cancelled)
                    {
                        return PushScanRequestType.Cancel;
                    }
                    return PushScanRequestType.Complete;
                }

                DoEvents();
                Thread.Sleep(10);
            }
            // The loop exits through break only when a request is pending, so this check reads
            // that request.
            if (context.HasRequest)
            {
                requestType = context.RequestType;
            }
            DCPLog.Info("DeviceRunner.WaitRequest RequestType:" + requestType.ToString());

            if (requestType == PushScanRequestType.EndScan)
            {
                if (previousResult == ScanResult.Success)
                {
                    requestType = PushScanRequestType.Complete;
                }
                else
                {
                    requestType = PushScanRequestType.Cancel;
                }

            }
            context.ResetRequest();
            return requestType;
        }

        private static IConfirmationDialog CreateConfirmationDialog(ScanContext context)
        {
            return context.CreateConfirmationDialog();
        }

        /// <summary>
        /// A background watcher closes the dialog if a request arrives from elsewhere, and such a
        /// request takes priority over the dialog's answer. Yes maps to Continue, No to Complete
        /// and Abort to Cancel; any other answer stays Complete.
        /// </summary>
        private static PushScanRequestType ShowConfirmation(ScanContext context)
        {
            PushScanRequestType requestType = PushScanRequestType.Complete;
            using (IConfirmationDialog form = CreateConfirmationDialog(context))
            {
                // Polls every 10 ms and stops once the dialog reports it is closed.
                Task.Run(() =>
                {
                    while (true)
                    {
                        if (form.IsClosed)
                        {
                            break;
                        }
                        if (context.HasRequest)
                        {
                            form.CloseConfirmation();
                            break;
                        }
                        Thread.Sleep(10);
                    }
                });

                form.ShowConfirmation();
                Task.WaitAll();
                if (context.HasRequest)
                {
                    requestType = context.RequestType;
                    context.ResetRequest();
                }
                else if (form.ProcessResult == ProcessResult.Yes)
                {
                    requestType = PushScanRequestType.Continue;
                }
                else if (form.ProcessResult == ProcessResult.No)
                {
                    requestType = PushScanRequestType.Complete;
                }
                else if (form.ProcessResult == ProcessResult.Abort)
                {
                    requestType = PushScanRequestType.Cancel;
                }
            }
            return requestType;
        }

        /// <summary>
        /// Builds the ProjectRunner arguments: the mode switch, then quoted positional values for
        /// the profile, driver name, device info file, result file and parent window handle, then
        /// optional quoted switches. Preview mode adds /preview both as the leading switch and as a
        /// quoted switch.
        /// </summary>
        private static string MakeScanCommandToProjectRunner(ScanContext context, string resultFile, string jobFileName)
        {
            // ProjectRunnerコマンド作成
            string strOption = string.Empty;

            if (context.IsPreviewScan)
            {
                strOption = "/preview ";
            }
            else
            {
                strOption = "/s ";
            }

            strOption = strOption + " \"" + context.ProfilePath + "\"" + " \"" + context.DriverName + "\"" + " \"" + SpecialPath.DeviceInfoFile + "\" \"" + resultFile + "\"";

            // The handle is written as uppercase hex without a prefix, using the width of the
            // current process. Example: 0x1A2B is written as "1A2B".
            if (IntPtr.Size == 4)
            {
                strOption = strOption + "  \"" + context.ParentWndHandle.ToInt32().ToString("X", CultureInfo.InvariantCulture) + "\"";
            }
            else
            {
                strOption = strOption + "  \"" + context.ParentWndHandle.ToInt64().ToString("X", CultureInfo.InvariantCulture) + "\"";
            }

            if (context.IsPreviewScan)
            {
                strOption += " \"/preview\"";
            }

            if (context.IsSilent)
            {
                strOption += " \"/silent\"";
            }

            if (context.CanFastBatch)
            {
                strOption += " \"/fastBatch\"";
            }

            if (!string.IsNullOrEmpty(context.PipeServerHandleString))
            {
                strOption = strOption + " \"/serverPipe:" + context.PipeServerHandleString + "\"";
            }

            if (context.IsSilentProgress)
            {
                strOption += " \"/silentProgress\"";
            }

            if (OcrEngineConfiguration.Instance.IsNuanceOcrEnabled)
            {
                strOption += " \"/useNuanceOcr\"";
            }

            if (!string.IsNullOrEmpty(jobFileName))
            {
                strOption = strOption + " \"/jobFileName:" + jobFileName + "\"";
            }

            return strOption;
        }

        /// <summary>
        /// Builds the ES2ProjectRunner arguments with named switches. The address is handled as
        /// follows: "USB" becomes LOCAL; an empty address sends TempAddress together with
        /// /getConnectInfo; any other value is passed as given.
        /// </summary>
        private static string MakeScanCommandToES2ProjectRunner(ScanContext context, string resultFile)
        {
            // ProjectRunnerコマンド作成
            string strOption = string.Empty;

            strOption = strOption + "/s" + " " +
                        " /prof:\"" + context.ProfilePath + "\"" +
                        " /ds:\"" + context.DriverName + "\"" + 
                        " /out:\"" + resultFile + "\"";

            if (IntPtr.Size == 4)
            {
                strOption = strOption + "  /wnd:\"" + context.ParentWndHandle.ToInt32().ToString("X", CultureInfo.InvariantCulture) + "\"";
            }
            else
            {
                strOption = strOption + "  /wnd:\"" + context.ParentWndHandle.ToInt64().ToString("X", CultureInfo.InvariantCulture) + "\"";
            }

            if (!string.IsNullOrEmpty(context.PipeServerHandleString))
            {
                strOption = strOption + " \"/serverPipe:" + context.PipeServerHandleString + "\"";
            }

            if (context.Address == "USB")
            {
                strOption += " \"/addr:LOCAL\"";
            }
            else if (string.IsNullOrEmpty(context.Address))
            {
                strOption += " \"/addr:TempAddress\"";
                strOption += " /getConnectInfo";
            }
            else
            {
                strOption = strOption + " \"/addr:" + context.Address + "\"";
            }

            // NOTE: PriorityにRuntimeErrorも入れるため /suppressDeviceError は忘れずに。
            if (context.IsSilent)
            {
                strOption += " /suppressDeviceError";
            }

            if (context.IsSilentProgress)
            {
                strOption += " /silentProgressMeter";
            }

            // The numeric value of DrvImageFormatPNG is written in decimal.
            strOption = strOption + " /imgFmt:" + Convert.ToInt32(DrvImageFormat.DrvImageFormatPNG).ToString("D");
            strOption += " /woAdvOpt";
            strOption += " /resPRCompat";

            return strOption;
        }

        /// <summary>
        /// Adds this run's page count to a static analytics counter and sends a scan event
        /// according to the current scan category. Any exception is ignored, so analytics never
        /// affect the scan result.
        /// </summary>
        private static void SendScanInformation(ScanContext context, ScanImageResult imageResult)
        {
            try
            {
                GoogleAnalytics4.SCAN_DETAIL_PAGES += imageResult.ImageCount;

                AnalyticsScanInfo info = new AnalyticsScanInfo();

                info.Model = context.DriverName;
                info.Connection = GoogleAnalytics4.GA_LabelConnection;
                info.ScanType = GoogleAnalytics4.GA_LabelMethod;
                info.ScanCount = imageResult.ImageCount;

                bool isPushScan = (string.Compare(info.ScanType, GALabel.METHOD_PUSH) == 0) ? false : true;

                // The SCAN_JOB and SCAN_UNKNOWN categories both send the job event; SCAN_SIMPLE
                // sends the simple event.
                if (GoogleAnalytics4.GA_CategoryScan == GALabel.SCAN_JOB)
                {
                    GoogleAnalytics4Manager.GetInstance().SendJobScan(info, isPushScan);
                }

                if (GoogleAnalytics4.GA_CategoryScan == GALabel.SCAN_SIMPLE)
                {
                    GoogleAnalytics4Manager.GetInstance().SendSimpleScan(info, isPushScan);
                }

                if (GoogleAnalytics4.GA_CategoryScan == GALabel.SCAN_UNKNOWN)
                {
                    GoogleAnalytics4Manager.GetInstance().SendJobScan(info, isPushScan);
                }
            }
            catch
            {
                // Do nothing
            }
        }
    }
    #endregion
}
