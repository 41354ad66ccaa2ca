/*
 * Holds the state of one document capture job: the device, the project, the parent window handle,
 * the save encoders and the image database factory. It also answers questions derived from the
 * project's scan profile, such as whether fast batch scanning, a preview window or a recognition
 * confirmation is needed. Most answers are recomputed from Project.ScanProfile on each property
 * read, so a change to the project shows up at once. Stage listeners are registered per stage name
 * and run when CurrentStageName changes to that name. A parent window handle can arrive later
 * through JobContextParentWindowSync, and the next ParentWindowHandle read waits for it once.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Web.Security;
using System.Windows;
using Mivolix.DocumentCaptureCore;

namespace DocumentCaptureCore
{
    /// <summary>
    /// Tracks a single stage name and raises StageChanged when it changes. It also keeps, for each
    /// stage name, a map from listener object to a readiness flag, which CanProceedToNext combines.
    /// </summary>
    public class JobPipelineContext {
      string stageName;
      /// <summary>
      /// A public delegate field rather than an event, so outside code can also assign or invoke it
      /// directly.
      /// </summary>
      public System.EventHandler StageChanged;

      public string CurrentStageName
      {
        get
        {
          return stageName;
        }
        set
        {
          // Uses string equality, so assigning the current value again raises nothing.
          if(stageName != value)
          {
            stageName = value;
            StageChanged?.Invoke(this, EventArgs.Empty);
          }
        }
      }
      /// <summary>
      /// Maps a stage name to a map from listener object to its readiness flag.
      /// </summary>
      Dictionary<string, Dictionary<object, bool>> stageListner = new Dictionary<string, Dictionary<object, bool>>();
      /// <summary>
      /// Creates the inner map only the first time a stage name is seen; a stage that already has
      /// an entry is left untouched.
      /// </summary>
      public void RegisterStageListner(object listner, string stageName)
      {
        if(!stageListner.ContainsKey(stageName))
        {
          stageListner[stageName] = new Dictionary<object, bool>();
          if(!stageListner[stageName].ContainsKey(listner))
          {
            stageListner[stageName] = new Dictionary<object, bool>();
          }
        }
      }

      /// <summary>
      /// ANDs together every listener flag recorded for the stage. A stage with no entry, or with
      /// an empty map, yields true. For example, flags {true, false} give false.
      /// </summary>
      public bool CanProceedToNext(string stageName)
      {
        if(stageListner.ContainsKey(stageName))
        {
          var ret = true;
          foreach (var item in stageListner[stageName].Keys)
          {
            // Once ret is false, the && short-circuits and it stays false, but the loop still
            // visits every key.
            ret = ret && stageListner[stageName][item];
          }
          return ret;
        }

        return true;
      }

      public void CompleteCurrentStage()
      {

      }
    }



    /// <summary>
    /// Provides the execution context of DocumentCapture such as Project Information and connected Device
    /// </summary>
    public class JobContext
    {
        public VirtualSaveDelegate VirtualSaveDelegate { get; set; }
        public SaveWithVirtualDirDelegate SaveWithVirtualDirDelegate { get; set; }

        /// <summary>
        /// Created together with the context; only this class can replace it.
        /// </summary>
        public JobRunner.ExecutionInfo ExecutionInfo { get; private set; } = new JobRunner.ExecutionInfo();

        /// <summary>
        /// Backing field; while it is null, the ImageDatabaseFactory getter falls back to a default
        /// factory.
        /// </summary>
        private IImageDatabaseFactory imageDatabaseFactory;

        /// <summary>
        /// DeviceInfo
        /// </summary>
        public DocumentCapture.DeviceInfo Device { get; private set; }
        public DocumentCapture.ProjectInfo Project { get; private set; }
        public IProjectProgressCallback ProgressCallback { get; set; }
        public DocumentCapture.FileNameRequiredDelegate FileNamePromptCallback { get; set; }

        /// <summary>
        /// Standard Ctor
        /// </summary>
        public JobContext(IntPtr wndHandle, DocumentCapture.DeviceInfo device, DocumentCapture.ProjectInfo project)
        {
            // Goes through the ParentWindowHandle setter, which stores the value directly in
            // parentwindowhandlevalue.
            ParentWindowHandle = wndHandle;
            Device = device;
            Project = project;
            // Local time at construction; it is never changed afterwards.
            DateStarted = DateTime.Now;

            // A ModelId of 0 makes the constructor rebuild the device description, first from the
            // device info file and then from the registry. The device argument is read here, so it
            // must not be null.
            if (device.ModelId == 0)
            {
                Device = CreateDeviceInfo(device);
            }
        }

        /// <summary>
        /// Returns the encoder installed by SetCustomEncoder when there is one. Otherwise it
        /// returns DefaultEncoder bound to this instance, which uses the context's current
        /// callbacks at call time.
        /// </summary>
        public EncodeFileDelegate CreateFileEncoder(bool ShowConfirmation)
        {
            if (encodeFileDelegate != null)
            {
                DCPLog.Info("CreateFileEncoder [RETURN:encodeFileDelegate]");
                return encodeFileDelegate;
            }
            else
            {
                DCPLog.Info("CreateFileEncoder [RETURN:DefaultEncoder]");
                return DefaultEncoder;
            }
        }

        /// <summary>
        /// Null until SetCustomEncoder is called; passing null there restores the default encoder.
        /// </summary>
        EncodeFileDelegate encodeFileDelegate;

        public void SetCustomEncoder(EncodeFileDelegate encodeFileDelegate)
        {
            this.encodeFileDelegate = encodeFileDelegate;
        }

        /// <summary>
        /// Saves the image database through JobRunnerImpl.DoSave with the progress and file name
        /// callbacks, then wraps the result, together with the same save setting, into a
        /// FilesDatabase.
        /// </summary>
        FilesDatabase DefaultEncoder(DocumentCapture.SaveSetting saveSetting, DocumentCapture.IImageDatabase database)
        {
            DCPLog.Info("DefaultEncoder [START]");
            System.ComponentModel.ProgressChangedEventHandler progressCallback = null;
            // Progress is reported only when a ProgressCallback is set; otherwise null is passed
            // to DoSave.
            if (ProgressCallback != null)
            {
                progressCallback = ProgressCallback.SaveProgressChangedEvent;
            }

            FilesDatabase fd = JobRunnerImpl.CreateFileDatabase(JobRunnerImpl.DoSave(saveSetting, progressCallback, database, FileNamePromptCallback), saveSetting);
            DCPLog.Info("DefaultEncoder [END]");
            return fd;
        }

        public void MakeTempProject()
        {
            // Replaces Project with a new ProjectInfo built from the current one, so later changes
            // do not go through the previous instance.
            Project = new DocumentCapture.ProjectInfo(Project);
            // Path.GetTempFileName creates a zero-byte file with a unique name and returns its
            // path; Save then writes the project into it.
            string projectFilePath = System.IO.Path.GetTempFileName();
            Project.Save(projectFilePath);
        }

        /// <summary>
        /// Factory
        /// </summary>
        public IImageDatabaseFactory ImageDatabaseFactory
        {
            get
            {
                // Without an assigned factory, each read returns a new DefaultDatabaseFactory
                // instance; nothing is cached. Assigning null restores this behaviour.
                if (imageDatabaseFactory == null)
                {
                    return new DefaultDatabaseFactory();
                }

                return imageDatabaseFactory;
            }
            set
            {
                imageDatabaseFactory = value;
            }
        }

        /// <summary>
        /// Stage name to handlers, appended by SetStageListner; the same handler may appear more
        /// than once.
        /// </summary>
        private readonly Dictionary<string, List<EventHandler>> stageListner = new Dictionary<string, List<EventHandler>>();

        string currentStageName;

        /// <summary>
        /// to be called whenever there is a change in SNAPIN.
        /// </summary>
        public string CurrentStageName
        {
            get
            {
                return currentStageName;
            }
            set
            {
                // Handlers run only when the name actually changes.
                if(currentStageName != value)
                {
                    currentStageName = value;
                    
                    // Dictionary.ContainsKey throws ArgumentNullException for a null key. So
                    // assigning null after a non-null name throws, and the field has already been
                    // updated when it does.
                    if (stageListner.ContainsKey(currentStageName))
                    {
                        foreach (var eh in stageListner[currentStageName])
                        {
                            try
                            {
                                // Handlers run in registration order.
                                eh?.Invoke(this, EventArgs.Empty);
                            }
                            catch (Exception ex)
                            {
                                // The exception is logged and rethrown, so the remaining handlers
                                // for this stage are skipped while the new stage name stays set.
                                DCPLog.Error(ex);
                                throw;
                            }
                        }
                    }
                }
            }
        }

       
        

        public bool IsPushScanPanelOperationMode
        {
            get
            {
                // False until Connect supplies a connection; after that it mirrors the
                // connection's CanOperationWaitable.
                return deviceConnection != null ? deviceConnection.CanOperationWaitable : false;
            }
        }

        /// <summary>
        /// A public field that bypasses the property, so writing it directly skips the dispatcher
        /// check in the getter.
        /// </summary>
        public IntPtr parentwindowhandlevalue;
        public IntPtr ParentWindowHandle
        {
            get
            {
                // The flag is static and shared by every JobContext. The first instance to read
                // the handle while an operation is pending blocks until the operation finishes. It
                // then stores the handle and clears the flag, so later reads, from this or any
                // other instance, return the stored value.
                if (JobContextParentWindowSync.IsSetParentWindowHandlebyDispatcher)
                {
                    // Get ParentWindowHandle
                    parentwindowhandlevalue = JobContextParentWindowSync.GetParentWindowHandle();
                    JobContextParentWindowSync.IsSetParentWindowHandlebyDispatcher = false;
                }
                return parentwindowhandlevalue;
            }
            set
            {
                parentwindowhandlevalue = value;
            }
        }

        /// <summary>
        /// Indicates if scanning can be done in "fast batch" mode.
        /// </summary>
        public bool CanFastBatch
        {
            get
            {
                // Fast batch needs every condition at once: a single stream, a supported save
                // format, no job separation, PDF support at the destination, no pipe server
                // handle, ShowConfirmation explicitly false and simplex scanning. Because &&
                // evaluates its right side only when the left side is true, the first failing
                // check skips the rest. This includes the INI and action store lookup in
                // IsPDFSupportedForDestination.
                bool canFastBatch = !Project.ScanProfile.IsMultiStream;
                canFastBatch = canFastBatch && IsFastBatchSupportedSaveFormat;
                canFastBatch = canFastBatch && !IsJobSeparationRequired;
                canFastBatch = canFastBatch && IsPDFSupportedForDestination;
                canFastBatch = canFastBatch && string.IsNullOrEmpty(PipeServerHandleString);

                // NOTE:
                // Optimization is supported when
                // 1. ShowConfirmation = false or is not checked.
                // 2. Duplex = off.
                canFastBatch = canFastBatch && Project.ScanProfile.SaveSettings?.ShowConfirmation == false;
                canFastBatch = canFastBatch && !Project.ScanProfile.IsDuplex;
                return canFastBatch;
            }
        }

        /// <summary>
        /// Indicates if save format can be used with "fast batch" mode.
        /// </summary>
        public bool IsFastBatchSupportedSaveFormat
        {
            get
            {
                // NOTE: PDF and JPEG can be processed in "fast batch" depending on their settings.
                //       Other formats are not supported.
                if (Project.ScanProfile.SaveSettings.Format == DocumentCapture.SaveFormat.PDF)
                {
                    return IsSupportedPDFSettings();
                }
                else if (Project.ScanProfile.SaveSettings.Format == DocumentCapture.SaveFormat.JPEG)
                {
                    return IsSupportedJpegSettings();
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Checks the JPEG settings to see if it can use "fast batch" optimization.
        /// </summary>
        /// <returns>Returns true if optimization of JPEG can be used.</returns>
        private bool IsSupportedJpegSettings()
        {
            // Each setting disqualifies the format only when it parses as true. A string that
            // fails bool.TryParse leaves isSupported unchanged.
            var isSupported = true;

            if (bool.TryParse(Project.ScanProfile.SaveSettings.FileFormatSettings.GetData<DocumentCapture.SaveFormat>(
                DocumentCapture.SaveFormat.JPEG, "HasEmbedICCProfile", "false"), out var hasEmbedIccProfile))
            {
                // An embedded ICC profile rules out fast batch.
                isSupported &= !hasEmbedIccProfile;
            }

            if (bool.TryParse(Project.ScanProfile.SaveSettings.FileFormatSettings.GetData<DocumentCapture.SaveFormat>(
                DocumentCapture.SaveFormat.JPEG, "IsProgressive", "false"), out var isProgressive))
            {
                // A progressive JPEG rules out fast batch.
                isSupported &= !isProgressive;
            }

            return isSupported;
        }

        /// <summary>
        /// Checks the PDF settings to see if it can use "fast batch" optimization.
        /// </summary>
        /// <returns>Returns true if optimization of PDF can be used.</returns>
        private bool IsSupportedPDFSettings()
        {
            // PDF qualifies only with searchable text off, all pages in one PDF, compression level
            // 1, paper size 9 and no passwords. For example, CompressionLevel "2" gives false. A
            // value that fails to parse skips that check instead of failing it.
            var isSupported = true;

            // "Search text in image" = checked(false)
            if (bool.TryParse(Project.ScanProfile.SaveSettings.FileFormatSettings.GetData(DocumentCapture.SaveFormat.PDF,
                "HasSearchText", "false"), out var hasSearchTxt))
            {
                isSupported &= !hasSearchTxt;
            }

            // "All pages in one PDF" = checked(true)
            if (bool.TryParse(Project.ScanProfile.SaveSettings.FileFormatSettings.GetData(DocumentCapture.SaveFormat.PDF,
                "CreateAll", "true"), out var createAll))
            {
                isSupported &= createAll;
            }

            // "Compression level" = standard(1)
            if (int.TryParse(Project.ScanProfile.SaveSettings.FileFormatSettings.GetData(DocumentCapture.SaveFormat.PDF,
                "CompressionLevel", "1"), out var compressionLevel))
            {
                isSupported &= compressionLevel == 1;
            }

            // "Paper size" = Auto(9)
            if (int.TryParse(Project.ScanProfile.SaveSettings.FileFormatSettings.GetData(DocumentCapture.SaveFormat.PDF,
                "PaperSizeID", "9"), out var paperSize))
            {
                isSupported &= paperSize == 9;
            }

            // "Open password" = empty
            isSupported &= string.IsNullOrEmpty(Project.ScanProfile.SaveSettings.FileFormatSettings.GetData(DocumentCapture.SaveFormat.PDF,
                "OpenEncryptPassword", string.Empty));

            // "Authentication password" = empty
            isSupported &= string.IsNullOrEmpty(Project.ScanProfile.SaveSettings.FileFormatSettings.GetData(DocumentCapture.SaveFormat.PDF,
                "PrivilegesEncryptPassword", string.Empty));

            return isSupported;
        }

        /// <summary>
        /// Indicates if job separation is enabled
        /// </summary>
        public bool IsJobSeparationRequired
        {
            get
            {
                // Starts from the explicit UseJobSeparation flag, then ORs in barcode, form and
                // OCR naming items, both at the top level and one level inside naming groups. For
                // example, a scheme of [text, group[barcode]] gives true. Deeper groups are not
                // examined.
                bool isRequired = Project.ScanProfile.SaveSettings.JobSeparationSettings.UseJobSeparation;
                for (int i = 0; i < Project.ScanProfile.SaveSettings.FileNamingScheme.Count; i++)
                {
                    DocumentCapture.INamingSchemeItem item = Project.ScanProfile.SaveSettings.FileNamingScheme.GetItem(i);
                    isRequired |= item is DocumentCapture.BarcodeCharacterNamingItem;
                    isRequired |= item is DocumentCapture.FormCharacterNamingItem;
                    isRequired |= item is DocumentCapture.OcrCharacterNamingItem;

                    if (item is DocumentCapture.NamingGroupSchemeItem grouppedItems)
                    {
                        foreach (DocumentCapture.INamingSchemeItem groupItem in grouppedItems.Items)
                        {
                            isRequired |= groupItem is DocumentCapture.BarcodeCharacterNamingItem;
                            isRequired |= groupItem is DocumentCapture.FormCharacterNamingItem;
                            isRequired |= groupItem is DocumentCapture.OcrCharacterNamingItem;
                        }
                    }
                }
                return isRequired;
            }
        }

        /// <summary>
        /// Determine if file format PDF can be supported for current destination
        /// </summary>
        public bool IsPDFSupportedForDestination
        {
            get
            {
                // The answer for each action type is cached in an INI file, with the TypeId as the
                // section and IsPDFSupported set to 1 or 0. A missing key reads as -1, meaning not
                // yet cached.
                var fileName = DestinationInfoCachePath;
                var ini = new DocumentCapture.IniDocument();
                ini.Load(fileName);
                if (Project.Action != null)
                {
                    int cachedResult = ini.GetValueAsInt(Project.Action.TypeId.ToString(), "IsPDFSupported", -1);
                    // A cached 0 or 1 is returned without loading the action store.
                    if (cachedResult >= 0)
                    {
                        // Cached result found, it could be a 0 or 1
                        return cachedResult > 0;
                    }
                    else
                    {
                        var result = true;
                        // Query PDF through existing API
                        try
                        {
                            // Loads every *.adi file in the action extensions directory. If no
                            // manager is found for the TypeId, result stays true and that true is
                            // cached as well.
                            var actionStore =
                                new DocumentCapture.ActionStore(
                                    System.IO.Directory.GetFiles(DocumentCapture.SpecialPath.ActionExtensionsDir, "*.adi"),
                                    0);
                            DocumentCapture.ActionManager actMgr = actionStore.GetActionManager(Project.Action.TypeId);
                            if (actMgr != null)
                            {
                                result = Array.IndexOf(actMgr.GetSupportedFileFormat(), DocumentCapture.SaveFormat.PDF) >= 0;
                            }
                            if (result)
                            {
                                ini.SetValueAsInt(Project.Action.TypeId.ToString(), "IsPDFSupported", 1);
                            }
                            else
                            {
                                ini.SetValueAsInt(Project.Action.TypeId.ToString(), "IsPDFSupported", 0);
                            }
                            // Any exception in this block, from a missing directory or from
                            // loading or saving, is swallowed and the current result is returned.
                            // In that case the cache may not be written, and the lookup repeats on
                            // the next read.
                            ini.Save(fileName);
                        }
                        catch
                        {
                        }
                        
                        return result;
                    }
                }

                // Without a configured action, PDF counts as supported and nothing is cached.
                return true;
            }
        }

        /// <summary>
        /// Path to cached destination information
        /// </summary>
        public static string DestinationInfoCachePath
        {
            get
            {
                // A fixed file name in the process's temp directory, so every job and process that
                // sees the same temp path shares one cache.
                return System.IO.Path.Combine(
                    System.IO.Path.GetTempPath(),
                    "MivolixDcpDestinationCache.ini");
            }
        }

        /// <summary>
        /// Connection container
        /// </summary>
        public DeviceConnection DeviceConnection => deviceConnection;

        /// <summary>
        /// Set once by the constructor.
        /// </summary>
        public DateTime DateStarted { get; private set; }

        public ScanOperationPanelEventDelegate ScanOperationPanelDelegate { get; set; }

        public object EventUid { get; set; }

        /// <summary>
        /// Same effect as assigning ParentWindowHandle.
        /// </summary>
        public void SetParentWndHandle(IntPtr parentWindowHandle)
        {
            ParentWindowHandle = parentWindowHandle;
        }

        DeviceConnection deviceConnection;

        public System.Func<IConfirmationDialog> ConfirmationDialogFactoryMethod { get; set; }

        /// <summary>
        /// Replaces any earlier connection; passing null makes IsPushScanPanelOperationMode false
        /// again.
        /// </summary>
        public void Connect(DeviceConnection connection)
        {
            deviceConnection = connection;
        }

        public bool IsSilentProgress { get; set; }

        /// <summary>
        /// Any non-empty value turns off fast batch.
        /// </summary>
        public string PipeServerHandleString { get; set; }

        public bool IsSilent { get; set; }

        /// <summary>
        /// If any naming scheme item or filter is set for barcode or OCR or form, this will be true
        /// </summary>
        /// <param name="saveSettings">Save Settings</param>
        /// <param name="logSetting">Log Settings</param>
        /// <returns></returns>
        public static bool GetIsRecognitionConfirmationRequired(DocumentCapture.SaveSetting saveSettings, DocumentCapture.LogSetting logSetting)
        {
            // A missing save or log setting counts as no confirmation needed.
            if (saveSettings == null || logSetting == null)
            {
                return false;
            }

            // Checks in this order: the job separation filter (and its child, if that is enabled),
            // the naming scheme items, then the user index items when logging is on. The first
            // match returns true.
            try
            {
                if (saveSettings.JobSeparationSettings.UseJobSeparation)
                {
                    if (CheckJobSeparationSettingConfirmation(saveSettings.JobSeparationSettings))
                    {
                        return true;
                    }

                    // The child filter is checked only when both the parent and the child use job
                    // separation.
                    if (saveSettings.JobSeparationSettings.Child?.UseJobSeparation == true &&
                        CheckJobSeparationSettingConfirmation(saveSettings.JobSeparationSettings.Child))
                    {
                        return true;
                    }
                }

                foreach (var item in saveSettings.FileNamingScheme.Items)
                {
                    if (item is DocumentCapture.NamingGroupSchemeItem namingGroupItems)
                    {
                        // Group members are checked one by one, and continue skips the outer check
                        // of the group item itself.
                        foreach (var groupItem in namingGroupItems.Items)
                        {
                            if (IsConfirmationRequired(groupItem))
                            {
                                return true;
                            }
                        }
                        continue;
                    }

                    if (IsConfirmationRequired(item))
                    {
                        return true;
                    }
                }

                // Should create log check.
                if (logSetting.CreateLog)
                {
                    // User index items count only when log creation is enabled.
                    foreach (var item in saveSettings.UserIndexSettings.Items)
                    {
                        if (IsConfirmationRequired(item))
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }

            // Reached when nothing matched, and also when any exception inside the try was
            // swallowed.
            return false;
        }

        /// <summary>
        /// A preview window is used for simple scans or when scan preview is on. Otherwise it is
        /// used only when either save setting needs a recognition or save confirmation.
        /// </summary>
        public static bool GetIsPreviewWindowMode(DocumentCapture.ProjectInfo projectInfo)
        {
            // Capture other than simple capture will not display window,
            // unless preview, recognition confirmation or save confirmation is required.
            if (projectInfo?.IsSimpleScan != true && projectInfo?.ScanProfile?.ShowScanPreview != true)
            {
                // Both save setting pairs are tested. A null SaveSettings2 makes
                // GetIsRecognitionConfirmationRequired return false, and its ShowConfirmation?.
                // yields null, which is not true. For example, a non-simple scan with no preview
                // and only SaveSettings.ShowConfirmation true still returns true.
                if (!GetIsRecognitionConfirmationRequired(projectInfo.ScanProfile.SaveSettings, projectInfo.LogSettings)
                    && !GetIsRecognitionConfirmationRequired(projectInfo.ScanProfile.SaveSettings2, projectInfo.LogSettings2)
                    && projectInfo?.ScanProfile?.SaveSettings?.ShowConfirmation != true && projectInfo?.ScanProfile?.SaveSettings2?.ShowConfirmation != true)
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsRecognitionConfirmationRequired
        {
            get
            {
                // True if either save and log pair needs a confirmation; a null pair contributes
                // false.
                return GetIsRecognitionConfirmationRequired(Project.ScanProfile.SaveSettings, Project.LogSettings)
                    || GetIsRecognitionConfirmationRequired(Project.ScanProfile.SaveSettings2, Project.LogSettings2);
            }
        }

        public bool IsShowSaveConfirmationRequired
        {
            get
            {
                // A null SaveSettings2 counts as false; SaveSettings itself is read without a null
                // check.
                return Project.ScanProfile.SaveSettings.ShowConfirmation || (Project.ScanProfile.SaveSettings2?.ShowConfirmation ?? false);
            }
        }

        public bool IsPreviewWindowMode
        {
            get
            {
                return GetIsPreviewWindowMode(Project);
            }
        }

        /// <summary>
        /// Checks "barcode", "OCR", "form" items with confirmation
        /// </summary>
        /// <param name="item">File naming</param>
        /// <returns></returns>
        private static bool IsConfirmationRequired(DocumentCapture.INamingSchemeItem item)
        {
            // Groups are searched recursively to any depth. Other items fall through to the type
            // checks, where as yields null for a non-matching type and == true is then false.
            if (item is DocumentCapture.NamingGroupSchemeItem group)
            {
                foreach (var groupingItem in group.Items)
                {
                    if (IsConfirmationRequired(groupingItem))
                    {
                        return true;
                    }
                }
            }

            if ((item as DocumentCapture.BarcodeCharacterNamingItem)?.BarcodeSettings.ShowConfirmationDialog == true)
            {
                return true;
            }

            if ((item as DocumentCapture.OcrCharacterNamingItem)?.OcrSettings.ShowConfirmationDialog == true)
            {
                return true;
            }

            if ((item as DocumentCapture.FormCharacterNamingItem)?.FormSettings.ShowConfirmationDialog == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks "barcode", "OCR", "form", "stapled error" item with confirmation
        /// </summary>
        /// <param name="jobSeparationSetting">Job Separation</param>
        /// <returns></returns>
        private static bool CheckJobSeparationSettingConfirmation(DocumentCapture.JobSeparationSetting jobSeparationSetting)
        {
            // Inspects only the current filter; a null or unrecognised filter type gives false.
            if ((jobSeparationSetting.CurrentFilter as DocumentCapture.BarcodeFilterSetting)?.BarcodeSettings?.ShowConfirmationDialog == true)
            {
                return true;
            }

            if ((jobSeparationSetting.CurrentFilter as DocumentCapture.OcrFilterSetting)?.OcrSettings?.ShowConfirmationDialog == true)
            {
                return true;
            }

            if ((jobSeparationSetting.CurrentFilter as DocumentCapture.FormFilterSetting)?.FormSettings?.ShowConfirmationDialog == true)
            {
                return true;
            }

            // If multi-feed or stapled error, show selection dialog
            if ((jobSeparationSetting.CurrentFilter as DocumentCapture.BlankPageFilterSetting)?.ShowConfirmationDialog == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks "barcode", "OCR", "img quality" items with confirmation
        /// </summary>
        /// <param name="item">File naming</param>
        /// <returns></returns>
        private static bool IsConfirmationRequired(DocumentCapture.IImageFilterSetting item)
        {
            // Overload for image filter settings: barcode, OCR, passport and TD1 filters are
            // checked, and any other type gives false.
            if ((item as DocumentCapture.BarcodeFilterSetting)?.BarcodeSettings.ShowConfirmationDialog == true)
            {
                return true;
            }

            if ((item as DocumentCapture.OcrFilterSetting)?.OcrSettings.ShowConfirmationDialog == true)
            {
                return true;
            }

            if ((item as DocumentCapture.PassportFilterSetting)?.PassportSettings.ShowConfirmationDialog == true)
            {
                return true;
            }

            if ((item as DocumentCapture.TD1DocFilterSetting)?.TD1DocSettings.ShowConfirmationDialog == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds device info from the device info file by driver name, keeping the original
        /// port. If the result still has ModelId 0, it tries the registry and restores the original
        /// driver info and port. A registry failure is swallowed and the file-based result is
        /// returned.
        /// </summary>
        private static DocumentCapture.DeviceInfo CreateDeviceInfo(DocumentCapture.DeviceInfo device)
        {
            DocumentCapture.IniDocument ini = new DocumentCapture.IniDocument();
            ini.Load(DocumentCapture.SpecialPath.DeviceInfoFile);

            // Port and driver info are captured first because device is reassigned on the next
            // line.
            var port = device.DevicePort;
            var driverProperty = device.DriverInfo;
            device = DocumentCapture.DeviceInfo.Create(device.DriverInfo.Name, ini);

            // parameter restrictions to create device.
            device.DevicePort = port;

            if (device.ModelId == 0)
            {
                try
                {
                    device = DocumentCapture.DeviceInfo.CreateFromRegistry(driverProperty.Name);
                    device.DriverInfo = driverProperty;
                    device.DevicePort = port;
                }
                catch
                {
                }
            }

            return device;
        }

        /// <summary>
        /// Appends the handler; registering the same handler twice makes it run twice. There is no
        /// matching removal method.
        /// </summary>
        public void SetStageListner(string stageName, EventHandler eventHandler)
        {
            if(!stageListner.ContainsKey(stageName))
            {
                stageListner[stageName] = new List<EventHandler>();
            }

            stageListner[stageName].Add(eventHandler);
        }

        /// <summary>
        /// Default Database Factory class
        /// </summary>
        private sealed class DefaultDatabaseFactory : IImageDatabaseFactory
        {
            /// <summary>
            /// Merge and create both wrap the scan result in a new InnerImageDB. The factory keeps
            /// no state, so ResetImageDatabase has nothing to clear.
            /// </summary>
            public DocumentCapture.IImageDatabase MergeImageDatabase(ScanImageResult scanImageResult)
            {
                return new InnerImageDB(scanImageResult);
            }

            public DocumentCapture.IImageDatabase CreateNewImageDatabase(ScanImageResult scanImageResult)
            {
                return new InnerImageDB(scanImageResult);
            }

            /// <summary>
            /// Not implemented
            /// </summary>
            public void ResetImageDatabase()
            {
            }
        }
    }

    /// <summary>
    /// Result of a save: the produced target files and their page annotations, fixed at
    /// construction.
    /// </summary>
    public class FilesDatabase
    {
        public FilesDatabase(IReadOnlyList<TargetFileInfo> files, PageAnnotationList annotations)
        {
            Files = files;
            FileAnnotations = annotations;
        }

        public IReadOnlyList<TargetFileInfo> Files { get; private set; }
        public PageAnnotationList FileAnnotations { get; private set; }
    }

    /// <summary>
    /// A static one-slot handoff: Set stores a dispatcher operation and raises the flag. The next
    /// ParentWindowHandle read on any JobContext consumes it.
    /// </summary>
    public static class JobContextParentWindowSync
    {
        private static DispatcherOperation SetParentWindowHandleDispatcherOperator { get; set; }
        public static bool IsSetParentWindowHandlebyDispatcher { get; set; }
        public static void SetParentWindowHandlebyDispatcher(DispatcherOperation operation)
        {
            SetParentWindowHandleDispatcherOperator = operation;
            IsSetParentWindowHandlebyDispatcher = true;
        }
        public static IntPtr GetParentWindowHandle()
        {
            // Blocks the calling thread until the dispatcher has run the operation. The
            // operation's result must be a boxed IntPtr, or the cast throws InvalidCastException.
            SetParentWindowHandleDispatcherOperator.Wait();
            return (IntPtr)SetParentWindowHandleDispatcherOperator.Result;
        }
    }
}
