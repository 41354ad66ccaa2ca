/*
 * Sends the image database's contents to an action chosen by type id, along one of two routes.
 * When the action manager requires saving and its destination tool is enabled, DoAction goes
 * through TransferWithTool and DoTransfer. DoTransfer shows a TransferWindow, saves the images
 * once through SaveController (to a temp folder unless a local copy is kept), then runs the action
 * with StartTransfer and retries up to ten times on failure. Otherwise the images are gathered as
 * existing files or temporary PNGs, and the manager's runner form picks and executes an action.
 * Both routes report through IProgressInfo and wait on WaitConfirmation; per-type choices persist
 * in AppGlobalSettings.
 */
using DocumentCapture.Properties;
using DocumentCaptureCore;
using Mivolix.Action;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace DocumentCapture
{
    /// <summary>
    /// Handles transfer.
    /// </summary>
    partial class TransferController : IDisposable
    {
        /// <summary>
        /// Wraps a raw window handle so the WPF parent can act as the Windows Forms owner passed to
        /// the runner form's ShowSetting.
        /// </summary>
        class DummyWindow : IWin32Window
        {
            public DummyWindow(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; set; }
        }

        /// <summary>
        /// Type id of the action that gets rendered PNG temp files in PrepareTransferFiles instead
        /// of the database's own file names.
        /// </summary>
        private const string PrintActionGuid = "4BC1135B-AFE0-483f-8B86-1F5DA1314D55";

        private IImageDatabase imageDatabase;
        private ProjectManager projectManager;
        private Window parentWindow;

        /// <summary>
        /// Given to every TransferWindow built here; DoBatchSave works on a copy before redirecting
        /// the target folder, so this instance is not changed there.
        /// </summary>
        private SaveSetting saveSettings;
        /// <summary>
        /// Folder under the action store location where default actions are written as
        /// &lt;TypeId&gt;.xml.
        /// </summary>
        private const string DefaultKey = "Defaults";

        /// <summary>
        /// Initialize.
        /// </summary>
        /// <param name="window">parent window instance.</param>
        /// <param name="database">The image database. </param>
        /// <param name="projectManager">The project manager to work with. </param>
        /// <param name="saveSettings">The save setting used when saving transferred files.</param>
        public TransferController(Window window, IImageDatabase database,
            ProjectManager projectManager,
            SaveSetting saveSettings)
        {
            parentWindow = window;
            this.imageDatabase = database;
            this.projectManager = projectManager;
            this.saveSettings = saveSettings;
        }

        /// <summary>
        /// Uid of the action run by the last DoTransfer; Guid.Empty when the dialog's default
        /// action ran or nothing ran. TransferWithTool stores it as the last selected id.
        /// </summary>
        public Guid ExecutedActionId { get; set; }

        /// <summary>
        /// Returns -1 on every early exit, cancel or finished transfer, and 0 only after ten
        /// attempts that all failed. Each pass builds a new dialog, while the first save result is
        /// kept in resultRepositry and reused by later passes; that reuse is why tryCount &gt; 0
        /// disables the dialog's save settings. The finally disposes the repository, which deletes
        /// its files when they were saved to the temp folder.
        /// </summary>
        public async Task<int> DoTransfer(Window owner, Guid typeId, Guid actionUid, bool requestToShowUI, IProgressInfo progressInfo)
        {
            var dataStore = projectManager.ActionDataStore;
            var imageDb = imageDatabase;
            var deviceInfo = projectManager.Device;
            ExecutedActionId = Guid.Empty;
            var targetActionManager = dataStore.GetActionManager(typeId);
            // A missing manager, or one with its destination tool disabled, ends the call before
            // any dialog or save happens.
            if (targetActionManager == default)
            {
                return -1;
            }

            if (targetActionManager.DestinationSelectionToolDisabled)
            {
                return -1;
            }

            var tryCount = 0;
            FileRepositry resultRepositry = null;
            SetActionIcon(progressInfo, targetActionManager);
            try
            {
                while (tryCount < 10)
                {
                    var dialog = CreateTransferUI(typeId, actionUid, dataStore, tryCount > 0);
                    dialog.Initialize(imageDb, deviceInfo);
                    dialog.Owner = owner;
                    dialog.DeleteLocalCopy = !CreateLocalCopy;
                    // ShouldShowUI can force the dialog even when requestToShowUI is false, for
                    // example when no target action is stored.
                    if (ShouldShowUI(typeId, dialog, dataStore, requestToShowUI))
                    {
                        var dialogResult = dialog.ShowDialog();
                        if (dialogResult == true)
                        {
                            // The user's choice is kept so later passes and TransferWithTool see
                            // it.
                            CreateLocalCopy = !dialog.DeleteLocalCopy;
                            dataStore.Update(typeId, dialog.GetActions());
                            IAction execAction;
                            // An empty target id means the dialog's DefaultAction runs; it is
                            // saved under Defaults so the next CreateTransferUI preloads it.
                            if (dialog.TargetActionId != Guid.Empty)
                            {
                                execAction = dataStore.CreateAction(typeId, dialog.TargetActionId);
                                ExecutedActionId = dialog.TargetActionId;
                            }
                            else
                            {
                                execAction = dialog.DefaultAction;
                                SaveDefaultAction(dataStore.Location, execAction);
                                ExecutedActionId = Guid.Empty;
                            }

                            if (resultRepositry == null)
                            {
                                progressInfo.ProgressTitle = GetProgressTitle(targetActionManager.Name, execAction);
                                resultRepositry = await DoBatchSave(dialog.SaveSettings, imageDb, owner, !dialog.DeleteLocalCopy, progressInfo);
                            }

                            // A null or empty save result aborts with OperationCanceledException,
                            // which leaves this method after the finally has disposed the
                            // repository.
                            if (resultRepositry == default || resultRepositry.Count == 0)
                            {
                                throw new OperationCanceledException();
                            }

                            // StartTransfer returns true on success or cancellation, which ends
                            // the call; false means an error was shown and the loop tries again.
                            if (await StartTransfer(targetActionManager.Name, resultRepositry.Files, execAction, progressInfo))
                            {
                                return -1;
                            }
                            // The next dialog preselects the action just tried.
                            actionUid = ExecutedActionId;
                        }
                        else
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        // Silent path: the stored target action runs without the dialog, and an
                        // empty save returns -1 here instead of throwing.
                        IAction execAction = dataStore.CreateAction(typeId, dialog.TargetActionId);
                        if (resultRepositry == null)
                        {
                            progressInfo.ProgressTitle = GetProgressTitle(targetActionManager.Name, execAction);
                            resultRepositry = await DoBatchSave(dialog.SaveSettings, imageDb, owner, !dialog.DeleteLocalCopy, progressInfo);
                        }

                        if (resultRepositry == default || resultRepositry.Count == 0)
                        {
                            return -1;
                        }

                        if (await StartTransfer(targetActionManager.Name, resultRepositry.Files, execAction, progressInfo))
                        {
                            return -1;
                        }
                    }
                    // After any failure, the next attempt always shows the dialog.
                    requestToShowUI = true;
                    tryCount++;
                }
            }
            finally
            {
                resultRepositry?.Dispose();
            }
            return 0;
        }

        /// <summary>
        /// Loads Icon32File as a frozen bitmap so it can be used from other threads; a missing or
        /// bad path leaves the icon as it was.
        /// </summary>
        private static void SetActionIcon(IProgressInfo progressInfo, ActionManager targetActionManager)
        {
            try
            {
                var logo = new System.Windows.Media.Imaging.BitmapImage();
                logo.BeginInit();
                logo.UriSource = new Uri(targetActionManager.Icon32File);
                logo.EndInit();
                logo.Freeze();
                progressInfo.ProgressIcon = logo;
            }
            catch { }
        }

        /// <summary>
        /// Looks for &lt;location&gt;/Defaults/&lt;TypeId&gt;.xml and builds an action from it;
        /// returns null when the file is absent or loading throws.
        /// </summary>
        private static IAction GetDefaultAction(string location, ActionManager targetActionManager)
        {
            try
            {
                var defaultFolder = System.IO.Path.Combine(location, DefaultKey);
                var defaultPath = System.IO.Path.Combine(defaultFolder, targetActionManager.TypeId.ToString() + ".xml");
                if (File.Exists(defaultPath))
                {
                    return targetActionManager.CreateAction(defaultPath);
                }
            }
            catch { }
            return default;
        }

        /// <summary>
        /// Writes the action to &lt;location&gt;/Defaults/&lt;TypeId&gt;.xml, creating the folder
        /// if needed; errors are swallowed, so a failed write only means no default next time.
        /// </summary>
        public static void SaveDefaultAction(string location, IAction action)
        {
            try
            {
                var defaultFolder = Path.Combine(location, DefaultKey);
                Directory.CreateDirectory(defaultFolder);
                var defaultPath = Path.Combine(defaultFolder, action.TypeId.ToString() + ".xml");
                action.Save(defaultPath);
            }
            catch { }
        }

        /// <summary>
        /// Example: manager name "Share" with action "Office" gives "Share - Office"; an action
        /// with no name gives just "Share".
        /// </summary>
        private static string GetProgressTitle(string actionName, IAction action)
        {
            if (string.IsNullOrEmpty(action.Name))
            {
                return actionName;
            }
            else
            {
                return actionName + " - " + action.Name;
            }
        }

        /// <summary>
        /// Adds every file to the action, runs it on a worker thread, and shows the outcome until
        /// the user closes it or WaitConfirmation times out. Returns true on success and on any
        /// cancellation, and false when some other exception was shown.
        /// </summary>
        private static async Task<bool> StartTransfer(string actionName, IEnumerable<IFileInfo> targetFiles, IAction action, IProgressInfo progress)
        {
            foreach (var info in targetFiles)
            {
                action.AddFile(info);
            }
            var result = true;
            try
            {
                progress.IsBusy = true;
                progress.ShowCancelButton = true;
                progress.ProgressText = Resources.Processing_Label;
                progress.ProgressTitle = GetProgressTitle(actionName, action);
                // The cancel button asks the action to stop; the cancellation exceptions that
                // follow are caught below and still return true.
                progress.CancelRequested = (o, e) =>
                {
                    try
                    {
                        action.Cancel();
                        progress.ProgressText = Resources.String_Canceling;
                    }
                    catch { }
                };
                action.ProgressChanged += (o, e) =>
                    {
                        progress.Progress = e.ProgressPercentage;
                    };
                // Task.Run keeps the UI thread free; an exception thrown inside DoAction
                // resurfaces at this await.
                await Task.Run(() => action.DoAction());
                
                progress.Progress = 100;
                progress.ProgressText = Resources.String_TransferSuccess;
                progress.ShowCloseButton = true;
                progress.ShowCancelButton = false;
                await WaitConfirmation(progress);
            }
            catch (AggregateException e) when (e.InnerException?.GetType() == typeof(TaskCanceledException))
            {
                //do nothing
            }
            catch (TaskCanceledException)
            {
                //do nothing.
            }
            catch (OperationCanceledException)
            {
                //do nothing
            }
            catch (Exception e)
            {
                // The exception message replaces the progress text, and the result stays on screen
                // until closed or timed out before false is returned.
                progress.ProgressText = e.Message;
                progress.Progress = 100;
                progress.ShowCancelButton = false;
                progress.ShowCloseButton = true;
                await WaitConfirmation(progress);
                result = false;
            }
            finally
            {
                // Resets the shared progress UI for the next run and detaches the cancel handler
                // so it no longer points at this action.
                progress.CancelRequested = null;
                progress.IsBusy = false;
                progress.ShowCancelButton = false;
                progress.ShowCloseButton = false;
            }
            return result;
        }

        /// <summary>
        /// Polls IsBusy every 100 ms and stops once it is false; count runs from 0 to 300, so there
        /// are at most 301 delays, about 30 seconds, before it gives up.
        /// </summary>
        private static async Task WaitConfirmation(IProgressInfo progress)
        {
            int count = 0;
            do
            {
                await Task.Delay(100);
                if (!progress.IsBusy)
                {
                    break;
                }
                count++;
            }
            while (count <= 300);
        }

        /// <summary>
        /// Saves every database image using a copy of the setting. When no local copy is wanted,
        /// output goes to the temp transfer folder and the returned repository is marked temporary,
        /// so disposing it deletes those files.
        /// </summary>
        private static async Task<FileRepositry> DoBatchSave(SaveSetting saveSetting, IImageDatabase imageDb, Window parent, bool createLocalCopy, IProgressInfo progress)
        {
            var setting = new SaveSetting(saveSetting);
            if (!createLocalCopy)
            {
                setting.TargetFolderIndex = TargetFolderIndex.UserDefined;
                setting.TargetFolder = GetTempFolder();
            }
            progress.IsBusy = true;
            progress.ProgressText = Resources.Saving_Label;
            SaveController controller = new SaveController(setting, parent, true);
            // Both handlers drive the same progress bar; the text switches between analysing and
            // saving only when the phase changes.
            controller.PrefilterProgressChanged += (o, e) =>
            {
                if (progress.ProgressText != Resources.Analysing_Label)
                {
                    progress.ProgressText = Resources.Analysing_Label;
                }
                progress.Progress = e.ProgressPercentage;
            };
            controller.SaveProgressChanged += (o, e) =>
            {
                if (progress.ProgressText != Resources.Saving_Label)
                {
                    progress.ProgressText = Resources.Saving_Label;
                }
                progress.Progress = e.ProgressPercentage;
            };
            var fileRepo = await controller.DoBatchSave(imageDb, false);
            return new FileRepositry(fileRepo, !createLocalCopy);
        }

        /// <summary>
        /// Returns the temp path joined with EpDCP and then EpTrf, creating each level if it is
        /// missing.
        /// </summary>
        private static string GetTempFolder()
        {
            string returnValue = Path.Combine(System.IO.Path.GetTempPath(), "EpDCP");
            if (!Directory.Exists(returnValue))
            {
                Directory.CreateDirectory(returnValue);
            }
            returnValue = Path.Combine(returnValue, "EpTrf");
            if (!Directory.Exists(returnValue))
            {
                Directory.CreateDirectory(returnValue);
            }
            return returnValue;
        }

        /// <summary>
        /// Throws OperationCanceledException when the view model cannot be initialized. It preloads
        /// a saved default action when one exists and preselects actionUid unless that is empty;
        /// DoTransfer sets Owner again afterwards.
        /// </summary>
        private TransferWindow CreateTransferUI(Guid typeId, Guid actionUid, ActionStore dataStore, bool disableSaveSetting)
        {
            var dialog = new TransferWindow();
            dialog.Owner = parentWindow;
            dialog.AllowTemporarySending = true;
            var actionManager = dataStore.GetActionManager(typeId);
            dialog.DisableSaveSetting = disableSaveSetting;
            actionUid = GetTargetActionUid(typeId, actionUid);
            dialog.SaveSettings = saveSettings;
            if (!dialog.InitializeViewModel(dataStore, actionManager))
            {
                throw new OperationCanceledException();
            }
            var defaultAction = GetDefaultAction(dataStore.Location, actionManager);
            if (defaultAction != default)
            {
                dialog.DefaultAction = defaultAction;
            }
            if (actionUid != Guid.Empty)
            {
                dialog.TargetActionId = actionUid;
            }
            return dialog;
        }

        /// <summary>
        /// Returns actionUid as passed; typeId is not read.
        /// </summary>
        private static Guid GetTargetActionUid(Guid typeId, Guid actionUid)
        {
            return actionUid;
        }

        /// <summary>
        /// Without an options entry for the type, the caller's flag is returned unchanged. With
        /// one, a false request becomes true when no target action is set or the stored one can no
        /// longer be created, so a deleted action forces the dialog.
        /// </summary>
        private static bool ShouldShowUI(Guid typeId, TransferWindow dialog, ActionStore store, bool requestToShowUI)
        {
            if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(typeId.ToString()))
            {
                var showToolOption = AppGlobalSettings.Instance.ActionOptions[typeId.ToString()].ShowTransferTool;
                if (!requestToShowUI)
                {
                    if (dialog.TargetActionId != Guid.Empty)
                    {
                        if (store.CreateAction(typeId, dialog.TargetActionId) == default)
                        {
                            requestToShowUI = true;
                        }
                    }
                    else
                    {
                        requestToShowUI = true;
                    }
                }
            }
            return requestToShowUI;
        }

        /// <summary>
        /// Returns Guid.Empty when there is no entry, when the stored value is empty, or when it is
        /// not a valid Guid.
        /// </summary>
        private static Guid GetLastSelectedActionId(Guid actionTypeId)
        {
            Guid returnValue = Guid.Empty;
            if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(actionTypeId.ToString()))
            {
                var strValue = AppGlobalSettings.Instance.ActionOptions[actionTypeId.ToString()].LastSelectedId;
                try
                {
                    if (string.IsNullOrEmpty(strValue))
                    {
                        return returnValue;
                    }
                    returnValue = new Guid(strValue);
                }
                catch { }
            }
            return returnValue;
        }

        /// <summary>
        /// The inverse of the stored ShouldDeleteFile; returns false when no entry exists or
        /// reading throws.
        /// </summary>
        private bool ShouldCreateLocalCopy(Guid typeId)
        {
            try
            {
                if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(typeId.ToString()))
                {
                    return !AppGlobalSettings.Instance.ActionOptions[typeId.ToString()].ShouldDeleteFile;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Only updates an options entry that already exists; when there is none for the type id,
        /// nothing is written.
        /// </summary>
        private void SaveSelectedActionSettings(Guid typeId, Guid targetActionId, bool shouldDeleteFile)
        {
            var destActionGuid = typeId.ToString();
            if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(destActionGuid))
            {
                AppGlobalSettings.Instance.ActionOptions[destActionGuid].LastSelectedId = targetActionId.ToString();
                AppGlobalSettings.Instance.ActionOptions[destActionGuid].ShouldDeleteFile = shouldDeleteFile;
            }
            else
            {
                if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(destActionGuid))
                {
                    AppGlobalSettings.Instance.ActionOptions[destActionGuid].LastSelectedId = targetActionId.ToString();
                    AppGlobalSettings.Instance.ActionOptions[destActionGuid].ShouldDeleteFile = shouldDeleteFile;
                }
            }
        }

        /// <summary>
        /// Runs DoTransfer only for managers that require saving and have the tool enabled, then
        /// persists the executed action and the delete flag. Any exception is swallowed here,
        /// including the cancellations DoTransfer throws, and then the settings are not saved.
        /// </summary>
        private async Task TransferWithTool(Guid typeId, Guid actionUid, bool showUI, IProgressInfo progressInfo)
        {
            try
            {
                var amSave = projectManager?.ActionDataStore?.GetActionManager(typeId);
                if (amSave != default)
                {
                    if (amSave.IsSaveReuired && !amSave.DestinationSelectionToolDisabled)
                    {
                        CreateLocalCopy = ShouldCreateLocalCopy(typeId);
                        await DoTransfer(parentWindow, typeId, actionUid, showUI, progressInfo);
                        SaveSelectedActionSettings(typeId, this.ExecutedActionId, !this.CreateLocalCopy); 
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Paths of PNG files made by SaveTempFiles; DeleteTempTransferFiles removes them at the
        /// end of the public DoAction and on Dispose.
        /// </summary>
        private IList<string> tempSaveFiles = new List<string>();

        /// <summary>
        /// A failed delete is ignored so the other files are still tried; the list is cleared
        /// afterwards.
        /// </summary>
        private void DeleteTempTransferFiles()
        {
            foreach (var f in this.tempSaveFiles)
            {
                try
                {
                    File.Delete(f);
                }
                catch { }
            }
            this.tempSaveFiles.Clear();
        }

        /// <summary>
        /// Renders each database image to a new PNG temp file on a worker thread; an image that
        /// fails is skipped, so fewer files than ItemCount may come back.
        /// </summary>
        private async Task<IReadOnlyCollection<IFileInfo>> SaveTempFiles()
        {
            var files = new List<TargetFileInfo>();
            this.tempSaveFiles = new List<string>();
            await Task.Run(() =>
            {
                for (int i = 0; i < imageDatabase.ItemCount; i++)
                {
                    try
                    {
                        var tempFile = ProjectUtility.GetTempFileName();
                        ProjectUtility.SaveAsPng(imageDatabase.GetImage(i), tempFile);
                        files.Add(new TargetFileInfo(tempFile));
                        this.tempSaveFiles.Add(tempFile);
                    }
                    catch { }
                }
            });
            return files;
        }

        /// <summary>
        /// Managers that require saving go through ShowSaveDialog with the formats they support;
        /// the print type gets PNG temp files; all others get the database's existing file names.
        /// </summary>
        private async Task<IReadOnlyCollection<IFileInfo>> PrepareTransferFiles(ActionManager am, IProgressInfo progressInfo)
        {
            if (am.IsSaveReuired)
            {
                var supportedSaveFormat = am.GetSupportedFileFormat();
                return await ShowSaveDialog(supportedSaveFormat, progressInfo);
            }
            
            if(am.TypeId == new Guid(PrintActionGuid)) //special hack for printing.
            {
                return await SaveTempFiles();
            }
            var result = new List<TargetFileInfo>();
            for (int i = 0; i < imageDatabase.ItemCount; i++)
            {
                var item = imageDatabase.GetImageFile(i);
                var fileName = item.FileName;
                result.Add(new TargetFileInfo(fileName));
            }
            return result;
        }

        /// <summary>
        /// Builds an action for each project of the manager, preselects the first one that could be
        /// created, and shows the runner form over the given handle. OK with a selected action runs
        /// ExecuteAction and returns its result; Cancel returns true; any other result falls
        /// through to true.
        /// </summary>
        private async Task<bool> DoAction(IntPtr windowHandle, ActionManager am, IReadOnlyCollection<IFileInfo> files, IProgressInfo progress)
        {
            var actionCreated = true;
            var actions = new List<IAction>();
            foreach (var actionProject in am.Actions)
            {
                var action = projectManager.ActionDataStore.CreateAction(am.TypeId, actionProject.Uid);
                if (action != default)
                {
                    actions.Add(action);
                }
            }
            IAction selectedAction = null;
            if (actions.Count > 0)
            {
                selectedAction = actions[0];
            }

            var dataStore = projectManager.ActionDataStore;
            // The runner form is disposed when the using block ends, including after ExecuteAction
            // returns.
            using (var window = am.CreateRunnerForm())
            {
                if (selectedAction != default)
                {
                    try
                    {
                        // A runner form may not support preselection; NotImplementedException is
                        // ignored and the form opens with its own choice.
                        window.SelectedAction = selectedAction;
                    }
                    catch (NotImplementedException) { }
                }
                var result = window.ShowSetting(new DummyWindow(windowHandle));
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    if (window.SelectedAction != default)
                    {
                        return await ExecuteAction(am, window.SelectedAction, files, progress);
                    }
                }
                else if (result == System.Windows.Forms.DialogResult.Retry)
                {
                    //do nothing.
                }
                else if (result == System.Windows.Forms.DialogResult.Cancel)
                {
                    //Cancel.
                    return true;
                }
            }
            return actionCreated;
        }

        /// <summary>
        /// Works like StartTransfer but registers no cancel handler. Returns true on success or
        /// cancellation and false after showing any other error; the progress icon is cleared at
        /// the end.
        /// </summary>
        private async Task<bool> ExecuteAction(ActionManager am, IAction action, IEnumerable<IFileInfo> files, IProgressInfo progress)
        {
            foreach (var info in files)
            {
                action.AddFile(info);
            }
            var result = true;
            try
            {
                progress.IsBusy = true;
                progress.ProgressText = Resources.Processing_Label;
                SetActionIcon(progress, am);
                progress.ProgressTitle = GetProgressTitle(am.Name, action);

                await Task.Run(() => action.DoAction());

                progress.Progress = 100;
                progress.ProgressText = Resources.String_TransferSuccess;
                progress.ShowCloseButton = true;
                progress.ShowCancelButton = false;
                await WaitConfirmation(progress);
            }
            catch (AggregateException e) when (e.InnerException?.GetType() == typeof(TaskCanceledException))
            {
                //do nothing
            }
            catch (TaskCanceledException)
            {
                //do nothing.
            }
            catch (OperationCanceledException)
            {
                //do nothing
            }
            catch (Exception e)
            {
                progress.ProgressText = e.Message;
                progress.Progress = 100;
                progress.ShowCancelButton = false;
                progress.ShowCloseButton = true;
                await WaitConfirmation(progress);
                result = false;
            }
            finally
            {
                progress.ShowCloseButton = false;
                progress.ShowCancelButton = false;
                progress.IsBusy = false;
                progress.ProgressIcon = default;
            }
            return result;
        }

        /// <summary>
        /// Managers that require saving and have the tool enabled go to TransferWithTool with the
        /// last selected action, and the dialog is forced on. All others have their files prepared
        /// and open the runner form. The finally always removes temp PNG files and clears the busy
        /// state.
        /// </summary>
        public async Task DoAction(Guid typeId, IProgressInfo progressInfo)
        {
            try
            {
                var am = projectManager?.ActionDataStore?.GetActionManager(typeId);
                if (am != default)
                {
                    SetActionIcon(progressInfo, am);
                    if (am.IsSaveReuired && !am.DestinationSelectionToolDisabled)
                    {
                        // TransferWithTool reads this setting again from the same options entry.
                        this.CreateLocalCopy = ShouldCreateLocalCopy(typeId);
                        var actionUid = GetLastSelectedActionId(typeId);
                        await TransferWithTool(typeId, actionUid, true, progressInfo);
                    }
                    else
                    {
                        progressInfo.IsBusy = true;
                        progressInfo.ProgressTitle = string.Empty;
                        progressInfo.ProgressText = Resources.Processing_Label;
                        try
                        {
                            // A null or empty file set ends here without opening the runner form;
                            // exceptions from preparing or running are swallowed by the catch
                            // below.
                            var files = await PrepareTransferFiles(am, progressInfo);
                            progressInfo.IsBusy = false;
                            if (files != null && files.Count > 0)
                            {
                                // WindowInteropHelper supplies the WPF parent's native handle,
                                // which DoAction wraps in a DummyWindow.
                                await DoAction(new WindowInteropHelper(parentWindow).Handle, am, files, progressInfo);
                            }
                            else
                            {
                                //do nothing.
                                return;
                            }
                        }
                        catch { }
                    }
                }
            }
            finally
            {
                DeleteTempTransferFiles();
                progressInfo.IsBusy = false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to create a local copy of the file being sent.
        /// This will be saved between runs.
        /// </summary>
        public bool CreateLocalCopy { get; set; }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Temp PNG files are deleted only on the first call with disposing true; later calls do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    DeleteTempTransferFiles();
                }
                disposedValue = true;
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
