using DocumentCapture.Properties;
using DocumentCaptureCore;
using Mivolix.DocumentCaptureCore;
using Mivolix.Action;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace DocumentCapture
{
    /// <summary>
    /// The end of a simple scan (and of "open files"): the user picks a destination
    /// (SimpleScanSelectActionWindow and its settings windows), the pages are saved with the
    /// destination's save setting, and the destination's action sends the saved files.
    /// </summary>
    public class SimpleScanController
    {
        /// <summary>
        /// How a simple-scan window or the save-and-send sequence ended.
        /// </summary>
        public enum Result
        {
            /// <summary>The user went back to the pages (nothing saved).</summary>
            Back,
            /// <summary>The user threw the pages away.</summary>
            Dispose,
            /// <summary>The pages were saved and sent.</summary>
            Complete,
            /// <summary>Saving or sending failed; the user was told.</summary>
            Error,
        }

        /// <summary>
        /// The folder a simple scan saves to when no copy is to stay: %TEMP%\EpDCP\EpTrf.
        /// </summary>
        private static readonly string TemporaryFolder = Path.Combine(Path.GetTempPath(), "EpDCP", "EpTrf");

        public event ProgressChangedEventHandler PrefilterProgressChanged;
        public event ProgressChangedEventHandler SaveProgressChanged;
        public event ProgressChangedEventHandler ActionProgressChanged;

        /// <summary>
        /// Makes a project a simple scan of the device: the device's simple-scan profile (as the
        /// simple-scan control shows it), shown in the preview, saved with the simple-scan save
        /// setting.
        /// </summary>
        public static void SetSimpleScanProjectParam(ProjectInfo project, DeviceInfo device)
        {
            project.IsSimpleScan = true;
            project.Name = Resources.String_SimpleScan_Title;
            project.ScanProfile = new ScanSettingsControlViewModel(device, true).ScanSetting;
            project.ScanProfile.ShowScanPreview = true;
            project.ScanProfile.SaveSettings = CreateTransferSaveSetting();
        }

        /// <summary>
        /// The simple-scan save setting, read from its settings file (a default one where the file
        /// is missing).
        /// </summary>
        public static SaveSetting CreateTransferSaveSetting()
        {
            return SimpleScanSelectActionWindow.UpdateTransferSaveSetting();
        }

        /// <summary>
        /// Asks for the destination, then saves the database's pages and sends them there.
        /// </summary>
        /// <param name="database">The pages.</param>
        /// <param name="owner">Owner of the destination windows.</param>
        /// <param name="device">The scanner, whose destinations are offered (null: the last one used).</param>
        public async Task<Result> SimpleScanSaveSequence(IImageDatabase database, Window owner, DeviceInfo device)
        {
            var actionStore = CreateActionStore(device);
            var selectWindow = new SimpleScanSelectActionWindow(CreateTransferSaveSetting(), actionStore, device) { Owner = owner };
            selectWindow.ShowDialog();
            if (selectWindow.Status != Result.Complete)
            {
                return selectWindow.Status;
            }

            AppGlobalSettings.SaveToXmlFile();
            selectWindow.GetCurrentSaveSetting().Save(ApplicationUtility.GetSaveSettingPath());
            try
            {
                await SaveAndSend(database, owner, selectWindow.GetCurrentSaveSetting(), selectWindow.GetCurrentAction(), selectWindow.IsSaveLocal());
                return Result.Complete;
            }
            catch (OperationCanceledException)
            {
                return Result.Back;
            }
            catch (Exception e)
            {
                DCPLog.Error(e);
                MessageBox.Show(owner, e.Message, Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
                return Result.Error;
            }
        }

        /// <summary>
        /// Saves the pages with the setting (to the temporary folder where no copy is to stay, the
        /// files being removed afterwards) and runs the action on the saved files.
        /// </summary>
        internal async Task SaveAndSend(IImageDatabase database, Window owner, SaveSetting saveSetting, IAction action, bool saveLocal)
        {
            var setting = new SaveSetting(saveSetting);
            if (!saveLocal)
            {
                Directory.CreateDirectory(TemporaryFolder);
                setting.TargetFolderIndex = TargetFolderIndex.Custom;
                setting.TargetFolder = TemporaryFolder;
            }

            var saveController = new SaveController(setting, owner, true);
            saveController.PrefilterProgressChanged += (o, e) => PrefilterProgressChanged?.Invoke(o, e);
            saveController.SaveProgressChanged += (o, e) => SaveProgressChanged?.Invoke(o, e);
            await database.FinalizePreJpegCompression();
            using (var files = new FileRepositry(await saveController.DoBatchSave(database, true), !saveLocal))
            {
                if (files.Count == 0)
                {
                    throw new OperationCanceledException();
                }
                if (action == null)
                {
                    return;
                }
                foreach (var file in files.Files)
                {
                    action.AddFile(file);
                }
                action.ProgressChanged += (o, e) => ActionProgressChanged?.Invoke(action, e);
                ActionProgressChanged?.Invoke(action, new ProgressChangedEventArgs(0, null));
                await Task.Run(() => action.DoAction());
                ActionProgressChanged?.Invoke(action, new ProgressChangedEventArgs(100, null));
            }
        }

        /// <summary>
        /// The destinations of the device (or of the last scanner used), as its project manager
        /// loads them.
        /// </summary>
        private static ActionStore CreateActionStore(DeviceInfo device)
        {
            if (device == null)
            {
                device = new DeviceManager().GetDeviceInfo(AppGlobalSettings.Instance.LastSelectedScanner);
            }
            return device != null ? new ProjectManager(device).ActionDataStore : null;
        }
    }
}
