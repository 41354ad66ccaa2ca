/*
 * Static helpers for the WPF capture application, grouped around a few flows. Job protection reads
 * a salt and hash from a shared protect.ini. If the file is missing, it first rebuilds it from a
 * per-user registry backup, and then checks an entered password against either a legacy HMAC or a
 * PBKDF2 hash. A job run fills an IProgressInfo, runs the project on a worker task, copies naming
 * counters back into the stored project, and then holds the result message until the user closes
 * it or a timeout passes. The remaining members handle window activation, job icons, relative save
 * folders, toolbar templates, right-to-left layout, and dash formatting of license keys.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Interop;
using Task = System.Threading.Tasks.Task;
using System.IO;
using System.Windows.Media;
using System.Globalization;
using System.Windows;
using System.Windows.Media.Imaging;
using Mivolix.DocumentCaptureCore.ImagingCore;
using System;
using DocumentCaptureCore;
using Mivolix.DocumentCaptureCore;

namespace DocumentCapture
{
    using DocumentCapture.Properties;
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using DocumentCaptureCore;
    using DocumentCaptureCore.GlobalSettings;
    using Mivolix.DocumentCaptureCore;

    /// <summary>
    /// Stateless utility class: every member is static, and the only shared state lives in files
    /// and registry keys outside the process.
    /// </summary>
    public static class ApplicationUtility
    {
        #region private

        /// <summary>
        /// Callback that CreateJobContext hands to a JobContext. It discards progress reports and
        /// only answers file-name conflict prompts, showing a dialog owned by the given window.
        /// </summary>
        internal sealed class DummyProgressCallback : IProjectProgressCallback
        {
            /// <summary>
            /// Owner of the confirmation dialog, so the dialog stays above the window that started
            /// the job.
            /// </summary>
            private readonly Window owner;

            public DummyProgressCallback(Window window)
            {
                this.owner = window;
            }

            public FileNameCreationMode DoFileNamePrompt(FileNameCreationMode defaultFileNameCreationMode)
            {
                FileNameCreationMode result = defaultFileNameCreationMode;
                // The user is asked only when the caller asks for the confirm dialog. Closing the dialog or
                // confirming it with no choice made ends in DontSave.
                if (result == FileNameCreationMode.ShowConfirmDialog)
                {
                    result = FileNameCreationMode.DontSave;
                    // Invoke (not BeginInvoke) blocks the calling worker until the modal dialog
                    // closes, because result must be set before it is returned below.
                    Application.Current.Dispatcher.Invoke(() => {
                        var w = new FileNameConfirmationWindow();
                        w.Owner = this.owner;
                        bool? b = w.ShowDialog();
                        if (b == true)
                        {
                            if (w.AddCounter) result = FileNameCreationMode.Counter;
                            else if (w.OverwriteFile) result = FileNameCreationMode.Overwrite;
                            else if (w.CancelSaving) result = FileNameCreationMode.DontSave;
                        }
                    });
                }
                return result;
            }

            /// <summary>
            /// Each get returns a new empty handler, so callers can raise it without a null check
            /// and nothing is recorded.
            /// </summary>
            public ProgressChangedEventHandler ActionProgressChangedEvent
            {
                get { return (o, e) => { /*no-op*/ }; }
            }

            public ProgressChangedEventHandler PrefilterProgressChangedEvent
            {
                get { return (o, e) => { /*no-op*/ }; }
            }

            public ProgressChangedEventHandler SaveProgressChangedEvent
            {
                get { return (o, e) => { /*no-op*/ }; }
            }
        }

        #endregion

        /// <summary>
        /// Property name under which SetFolderProperty stores a file's folder relative to the save
        /// folder, for example "A\B".
        /// </summary>
        const string BaseDirectoryPropertyKey = "RelativeDir";

        const string EllipsisChars = "...";

        /// <summary>
        /// Win32 WM_DPICHANGED message number (0x02E0), sent to a window when its monitor DPI
        /// changes.
        /// </summary>
        internal const int WM_DPICHANGED = 736;

        /// <summary>
        /// WPF lays out in device-independent units of 1/96 inch, so 96 DPI is the scale factor 1.0
        /// baseline.
        /// </summary>
        internal const int DesignTimeDpi = 96;

        // [BUG ID: 9226]
        public static void UpdateCommandState()
        {
            // [BUG ID: 9683]
            try
            {
                // 別スレッドからRequerySuggestedイベントを呼び出すときにはUIスレッドを使用する必要がある。
                // 
                // 呼び出し元スレッドで直接実施することも検討したが
                // http://msdn.microsoft.com/ja-jp/library/system.windows.input.commandmanager.requerysuggested.aspx
                // http://msdn.microsoft.com/ja-jp/library/system.windows.input.commandmanager.invalidaterequerysuggested.aspx
                // に掲載されている通り、「InvalidateRequerySuggested スレッド アフィニティ: このメソッドはスレッド セーフです。」とは記載されているものの
                // たまにUIスレッドが固まる事象が起きるため、調査が終わるまではUIスレッドを使う方針で。
                // http://msdn.microsoft.com/ja-jp/library/system.windows.input.commandmanager.invalidaterequerysuggested.aspx
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    // UIスレッドから呼んだらそのまま実行する
                    CommandManager.InvalidateRequerySuggested();
                }
                else
                {
                    // UIスレッド以外から呼んだらUIスレッドを呼ぶ
                    // いわゆるInvokeだと、もし呼んだ先が詰まっていたら永遠に戻ってこない
                    // それはまずいからBeginInvokeで別スレッドに丸投げして自分はいち早く処理終了することを優先する
                    // [BUG ID：9683] によりtry-catch内部にすることに
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                        try
                        {
                            CommandManager.InvalidateRequerySuggested();
                        }
                        catch
                        {
                            // [BUG ID：9683] 何回もコマンドのRequery呼び出しを行っていると、何らかの確率で「呼び出し先の wndproc が例外でした。」と出るので握りつぶす。
                            // コマンドのRequery呼ばないとボタン無効のまま何も操作できなくなるため、CommandManager.InvalidateRequerySuggestedは呼び続ける必要がある。
                        }
                    }));
                }
            }
            catch
            {
                // 時々
                //   呼び出し参照が無効です。
                // が発生するので想定内として処理する
                // 
                // http://msdn.microsoft.com/ja-jp/library/system.invalidoperationexception.aspx
                // http://msdn.microsoft.com/ja-jp/library/system.runtime.interopservices.comexception.aspx
                // などを見ると、UIスレッド以外からでも別タイミングなら処理できそうな感じだが…。

                // http://msdn.microsoft.com/ja-jp/library/system.componentmodel.win32exception.aspx
                // を見ると「OK」みたいなので、正しく結果を受けとれていないのかもしれない…。
            }
        }

        /// <summary>
        /// Bring Window in front of all
        /// </summary>
        /// <param name="window"></param>
        public static void BringToFront(Window window)
        {
            // Setting Topmost to true and back to false pushes the window above other top-level
            // windows without leaving it pinned there. Activate is called on both sides of the
            // toggle, and any exception, for example from a closed window, is swallowed.
            try
            {
                window?.Activate();
                if (window != null)
                {
                    window.Topmost = true;
                    window.Topmost = false;
                }

                window?.Activate();
            }
            catch { }
        }

        /// <summary>
        /// Finds the window that hosts the element. If there is none, the null result makes the
        /// other overload do nothing.
        /// </summary>
        public static void BringToFront(DependencyObject depObj)
        {
            try
            {
                BringToFront(Window.GetWindow(depObj));
            }
            catch { }
        }

        /// <summary>
        /// Calls to this empty method are dropped from builds where the DEBUG symbol is not
        /// defined.
        /// </summary>
        [Conditional("DEBUG")]
        public static void SetThreadLang()
        {
        }

        #region Job Protection

        /// <summary>
        /// INI section name that holds Ver, Salt, Hash, Iter and DkLen for job protection.
        /// </summary>
        const string JobProtectionKey = "JobProtection";

        // 環境移行設定ファイルを取得
        private static string DataPath =>
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Mivolix\Document Capture\protect.ini");

        /// <summary>
        /// True only when protect.ini, after any restore from the registry backup, has both a
        /// non-empty Salt and a non-empty Hash. A missing file or either value empty means the job
        /// is not protected.
        /// </summary>
        public static bool IsJobProtected
        {
            get
            {
                // 環境移行設定ファイルを作成
                CreateProtectINI();
                if (File.Exists(DataPath))
                {
                    // 環境移行設定ファイルから暗号化設定を取得(取得できない場合は非暗号化)
                    IniDocument doc = new IniDocument();
                    doc.Load(DataPath);
                    var jobSalt = doc.GetValueAsString(JobProtectionKey, "Salt", string.Empty);
                    var jobHash = doc.GetValueAsString(JobProtectionKey, "Hash", string.Empty);
                    if (!string.IsNullOrEmpty(jobSalt) && !string.IsNullOrEmpty(jobHash))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Reads a per-user registry flag. Only the string value "1" counts as true; a missing key,
        /// a missing value or a non-string value gives false.
        /// </summary>
        public static bool IsEnvironmentHasBothProtection()
        {
            string subkeyBdsInfo = @"Software\MIVOLIX\Document Capture\IntegrityState";

            using (var regKey = Registry.CurrentUser.OpenSubKey(subkeyBdsInfo))
            {
                if (regKey != null)
                {
                    var item = regKey.GetValue("EnvironmentHasBothProtection") as string;

                    return item == "1";
                }
            }
            return false;
        }

        /// <summary>
        /// 診断ログをエクスポートする
        /// </summary>
        /// <param name="exportFileName">エクスポートする診断ログの名前（フルパス）</param>
        /// <returns>成功した場合true、失敗した場合false</returns>
        public static bool ExportDiagnosticLog(string exportFileName)
        {
            // 診断ログの保存パス取得
            string logDirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"MIVOLIX\Document Capture\Logs");
            // 診断ログフォルダをZIPに圧縮する
            try
            {
                // Zips the whole per-user Logs folder into one archive. A missing log folder, an
                // existing destination file or any other failure is reported as false instead of
                // thrown.
                ZipFile.CreateFromDirectory(logDirPath, exportFileName);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Restores protect.ini from the registry first, so a protection set up before the file
        /// existed can still be checked. A missing file gives false.
        /// </summary>
        public static bool ValidateJobProtectionHash(string key)
        {
            // 環境移行設定ファイルを作成
            CreateProtectINI();
            // 環境移行設定ファイルから暗号化設定を取得(取得できない場合は非暗号化)
            if (File.Exists(DataPath))
            {
                IniDocument doc = new IniDocument();
                doc.Load(DataPath);
                string jobHash = doc.GetValueAsString(JobProtectionKey, "Hash", string.Empty);
                string jobSalt = doc.GetValueAsString(JobProtectionKey, "Salt", string.Empty);
                // 環境移行設定ファイルから各種暗号化パラメーターを取得
                var ver = doc.GetValueAsString(JobProtectionKey, "Ver", string.Empty);
                // バージョン記載がない場合は旧暗号化方式で照合する
                if (string.IsNullOrEmpty(ver))
                {
                    // Ver selects the algorithm. With no Ver, the legacy HMAC hash is used;
                    // otherwise PBKDF2 is used, with Iter and DkLen read again from the same file.
                    // In both calls the entered key is passed first and the stored salt second,
                    // and the lowercase hex result must match the stored Hash exactly.
                    if (jobHash == GetHash(key, jobSalt))
                    {
                        return true;
                    }
                }
                else if (jobHash == GetSecureHash(key, jobSalt, GetIterations(), GetKeySize()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 旧暗号化方式のハッシュ値を取得するメソッド
        /// </summary>
        /// <param name="salt">暗号化のソルト()</param>
        /// <param name="key">パスワード</param>
        /// <returns>ハッシュ値</returns>
        public static string GetHash(string salt, string key)
        {
            // 入力文字列をバイト配列に変換する
            byte[] dstBytes = Encoding.UTF8.GetBytes(salt);
            // バイト配列をSHA512でハッシュ値を計算する
            using (var sha512 = new HMACSHA512(Encoding.UTF8.GetBytes(key)))
            {
                // HMAC-SHA512 keyed with the UTF-8 bytes of the second argument, computed over the
                // UTF-8 bytes of the first. The 64-byte result becomes 128 lowercase hex
                // characters once BitConverter's dashes are removed.
                return BitConverter.ToString(sha512.ComputeHash(dstBytes))
                    .ToLower(CultureInfo.InvariantCulture)
                    .Replace("-", "");
            }
        }

        /// <summary>
        /// 新暗号化方式のハッシュ値を取得するメソッド
        /// </summary>
        /// <param name="salt">暗号化のソルト()</param>
        /// <param name="key">パスワード</param>
        /// <param name="iterations">暗号化の計算回数</param>
        /// <param name="keySize">暗号化の計算値の長さ</param>
        /// <returns>ハッシュ値</returns>
        public static string GetSecureHash(string salt, string key, int iterations = Iterations, int keySize = KeySize)
        {
            // パスワードをバイト配列に変換する
            byte[] srcBytes = System.Text.Encoding.UTF8.GetBytes(key);
            // ハッシュ値を計算する
            using (var deriver = new Rfc2898DeriveBytes(salt, srcBytes, iterations, HashAlgorithmName.SHA256))
            {
                // PBKDF2 with HMAC-SHA256. The first argument is the password input and the UTF-8
                // bytes of the second are the salt, which must be at least 8 bytes or
                // Rfc2898DeriveBytes throws. keySize bytes are taken, so the default 32 gives a
                // 64-character lowercase hex string.
                return BitConverter.ToString(deriver.GetBytes(keySize))
                    .ToLower(CultureInfo.InvariantCulture)
                    .Replace("-", "");
            }
        }

        /// <summary>
        /// Returns Iter from protect.ini, or 200000 when the file, the value or a parseable integer
        /// is missing. Unlike the checks above, it does not restore the file from the registry
        /// first.
        /// </summary>
        public static int GetIterations()
        {
            int out_iterations = Iterations;
            if (File.Exists(DataPath))
            {
                // 暗号化イテレーション回数を環境移行設定ファイルから取得
                IniDocument doc = new IniDocument();
                doc.Load(DataPath);
                // A failed TryParse sets the out value to 0, so the default has to be assigned
                // again here.
                if (!int.TryParse(doc.GetValueAsString(JobProtectionKey, "Iter", string.Empty), out out_iterations))
                {
                    out_iterations = ApplicationUtility.Iterations;
                }
            }
            return out_iterations;
        }

        /// <summary>
        /// Same lookup as GetIterations for DkLen, the derived key length in bytes. It falls back
        /// to 32 when the value is absent or not an integer.
        /// </summary>
        public static int GetKeySize()
        {
            int out_keySize = KeySize;
            if (File.Exists(DataPath))
            {
                // 暗号化パラメータのKeySize(ハッシュの長さ)を環境移行設定ファイルから取得
                IniDocument doc = new IniDocument();
                doc.Load(DataPath);
                if (!int.TryParse(doc.GetValueAsString(JobProtectionKey, "DkLen", string.Empty), out out_keySize))
                {
                    out_keySize = ApplicationUtility.KeySize;
                }
            }
            return out_keySize;
        }

        /// <summary>
        /// Per-user registry backup of the protect.ini values. CreateProtectINI reads it when the
        /// file is absent.
        /// </summary>
        const string ProtectIniSubKey = @"Software\MIVOLIX\Document Capture\IntegrityState\PIBKUP";
        /// <summary>
        /// Defaults for PBKDF2 when protect.ini has no Iter or DkLen: 200000 rounds and a 32-byte
        /// derived key.
        /// </summary>
        internal const int Iterations = 200000;
        internal const int KeySize = 32;
        internal const string ProtectIniVersion = "2.0";

        /// <summary>
        /// パスワードハッシュチェックに必要なsalt値や暗号化アルゴリズムのバージョンを保持するために、
        /// フォルダにprotect.iniがなければ、レジストリの値を元に作成する。
        /// </summary>
        private static void CreateProtectINI()
        {
            // Runs only when the backup key exists and the file does not, so an existing
            // protect.ini is never overwritten from the registry.
            using (var regKey = Registry.CurrentUser.OpenSubKey(ProtectIniSubKey))
            {
                // protect.iniがなく、かつレジストリに値が残っている場合、環境移行設定ファイル作成
                if (regKey != null && !File.Exists(DataPath))
                {
                    try
                    {
                        // GetValue returns null for a missing value, so ToString throws
                        // NullReferenceException here. That exception lands in the same catch as
                        // the explicit throw below.
                        var jobVer = regKey.GetValue("Ver").ToString();
                        var jobSalt = regKey.GetValue("Salt").ToString();
                        var jobHash = regKey.GetValue("Hash").ToString();
                        // 暗号化のイテレーション回数
                        var jobIter = regKey.GetValue("Iter").ToString();
                        // 暗号化のハッシュの長さ
                        var jobKeySize = regKey.GetValue("DkLen").ToString();
                        // Iter and DkLen may be empty and are still written. GetIterations and
                        // GetKeySize then fall back to their defaults.
                        if (string.IsNullOrEmpty(jobVer) || string.IsNullOrEmpty(jobSalt) || string.IsNullOrEmpty(jobHash))
                        {
                            // An empty Ver, Salt or Hash is handled the same way as a missing
                            // value, by going to the catch that removes the backup.
                            throw new NullReferenceException();
                        }
                        IniDocument doc = new IniDocument();
                        doc.SetValueAsString(JobProtectionKey, "Ver", jobVer);
                        doc.SetValueAsString(JobProtectionKey, "Salt", jobSalt);
                        doc.SetValueAsString(JobProtectionKey, "Hash", jobHash);
                        doc.SetValueAsString(JobProtectionKey, "Iter", jobIter);
                        doc.SetValueAsString(JobProtectionKey, "DkLen", jobKeySize);
                        // Only NullReferenceException is caught below. A failure while writing the
                        // file, such as a missing folder or denied access, propagates to the
                        // property or method that called this.
                        doc.Save(DataPath);
                    }
                    catch (NullReferenceException)
                    {
                        // レジストリの値でnullが入ってしまった場合は削除する。
                        Registry.CurrentUser.DeleteSubKeyTree(ProtectIniSubKey, false);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Index -1 means custom icon bytes stored in the project, an index of 0 or more picks a
        /// built-in icon file, and any other index or a null project uses neither. If decoding
        /// fails or nothing matched, Resources/Empty.png is used. The result is null only if that
        /// fallback also fails.
        /// </summary>
        public static ImageSource LoadJobIconData(ProjectInfo info)
        {
            ImageSource result = null;
            // With a null info, the lifted comparison null == -1 is false, so this branch and the
            // one below are both skipped.
            if (info?.JobIconIndex == -1)
            {
                // custom icon
                if (info?.JobIconData != null)
                {
                    try
                    {
                        using (var memory = new MemoryStream(info.JobIconData))
                        {
                            result = DcBitmapFactory.CreateBitmap(memory).Bitmap;
                        }
                    }
                    catch { }
                }
            }
            if (info?.JobIconIndex >= 0)
            {
                try
                {
                    result = DcBitmapFactory.CreateBitmap(ProjectInfo.GetJobIconPath(info.JobIconIndex)).Bitmap;
                }
                catch { }
            }
            if (result == null)
            {
                // empty image
                try
                {
                    BitmapImage bitamp = new BitmapImage();
                    bitamp.BeginInit();
                    bitamp.UriSource = new Uri("Resources/Empty.png", UriKind.Relative);
                    bitamp.EndInit();

                    result = bitamp;

                }
                catch { }
            }

            return result;
        }

        /// <summary>
        /// Wraps every file produced by the encoder in a TargetFileInfo, in the same order. A null
        /// manager or a null file list gives an empty list, never null.
        /// </summary>
        public static IReadOnlyList<TargetFileInfo> CreateTargetFileInfo(FileEncodeManager encodeManager, SaveSetting setting)
        {
            var result = encodeManager?.ResultFiles?.Aggregate(
                new List<TargetFileInfo>(),
                (files, file) =>
                {
                    var fileInfo = new TargetFileInfo(file);
                    if (setting != null) SetFolderProperty(setting, file, fileInfo);
                    files.Add(fileInfo);
                    return files;
                });
            return result ?? new List<TargetFileInfo>();
        }

        /// <summary>
        /// Records the file's folder relative to the save folder. For example, save folder C:\Scan
        /// and file C:\Scan\A\B\x.pdf give dir C:\Scan\A\B and relative dir A\B. A file saved
        /// directly in the save folder gets no property.
        /// </summary>
        private static void SetFolderProperty(SaveSetting setting, string file, TargetFileInfo fileInfo)
        {
            string folder = setting.GetSaveFolder();
            string dir = Path.GetDirectoryName(file);
            if (dir.Contains(folder))
            {
                string relativeDir = string.Empty;
                if (dir.Length > folder.Length)
                {
                    // Skips the folder text plus one separator character. The length check above
                    // keeps this from running when dir is equal to the folder.
                    relativeDir = dir.Substring(folder.Length + 1, dir.Length - folder.Length - 1);
                }
                if (!string.IsNullOrEmpty(relativeDir))
                {
                    fileInfo.SetProperty(BaseDirectoryPropertyKey, relativeDir);
                }
            }
        }

        /// <summary>
        /// Creating the settings folder here means callers can write defaultSave.ini to the
        /// returned path at once. CreateDirectory does nothing if the folder already exists.
        /// </summary>
        public static string GetSaveSettingPath()
        {
            string defaultFolder = System.IO.Path.Combine(SpecialPath.DocumentCaptureDataFolder, "settings");
            Directory.CreateDirectory(defaultFolder);
            return System.IO.Path.Combine(defaultFolder, @"defaultSave.ini");
        }

        /// <summary>
        /// Runs one job end to end while driving the progress display. It fills in the header, runs
        /// the project on a worker task, writes counters back, and shows the result until dismissed
        /// or timed out. The returned value is 0 on every path that reaches the end.
        /// </summary>
        internal static async System.Threading.Tasks.Task<int> DoStartJob(
            JobContext context,
            ProjectManager projectManager,
            IProgressInfo progress)
        {
            // Failures while filling in the progress header, for example from a project without
            // data, are swallowed so the job still runs.
            try
            {
                // set job icon to progress window
                progress.IsBusy = true;
                progress.ProgressIcon = LoadJobIconData(context.Project);
                progress.IconBackgroundColor = Utility.JobButtonColor.GetRgbString(context.Project.JobColorIndex);
                progress.ProgressTitle = context.Project.Name;
                progress.ProgressText = DocumentCapture.Properties.Resources.Processing_Label;
                progress.ShowCloseButton = false;
            }
            catch { }

            try
            {
                // Task.Run moves device connection and project execution off the calling thread.
                // The await keeps this method suspended until the worker finishes, including the
                // wait for result confirmation.
                await Task.Run(async () => {
                    DCPLog.Info("ApplicationUtility.DoStartJob Task[START]");
                    // 接続関連の処理情報を格納する実行時専用のデータのインスタンスを生成する。
                    var deviceConnection = new DocumentCaptureCore.DeviceConnection(false);
                    // A new DeviceConnection is created for each run and attached to the context
                    // before RunProject uses it.
                    context.Connect(deviceConnection);

                    // The Uid is read before the run so counters can be written back to the stored
                    // copy of this project afterwards. Guid.Empty is used when the project is
                    // null, and the lookup then normally finds nothing.
                    var projectUid = context.Project?.Uid ?? Guid.Empty;
                    var result = await projectManager.RunProject(context);
                    // Copies the counters advanced during this run into the stored project, so the
                    // next run continues numbering from there.
                    SavePageCounterIfRequired(projectManager, context.Project, projectUid);

                    DCPLog.Info("ApplicationUtility.DoStartJob Task[END]");
                    await ProcessJobResult(progress, result);
                });
            }
            catch (AggregateException e) when (e.InnerException?.GetType() == typeof(TaskCanceledException))
            {
                // Task.Run(async ()によりキャンセル時(TaskCanceledExceptionが発生)、
                // Task全体のAggregateExceptionでくるまれているのでTaskCanceledExceptionとして捉えられないため
                // AggregateExceptionで判断している
            }
            catch (TaskCanceledException)
            {
                // 別スレッドでキャンセルイベント発生時に、本スレッドでイベントを監視するため、
                // TaskCanceledExceptionの補足を行う。関数内に記載していると、
                // 本来の正常フローの中に、Exceptionで終了したことになってしまうので関数ブロック末尾に記載している
            }
            catch (OperationCanceledException)
            {
                // ログ出力しない。
            }
            catch (Exception ex)
            {
                // Any other failure is shown as the progress text with a close button. The message
                // stays up for about 30 seconds or until the user closes it.
                progress.ProgressText = ex.Message;
                progress.Progress = 100;
                progress.ShowCancelButton = false;
                progress.ShowCloseButton = true;
                await WaitConfirmation(progress, 30);
            }
            finally
            {
                // optimize memory usage
                ProjectUtility.ForceGC();

                // Runs after success, cancellation or error. It clears the busy state and both
                // buttons so the shared progress display does not keep stale state from this job.
                progress.IsBusy = false;
                progress.ProgressIcon = null;
                progress.ShowCloseButton = false;
                progress.ShowCancelButton = false;
            }

            return 0;
        }

#pragma warning disable CS1998
        /// <summary>
        /// Marks the progress as finished and chooses the final message. License,
        /// ignored-confirmation and no-document errors stay visible for about 30 seconds, and any
        /// other result shows the completion text for about 5 seconds.
        /// </summary>
        private static async Task ProcessJobResult(IProgressInfo progress, ProjectResultCode result)
#pragma warning restore CS1998
        {
            progress.IsIndeterminateProgress = false;
            progress.Progress = 100;
            progress.ShowCloseButton = true;
            progress.ShowCancelButton = false;

            var waitTime = 5;
            switch (result)
            {
                case ProjectResultCode.ErrorNoActiveLicnse:
                    progress.ProgressText = Resources.ERROR_RUNJOB_INVALID_LICENSE;
                    waitTime = 30;
                    break;
                case ProjectResultCode.ErrorIgnoreConfirmation:
                    progress.ProgressText = DocumentCapture.Properties.Resources.Message_Error_ConfirmationIgnore;
                    waitTime = 30;
                    break;
                case ProjectResultCode.ErrorNoDocument:
                    progress.ProgressText = DocumentCapture.Properties.Resources.Message_NoDocument;
                    waitTime = 30;
                    break;
                default:
                    progress.ProgressText = DocumentCapture.Properties.Resources.Message_JobComplete;
                    break;
            }

            // The wait ends early when the user closes the progress display, because closing
            // clears IsBusy.
            await WaitConfirmation(progress, waitTime);
        }

        /// <summary>
        /// 指定された時間待機する
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="sec">待機時間を秒で指定する。</param>
        public static async Task WaitConfirmation(IProgressInfo progress, int sec)
        {
            // Polls every 100 ms and stops as soon as IsBusy is false. Because of the <= test, sec
            // = 5 allows up to 51 delays, about 5.1 seconds, and sec = 0 still waits at least one
            // 100 ms step.
            int count = 0;
            do
            {
                await Task.Delay(100);
                if (!progress.IsBusy) break;
                count++;
            } while (count <= sec * 10);
        }

        /// <summary>
        /// Builds a JobContext for the given window handle, device and project. A
        /// DummyProgressCallback serves as both the progress sink and the file-name prompt.
        /// </summary>
        internal static JobContext CreateJobContext(Window owner, DeviceInfo device, ProjectInfo projectInfo)
        {
            // The same callback object supplies the prompt delegate below, so conflict dialogs are
            // owned by the same window.
            var projectCallback = new DummyProgressCallback(owner);
            var helper = new WindowInteropHelper(owner);

            var ctx = new JobContext(helper.Handle, device, projectInfo)
            {
                ProgressCallback = projectCallback,
                FileNamePromptCallback = projectCallback.DoFileNamePrompt
            };

            // The context calls this factory each time it needs a completion dialog, so every call
            // gets a new window.
            ctx.ConfirmationDialogFactoryMethod = () =>
            {
                return new ScanCompletionWindow();
            };

            // Encoding goes through SaveController with the owner window. The encoder blocks on
            // the DoSave task's Result, so the context gets the save outcome synchronously.
            ctx.SetCustomEncoder((SaveSetting saveSetting, IImageDatabase database) =>
            {
                var save = new SaveController(saveSetting, owner, true);
                var t = save.DoSave(database, new object[0]);
                return t.Result;
            });

            return ctx;
        }
        /// <summary>
        /// Reads the silent-progress option. A failure while creating or reading the option object
        /// is logged as false.
        /// </summary>
        public static bool IsSilentProgress()
        {
            bool result = false;
            try
            {
                DocumentCaptureOption docOption = new DocumentCaptureOption();
                // Since result starts as false, |= just takes the option's value.
                result |= docOption.IsSilentProgress();
            }
            catch { }
            DCPLog.Info("AoolicationUtility.IsSilentConfig:{0}", result);
            return result;
        }


        /// <summary>
        /// Same setup as the overload above, but progress goes to the caller's callback while
        /// file-name prompts still use a DummyProgressCallback owned by this window. It also copies
        /// the silent-progress option into the context.
        /// </summary>
        internal static JobContext CreateJobContext(Window owner, DeviceInfo device, ProjectInfo pi, IProjectProgressCallback progressCallback)
        {
            DCPLog.Info("");

            var projectCallback = new DummyProgressCallback(owner);
            var helper = new WindowInteropHelper(owner);

            var ctx = new JobContext(helper.Handle, device, pi)
            {
                ProgressCallback = progressCallback,
                FileNamePromptCallback = projectCallback.DoFileNamePrompt
            };

            ctx.ConfirmationDialogFactoryMethod = () =>
            {
                return new ScanCompletionWindow();
            };

            // Read when the context is built, so a change to the option affects only contexts
            // created later.
            ctx.IsSilentProgress = IsSilentProgress();

            ctx.SetCustomEncoder((SaveSetting saveSetting, IImageDatabase database) =>
            {
                DCPLog.Info("SetCustomEncoder [START]");
                var save = new SaveController(saveSetting, owner, true);
                var t = save.DoSave(database, new object[0]);
                DCPLog.Info("SetCustomEncoder [END]");
                return t.Result;
            });

            return ctx;
        }

        /// <summary>
        /// Looks up named parts of the ToolBar's control template to hide the overflow area and
        /// remove the main panel margin. The template must already be applied for FindName to find
        /// them, and a missing part is skipped.
        /// </summary>
        public static void HideToolBarOverflowGrip(object sender)
        {
            var toolBar = sender as System.Windows.Controls.ToolBar;
            if (toolBar.Template.FindName("OverflowGrid", toolBar) is FrameworkElement overflowGrip)
            {
                overflowGrip.Visibility = Visibility.Collapsed;
            }
            if (toolBar.Template.FindName("MainPanelBorder", toolBar) is FrameworkElement mainPanelBorder)
            {
                mainPanelBorder.Margin = new Thickness();
            }
        }

        /// <summary>
        /// Page index needs driver version 6.3 or later. For example, 6.2 gives false, while 6.3
        /// and 7.0 give true. A null device or null driver info makes the lifted comparisons false.
        /// </summary>
        public static bool IsPageIndexSupported(DeviceInfo device)
        {
            if (device?.DriverInfo?.MajorVersion > 6 ||
                device?.DriverInfo?.MajorVersion == 6 && device?.DriverInfo?.MinorVersion >= 3)
            {
                return true;
            }

            return false;
        }

        internal static void SetLayout(FrameworkElement window)
        {
            string language = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // Only Arabic and Hebrew UI cultures change the element. For other cultures the
            // existing FlowDirection is left as it is.
            if (string.Compare(language, "ar", StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(language, "he", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // set right to left layout for Arabic and Hebrew
                window.FlowDirection = FlowDirection.RightToLeft;
            }
        }

        /// <summary>
        /// Reloads the project by Uid from the manager and copies into it the counters of both save
        /// settings and the index-output settings from the project that just ran. It saves through
        /// the manager only if any group changed. Exceptions, including a null source project, are
        /// swallowed.
        /// </summary>
        internal static void SavePageCounterIfRequired(ProjectManager projectManager, ProjectInfo sourceProject, Guid targetProjectUid)
        {
            try
            {
                ProjectInfo pi = projectManager.GetProjectInfo(targetProjectUid);
                if (pi == null) return;

                // Because | is not short-circuit, the project is saved once even if only a later
                // group reported a change.
                if (
                        UpdateCounterSettingsIfRequired(sourceProject.ScanProfile?.SaveSettings, pi.ScanProfile.SaveSettings) |
                        UpdateCounterSettingsIfRequired(sourceProject.ScanProfile?.SaveSettings2, pi.ScanProfile.SaveSettings2) |
                        UpdateCounterSettingsIfRequiredForIndex(sourceProject.LogOutputSettings, pi.LogOutputSettings))
                {
                    projectManager.Save(pi);
                }
            }
            catch { }
        }

        /// <summary>
        /// Update page index and save the project if required
        /// </summary>
        public static void SavePageCounterIfRequired(ProjectInfo sourceProject, string fileName)
        {
            // A missing project file means there is nothing to update, so the method returns
            // without creating one.
            if (!File.Exists(fileName)) return;

            try
            {
                // The target is loaded fresh from disk, so counters reach the file without
                // replacing the rest of its stored settings.
                ProjectInfo pi = new ProjectInfo(fileName, false);
                // The | operator runs all three updates. Each source save setting writes into the
                // matching target save setting.
                if (
                        UpdateCounterSettingsIfRequired(sourceProject.ScanProfile?.SaveSettings, pi.ScanProfile.SaveSettings) |
                        UpdateCounterSettingsIfRequired(sourceProject.ScanProfile?.SaveSettings2, pi.ScanProfile.SaveSettings2) |
                        UpdateCounterSettingsIfRequiredForIndex(sourceProject.LogOutputSettings, pi.LogOutputSettings))
                {
                    // save changes to the relevant bip
                    pi.Save(fileName);
                }
            }
            catch { }
        }

        /// <summary>
        /// Update page index and save the save setting if required
        /// </summary>
        internal static void SavePageCounterIfRequired(SaveSetting saveSetting, string fileName, bool forceSave = false)
        {
            // Loads the stored save setting, copies counters into it from the one in memory, and
            // writes it back. forceSave writes the file even when no counter is marked for saving.
            SaveSetting sav = new SaveSetting(fileName);
            if (UpdateCounterSettingsIfRequired(saveSetting, sav) || forceSave)
            {
                sav.Save(fileName);
            }
        }

        /// <summary>
        /// Finds the file, folder and sub-folder counters in both settings. For each source counter
        /// marked SaveCounter, it writes that counter's value into the target's named counter item
        /// and into every matching target counter. It returns true when at least one counter group
        /// was marked, which tells callers to save.
        /// </summary>
        private static bool UpdateCounterSettingsIfRequired(SaveSetting sourceProfile, SaveSetting targetProfile)
        {
            var saveRequired = false;

            // A source without a naming scheme has no counters. The method returns false and the
            // target is not touched.
            if (sourceProfile?.FileNamingScheme == null) return false;
            // (form) consolidate all counter
            var src = GetCounter(sourceProfile);
            var target = GetCounter(targetProfile);

            // File Counter
            if (src.FileCounter != null && src.FileCounter.SaveCounter)
            {
                // The file counter is advanced by one in the source, so the source object is
                // changed too. Folder counters below are copied without being advanced. For
                // example, source 41 becomes 42, and 42 goes to the target.
                saveRequired = true;

                // increment the file counter, and write to xml
                src.FileCounter.Counter = src.FileCounter.Counter + 1;


                // get to propagate counter to subsequent scans
                if (targetProfile.FileNamingScheme.NameItemSettings.ContainsKey(NameItemHelper.FileName_CounterItem))
                {
                    // The scheme's NameItemSettings map may hold the counter item under a fixed
                    // key, separate from the items found by walking Items, so both places are
                    // updated.
                    var fileCounter = targetProfile.FileNamingScheme.NameItemSettings[NameItemHelper.FileName_CounterItem] as CounterCharacterNamingItem;
                    if (fileCounter != null)
                    {
                        fileCounter.Counter = src.FileCounter.Counter;
                    }
                }

                // The first counter found and every counter in the list receive the same value, so
                // duplicate counter items in a name stay in step.
                if (target.FileCounter != null)
                {
                    target.FileCounter.Counter = src.FileCounter.Counter;
                    foreach (var item in target.FileCounterList)
                    {
                        item.Counter = src.FileCounter.Counter;
                    }
                }
            }

            // Folder Counter
            if (src.FolderCounter != null && src.FolderCounter.SaveCounter)
            {
                // Folder counters are copied as they are, with no increment.
                saveRequired = true;
                // get to propagate counter to subsequent scans
                if (targetProfile.FileNamingScheme.NameItemSettings.ContainsKey(NameItemHelper.FolderName_CounterItem))
                {
                    var folderCounter = targetProfile.FileNamingScheme.NameItemSettings[NameItemHelper.FolderName_CounterItem] as CounterCharacterNamingItem;
                    if (folderCounter != null)
                    {
                        folderCounter.Counter = src.FolderCounter.Counter;
                    }
                }

                // Same pattern as the file counter: the primary and all listed depth-0 folder
                // counters get the source value.
                if (target.FolderCounter != null)
                {
                    target.FolderCounter.Counter = src.FolderCounter.Counter;
                    foreach (var item in target.FolderCounterList)
                    {
                        item.Counter = src.FolderCounter.Counter;
                    }
                }
            }

            // Sub Folder Counter
            if (src.Folder2Counter != null && src.Folder2Counter.SaveCounter)
            {
                // The sub-folder counter collects directory counters found at depth 1, as assigned
                // by AppendCounterInfo.
                saveRequired = true;
                // get to propagate counter to subsequent scans
                if (targetProfile.FileNamingScheme.NameItemSettings.ContainsKey(NameItemHelper.FolderName2_CounterItem))
                {
                    var folder2Counter = targetProfile.FileNamingScheme.NameItemSettings[NameItemHelper.FolderName2_CounterItem] as CounterCharacterNamingItem;
                    if (folder2Counter != null)
                    {
                        folder2Counter.Counter = src.Folder2Counter.Counter;
                    }
                }

                if (target.Folder2Counter != null)
                {
                    target.Folder2Counter.Counter = src.Folder2Counter.Counter;
                    foreach (var item in target.Folder2CounterList)
                    {
                        item.Counter = src.Folder2Counter.Counter;
                    }
                }
            }

            // True if any counter group had SaveCounter set, even if the copied values were equal
            // to what the target already held.
            return saveRequired;
        }

        /// <summary>
        /// Counterpart for index-output settings. Only the file counter group is handled, and the
        /// counter is copied into the target's named item and file counters.
        /// </summary>
        private static bool UpdateCounterSettingsIfRequiredForIndex(LogOutputSetting sourceProfile, LogOutputSetting targetProfile)
        {
            var saveRequired = false;

            // As above, a source with no naming scheme returns false with no change.
            if (sourceProfile?.FileNamingScheme == null) return false;
            // (form) consolidate all counter
            var src = GetCounterForIndex(sourceProfile);
            var target = GetCounterForIndex(targetProfile);

            // File Counter
            if (src.FileCounter != null && src.FileCounter.SaveCounter)
            {
                // A marked file counter alone makes the caller save the project.
                saveRequired = true;

                src.FileCounter.Counter = src.FileCounter.Counter;

                // get to propagate counter to subsequent scans
                if (targetProfile.FileNamingScheme.NameItemSettings.ContainsKey(NameItemHelper.FileName_CounterItem))
                {
                    var fileCounter = targetProfile.FileNamingScheme.NameItemSettings[NameItemHelper.FileName_CounterItem] as CounterCharacterNamingItem;
                    if (fileCounter != null)
                    {
                        fileCounter.Counter = src.FileCounter.Counter;
                    }
                }

                if (target.FileCounter != null)
                {
                    target.FileCounter.Counter = src.FileCounter.Counter;
                    foreach (var item in target.FileCounterList)
                    {
                        item.Counter = src.FileCounter.Counter;
                    }
                }
            }


            return saveRequired;
        }

        #region Csv select

        /// <summary>
        /// Counters found in one naming scheme, grouped by position. Each group has the first match
        /// and a list of all matches, filled by AppendCounterInfo.
        /// </summary>
        private class CounterInfo
        {
            /// <summary>
            /// First counter of each kind found in item order. It stays null when the scheme has
            /// none of that kind.
            /// </summary>
            public CounterCharacterNamingItem FileCounter;
            public CounterCharacterNamingItem FolderCounter;
            public CounterCharacterNamingItem Folder2Counter;
            public CounterCharacterNamingItem IndexCounter;

            /// <summary>
            /// Every counter of each kind, including the first, so all copies can be set to the
            /// same value.
            /// </summary>
            public List<CounterCharacterNamingItem> FileCounterList = new List<CounterCharacterNamingItem>();
            public List<CounterCharacterNamingItem> FolderCounterList = new List<CounterCharacterNamingItem>();
            public List<CounterCharacterNamingItem> Folder2CounterList = new List<CounterCharacterNamingItem>();
            public List<CounterCharacterNamingItem> IndexCounterList = new List<CounterCharacterNamingItem>();
        }

        /// <summary>
        /// Walks the top-level naming items in order and sorts counters by whether they sit in a
        /// directory part and at which folder depth. Counters inside a group are sorted by the
        /// group's IsDirectory flag.
        /// </summary>
        private static CounterInfo GetCounter(SaveSetting saveSettings)
        {
            var info = new CounterInfo();


            // Depth counts directory items already passed. It starts at 1 when job separation
            // creates folders and a child separation level is active, so the first named directory
            // then counts as a sub-folder.
            int directoryDepth = 0;

            // DS operation pack
            if (saveSettings.JobSeparationSettings.UseJobSeparation && saveSettings.JobSeparationSettings.Action == SeparatorAction.CreateFolder)
            {
                // MS operation pack
                if (saveSettings.JobSeparationSettings.Child?.UseJobSeparation ?? false)
                {
                    directoryDepth++;
                }
            }

            // Depth rises after a directory item is handled, so counters in the first directory
            // item are at the starting depth and counters in the next one are one level deeper.
            foreach (var item in saveSettings.FileNamingScheme.Items)
            {
                if (item is NamingGroupSchemeItem group)
                {
                    foreach (var subItem in group.Items)
                    {
                        if (subItem is CounterCharacterNamingItem groupCounterItem)
                        {
                            AppendCounterInfo(info, directoryDepth, item.IsDirectory, groupCounterItem);
                        }
                    }
                }

                // A top-level counter uses its own IsDirectory flag. Counters nested in a group
                // were handled above.
                if (item is CounterCharacterNamingItem counterItem)
                {
                    AppendCounterInfo(info, directoryDepth, item.IsDirectory, counterItem);
                }

                if (item.IsDirectory) directoryDepth++;
            }

            return info;
        }
        // TS start
        private static CounterInfo GetCounterForIndex(LogOutputSetting logoutputsettings)
        {
            // Same walk as GetCounter, but depth always starts at 0 because index-output settings
            // have no job separation.
            var info = new CounterInfo();

            int directoryDepth = 0;

            foreach (var item in logoutputsettings.FileNamingScheme.Items)
            {
                if (item is NamingGroupSchemeItem group)
                {
                    foreach (var subItem in group.Items)
                    {
                        if (subItem is CounterCharacterNamingItem groupCounterItem)
                        {
                            AppendCounterInfo(info, directoryDepth, item.IsDirectory, groupCounterItem);
                        }
                    }
                }
                if (item is CounterCharacterNamingItem counterItem)
                {
                    AppendCounterInfo(info, directoryDepth, item.IsDirectory, counterItem);
                }

                if (item.IsDirectory) directoryDepth++;
            }

            return info;
        }
        // TS end
        private static void AppendCounterInfo(CounterInfo counterInfo, int directoryDepth, bool isDirectory, CounterCharacterNamingItem counterItem)
        {
            // Directory counters at depth 0 go to the folder group and those at depth 1 to the
            // sub-folder group. Directory counters at depth 2 or more are ignored. Non-directory
            // counters go to the file group. The first counter in each group is kept as its
            // primary.
            if (isDirectory)
            {
                if (directoryDepth == 0)
                {
                    if (counterInfo.FolderCounter == null) counterInfo.FolderCounter = counterItem;
                    counterInfo.FolderCounterList.Add(counterItem);
                }
                // バリアブルフォルダ対応
                if (directoryDepth == 1)
                {
                    if (counterInfo.Folder2Counter == null) counterInfo.Folder2Counter = counterItem;
                    counterInfo.Folder2CounterList.Add(counterItem);
                }
            }
            // バリアブルフォルダ対応
            else
            {
                if (counterInfo.FileCounter == null) counterInfo.FileCounter = counterItem;
                counterInfo.FileCounterList.Add(counterItem);
            }
        }

        #endregion
        #region CSV(SelectExtension)

        /// <summary>
        /// シリアル情報をテキスト情報に整形
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public static string ConvertSerialNumberToText(string serialNumber)
        {
            // Only a value of exactly 23 characters is regrouped, as 7-4-4-4-4. For example,
            // ABCDEFG1111222233334444 becomes ABCDEFG-1111-2222-3333-4444. Null, empty or other
            // lengths are returned unchanged.
            int SERIAL_BASE_COUNT = 23;

            var enterprise = serialNumber;
            // 変換できる場合は表示用に情報を調整する
            if (!string.IsNullOrEmpty(serialNumber) && serialNumber.Length == SERIAL_BASE_COUNT)
            {
                enterprise = serialNumber.Substring(0, 7);
                enterprise += "-";
                enterprise += serialNumber.Substring(7, 4);
                enterprise += "-";
                enterprise += serialNumber.Substring(11, 4);
                enterprise += "-";
                enterprise += serialNumber.Substring(15, 4);
                enterprise += "-";
                enterprise += serialNumber.Substring(19, 4);
            }

            return enterprise;
        }

        public static string ConvertHardwareKeyToText(string hardwareKey)
        {
            // Only a value of exactly 24 characters is split into six groups of four. For example,
            // AAAABBBBCCCCDDDDEEEEFFFF becomes AAAA-BBBB-CCCC-DDDD-EEEE-FFFF. Anything else is
            // returned as given.
            int KEY_BASE_COUNT = 24;

            var _hardwareKey = hardwareKey;
            // 変換できる場合は表示用に情報を調整する
            if (!string.IsNullOrEmpty(hardwareKey) && hardwareKey.Length == KEY_BASE_COUNT)
            {
                _hardwareKey = hardwareKey.Substring(0, 4);
                _hardwareKey += "-";
                _hardwareKey += hardwareKey.Substring(4, 4);
                _hardwareKey += "-";
                _hardwareKey += hardwareKey.Substring(8, 4);
                _hardwareKey += "-";
                _hardwareKey += hardwareKey.Substring(12, 4);
                _hardwareKey += "-";
                _hardwareKey += hardwareKey.Substring(16, 4);
                _hardwareKey += "-";
                _hardwareKey += hardwareKey.Substring(20, 4);
            }

            return _hardwareKey;
        }

        /// <summary>
        /// Turns displayed or typed text back into a bare key. For example, " aaaa-bbbb " becomes
        /// AAAABBBB. Null or empty input is returned as it is.
        /// </summary>
        public static string ConvertTextToKey(string text)
        {
            var outKey = text;
            
            // 入力されたキーから区切り文字を除去する
            if (!string.IsNullOrEmpty(outKey))
            {
                // ToUpper uses the current culture, so letter case mapping follows the user's
                // locale. Every dash is removed, wherever it appears.
                outKey = outKey.Trim().ToUpper().Replace("-", "");
            }
           
            return outKey;
        }
        #endregion CSV(SelectExtension)

    }

}
