/*
 * Runs a scan job from start to finish. It fills in job and analytics details, drives the device
 * scan, and turns the scanned images into output files that it passes to the project's action.
 * After the scan, RunProject takes one of three paths: a two-stream job, a two-stream simple scan,
 * or a single stream. The single-stream path is either a fast batch that renames or merges raw
 * files, or a full image-database pipeline with separation and encoding. Shared state lives in the
 * JobContext, in static analytics fields and in the per-model action store map.
 */
using Mivolix.Action;
using Mivolix.DocumentCaptureCore;
using Mivolix.Imaging;
using Mivolix.Imaging.Filter;
using Mivolix.Imaging.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DocumentCapture;
using Mivolix.DocumentCaptureCore.ImagingCore;
using System.Linq;
using System.Globalization;

namespace DocumentCaptureCore
{
    /// <summary>
    /// Stateless apart from the static action store map and the analytics fields it writes, so
    /// concurrent jobs share both.
    /// </summary>
    public static class JobRunnerImpl
    {
        /// <summary>
        /// Property key that CreateFileDatabase sets on a target file to hold its folder relative
        /// to the save folder.
        /// </summary>
        const string DirectoryKey = "RelativeDir";
        /// <summary>
        /// Action stores keyed by device model id. GetActionStore overwrites the entry with a
        /// freshly built store on every call, so the map holds the latest store per model. It is
        /// static and unsynchronised, so all jobs in the process share it.
        /// </summary>
        static Dictionary<int, ActionStore> _stores = new Dictionary<int, ActionStore>();
        /// <summary>
        /// Wraps each encoded file in a TargetFileInfo and tags it with its subfolder below the
        /// save folder when a setting is given. Files outside the save folder get no tag. The
        /// encoder's annotations are passed through unchanged.
        /// </summary>
        internal static FilesDatabase CreateFileDatabase(FileEncodeManager encodeManager, SaveSetting setting)
        {
            var targets = new List<TargetFileInfo>();
            foreach (var file in encodeManager.ResultFiles)
            {
                var target = new TargetFileInfo(file);
                if (setting != null) {
                    var baseFolder = setting.GetSaveFolder();
                    var saveDir = Path.GetDirectoryName(file);

                    // The relative part is taken only when the file's directory text contains the
                    // base folder; otherwise the target keeps no directory property.
                    if (saveDir.Contains(baseFolder)) {
                        string dir = String.Empty;
                        // Skips the base folder plus one separator. With base "C:\Scan" and file
                        // "C:\Scan\A\B\x.pdf", saveDir is "C:\Scan\A\B" and dir becomes "A\B". A
                        // file directly in the base folder has equal lengths and leaves dir empty.
                        if (saveDir.Length > baseFolder.Length) {
                            dir = saveDir.Substring(baseFolder.Length + 1,saveDir.Length-baseFolder.Length-1);
                        }

                        // An empty relative path means the file sits in the save folder itself, so
                        // no property is written.
                        if (!String.IsNullOrEmpty(dir)) {
                            target.SetProperty(DirectoryKey, dir);
                        }
                    }
                }
                targets.Add(target);
            }
            return new FilesDatabase(targets, encodeManager.Annotations);
        }

        /// <summary>
        /// Run project
        /// 'Job'の実行
        /// </summary>
        /// <param name="context">JobContext object</param>
        /// <param name="processDelegate">ProcessDelegate以下の実体</param>
        /// <returns>ProjectResultCode object</returns>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        public async static Task<ProjectResultCode> RunProject(JobContext context, DeviceRunner.ScanProcessDelegate processDelegate, string jobFileName)
        {
            // Both profile values are captured before UpdateScannerBlankPageSkip can rewrite them,
            // and the finally block below puts them back after the scan.
            bool blankPageSkip = context.Project.ScanProfile.BlankPageSkip;
            string customDSData = context.Project.ScanProfile.CustomDSData;
            var result = ScanResult.Success;
            DCPLog.Info("JobRunner.RunProject");
            // May switch off scanner-side blank page skipping in the profile and return the level
            // at which blank pages are detected in software after the scan. Off means no software
            // detection.
            var shouldPerformBlankDetection = UpdateScannerBlankPageSkip(context.Project, null);
            // The temporary project must exist before the scan context reads ScanSettingFile; the
            // finally block below deletes it with DeleteProjectFile.
            context.MakeTempProject();

            // Fills ExecutionInfo before scanning so the start time and destination are known even
            // if later steps fail.
            SetRunProjectInfo(context);
            // Analytics labels are best effort; any exception while setting them is swallowed so
            // the scan still runs.
            try
            {
                GoogleAnalytics4.GA_LabelScanner = context.Device.DriverInfo.Name;
                GoogleAnalytics4.GA_CategoryScan = context.Project.IsSimpleScan ? GALabel.SCAN_SIMPLE : GALabel.SCAN_JOB;
                GoogleAnalytics4.GA_LabelConnection = context.Device.isConnectUSB ? GALabel.CONNECTION_USB : GALabel.CONNECTION_NETWORK;
                // A method label already set by the caller is kept; only the unknown marker is
                // replaced by the push default.
                if (GoogleAnalytics4.GA_LabelMethod == GALabel.METHOD_UNKNOWN)
                {
                    GoogleAnalytics4.GA_LabelMethod = GALabel.METHOD_PUSH;
                }

                GoogleAnalytics4.SCAN_DETAIL_SCAN = context.Project.IsSimpleScan ? (int)GoogleAnalytics4.ScanDetailButton.SIMPLE_SCAN : (int)GoogleAnalytics4.ScanDetailButton.SCAN;
                GoogleAnalytics4.SCAN_DETAIL_CONNECTION = GoogleAnalytics4.GA_LabelConnection == GALabel.CONNECTION_USB ? (int)GoogleAnalytics4.ScanDetailConnection.USB : (int)GoogleAnalytics4.ScanDetailConnection.NETWORK;
                // A value of -1 marks an unset detail method, which then defaults to push.
                if (GoogleAnalytics4.SCAN_DETAIL_METHOD == -1)
                {
                    GoogleAnalytics4.SCAN_DETAIL_METHOD = (int)GoogleAnalytics4.ScanDetailMethod.PUSH;
                }
            }
            catch { }
            ScanImageResult resultAll;
            try
            {
                // DoScan receives a fresh ScanContext built from the (possibly modified) profile;
                // its result code and image list drive the branching below.
                resultAll = await DeviceRunner.DoScan(CreateScanContext(context), processDelegate, jobFileName);
                result = resultAll.Code;
            }
            finally
            {
                // The restore runs even when DoScan throws, so the saved project settings never
                // keep the temporary blank-skip change.
                context.Project.ScanProfile.BlankPageSkip = blankPageSkip;
                context.Project.ScanProfile.CustomDSData = customDSData;
                context.Project.DeleteProjectFile();
            }

            // Busy maps straight to its own code. A failure with zero images also deletes whatever
            // files were produced. Zero images with any other code returns no-document and leaves
            // the files in place.
            if (result == ScanResult.Busy)
            {
                return ProjectResultCode.ErrorScannerBusy;
            }
            else if (result == ScanResult.Failure && resultAll?.ImageCount == 0)
            {
                CleanUpScannnedFiles(resultAll?.Files);
                return ProjectResultCode.ErrorNoDocument;
            }
            else if (resultAll?.ImageCount == 0)
            {
                return ProjectResultCode.ErrorNoDocument;
            }

            // Post-scan processing runs only after the wrapper's WaitOneAsync completes. The
            // wrapper is disposed when the using block exits, including early returns.
            using (var mutex = new JobRunner.MutexWrapper())
            {
                await mutex.WaitOneAsync();
        
                var code = ProjectResultCode.Success;
                // A multi-stream job processes both streams in one pass (ProcessMultiStreamFiles).
                // A multi-stream simple scan runs ProcessFiles once per stream. Anything else
                // treats all images as one stream.
                if (context.Project.ScanProfile.IsMultiStream && !context.Project.IsSimpleScan)
                {
                    code = await ProcessMultiStreamFiles(context, resultAll, shouldPerformBlankDetection);
                }
                else if (context.Project.ScanProfile.IsMultiStream)
                {
                    // The image database is reset between the two streams, and the returned code
                    // is that of the second stream; the first stream's code is overwritten.
                    var results = SplitAsMultiStream(resultAll);
                    code = await ProcessFiles(context, results[0], shouldPerformBlankDetection);
                    context.ImageDatabaseFactory.ResetImageDatabase();
                    context.CurrentStageName = "ResetViewForSecondStream";
                    code = await ProcessFiles(context, results[1], shouldPerformBlankDetection);
                }
                else
                {
                    code = await ProcessFiles(context, resultAll, shouldPerformBlankDetection);
                }

                // Project-level analytics are sent after processing, whichever branch ran, before
                // the mutex is released.
                SendProjectInformation(context.Project);
                return code;
            }
        }
        /// <summary>
        /// スキャンコンテキストを作成する
        /// </summary>
        /// <param name="context">スキャンに渡すコンテキスト情報</param>
        /// <returns>生成されたスキャンコンテキスト</returns>
        private static ScanContext CreateScanContext(JobContext context)
        {
            // Preview is forced off, and the confirmation-per-batch mode follows the profile's
            // ShowConfirmation.
            ScanContext scanCtx =
                new ScanContext(
                    context.ParentWindowHandle,
                    context.Device.DriverInfo.Name,
                    context.Project.ScanSettingFile,
                    context.Device.ConnectInfo)
                {
                    IsPreviewScan = false,
                    IsSilent = context.IsSilent,
                    IsContinueScanMode = context.Project.ScanProfile.ShowConfirmation
                };
            // Continue mode is set for auto feed when either of the two auto-feed options is on.
            scanCtx.IsAFMContinueScanMode = context.Project.ScanProfile.AutoFeedMode || context.Project.ScanProfile.ContinueAutoFeedMode;
            scanCtx.CanFastBatch = context.CanFastBatch;
            scanCtx.IsMultiStream = context.Project.ScanProfile.IsMultiStream;
            // CustomDSData is read here after UpdateScannerBlankPageSkip may have rewritten it, so
            // the scan uses the blank-skip-free driver data.
            scanCtx.IsExistsSsfFile = !string.IsNullOrEmpty(context.Project.ScanProfile.CustomDSData);
            scanCtx.IsJobMode = true;
            scanCtx.ConfirmationDialogFactoryMethod = context.ConfirmationDialogFactoryMethod;
            scanCtx.IsSilentProgress = context.IsSilentProgress;
            scanCtx.PipeServerHandleString = context.PipeServerHandleString;
            // The operation-panel handler is attached before Connnect so that no panel change
            // after connecting is missed.
            scanCtx.ScanOperationPanelChanged += context.ScanOperationPanelDelegate;
            scanCtx.Connnect(context.DeviceConnection);
            return scanCtx;
        }

        /// <summary>
        /// Fills ExecutionInfo with job name, start time, destination type and name, user, machine,
        /// driver and connection details. A null context does nothing.
        /// </summary>
        private static void SetRunProjectInfo(JobContext context)
        {
            if (context == null)
                return;

            DeviceInfo device = context.Device;
            ProjectInfo project = context.Project;
            // The destination type is the action manager's Name, or empty when the device has no
            // store or the project has no action.
            ActionManager tran = GetActionManager(device, project);
            string destinationType = tran == null ? String.Empty : tran.Name;
            string ip;
            // Returns the interface kind name and, through ip, the device address; both go into
            // ExecutionInfo below.
            string infKindName = Utility.GetDeviceInterfaceInfo(context.Device, out ip);

            context.ExecutionInfo.JobName = project.Name;
            // Formatted with the invariant culture, so digits and separators do not depend on the
            // user's locale. The K specifier appends the time-zone offset for local times.
            context.ExecutionInfo.JobStarted = context.DateStarted.ToString("yyyy-MM-ddTHH:mm:ssK", System.Globalization.CultureInfo.InvariantCulture);
            context.ExecutionInfo.DestinationType = destinationType;
            context.ExecutionInfo.DestinationName = string.Empty;

            var actProj = project?.Action;
            var store = GetActionStore(context.Device);


            // The destination name is the created action's Name; it stays empty when the project
            // has no action or CreateAction returns null.
            if (actProj != null)
            {
                var action = store.CreateAction(actProj.TypeId, actProj.Uid);
                context.ExecutionInfo.DestinationName = action?.Name ?? string.Empty;
            }

            context.ExecutionInfo.UserName = Environment.UserName;
            context.ExecutionInfo.MachineName = Environment.MachineName;
            context.ExecutionInfo.Driver = device.DriverInfo.Name;
            context.ExecutionInfo.IpAddress = ip;
            context.ExecutionInfo.JobRequestInterface = infKindName;
        }

        /// <summary>
        /// Handles a two-stream job. Images alternate between streams, and each stream gets duplex
        /// marking, blank detection and separation with its own save settings. The second stream is
        /// saved first, and the first stream is saved only if that produced files. Only the first
        /// stream's files go to the action, deletion and logging.
        /// </summary>
        private async static Task<ProjectResultCode> ProcessMultiStreamFiles(JobContext context, ScanImageResult imageResult, BlankPageDetectionLevel shouldPerformBlankDetection)
        {
            DCPLog.Info("");
            var code = ProjectResultCode.Success;

            // Writes the job name into both streams' naming schemes before any file name is
            // generated.
            SetupMetadata(context);
            await Task.Run(() => {
                // Even scan indexes form stream one and odd indexes stream two; see
                // SplitAsMultiStream.
                var scanImages = SplitAsMultiStream(imageResult);
                var imageDb = context.ImageDatabaseFactory.CreateNewImageDatabase(scanImages[0]);
                IImageDatabase innerDb2 = null;
                // Stage names are assigned in sequence. Whatever observes CurrentStageName sees
                // each transition, so consecutive assignments are not redundant.
                context.CurrentStageName = "BeforeScanConfirmation";
                context.CurrentStageName = "ScanConfirmation";
                try
                {
                    // Backside marking reads ActualPageIndex, so it has to run before separation
                    // and naming use Duplex.Backside.
                    if (IsDuplex(context.Project.ScanProfile))
                    {
                        SetDuplexBackside(imageDb);
                    }
                    if (shouldPerformBlankDetection != BlankPageDetectionLevel.Off)
                    {
                        SetBlankPageAsRemovable(imageDb, shouldPerformBlankDetection);
                    }
                    // Throws OperationCanceledException when separation does not return OK; the
                    // catch below swallows it and the current code is kept.
                    ProcessJobSeparation(context, context.Project.ScanProfile.SaveSettings, imageDb);
                    // When recognition results must be confirmed, the stage change hands control
                    // to that step and MRZ properties are not applied here.
                    if (JobContext.GetIsRecognitionConfirmationRequired(context.Project.ScanProfile.SaveSettings, context.Project.LogSettings))
                    {
                        context.CurrentStageName = "RecognitionResultConfirmation";
                    }
                    else
                    {
                        ApplyMRZProperty(imageDb, context);
                    }

                    object virtualDir = null;
                    // With confirmation on, stream one is saved virtually now so it can be
                    // confirmed. The real save later reuses the returned virtualDir through
                    // SaveFilesWithVirtualDir.
                    if (context.Project.ScanProfile.SaveSettings.ShowConfirmation)
                    {
                        virtualDir = VirtualSaveFiles(context, imageDb, false);
                    }

                    // Signals a view reset before stream two's database is created, so any viewer
                    // switches streams.
                    context.CurrentStageName = "ResetViewForSecondStream";
                    innerDb2 = context.ImageDatabaseFactory.CreateNewImageDatabase(scanImages[1]);

                    context.CurrentStageName = "ScanConfirmation";
                    if (IsDuplex(context.Project.ScanProfile))
                    {
                        SetDuplexBackside(innerDb2);
                    }
                    if (shouldPerformBlankDetection != BlankPageDetectionLevel.Off)
                    {
                        SetBlankPageAsRemovable(innerDb2, shouldPerformBlankDetection);
                    }
                    ProcessJobSeparation(context, context.Project.ScanProfile.SaveSettings2, innerDb2);
                    if (JobContext.GetIsRecognitionConfirmationRequired(context.Project.ScanProfile.SaveSettings2, context.Project.LogSettings2))
                    {
                        context.CurrentStageName = "RecognitionResultConfirmation";
                    } else
                    {
                        ApplyMRZProperty(innerDb2, context);
                    }

                    // Stream two is saved with SaveSettings2. Its file count alone decides whether
                    // stream one continues: zero files gives ErrorNoDocument and stops here.
                    FilesDatabase filesDataBase = SaveFiles(context, innerDb2, true);
                    code = GetResultCode(filesDataBase.Files.Count);
                    if (code == ProjectResultCode.Success)
                    {
                        FilesDatabase processedFilesDataBase = null;
                        if (context.Project.ScanProfile.SaveSettings.ShowConfirmation)
                        {
                            // The virtual directory from VirtualSaveFiles is only valid for stream
                            // one, which is why isSecond is false here.
                            processedFilesDataBase = SaveFilesWithVirtualDir(context, imageDb, false, virtualDir);
                        }
                        else
                        {
                            processedFilesDataBase = SaveFiles(context, imageDb, false);
                        }

                        if (processedFilesDataBase.Files?.Count > 0)
                        {
                            var handler = context.ProgressCallback?.ActionProgressChangedEvent;
                            // Only stream one's files are given to the action; stream two's output
                            // stays where SaveFiles wrote it.
                            DoAction(context, processedFilesDataBase.Files);
                        }
                        // Runs even when no files were produced; with an empty collection it
                        // deletes nothing.
                        DeleteSentFiles(context, processedFilesDataBase.Files);

                        if (processedFilesDataBase.FileAnnotations != null && ShouldOutputLog(context.Project.LogSettings))
                        {
                            // Annotations are copied back into the image database only when some
                            // log is wanted, because WriteLog reads them from there.
                            UpdateDatabaseProperties(context, imageDb, processedFilesDataBase.FileAnnotations);
                        }

                        // The final code reflects stream one's file count and replaces the code
                        // set from stream two.
                        code = GetResultCode(processedFilesDataBase.Files.Count);
                        if (ShouldOutputLog(context.Project.LogSettings))
                        {
                            WriteLog(context.Project, imageDb, processedFilesDataBase);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Cancellation from separation ends processing quietly. Any other exception is
                    // rethrown after the finally block disposes both databases.
                    if (!(ex.GetOriginalException() is OperationCanceledException))
                        throw;
                }
                finally
                {
                    // Disposal failures are ignored so they cannot hide the processing result or
                    // exception; innerDb2 is still null if stream two never started.
                    try
                    {
                        (imageDb as IDisposable)?.Dispose();
                        (innerDb2 as IDisposable)?.Dispose();
                    }
                    catch
                    {
                    }
                }
            });

            // A silent run cannot show the confirmation the profile asks for. Unless a push-scan
            // panel handles it, a successful result becomes ErrorIgnoreConfirmation. The same rule
            // appears in ProcessFiles.
            if (context.IsSilent
                && context.Project.ScanProfile.ShowConfirmation
                && !context.IsPushScanPanelOperationMode
                && code == ProjectResultCode.Success)
            {
                return ProjectResultCode.ErrorIgnoreConfirmation;
            }

            return code;
        }

        /// <summary>
        /// Runs the single-stream pipeline on a worker thread, then applies the silent-confirmation
        /// rule to its result.
        /// </summary>
        private async static Task<ProjectResultCode> ProcessFiles(JobContext context, ScanImageResult imageResult, BlankPageDetectionLevel shouldPerformBlankDetection)
        {
            DCPLog.Info("BlankPageDetectionLevel = {0}", shouldPerformBlankDetection.ToString());
            var code = ProjectResultCode.Success;
            SetupMetadata(context);
            await Task.Run(() => {
                // code is captured by the lambda and read only after the await, so the assignment
                // is visible.
                code = ProcessSingleFileStream(context, imageResult, shouldPerformBlankDetection);
            });

            if (context.IsSilent
                && context.Project.ScanProfile.ShowConfirmation
                && !context.IsPushScanPanelOperationMode
                && code == ProjectResultCode.Success)
            {
                return ProjectResultCode.ErrorIgnoreConfirmation;
            }

            return code;
        }

        /// <summary>
        /// Writes the job name into SaveSettings, and into SaveSettings2 when a second stream is
        /// configured.
        /// </summary>
        private static void SetupMetadata(JobContext context)
        {
            SetupJobNameText(context.Project.Name, context.Project.ScanProfile.SaveSettings);
            if (context.Project.ScanProfile.SaveSettings2 != null)
            {
                SetupJobNameText(context.Project.Name, context.Project.ScanProfile.SaveSettings2);
            }
        }

        /// <summary>
        /// Sets the Text property of every JobNameNamingItem, both at top level and one level
        /// inside naming groups. Items nested deeper than one group are not visited.
        /// </summary>
        private static void SetupJobNameText(string jobName, SaveSetting setting)
        {
            foreach (INamingSchemeItem namingScheme in setting.FileNamingScheme.Items)
            {
                NamingGroupSchemeItem group = namingScheme as NamingGroupSchemeItem;
                if (group != null)
                {
                    foreach (INamingSchemeItem item in group.Items)
                    {
                        JobNameNamingItem jobNameItem = item as JobNameNamingItem;
                        if (jobNameItem != null)
                        {
                            jobNameItem.SetProperty("Text", jobName);
                        }
                    }
                }
                else
                {
                    JobNameNamingItem jobNameNamingItem = namingScheme as JobNameNamingItem;
                    if (jobNameNamingItem != null)
                    {
                        jobNameNamingItem.SetProperty("Text", jobName);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses between the fast batch, which works on the raw scanned files, and the full
        /// pipeline. The full pipeline merges images into a database, marks duplex and blank pages,
        /// separates, saves, runs the action and logs.
        /// </summary>
        private static ProjectResultCode ProcessSingleFileStream(JobContext context, ScanImageResult scanImages, BlankPageDetectionLevel shouldPerformBlankDetection)
        {
            DCPLog.Info("");
            var code = ProjectResultCode.Success;

            if (context.CanFastBatch)
            {
                code = DoFastBatch(context, scanImages, code);
            }
            else
            {
                // The merged database holds all pages; it is disposed in the finally block below
                // except on the simple-scan early return.
                IImageDatabase imageDb = context.ImageDatabaseFactory.MergeImageDatabase(scanImages);

                context.CurrentStageName = "BeforeScanConfirmation";
                context.CurrentStageName = "ScanConfirmation";

                // A simple scan stops after the confirmation stage and reports success; no
                // separation, saving or action happens here.
                if (context.Project.IsSimpleScan)
                {
                    return ProjectResultCode.Success;
                }

                try
                {
                    if (IsDuplex(context.Project.ScanProfile))
                    {
                        SetDuplexBackside(imageDb);
                    }
                    if (shouldPerformBlankDetection != BlankPageDetectionLevel.Off)
                    {
                        SetBlankPageAsRemovable(imageDb, shouldPerformBlankDetection);
                    }
                    // ProcessFileStream does separation, saving, the action, deletion and
                    // annotation copy-back; its file count then sets the code.
                    var filesDataBase = ProcessFileStream(context, imageDb);
                    code = GetResultCode(filesDataBase.Files.Count);
                    if (ShouldOutputLog(context.Project.LogSettings))
                    {
                        WriteLog(context.Project, imageDb, filesDataBase);
                    }
                }
                catch (Exception ex)
                {
                    // Cancellation returns the code as it stands. That is still Success when the
                    // cancel comes from inside ProcessFileStream, because the assignment above has
                    // not run.
                    if (ex.GetOriginalException() is OperationCanceledException)
                        return code;

                    throw;
                }
                finally
                {
                    try
                    {
                        (imageDb as IDisposable)?.Dispose();
                    }
                    catch
                    {
                    }
                }
            }

            return code;
        }

        /// <summary>
        /// Fast batch path: marks backsides on an InnerImageDB over the raw files, then renames or
        /// merges the files directly without re-encoding. It runs the action on the results, logs,
        /// and deletes sent files. It returns the code it was given unchanged.
        /// </summary>
        private static ProjectResultCode DoFastBatch(JobContext context, ScanImageResult scanImages, ProjectResultCode code)
        {
            DCPLog.Info("");
            using (var innerDb = new InnerImageDB(scanImages))
            {
                IReadOnlyCollection<IFileInfo> targets = new List<TargetFileInfo>();
                try
                {
                    //Duplex
                    if (IsDuplex(context.Project.ScanProfile))
                    {
                        SetDuplexBackside(innerDb);
                    }

                    // Path-length failures are rethrown with the localized message; other
                    // exceptions propagate, and the using block disposes the database either way.
                    targets = GenerateFastBatchResult(context, scanImages.Files.ToList(), innerDb);
                }
                catch (System.IO.PathTooLongException)
                {
                    throw new System.IO.PathTooLongException(Properties.Resources.Message_TooLongPathError);
                }

                // The action is skipped when nothing was produced, for example when every file was
                // skipped by a SkipFileSaveException.
                if (targets.Count > 0)
                {
                    DoAction(context, targets);
                }

                // Logging failures are swallowed so that a log problem cannot stop sent files from
                // being deleted.
                try
                {
                    if (ShouldOutputLog(context.Project.LogSettings))
                    {
                        WriteFastBatchLog(context, targets);
                    }
                }
                catch
                {
                }

                DeleteSentFiles(context, targets);
            }

            return code;
        }

        /// <summary>
        /// Rebuilds an ImageDatabase from the fast batch output files. It runs separation and
        /// creates annotations on that database so WriteLog can read page counts and index values.
        /// It then writes the log with no FilesDatabase, which selects the fast-batch document log.
        /// </summary>
        private static void WriteFastBatchLog(JobContext context, IReadOnlyCollection<IFileInfo> outFiles)
        {
            using (var imageDb = new ImageDatabase())
            {
                foreach (var f in outFiles)
                {
                    imageDb.AddImage(f.FileName);
                }

                // imageFiles and imagesFiles are built in parallel, index for index, as
                // AnnotationGenerator expects.
                var imageFiles = new List<IImageFile>();
                var imagesFiles = new List<string>();
                for (int i = 0; i < imageDb.ItemCount; i++)
                {
                    IImageFile imageFile = imageDb.GetImageFile(i);
                    imageFiles.Add(imageFile);
                    imagesFiles.Add(imageFile.FileName);
                }

                var saveSettings = context.Project.ScanProfile.SaveSettings;
                // Separation is run on the rebuilt database only to produce the page properties
                // the log needs; files are not re-split.
                ProcessJobSeparation(context, saveSettings, imageDb);
                var properties = AnnotationGenerator.CreateAnnotationList(context.Project.ScanProfile.SaveSettings, imageFiles, imagesFiles);
                UpdateDatabaseProperties(context, imageDb,properties);
                ApplyMRZProperty(imageDb, context);

                WriteLog(context.Project, imageDb, null, outFiles);
            }
        }

        /// <summary>
        /// Produces the fast batch output list. PDF output with more than one scanned file is
        /// merged into one document named from index 0. Every other case moves each scanned file to
        /// its generated name plus the format's extension.
        /// </summary>
        private static IReadOnlyCollection<IFileInfo> GenerateFastBatchResult(JobContext context, IReadOnlyList<string> files, InnerImageDB imageDb)
        {
            DCPLog.Info("");
            var nameGenerator = CreateFileNameGenerator(context);
            // Backside flags are copied into the name generator by page index, so names can depend
            // on front or back side. Only boolean values are copied.
            nameGenerator?.Initialize();

            var outFiles = new List<TargetFileInfo>();
            for (var i = 0; i < imageDb.ItemCount; i++)
            {
                var backside = imageDb.GetImageProperty(i, "Duplex.Backside");
                if (backside is bool)
                {
                    nameGenerator.SetValue(i, "Duplex.Backside", backside);
                }
            }

            // Example: three scanned files with PDF format give one merged file; three files with
            // JPEG give three renamed files. A single PDF file takes the rename path.
            if (context.Project.ScanProfile.SaveSettings.Format == SaveFormat.PDF && files.Count > 1)
            {
                try
                {
                    // The extension is added after merging, so outFileBasename is the path without
                    // extension.
                    string outFileBasename = nameGenerator.CreateFileName(0);
                    System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                    sw.Start();

                    DocumentCapture.PDFEncodeManager.Merge(context.Project.ScanProfile.SaveSettings, files, outFileBasename, context.ProgressCallback?.SaveProgressChangedEvent);

                    sw.Stop();

                    var outFile = new TargetFileInfo(outFileBasename + SaveSetting.GetFileExtension(context.Project.ScanProfile.SaveSettings.Format));
                    outFiles.Add(outFile);
                }
                catch (SkipFileSaveException ex)
                {
                    DCPLog.Info(ex?.Message);
                }
            }
            else
            {
                for (var i = 0; i < files.Count; i++)
                {
                    string tmp = null;
                    try
                    {
                        tmp = nameGenerator.CreateFileName(i);
                        // An empty generated name is turned into an IOException, which is not
                        // caught in this method and ends the fast batch.
                        if (String.IsNullOrEmpty(tmp))
                        {
                            throw new System.IO.IOException();
                        }

                    }
                    catch (SkipFileSaveException ex)
                    {
                        DCPLog.Info(ex?.Message);
                        continue;
                    }

                    var outFile = tmp + SaveSetting.GetFileExtension(context.Project.ScanProfile.SaveSettings.Format);
                    // Attributes are reset so a read-only scanned file can still be moved; failure
                    // here is ignored and left to File.Move.
                    try
                    {
                        File.SetAttributes(files[i], FileAttributes.Normal);
                    }
                    catch { }
                    try
                    {
                        // An existing file with the target name is deleted first, because
                        // File.Move does not overwrite.
                        if (File.Exists(outFile))
                        {
                            File.Delete(outFile);
                        }
                        File.Move(files[i], outFile);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }

                    try 
                    { 
                        // The moved file keeps the permissions of its temporary location, so
                        // ResetAcl replaces them; failure is ignored and the file is still
                        // reported.
                        ResetAcl(outFile); 
                    }
                    catch { };

                    var outFileInfo = new TargetFileInfo(outFile);
                    outFiles.Add(outFileInfo);
                }
            }

            return outFiles;
        }

        /// <summary>
        /// Gives the file an empty explicit DACL marked unprotected, so its effective permissions
        /// come only from entries inherited from its folder. Any error is ignored.
        /// </summary>
        private static void ResetAcl(string fileName)
        {
            try
            {
                ACL dacl = new ACL();
                uint acl_revision = 2;
                // InitializeAcl is given the struct's own size, so the ACL is just a header with
                // no access entries.
                UnsafeNativeMethods.InitializeAcl(ref dacl, Marshal.SizeOf(dacl), acl_revision);
                UnsafeNativeMethods.SetNamedSecurityInfo(
                    fileName,
                    SE_OBJECT_TYPE.SE_FILE_OBJECT, 
                    SECURITY_INFORMATION.Dacl | SECURITY_INFORMATION.UnprotectedDacl,
                    IntPtr.Zero, IntPtr.Zero, ref dacl, IntPtr.Zero);
            }
            catch { }
        }

        /// <summary>
        /// Names are driven by the first stream's SaveSettings; the fast batch never uses
        /// SaveSettings2.
        /// </summary>
        private static FileNameGenerator CreateFileNameGenerator(JobContext context)
        {
            return FileEncodeManager.CreateFileNameGenerator(context.Project.ScanProfile.SaveSettings, context.FileNamePromptCallback);
        }

        /// <summary>
        /// Writes index logs according to LogOutputSettings: one per job, or one per document. It
        /// then writes the global log when enabled and always sends index analytics. A null
        /// filesDataBase selects the fast-batch document log, which takes page counts from imageDb.
        /// </summary>
        private static void WriteLog(ProjectInfo project, IImageDatabase imageDb, FilesDatabase filesDataBase, IReadOnlyCollection<IFileInfo> outFiles = null)
        {
            if (project.LogOutputSettings.CreateLog)
            {
                switch (project.LogOutputSettings.LogUnit)
                {
                    case LogOutputSetting.LogUnitIndex.Job:
                        LogHelper.OutputIndexInfoPerJob(project.LogOutputSettings, project.ScanProfile.SaveSettings.GetSaveFolder(), imageDb);
                        break;
                    case LogOutputSetting.LogUnitIndex.Document:
                        string saveFolder = GetSaveFolderPath(project);
                        if (filesDataBase != null)
                        {
                            WriteDocumentUnitLog(project, filesDataBase, imageDb, saveFolder);
                        }
                        else
                        {
                            WriteDocumentUnitLogForFastBatch(project, imageDb, saveFolder, outFiles);
                        }
                        break;
                }
            }

            // The global log uses settings read from globallog.ini each time, independent of the
            // project's own log settings.
            if (AppGlobalSettings.Instance.ShouldOutputLog)
            {
                LogHelper.WriteLog(GetGlobalLogSettings(), project.ScanProfile.SaveSettings.GetSaveFolder(), imageDb);
            }

            SendIndexInformation(project);
        }

        /// <summary>
        /// CustomFolder uses the configured LogPath; ImageFolder and any other location use the
        /// save folder. SeparationFolder is overridden per file later in WriteDocumentUnitLog.
        /// </summary>
        private static string GetSaveFolderPath(ProjectInfo project)
        {
            string saveFolder = string.Empty;

            if (project.LogOutputSettings.LogLocation == LogOutputSetting.LogLocationIndex.CustomFolder)
            {
                saveFolder = project.LogOutputSettings.LogPath;
            }
            else if (project.LogOutputSettings.LogLocation == LogOutputSetting.LogLocationIndex.ImageFolder)
            {
                saveFolder = project.ScanProfile.SaveSettings.GetSaveFolder();
            }
            else
            {
                saveFolder = project.ScanProfile.SaveSettings.GetSaveFolder();
            }

            return saveFolder;
        }
        /// <summary>
        /// Writes one index log per output file, using the file's TotalDocumentPageCount and a
        /// running first-page index. Example: files of 3 and 2 pages give calls with (3, 0) and (2,
        /// 3).
        /// </summary>
        private static void WriteDocumentUnitLog(ProjectInfo project, FilesDatabase filesDatabase, IImageDatabase imageDb, string saveFolder)
        {
            int documentFirstPageIndex = 0;
            foreach (var outFile in filesDatabase.Files)
            {
                // For the separation-folder location each document's log goes beside its own file,
                // so saveFolder changes inside the loop.
                if (project.LogOutputSettings.LogLocation == LogOutputSetting.LogLocationIndex.SeparationFolder)
                {
                    saveFolder = Path.GetDirectoryName(outFile.FileName);
                }

                // A missing TotalDocumentPageCount converts to 0; that document then logs no pages
                // and leaves the running index unchanged.
                int numberOfPage = Convert.ToInt32(outFile.GetProperty("TotalDocumentPageCount"));
                LogHelper.OutputIndexInfoPerDocument(project.LogOutputSettings, saveFolder, imageDb, numberOfPage, documentFirstPageIndex);
                documentFirstPageIndex += numberOfPage;
            }
        }

        /// <summary>
        /// Fast-batch variant: the page count for document i is read from image i of the rebuilt
        /// database rather than from a file property, and the folder is fixed.
        /// </summary>
        private static void WriteDocumentUnitLogForFastBatch(ProjectInfo project, IImageDatabase imageDb, string saveFolder, IReadOnlyCollection<IFileInfo> outFiles)
        {
            int documentFirstPageIndex = 0;
            for (var i = 0; i < outFiles.Count; i++)
            {
                int numberOfPage = Convert.ToInt32(imageDb.GetImageProperty(i, "TotalDocumentPageCount"));
                LogHelper.OutputIndexInfoPerDocument(project.LogOutputSettings, saveFolder, imageDb, numberOfPage, documentFirstPageIndex);
                documentFirstPageIndex += numberOfPage;
            }
        }

        /// <summary>
        /// Splits an interleaved scan into two streams: even positions go to stream one and odd
        /// positions to stream two. Example: five files give indexes 0, 2, 4 and 1, 3. Each image's
        /// properties are copied across with their new index.
        /// </summary>
        private static ScanImageResult[] SplitAsMultiStream(ScanImageResult scanImages)
        {
            List<string> stream1 = new List<string>();
            List<string> stream2 = new List<string>();

            int count = 0;
            foreach (string fileName in scanImages.Files)
            {
                if ((count % 2) == 0)
                {
                    stream1.Add(fileName);
                }
                else
                {
                    stream2.Add(fileName);
                }
                count++;
            }

            ScanImageResult scanImages1 = new ScanImageResult(scanImages.Code, stream1);
            ScanImageResult scanImages2 = new ScanImageResult(scanImages.Code, stream2);

            for (int i = 0; i < scanImages1.ImageCount; i++)
            {
                // Image i of stream one came from source index i*2, so its properties are read
                // from there.
                foreach (string key in scanImages.GetPropertyKeys(i * 2))
                {
                    scanImages1.SetProperty(i, key, scanImages.GetProperty(i * 2, key));
                }
            }

            for (int i = 0; i < scanImages2.ImageCount; i++)
            {
                // Image i of stream two came from source index i*2+1.
                foreach (string key in scanImages.GetPropertyKeys(i * 2 + 1))
                {
                    scanImages2.SetProperty(i, key, scanImages.GetProperty(i * 2 + 1, key));
                }
            }

            return new ScanImageResult[] { scanImages1, scanImages2 };
        }

        /// <summary>
        /// Deletes files left by a failed scan. A null list is accepted and individual delete
        /// failures are ignored.
        /// </summary>
        private static void CleanUpScannnedFiles(IEnumerable<string> files)
        {
            if (files != null)
            {
                foreach (var file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// When blank skipping is on and some naming item or separation filter relies on page
        /// recognition, skipping moves from the scanner to software. The level comes from the
        /// profile data, defaulting to Low when the data cannot be parsed. The profile and its
        /// driver data are rewritten with skipping off. Otherwise Off is returned and nothing
        /// changes.
        /// </summary>
        private static BlankPageDetectionLevel UpdateScannerBlankPageSkip(ProjectInfo projectInfo, ScannerCapability capability)
        {
            BlankPageDetectionLevel level = BlankPageDetectionLevel.Off;
            if (projectInfo.ScanProfile.BlankPageSkip && ShouldDisableBlankPageSkip(projectInfo.ScanProfile))
            {
                level = BlankPageDetectionLevel.Low;
                if (projectInfo.ScanProfile.CustomDSData != null)
                {
                    // capability is passed as given; RunProject passes null.
                    var ssb = DocumentCapture.Scanner.MivolixScanProfile.Create(projectInfo.ScanProfile.CustomDSData, capability);
                    if (ssb != null)
                    {
                        level = ssb.BlankPageDetectionLevel;
                        ssb.BlankPageSkip = false;
                        // The driver data is written back with skipping disabled so the scanner
                        // delivers every page.
                        projectInfo.ScanProfile.CustomDSData = ssb.ToString();
                    }
                }
                projectInfo.ScanProfile.BlankPageSkip = false;
            }

            return level;
        }

        /// <summary>
        /// True when either save setting needs recognition; a missing SaveSettings2 is skipped.
        /// </summary>
        private static bool ShouldDisableBlankPageSkip(ScanSetting scanSetting)
        {
            bool ret = false;
            if (scanSetting.SaveSettings != null) ret = ret || ShouldDisableBlankPageSkip(scanSetting.SaveSettings);
            if (scanSetting.SaveSettings2 != null) ret = ret || ShouldDisableBlankPageSkip(scanSetting.SaveSettings2);
            return ret;
        }

        /// <summary>
        /// True when a naming item, top level or one group deep, uses barcode, OCR or form text.
        /// Also true when the separation filter is barcode, OCR, blank page, form or patch code.
        /// </summary>
        private static bool ShouldDisableBlankPageSkip(SaveSetting saveSetting)
        {
            foreach (INamingSchemeItem schemeItem in saveSetting.FileNamingScheme.Items)
            {
                if (schemeItem is BarcodeCharacterNamingItem ||
                    schemeItem is OcrCharacterNamingItem ||
                    schemeItem is FormCharacterNamingItem)
                {
                    return true;
                }

                NamingGroupSchemeItem group = schemeItem as NamingGroupSchemeItem;
                if (group != null)
                {
                    foreach (INamingSchemeItem item in group.Items)
                    {
                        if (item is BarcodeCharacterNamingItem)
                        {
                            return true;
                        }
                        if (item is OcrCharacterNamingItem)
                        {
                            return true;
                        }
                        if (item is DocumentCapture.FormCharacterNamingItem)
                        {
                            return true;
                        }
                    }
                }
            }

            IImageFilterSetting setting = saveSetting.JobSeparationSettings.CurrentFilter;
            if (setting is BarcodeFilterSetting)
            {
                return true;
            }
            if (setting is OcrFilterSetting)
            {
                return true;
            }
            if (setting is BlankPageFilterSetting)
            {
                return true;
            }
            if (setting is FormFilterSetting)
            {
                return true;
            }
            if (setting is PatchCodeFilterSetting)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs the blank page filter at the given level on each image and sets IsBlank true where
        /// the filter reports Text data. It only marks pages; it does not remove them. Failures on
        /// a page leave that page unmarked.
        /// </summary>
        private static void SetBlankPageAsRemovable(IImageDatabase imageDb, BlankPageDetectionLevel detectionLevel)
        {
            IImageFilter filter = (new BlankPageFilterSetting
            {
                DetectionLevel = detectionLevel
            }).CreateFilter();

            // A null filter, for example for an unsupported level, leaves every page unmarked.
            if (filter == null)
                return;

            for (int i = 0; i < imageDb.ItemCount; i++)
            {
                try
                {
                    var bitmap = imageDb.GetImage(i);
                    if (bitmap != null)
                    {
                        filter.ProcessImage(bitmap);
                        var property = filter.GetProperty(0);
                        if (property != null && property.GetData("Text") != null)
                        {
                            imageDb.SetImageProperty(i, "IsBlank", true);
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Marks an image as a backside when its ActualPageIndex is even. Example: indexes 1, 2, 3,
        /// 4 mark the second and fourth images. Images without the property stay unmarked.
        /// </summary>
        private static void SetDuplexBackside(IImageDatabase imageDb)
        {
            for (int i = 0; i < imageDb.ItemCount; i++)
            {
                var actualPageIndex = imageDb.GetImageProperty(i, "ActualPageIndex");
                if (actualPageIndex != null && (int)actualPageIndex % 2 == 0)
                {
                    imageDb.SetImageProperty(i, "Duplex.Backside", true);
                }
            }
        }

        private static bool IsDuplex(ScanSetting setting)
        {
            return setting.IsDuplex;
        }

        /// <summary>
        /// Maps a file count to a result: zero files is ErrorNoDocument, any other count is
        /// Success.
        /// </summary>
        private static ProjectResultCode GetResultCode(int code)
        {
            if (code == 0)
                return ProjectResultCode.ErrorNoDocument;

            return ProjectResultCode.Success;
        }

        /// <summary>
        /// True when the project's log setting exists and has CreateLog on, or when the global log
        /// is on. If reading the setting throws, only the global flag decides.
        /// </summary>
        private static bool ShouldOutputLog(LogSetting logSettings)
        {
            try
            {
                return logSettings != null && logSettings.CreateLog || AppGlobalSettings.Instance.ShouldOutputLog;
            }
            catch
            {
                return AppGlobalSettings.Instance.ShouldOutputLog;
            }
        }

        /// <summary>
        /// Reads the global log settings from globallog.ini in the data folder, section
        /// LogSettings. Without the file, a default LogSetting is returned.
        /// </summary>
        private static LogSetting GetGlobalLogSettings()
        {
            var tempIni = Path.Combine(SpecialPath.DocumentCaptureDataFolder, "globallog.ini");
            var logSetting = new LogSetting();
            var ini = new IniDocument();

            if (File.Exists(tempIni))
            {
                ini.Load(tempIni);
                logSetting.Load(ini, "LogSettings");
            }

            return logSetting;
        }

        /// <summary>
        /// Full-pipeline core for one stream. It separates, applies MRZ values unless confirmation
        /// is needed, and saves with SaveSettings. It then runs the action when files exist,
        /// deletes sent files, and copies annotations back for logging.
        /// </summary>
        private static FilesDatabase ProcessFileStream(JobContext context, IImageDatabase imageDb)
        {
            DCPLog.Info("");
            var saveSettings = context.Project.ScanProfile.SaveSettings;
            var logSettings = context.Project.LogSettings;
            ProcessJobSeparation(context, saveSettings, imageDb);
            if (JobContext.GetIsRecognitionConfirmationRequired(saveSettings, logSettings))
            {
                context.CurrentStageName = "RecognitionResultConfirmation";
            } else
            {
                ApplyMRZProperty(imageDb, context);
            }
            var filesDataBase = SaveFiles(context, imageDb, false);
            if (filesDataBase.Files?.Count > 0)
            {
                var handler = context.ProgressCallback?.ActionProgressChangedEvent;
                DoAction(context, filesDataBase.Files);
            }
            DeleteSentFiles(context, filesDataBase.Files);

            if (filesDataBase.FileAnnotations != null && ShouldOutputLog(context.Project.LogSettings))
            {
                UpdateDatabaseProperties(context, imageDb, filesDataBase.FileAnnotations);
            }

            return filesDataBase;
        }

        /// <summary>
        /// Applies the modifiers to the database and performs a virtual save through the context
        /// delegate. The returned object is opaque here and is passed back into
        /// SaveFilesWithVirtualDir.
        /// </summary>
        static object VirtualSaveFiles(JobContext context, IImageDatabase imageDb, bool isSecond)
        {
            DCPLog.Info("");
            SaveSetting setting = isSecond ? context.Project.ScanProfile.SaveSettings2 : context.Project.ScanProfile.SaveSettings;

            // The database is modified in place, so the later real save sees the same modified
            // pages.
            ImageDatabaseModifier.ApplyModifier(imageDb, setting);

            return context.VirtualSaveDelegate.Invoke(setting, imageDb);
        }

        /// <summary>
        /// Real save that reuses the virtual directory from VirtualSaveFiles. It uses the same
        /// empty-result check and property copy as SaveFiles.
        /// </summary>
        static FilesDatabase SaveFilesWithVirtualDir(JobContext context, IImageDatabase imageDb, bool isSecond, object virtualDir)
        {
            DCPLog.Info("");
            SaveSetting setting = isSecond ? context.Project.ScanProfile.SaveSettings2 : context.Project.ScanProfile.SaveSettings;
            FilesDatabase filesDataBase = context.SaveWithVirtualDirDelegate.Invoke(setting, imageDb, virtualDir);

            // An empty result is an error only when separation with separator-page deletion is on;
            // any other empty result is returned and becomes ErrorNoDocument in the caller.
            if (IsAllFileDeleted(setting, filesDataBase.Files))
            {
                DCPLog.Info("All files deleted during file process.");
                throw new ActionException(Properties.Resources.Message_Error_ImageProcess);
            }

            UpdateTargetFileProperties(context.Device, context.Project, imageDb, filesDataBase);

            return filesDataBase;
        }

        /// <summary>
        /// Applies modifiers, then encodes through the encoder chosen by ShowConfirmation. It
        /// checks for a fully deleted result and copies per-page annotations onto the target files.
        /// </summary>
        static FilesDatabase SaveFiles(JobContext context, IImageDatabase imageDb, bool isSecond)
        {
            DCPLog.Info("");
            SaveSetting setting = isSecond ? context.Project.ScanProfile.SaveSettings2 : context.Project.ScanProfile.SaveSettings;

            /* ImageDatabase modified here */
            ImageDatabaseModifier.ApplyModifier(imageDb, setting);

            // The encoder factory is chosen by ShowConfirmation; the type name is logged so the
            // log shows which encoder ran.
            var saveFunc = context.CreateFileEncoder(setting.ShowConfirmation);
            DCPLog.Info("SaveFiles[START]:"+ saveFunc?.GetType()?.ToString());
            var filesDataBase = saveFunc.Invoke(setting, imageDb);
            DCPLog.Info("SaveFiles[END]");
            if (IsAllFileDeleted(setting, filesDataBase.Files))
            {
                DCPLog.Info("All files deleted during file process.");
                throw new ActionException(Properties.Resources.Message_Error_ImageProcess);
            }

            UpdateTargetFileProperties(context.Device, context.Project, imageDb, filesDataBase);

            return filesDataBase;
        }

        /// <summary>
        /// True only when no files came out while job separation with separator-page deletion is
        /// enabled.
        /// </summary>
        static bool IsAllFileDeleted(SaveSetting saveSetting, IReadOnlyCollection<IFileInfo> targets)
        {
            // DBG + 全ページ削除時はファイルなしを許容
            return (0 == targets.Count) && saveSetting.JobSeparationSettings.UseJobSeparation && saveSetting.JobSeparationSettings.DeleteSeparatorPage;
        }

        /// <summary>
        /// Runs job separation with the prefilter progress handler, dumping the database to text
        /// files before and after. Any result other than OK is turned into an
        /// OperationCanceledException, which the processing methods treat as a cancel.
        /// </summary>
        static void ProcessJobSeparation(JobContext context, SaveSetting saveSeting, IImageDatabase imageDb)
        {
            DCPLog.Info("");

            ProgressChangedEventHandler preProcessHandler = null;
            if (context.ProgressCallback != null)
            {
                preProcessHandler = context.ProgressCallback.PrefilterProgressChangedEvent;
            }

            ImageDatabaseUtil.DumpImageDatabase(imageDb, "ImageDB_beforeDoJobSeparation.txt");
            if (ProcessResult.OK != DoJobSeparation(saveSeting, preProcessHandler, imageDb))
            {
                throw new OperationCanceledException();
            }
            ImageDatabaseUtil.DumpImageDatabase(imageDb, "ImageDB_afterDoJobSeparation.txt");
        }

        /// <summary>
        /// Deletes each target file only when the project asks for deletion after sending. A failed
        /// delete is logged and the rest continue.
        /// </summary>
        static void DeleteSentFiles(JobContext context, IEnumerable<IFileInfo> targets)
        {
            if (context.Project.DeleteFileAfterSent)
            {
                foreach (var target in targets)
                {
                    try
                    {
                        File.Delete(target.FileName);
                    }
                    catch (Exception ex)
                    {
                        DCPLog.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Copies page annotations onto the output files, keyed by each page's FilePath. Extra
        /// fields are added in premium mode. Keys are prefixed "Page.&lt;DocumentPageNumber&gt;."
        /// so several pages can share one file.
        /// </summary>
        private static void UpdateTargetFileProperties(DeviceInfo device, ProjectInfo pi, IImageDatabase imageDb, FilesDatabase filesData)
        {
            Dictionary<string, TargetFileInfo> fileInfos = new Dictionary<string, TargetFileInfo>();

            foreach (var target in filesData.Files)
            {
                // Keyed by file name; a later target with the same name replaces an earlier one.
                fileInfos[target.FileName] = target;
            }

            bool isPremium = false;

            if (AppEnvironment.IsPremiumMode) { isPremium = true; }
            var infKindName = Utility.GetDeviceInterfaceInfo(device, out var ip);

            // index counts only non-deleted pages, because annotations exist only for pages that
            // were saved, while i keeps the scan position.
            int index = 0;
            for (int i = 0; i < imageDb.ItemCount; i++)
            {
                // A missing IsDeleted property counts as not deleted.
                if (!Convert.ToBoolean((string)imageDb.GetImageProperty(i, "IsDeleted") ?? "False"))
                {
                    try
                    {
                        PageAnnotation annotation = filesData.FileAnnotations.GetPage(index++);
                        var file = annotation.GetProperty("FilePath");
                        // A page whose annotation has no file path is skipped; index has already
                        // advanced past it.
                        if (String.IsNullOrEmpty(file))
                        {
                            continue;
                        }

                        // A FilePath not in the dictionary throws here, and the catch below skips
                        // the page.
                        var v = fileInfos[file];
                        if (isPremium)
                        {
                            v.SetProperty("JobName", pi.Name);
                            v.SetProperty("TotalDocumentPageCount", annotation.GetProperty("TotalDocumentPageCount"));
                            v.SetProperty("Driver", device.DriverInfo.Name);
                            v.SetProperty("IpAddress", ip);
                            v.SetProperty("JobRequestInterface", infKindName);
                        }

                        // Example: the third scanned page (i = 2) with DocumentPageNumber 1 writes
                        // "Page.1.ScanPageNumber" = "3".
                        var prefix = "Page." + annotation.GetProperty("DocumentPageNumber") + ".";
                        v.SetProperty(prefix + "ScanPageNumber", (i + 1).ToString(CultureInfo.InvariantCulture));
                        v.SetProperty(prefix + "DocumentPageNumber", annotation.GetProperty("DocumentPageNumber"));
                        var imageSize = imageDb.GetImageSize(i);
                        if (isPremium)
                        {
                            v.SetProperty(prefix + "ImageWidth", Convert.ToString(imageSize.Width, CultureInfo.InvariantCulture));
                            v.SetProperty(prefix + "ImageHeight", Convert.ToString(imageSize.Height, CultureInfo.InvariantCulture));
                            // Resolution is rounded to the nearest integer before formatting.
                            v.SetProperty(prefix + "ImageResolution", Convert.ToString((int)Math.Round(imageDb.GetResolutionX(i)), CultureInfo.InvariantCulture));
                            v.SetProperty(prefix + "BitDepth", Utility.GetBitDepth(imageDb.GetPixelFormat(i)).ToString(CultureInfo.InvariantCulture));
                        }
                        v.SetProperty(prefix + "File.da96a910-7429-4af0-abaa-60c76a7b99e0.00.Text", annotation.GetProperty("File.da96a910-7429-4af0-abaa-60c76a7b99e0.00.Text"));
                        v.SetProperty(prefix + "File.da96a910-7429-4af0-abaa-60c76a7b99e0.01.Text", annotation.GetProperty("File.da96a910-7429-4af0-abaa-60c76a7b99e0.01.Text"));
                        v.SetProperty(prefix + "File.da96a910-7429-4af0-abaa-60c76a7b99e0.02.Text", annotation.GetProperty("File.da96a910-7429-4af0-abaa-60c76a7b99e0.02.Text"));
                        v.SetProperty(prefix + "File.da96a910-7429-4af0-abaa-60c76a7b99e0.03.Text", annotation.GetProperty("File.da96a910-7429-4af0-abaa-60c76a7b99e0.03.Text"));
                        if (isPremium)
                        {
                            v.SetProperty(prefix + "File.da96a910-7429-4af0-abaa-60c76a7b99e0.00.SymbolType", annotation.GetProperty("File.da96a910-7429-4af0-abaa-60c76a7b99e0.00.SymbolType"));
                            v.SetProperty(prefix + "File.da96a910-7429-4af0-abaa-60c76a7b99e0.01.SymbolType", annotation.GetProperty("File.da96a910-7429-4af0-abaa-60c76a7b99e0.01.SymbolType"));
                            v.SetProperty(prefix + "File.da96a910-7429-4af0-abaa-60c76a7b99e0.02.SymbolType", annotation.GetProperty("File.da96a910-7429-4af0-abaa-60c76a7b99e0.02.SymbolType"));
                            v.SetProperty(prefix + "File.da96a910-7429-4af0-abaa-60c76a7b99e0.03.SymbolType", annotation.GetProperty("File.da96a910-7429-4af0-abaa-60c76a7b99e0.03.SymbolType"));
                            v.SetProperty(prefix + "File.ff7236fb-7773-4947-9877-aa3f6df09397.00.Text", annotation.GetProperty("File.ff7236fb-7773-4947-9877-aa3f6df09397.00.Text"));
                        }
                        v.SetProperty(prefix + "File.6116993a-66de-4244-b8c1-4613495f19a4.00.Text", annotation.GetProperty("File.6116993a-66de-4244-b8c1-4613495f19a4.00.Text"));
                        v.SetProperty(prefix + "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.00.Text", annotation.GetProperty("Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.00.Text"));
                        v.SetProperty(prefix + "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.01.Text", annotation.GetProperty("Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.01.Text"));
                        v.SetProperty(prefix + "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.02.Text", annotation.GetProperty("Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.02.Text"));
                        v.SetProperty(prefix + "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.03.Text", annotation.GetProperty("Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.03.Text"));
                        if (isPremium)
                        {
                            v.SetProperty(prefix + "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.00.SymbolType", annotation.GetProperty("Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.00.SymbolType"));
                            v.SetProperty(prefix + "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.01.SymbolType", annotation.GetProperty("Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.01.SymbolType"));
                            v.SetProperty(prefix + "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.02.SymbolType", annotation.GetProperty("Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.02.SymbolType"));
                            v.SetProperty(prefix + "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.03.SymbolType", annotation.GetProperty("Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.03.SymbolType"));
                            v.SetProperty(prefix + "Folder.ff7236fb-7773-4947-9877-aa3f6df09397.00.Text", annotation.GetProperty("Folder.ff7236fb-7773-4947-9877-aa3f6df09397.00.Text"));
                        }
                        v.SetProperty(prefix + "Folder.6116993a-66de-4244-b8c1-4613495f19a4.00.Text", annotation.GetProperty("Folder.6116993a-66de-4244-b8c1-4613495f19a4.00.Text"));
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Writes per-page properties used by logs. Surviving pages get their annotation by running
        /// index, and every page gets scan number, total scan count, destination type and one end
        /// timestamp. ExecutionInfo is then pushed into the database. All exceptions are swallowed.
        /// </summary>
        private static void UpdateDatabaseProperties(JobContext context, IImageDatabase imageDb, PageAnnotationList properties)
        {
            try
            {
                var device = context.Device;
                var pi = context.Project;
                // One timestamp is taken before the loop, so every page and ExecutionInfo get the
                // same end time.
                DateTime now = DateTime.Now;
                string jobEnded = now.ToString("yyyy-MM-ddTHH:mm:ssK", System.Globalization.CultureInfo.InvariantCulture);

                ActionManager tran = GetActionManager(device, pi);
                int index = 0;
                for (int i = 0; i < imageDb.ItemCount; i++)
                {
                    if (!Convert.ToBoolean((string)imageDb.GetImageProperty(i, "IsDeleted") ?? "False"))
                    {
                        ApplyProperty(imageDb, properties, i, index++);
                    }
                    // Deleted pages still get scan numbers, so ScanPageNumber counts the original
                    // scan position; TotalScanPageCount includes deleted pages.
                    imageDb.SetImageProperty(i, "ScanPageNumber", (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture));
                    imageDb.SetImageProperty(i, "TotalScanPageCount", imageDb.ItemCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    imageDb.SetImageProperty(i, "DestinationType", (tran == null) ? string.Empty : tran.Name);
                    imageDb.SetImageProperty(i, "JobEnded", jobEnded);
                    context.ExecutionInfo.JobEnded = jobEnded;
                }

                Utility.UpdateDatabaseProperties(context.ExecutionInfo, imageDb, null);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the action manager for the project's action type, or null when there is no
        /// device, no store or no action.
        /// </summary>
        private static ActionManager GetActionManager(DeviceInfo device, ProjectInfo project)
        {
            ActionManager tran = null;

            var store = GetActionStore(device);
            if (store != null && project.Action != null)
            {
                tran = store.GetActionManager(project.Action.TypeId);
            }

            return tran;
        }

        /// <summary>
        /// Copies every property of annotation fileNumber onto page pageNumber through
        /// WriteOnceImageProperty. A null page copies nothing.
        /// </summary>
        static void ApplyProperty(IImageDatabase imageDb, PageAnnotationList properties, int pageNumber, int fileNumber)
        {
            PageAnnotation page = properties.GetPage(fileNumber);

            if (page != null)
            {
                foreach (var name in page.PropertyNames)
                {
                    Utility.WriteOnceImageProperty(imageDb, pageNumber, name, page.GetProperty(name));
                }
            }
        }

        /// <summary>
        /// For each page, fills user index items whose key contains one of two identifiers with
        /// values computed by the passport or TD1 filter settings. Any exception stops the
        /// remaining pages and is swallowed.
        /// </summary>
        private static void ApplyMRZProperty(IImageDatabase imageDb, JobContext context)
        {
            try
            {
                var device = context.Device;
                ProjectInfo pi = context.Project;

                for (int i = 0; i < imageDb.ItemCount; i++)
                {
                    if (pi.LogSettings != null)
                    {
                        foreach (IndexItem item in pi.LogSettings.GetUserIndexList())
                        {
                            if (item.Key.Contains("a43db0e6-c094-46fc-8f77-79a8428f91c0"))
                            {
                                imageDb.SetImageProperty(i, item.Key, PassportFilterSetting.GetPassportPropertyValue(item, i, imageDb));
                            }
                            else if (item.Key.Contains("e3a04858-9b26-4ed0-9b2a-b95273432f88"))
                            {
                                imageDb.SetImageProperty(i, item.Key, TD1DocFilterSetting.GetTD1DocPropertyValue(item, i, imageDb));
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the separation filters on the database with optional progress reporting. It sends
        /// separation analytics whatever the result, then returns the filter result.
        /// </summary>
        static ProcessResult DoJobSeparation(SaveSetting saveSettings, ProgressChangedEventHandler preProcessHandler, IImageDatabase imageDb)
        {
            DCPLog.Info("");
            var filterManager = new JobSeparationFilterManager(imageDb, saveSettings);
            if (preProcessHandler != null)
            {
                filterManager.ProgressChanged += preProcessHandler;
            }

            var result = filterManager.ProcessFilter();
            SendSeparationInformation(filterManager);

            return result;
        }

        /// <summary>
        /// Encodes every image of the database with the given setting and returns the encoder so
        /// its result files and annotations can be read. The IOException Source text selects a
        /// localized message for disk full, format limit or long path. Every other failure becomes
        /// UnknownError.
        /// </summary>
        internal static FileEncodeManager DoSave(SaveSetting saveSetting, ProgressChangedEventHandler saveProgressHandler, IImageDatabase innerDb, FileNameRequiredDelegate fileNameRequiredDelegate)
        {
            DCPLog.Info("");
            var fileEncoder = new FileEncodeManager();

            for (int i = 0; i < innerDb.ItemCount; ++i)
            {
                fileEncoder.AddSourceFile(innerDb.GetImageFile(i));
            }

            if (saveProgressHandler != null)
            {
                // The handler is attached before Save so progress from the first page is reported.
                fileEncoder.ProgressChanged += saveProgressHandler;
            }

            try
            {
                DCPLog.Info("fileEncoder.Save [START]");
                fileEncoder.Save(saveSetting, fileNameRequiredDelegate);
                DCPLog.Info("fileEncoder.Save [END]");
            }
            catch (IOException ex)
            {
                if (ex.Source == "Disk Full")
                {
                    throw new ActionException(Properties.Resources.Message_DiskSpaceNoEnough, ex);
                }
                if (ex.Source == "Format Error")
                {
                    throw new ActionException(Properties.Resources.Message_FileFormatLimitation, ex);
                }
                if (ex.Source == "FileName Too Long Error")
                {
                    throw new ActionException(Properties.Resources.Message_TooLongPathError, ex);
                }
                throw new ActionException(Properties.Resources.Message_UnknownError);
            }
            catch (Exception)
            {
                throw new ActionException(Properties.Resources.Message_UnknownError);
            }

            return fileEncoder;
        }

        /// <summary>
        /// Builds a new store from the .adi files every call, sets its location to the device's
        /// actions folder, and records it under the model id. A null device gives null.
        /// </summary>
        private static ActionStore GetActionStore(DeviceInfo device)
        {
            if (device == null)
                return null;

            _stores[device.ModelId] = new ActionStore(Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi"), device.ModelId);

            string dir = Path.Combine(SpecialPath.GetDeviceDirectory(device), "actions");
            _stores[device.ModelId].Location = dir;
            return _stores[device.ModelId];
        }

        /// <summary>
        /// Runs the project's action on the given files; a project without an action does nothing.
        /// Progress 0 is sent before creation and 100 in the finally block, so a listener sees
        /// completion even when the action throws. A null action throws after the 0 report.
        /// </summary>
        private static void DoAction(JobContext jobContext, IEnumerable<IFileInfo> targets)
        {
            DCPLog.Info("");
            // The security protocol is set before the action runs, since actions may use network
            // transfers.
            ProjectUtility.SetSecurityProtocol();
            var actProj = jobContext.Project.Action;
            var store = GetActionStore(jobContext.Device);

            if (actProj != null)
            {
                var action = store.CreateAction(actProj.TypeId, actProj.Uid);
                DCPLog.Info("Start Transfer:" + action?.Name);

                var handler = jobContext.ProgressCallback?.ActionProgressChangedEvent;

                if (handler != null)
                {
                    handler?.Invoke(action, new ProgressChangedEventArgs(0, null));
                }

                if (action == null)
                {
                    throw new ActionException(Properties.Resources.Message_UnknownError);
                }

                // Parameters are set before files are added and before DoAction reads them.
                SetupActionParameter(jobContext.Project, action);

                foreach (var file in targets)
                {
                    action.AddFile(file);
                }

                if (handler != null)
                {
                    action.ProgressChanged += handler;
                }

                try
                {
                    action.DoAction();
                    DCPLog.Info("Transfer Completed.");
                    var deviceName = jobContext.Device.DriverInfo.Name;
                    var saveSetting = jobContext.Project.ScanProfile.SaveSettings;
                    // The file count is reported to analytics as the destination count.
                    var pages = targets.Count();
                    SendActionInformation(deviceName, action, saveSetting, pages);
                }
                finally
                {
                    handler?.Invoke(action, new ProgressChangedEventArgs(100, null));
                }
            }
        }

        /// <summary>
        /// Passes every attached action property to the action, ignoring ones it rejects. It then
        /// sets BaseFolder to the first save setting's folder, which is null when any part of that
        /// chain is missing.
        /// </summary>
        private  static void SetupActionParameter(ProjectInfo pi, IAction action)
        {
            string baseFolder = pi?.ScanProfile?.SaveSettings?.GetSaveFolder();

            foreach (string key in pi.AttachedActionPropertyKeys)
            {
                try
                {
                    object value = pi.GetAttachedActionProperty(key);
                    DCPLog.Info("AttachedActionProperty[{0}]", key);
                    action.SetParameter(key, value);
                }
                catch (Exception)
                {
                }
            }

            try
            {
                action.SetParameter("BaseFolder", baseFolder);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 指定した転送処理を実行する
        /// </summary>
        /// <param name="actionDir">転送処理拡張dllを格納しているディレクトリ</param>
        /// <param name="actionProject">転送処理拡張情報</param>
        /// <param name="targets">入力ファイル一覧</param>
        /// <param name="actionProgressChanged">転送中の進捗通知先</param>
        /// <param name="actionParams">転送処理に渡すパラメータ</param>
        public static void RunAction(string actionDir, ActionProject actionProject, IFileInfo[] targets, ProgressChangedEventHandler actionProgressChanged, Dictionary<string, object> actionParams)
        {
            DCPLog.Info("");
            Stopwatch sw = new Stopwatch();
            sw.Start();
            var store = new ActionStore(Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi"), 0)
            {
                Location = actionDir
            };

            if (actionProject != null)
            {
                if (actionProgressChanged != null)
                {
                    actionProgressChanged(null, new ProgressChangedEventArgs(0, null));
                }

                IAction act = store.CreateAction(actionProject.TypeId, actionProject.Uid);

                if (act == null)
                {
                    throw new ActionException(Properties.Resources.Message_UnknownError);
                }

                sw.Stop();

                if (act != null)
                {
                    foreach (var key in actionParams.Keys)
                    {
                        try
                        {
                            act.SetParameter(key, actionParams[key]);
                        }
                        catch { }
                    }

                    foreach (var target in targets)
                    {
                        act.AddFile(target);
                    }

                    if (actionProgressChanged != null)
                    {
                        act.ProgressChanged += actionProgressChanged;
                    }

                    act.DoAction();
                }
            }
        }

        /// <summary>
        /// Sends index analytics: display when the project's log settings create a log, output when
        /// the log output settings do. Each also sets its detail flag. Failures are ignored.
        /// </summary>
        private static void SendIndexInformation(ProjectInfo project)
        {
            try
            {
                var indexDisplay = project.LogSettings.CreateLog ? GALabel.INDEX_DISPLAY : String.Empty;
                var indexOutput = project.LogOutputSettings.CreateLog ? GALabel.INDEX_OUTPUT : String.Empty;
                if (!String.IsNullOrEmpty(indexDisplay))
                {
                    AnalyticsIndexInfo info = new AnalyticsIndexInfo()
                    {
                        Model = GoogleAnalytics4.GA_LabelScanner,
                        IndexType = indexDisplay
                    };
                    GoogleAnalytics4.SCAN_DETAIL_INDEX_DISPLAY = (int)GoogleAnalytics4.ScanDetailIndex.DISPLAY;
                    GoogleAnalytics4Manager.GetInstance().SendJobScanIndex(info, true);
                }
                if (!String.IsNullOrEmpty(indexOutput))
                {
                    AnalyticsIndexInfo info = new AnalyticsIndexInfo()
                    {
                        Model = GoogleAnalytics4.GA_LabelScanner,
                        IndexType = indexOutput
                    };
                    GoogleAnalytics4.SCAN_DETAIL_INDEX_OUTPUT = (int)GoogleAnalytics4.ScanDetailIndex.OUTPUT;
                    GoogleAnalytics4Manager.GetInstance().SendJobScanIndex(info, true);
                }
            }
            catch { }
        }

        /// <summary>
        /// Maps the save format and the action's upper-cased type id to analytics labels and detail
        /// values. It then sends the destination with the page count. Unlisted formats become OTHER
        /// and unknown type ids become NONE.
        /// </summary>
        private static void SendActionInformation(string scanner, IAction action, SaveSetting saveSetting, int pages)
        {
            try
            {
                switch (saveSetting.Format)
                {
                    case SaveFormat.JPEG:
                        GoogleAnalytics4.SCAN_DETAIL_FORMAT = (int)GoogleAnalytics4.ScanDetailFormat.JPEG;
                        break;
                    case SaveFormat.JPEG2000:
                        GoogleAnalytics4.SCAN_DETAIL_FORMAT = (int)GoogleAnalytics4.ScanDetailFormat.JP2;
                        break;
                    case SaveFormat.BMP:
                        GoogleAnalytics4.SCAN_DETAIL_FORMAT = (int)GoogleAnalytics4.ScanDetailFormat.BMP;
                        break;
                    case SaveFormat.PDF:
                        GoogleAnalytics4.SCAN_DETAIL_FORMAT = (int)GoogleAnalytics4.ScanDetailFormat.PDF;
                        break;
                    case SaveFormat.TIFF:
                        GoogleAnalytics4.SCAN_DETAIL_FORMAT = (int)GoogleAnalytics4.ScanDetailFormat.TIFF;
                        break;
                    case SaveFormat.MultiTiff:
                        GoogleAnalytics4.SCAN_DETAIL_FORMAT = (int)GoogleAnalytics4.ScanDetailFormat.MTIFF;
                        break;
                    case SaveFormat.PNG:
                        GoogleAnalytics4.SCAN_DETAIL_FORMAT = (int)GoogleAnalytics4.ScanDetailFormat.PNG;
                        break;
                    case SaveFormat.DOCX:
                        GoogleAnalytics4.SCAN_DETAIL_FORMAT = (int)GoogleAnalytics4.ScanDetailFormat.DOCX;
                        break;
                    case SaveFormat.XLSX:
                        GoogleAnalytics4.SCAN_DETAIL_FORMAT = (int)GoogleAnalytics4.ScanDetailFormat.XLSX;
                        break;
                    case SaveFormat.PPTX:
                        GoogleAnalytics4.SCAN_DETAIL_FORMAT = (int)GoogleAnalytics4.ScanDetailFormat.PPTX;
                        break;
                    default:
                        GoogleAnalytics4.SCAN_DETAIL_FORMAT = (int)GoogleAnalytics4.ScanDetailFormat.OTHER;
                        break;
                }

                var destinationType = String.Empty;
                // The id text is upper-cased so it matches the upper-case case labels whatever
                // case the Guid formatting produces.
                var typeId = action.TypeId.ToString().ToUpper();
                switch (typeId)
                {
                    case "893E1127-852A-4032-977B-3DD51C30B294": //Folder
                        destinationType = GALabel.DESTINATION_FOLDER;
                        GoogleAnalytics4.SCAN_DETAIL_DESTINATION = (int)GoogleAnalytics4.ScanDetailDestination.FOLDER;
                        break;
                    case "10EF8CE2-EF9C-479E-8A2E-83EA3265CDFA": //Cloud
                        destinationType = GALabel.DESTINATION_SAVE;
                        GoogleAnalytics4.SCAN_DETAIL_DESTINATION = (int)GoogleAnalytics4.ScanDetailDestination.CLOUD;
                        break;
                    case "FA68145A-E8A6-42B9-BEC1-3F157D013667": //Email
                        destinationType = GALabel.DESTINATION_MAIL;
                        GoogleAnalytics4.SCAN_DETAIL_DESTINATION = (int)GoogleAnalytics4.ScanDetailDestination.EMAIL;
                        break;
                    case "9B98A4C6-FAF2-4DFF-9E63-5393B6DE8029": //FTP
                        destinationType = GALabel.DESTINATION_FTP;
                        GoogleAnalytics4.SCAN_DETAIL_DESTINATION = (int)GoogleAnalytics4.ScanDetailDestination.FTP;
                        break;
                    case "4BC1135B-AFE0-483F-8B86-1F5DA1314D55": //Print
                        destinationType = GALabel.DESTINATION_PRINT;
                        GoogleAnalytics4.SCAN_DETAIL_DESTINATION = (int)GoogleAnalytics4.ScanDetailDestination.PRINT;
                        break;
                    case "DE39C694-1CB9-41D0-B59B-A52843D7FBF3": //WebDAV
                        destinationType = GALabel.DESTINATION_WEBDAV;
                        GoogleAnalytics4.SCAN_DETAIL_DESTINATION = (int)GoogleAnalytics4.ScanDetailDestination.WEBDAV;
                        break;
                    case "DF6A46CC-D021-4802-8182-01E6C6D38FF4": //SharePoint
                        destinationType = GALabel.DESTINATION_SHAREPOINT;
                        GoogleAnalytics4.SCAN_DETAIL_DESTINATION = (int)GoogleAnalytics4.ScanDetailDestination.SHAREPOINT;
                        break;
                    case "F8F56EBC-FE66-4C52-925B-CB2F9115BCF6": //Evernote
                        destinationType = GALabel.DESTINATION_EVERNOTE;
                        GoogleAnalytics4.SCAN_DETAIL_DESTINATION = (int)GoogleAnalytics4.ScanDetailDestination.EVERNOTE;
                        break;
                    case "D6E2B268-AF8F-4BA2-B7B3-6931466675E1": //GoogleDrive
                        destinationType = GALabel.DESTINATION_GOOGLEDRIVE;
                        GoogleAnalytics4.SCAN_DETAIL_DESTINATION = (int)GoogleAnalytics4.ScanDetailDestination.GOOGLEDRIVE;
                        break;
                    case "C7531DE3-D5E3-4B72-9924-12DCF65C0FC5": //SugarSync
                        destinationType = GALabel.DESTINATION_SUGARSYNC;
                        GoogleAnalytics4.SCAN_DETAIL_DESTINATION = (int)GoogleAnalytics4.ScanDetailDestination.SUGARSYNC;
                        break;
                    case "A17B4C6D-ED93-471B-B1B7-04952AE4A4F8"://Dropbox
                        destinationType = GALabel.DESTINATION_DROPBOX;
                        GoogleAnalytics4.SCAN_DETAIL_DESTINATION = (int)GoogleAnalytics4.ScanDetailDestination.DROPBOX;
                        break;
                    case "A5D16D8B-C29B-43EE-AA97-8C54EB96A49A": //DocuWorks
                        destinationType = GALabel.DESTINATION_DOCUWORKS;
                        GoogleAnalytics4.SCAN_DETAIL_DESTINATION = (int)GoogleAnalytics4.ScanDetailDestination.DOCUWORKS;
                        break;
                    case "BB4A9620-FDE2-485E-9D1E-F60A0CB5DDBA": //OneNote
                        destinationType = GALabel.DESTINATION_ONENOTE;
                        GoogleAnalytics4.SCAN_DETAIL_DESTINATION = (int)GoogleAnalytics4.ScanDetailDestination.ONENOTE;
                        break;
                    case "33C31408-D895-4A14-B8C2-E70E41642854": //OneDrive  
                        destinationType = GALabel.DESTINATION_ONEDRIVE;
                        GoogleAnalytics4.SCAN_DETAIL_DESTINATION = (int)GoogleAnalytics4.ScanDetailDestination.ONEDRIVE;
                        break;
                    case "BDA6905D-B21D-4498-9EA8-112ABCB0B584": //SharepointOnline
                        destinationType = GALabel.DESTINATION_SHAREPOINTONLINE;
                        GoogleAnalytics4.SCAN_DETAIL_DESTINATION = (int)GoogleAnalytics4.ScanDetailDestination.SHAREPOINTONLINE;
                        break;
                    case "7A824824-E3E6-4BEF-A7CD-514E37C8F7F2": //MicrosoftTeams
                        destinationType = GALabel.DESTINATION_MICROSOFTTEAMS;
                        GoogleAnalytics4.SCAN_DETAIL_DESTINATION = (int)GoogleAnalytics4.ScanDetailDestination.MICROSOFTTEAMS;
                        break;
                    case "133A67D9-84C2-4E57-8D53-0F984A8147C8":
                        destinationType = GALabel.DESTINATION_OTHERS;
                        GoogleAnalytics4.SCAN_DETAIL_DESTINATION = (int)GoogleAnalytics4.ScanDetailDestination.OTHER;
                        break;
                    default:
                        destinationType = GALabel.DESTINATION_NONE; //未知
                        GoogleAnalytics4.SCAN_DETAIL_DESTINATION = (int)GoogleAnalytics4.ScanDetailDestination.NONE;
                        break;
                }

                AnalyticsDestinationInfo info = new AnalyticsDestinationInfo()
                {
                    Model = scanner,
                    DestinationType = destinationType,
                    FileType = saveSetting.Format.ToString(),
                    DestinationCount = pages
                };
                GoogleAnalytics4Manager.GetInstance().SendJobScanDestination(info, true); 
            }
            catch { }
        }

        /// <summary>
        /// Sends analytics for the first two separation settings as main and sub separation types.
        /// Null or missing entries are skipped, and unknown filter types yield an empty label that
        /// is not sent.
        /// </summary>
        private static void SendSeparationInformation(JobSeparationFilterManager jobSeparation)
        {
            try
            {
                string assort = String.Empty;
                string subassort = String.Empty;
                var settings = jobSeparation.GetSeparationSettings();
                if (settings != null)
                {
                    if (settings.Count() > 0 && settings[0] != null) { assort = GetSeparationType(settings[0]); GoogleAnalytics4.SCAN_DETAIL_ASSORT = GetSeparationTypeGA(settings[0]); }
                    if (settings.Count() > 1 && settings[1] != null) { subassort = GetSeparationType(settings[1]); GoogleAnalytics4.SCAN_DETAIL_SUBASSORT = GetSeparationTypeGA(settings[1]); }
                }
                if (!String.IsNullOrEmpty(assort))
                {
                    AnalyticsAssortInfo info = new AnalyticsAssortInfo()
                    {
                        Model = GoogleAnalytics4.GA_LabelScanner,
                        AssortType = assort
                    };
                    GoogleAnalytics4Manager.GetInstance().SendJobScanAssort(info, true);
                }
                if (!String.IsNullOrEmpty(subassort))
                {
                    AnalyticsAssortInfo info = new AnalyticsAssortInfo()
                    {
                        Model = GoogleAnalytics4.GA_LabelScanner,
                        AssortType = subassort
                    };
                    GoogleAnalytics4Manager.GetInstance().SendJobScanSubAssort(info, true);
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the analytics label for a filter type by first match, or empty for other types.
        /// </summary>
        private static string GetSeparationType(IImageFilterSetting item)
        {
            if (item is BarcodeFilterSetting) return GALabel.ASSORT_OBR;
            if (item is OcrFilterSetting) return GALabel.ASSORT_OCR;
            if (item is FormFilterSetting) return GALabel.ASSORT_FORM;
            if (item is BlankPageFilterSetting) return GALabel.ASSORT_BLANKPAGE;
            if (item is FixedPageFilterSetting) return GALabel.ASSORT_PAGES;
            if (item is SizeFilterSetting) return GALabel.ASSORT_FILESIZE;
            if (item is PatchCodeFilterSetting) return GALabel.ASSORT_PATCH;
            return String.Empty;
        }
        /// <summary>
        /// Same mapping as GetSeparationType but to numeric detail values, with NONE for other
        /// types.
        /// </summary>
        private static int GetSeparationTypeGA(IImageFilterSetting item)
        {
            if (item is BarcodeFilterSetting) return (int)GoogleAnalytics4.ScanDetailAssort.BARCODE;
            if (item is OcrFilterSetting) return (int)GoogleAnalytics4.ScanDetailAssort.OCR;
            if (item is FormFilterSetting) return (int)GoogleAnalytics4.ScanDetailAssort.FORM;
            if (item is BlankPageFilterSetting) return (int)GoogleAnalytics4.ScanDetailAssort.BLANKPAGE;
            if (item is FixedPageFilterSetting) return (int)GoogleAnalytics4.ScanDetailAssort.PAGES;
            if (item is SizeFilterSetting) return (int)GoogleAnalytics4.ScanDetailAssort.FILESIZE;
            if (item is PatchCodeFilterSetting) return (int)GoogleAnalytics4.ScanDetailAssort.PATCH;
            return (int)GoogleAnalytics4.ScanDetailAssort.NONE;
        }

        /// <summary>
        /// Sends viewer analytics for non-simple scans with preview or result confirmation, and
        /// multi-stream analytics when enabled. It always sends the accumulated detail table with
        /// the page count. Failures are ignored.
        /// </summary>
        private static void SendProjectInformation(ProjectInfo project)
        {
            try
            {
                var viewerPreview = !project.IsSimpleScan && project.ScanProfile.ShowScanPreview ? GALabel.VIEWER_PREVIEW : string.Empty;
                var viewerResult = !project.IsSimpleScan && project.ScanProfile.SaveSettings.ShowConfirmation ? GALabel.VIEWER_RESULT : string.Empty;
                var multiStream = project.ScanProfile.IsMultiStream ? GALabel.ADVANCED_MULTISTREAM : string.Empty;
                if (!String.IsNullOrEmpty(viewerPreview))
                {
                    AnalyticsViewInfo info = new AnalyticsViewInfo()
                    {
                        Model = GoogleAnalytics4.GA_LabelScanner,
                        ViewType = viewerPreview
                    };
                    GoogleAnalytics4.SCAN_DETAIL_VIEWER_PREVIEW = (int)GoogleAnalytics4.ScanDetailViewer.PREVIEW;
                    GoogleAnalytics4Manager.GetInstance().SendJobScanViewer(info, true);
                }
                if (!String.IsNullOrEmpty(viewerResult))
                {
                    AnalyticsViewInfo info = new AnalyticsViewInfo()
                    {
                        Model = GoogleAnalytics4.GA_LabelScanner,
                        ViewType = viewerResult
                    };
                    GoogleAnalytics4.SCAN_DETAIL_VIEWER_RESULT = (int)GoogleAnalytics4.ScanDetailViewer.RESULT;
                    GoogleAnalytics4Manager.GetInstance().SendJobScanViewer(info, true);
                }
                if (!String.IsNullOrEmpty(multiStream))
                {
                    AnalyticsAdvancedScanInfo info = new AnalyticsAdvancedScanInfo()
                    {
                        Model = GoogleAnalytics4.GA_LabelScanner,
                        ActionType = multiStream
                    };
                    GoogleAnalytics4.SCAN_DETAIL_ADVANCED_MULTISTREAM = (int)GoogleAnalytics4.ScanDetailAdvancedScan.MULTISTREAM;
                    GoogleAnalytics4Manager.GetInstance().SendAdvancedScan(info, true);
                }

                AnalyticsDetailInfo detailInfo = new AnalyticsDetailInfo()
                {
                    Model = GoogleAnalytics4.GA_LabelScanner,
                    Table = GoogleAnalytics4.GetInstance().GetDetailData(),
                    ScanCount = GoogleAnalytics4.SCAN_DETAIL_PAGES
                };
                GoogleAnalytics4Manager.GetInstance().SendDetail(detailInfo, true);
            }
            catch { }
        }

        /// <summary>
        /// Values follow the Win32 SE_OBJECT_TYPE order, so SE_FILE_OBJECT is 1 as
        /// SetNamedSecurityInfo expects.
        /// </summary>
        private enum SE_OBJECT_TYPE // DWORD
        {
            SE_UNKNOWN_OBJECT_TYPE = 0,
            SE_FILE_OBJECT,
            SE_SERVICE,
            SE_PRINTER,
            SE_REGISTRY_KEY,
            SE_LMSHARE,
            SE_KERNEL_OBJECT,
            SE_WINDOW_OBJECT,
            SE_DS_OBJECT,
            SE_DS_OBJECT_ALL,
            SE_PROVIDER_DEFINED_OBJECT
        };
        /// <summary>
        /// Bit values match the Win32 SECURITY_INFORMATION constants; ResetAcl combines Dacl with
        /// UnprotectedDacl.
        /// </summary>
        [Flags]
        private enum SECURITY_INFORMATION : uint  // DWORD
        {
            Owner = 0x00000001,
            Group = 0x00000002,
            Dacl = 0x00000004,
            Sacl = 0x00000008,
            ProtectedDacl = 0x80000000,
            ProtectedSacl = 0x40000000,
            UnprotectedDacl = 0x20000000,
            UnprotectedSacl = 0x10000000
        };

        /// <summary>
        /// Mirrors the Win32 ACL header layout (two bytes followed by three 16-bit fields). Its
        /// marshalled size is passed to InitializeAcl as the whole ACL length.
        /// </summary>
        private struct ACL
        {
            byte AclRevision;
            byte Sbz1;
            Int16 AclSize;
            Int16 AceCount;
            Int16 Sbz2;
        };

        /// <summary>
        /// P/Invoke declarations used only by ResetAcl.
        /// </summary>
        private static class UnsafeNativeMethods
        {
            // advapi32
            [DllImport("advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
            public static extern UInt32 SetNamedSecurityInfo(string pObjectName, SE_OBJECT_TYPE ObjectType, SECURITY_INFORMATION SecurityInfo, IntPtr psidOwner, IntPtr psidGroup, ref ACL pDacl, IntPtr pSacl);
            [DllImport("advapi32.dll", SetLastError = true)]
            public static extern bool InitializeAcl(ref ACL pAcl, int nAclLength, UInt32 dwAclRevision);
        }
    }
}
