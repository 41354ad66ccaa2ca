using DocumentCapture.Properties;
using DocumentCapture.Utility;
using DocumentCapture.V3.CommonControl;
using DocumentCapture.V3.StorageModel;
using DocumentCapture.V3.ViewModel;
using DocumentCaptureCore;
using Mivolix.Action;
using Mivolix.DocumentCaptureCore;
using Mivolix.Imaging.IO;
using Microsoft.Win32;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace DocumentCapture
{
	/// <summary>
	/// ScanPreviewWindow.xaml の相互作用ロジック
	/// </summary>
    public partial class ScanPreviewWindow : Window, IProjectProgressCallback, IUserInteractionService
    {

        private bool isOnlyLivePreview;
        private bool isDemoMode;
        private JobContext jobContext;
        private volatile bool acquiringMagnifierImage;
        private WeakReference<MagnifierImage> magnifierImage;
        private sealed class MagnifierImage
        {
            public PageInfo Info { get; set; }
            public BitmapSource Bitmap { get; set; }
        }
        private MagnifierWindow magnifierWindow;
        private PreviewWindowViewModel viewModel;
        DummyWindow dumWindow = new DummyWindow();
        private ImageDatabase imageDatabase = new ImageDatabase();
        private IAction currentAction;
        private AutoResetEvent stepCompletedEvent = new AutoResetEvent(false);
        private volatile bool closed;

        private int step;

        private bool isShownAsDialog;

        private const int PixelWidth = 2894;
        private const int PixelHeight = 4093;
        private const int MagnifierWindowOffset = 16;

        public ScanPreviewWindow()
		{
			this.InitializeComponent();
            ApplicationUtility.SetLayout(this);

            if(AppGlobalSettings.Instance.IsScanPreviewMaximized)
            {
                WindowState = WindowState.Maximized;
            }
            viewModel = new PreviewWindowViewModel(imageDatabase, this);
            viewModel.ImageZoomed += ViewModel_ImageZoomed;
            DataContext = viewModel;

            SetupViewport();

            DataObject.AddPastingHandler(currentPageTextBox, CurrentPageTextBox_OnPastingEvnetHandler);
        }

        [Conditional("DEBUG")]
        private void InitTimer()
        {
        }

        public ScanPreviewWindow(bool useLazyInitialization)
        {
        }
        public void Initialize()
        {
            this.InitializeComponent();
            ApplicationUtility.SetLayout(this);

            if (AppGlobalSettings.Instance.IsScanPreviewMaximized)
            {
                WindowState = WindowState.Maximized;
            }
            viewModel = new PreviewWindowViewModel(imageDatabase, this);
            viewModel.ImageZoomed += ViewModel_ImageZoomed;
            DataContext = viewModel;

            SetupViewport();
        }

        protected override void OnStateChanged(EventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                AppGlobalSettings.Instance.IsScanPreviewMaximized = true;
            }
            else
            {
                AppGlobalSettings.Instance.IsScanPreviewMaximized = false;
            }

            //Set for raising event
            base.OnStateChanged(e);
        }

        [Conditional("DEBUG")]
        public void SetDemoMode()
        {
            isDemoMode = true;
        }

        public void SetLoadFromFileMode()
        {
            try
            {
                viewModel.IsScanning = false;
                viewModel.IsRecognizing = false;
                viewModel.IsSaving = false;
                viewModel.IsSimpleScanSaving = true;
                viewModel.SelectedIndex = 0;
                viewModel.IsDragEnable = true;

                IsLoadFromFile = true;

                SaveSetting setting = SimpleScanController.CreateTransferSaveSetting();
                if (IsNeedPreJpegCompression(setting))
                    imageDatabase.StartPreJpegCompression(GetPreCompressionQuality(setting), IsPreCompressonProgressive(setting), HasPreCompressonICCProfile(setting));
            }
            catch (Exception) { }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (viewModel.IsBusy
                && viewModel.IsScanning
                && !isShownAsDialog)
            {
                viewModel.IsBusy = false;
                viewModel.IsScanning = false;
            }

            if (viewModel.IsBusy)
            {
                e.Cancel = true;
                return;
            }
            else if (viewModel.IsScanning)
            {
                e.Cancel = true;
                return;
            }
            else if (viewModel.HasImages)
            {
                if (viewModel.IsRecognizing || viewModel.IsSaving || viewModel.IsSimpleScanSaving)
                {
                    if (MessageBox.Show(Window.GetWindow(this), Properties.Resources.String_Preview_Cancel_Message, Properties.Resources.String_AppName, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, ProjectUtility.GetMessageBoxOptions()) != MessageBoxResult.Yes)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }
            viewModel.IsScanning = false;
            viewModel.IsRecognizing = false;
            viewModel.IsSaving = false;

            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            closed = true;
            imageDatabase?.Dispose();
            imageDatabase = null;
            magnifierWindow?.Close();
            magnifierWindow = null;
            stepCompletedEvent.Dispose();
            viewModel?.Dispose();
            base.OnClosed(e);
        }

        public FileNameCreationMode DoFileNamePrompt(FileNameCreationMode defaultFileNameCreationMode)
        {
            FileNameCreationMode ret = defaultFileNameCreationMode;
            if (defaultFileNameCreationMode == FileNameCreationMode.None)
            {
                ret = FileNameCreationMode.DontSave;

                WaitDispatcher();
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    var dialog = new FileNameConfirmationWindow() { Owner = this };
                    if (dialog.ShowDialog() == true)
                    {
                        if (dialog.AddCounter)
                        {
                            ret = FileNameCreationMode.Counter;
                        }
                        else if (dialog.OverwriteFile)
                        {
                            ret = FileNameCreationMode.Overwrite;
                        }
                        else if (dialog.CancelSaving)
                        {
                            ret = FileNameCreationMode.DontSave;
                        }
                    }
                });
            }
            return ret;
        }

        private void WaitDispatcher()
        {
            for (int i = 0; Application.Current == null && i < 100; i++)
            {
                Thread.Sleep(100);
            }
        }

        public JobContext CreateJobContext(Window owner, DeviceInfo device, ProjectInfo projectInfo)
        {
            DCPLog.Info($"CreateJobContext[START]");
            IntPtr hwnd = IntPtr.Zero;

            if (owner != null)
            {
                WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(owner);
                hwnd = helper.Handle;
            }
            var context = new JobContext(hwnd, device, projectInfo)
            {
                ProgressCallback = this,
                FileNamePromptCallback = DoFileNamePrompt,
                ConfirmationDialogFactoryMethod = () =>
                {
                    DCPLog.Info("ConfirmationDialogFactoryMethod");
                    WaitDispatcher();
                    return new ScanCompletionWindow();
                },
            };

            context.IsSilentProgress = ApplicationUtility.IsSilentProgress();

            if (!projectInfo.IsSimpleScan)
            {
                DCPLog.Info($"SetCustomEncoder[START]");
                context.SetCustomEncoder((saveSetting, database) =>
                {
                    DCPLog.Info("ScanPreviewWindow.CustomEncoder[START]");
                    
                    WaitDispatcher();
                    SetupPageInfo();
                    FilesDatabase filesDb = null;

                    Task.Run(async () =>
                    {
                        filesDb = await Save(saveSetting, database, context);
                    }).Wait();

                    DCPLog.Info("ScanPreviewWindow.CustomEncoder[END]");
                    return filesDb;
                });

                context.VirtualSaveDelegate += (saveSetting, database) =>
                {
                    DCPLog.Info("VirtualSaveDelegate [START]");
                    object ret = null;

                    WaitDispatcher();
                    SetupPageInfo();

                    Task.Run(async () =>
                    {
                        ret = await VirtualSave(saveSetting, database, context);
                    }).Wait();

                    return ret;
                };

                context.SaveWithVirtualDirDelegate += (saveSetting, database, dirInfo) =>
                {
                    DCPLog.Info("SaveWithVirtualDirDelegate [START]");
                    FilesDatabase db = null;

                    WaitDispatcher();
                    SetupPageInfo();

                    Task.Run(async () =>
                    {
                        db = await SaveWithVirtualDir(saveSetting, database, context, dirInfo);
                    }).Wait();
                    return db;
                };
            }
            return context;
        }

        private async Task<IStorageDirectory> VirtualSave(SaveSetting saveSetting, IImageDatabase database, JobContext context)
        {
            SaveController controller = new SaveController(saveSetting, this, false);
            controller.Prepare(database);
            jobContext.ExecutionInfo.AddDatabasePropertiesAll(database);
            IStorageDirectory dir = null;
            using (var lockObj = database.CreateCacheLock())
            {
                dir = await controller.CreateVirtualSaveResult(saveSetting, database);
            }
            viewModel.RootDirectory = dir;
            context.CurrentStageName = "SaveFileConfirmaion";
            using (var lockObj = database.CreateCacheLock())
            {
            }
            return dir;
        }

        private async Task<FilesDatabase> SaveWithVirtualDir(SaveSetting saveSetting, IImageDatabase database, JobContext context, object dirInfo)
        {
            SaveController saveConroller = new SaveController(saveSetting, this, false);
            var selectedDir = dirInfo as IStorageDirectory;
            viewModel.RootDirectory = selectedDir;

            FilesDatabase filesDb = null;
            filesDb = await saveConroller.SaveWithVirtualDirecotry(database, selectedDir);
            saveConroller.CompleteTask(database, filesDb);
            return filesDb;
        }

        private async Task<FilesDatabase> Save(SaveSetting saveSetting, IImageDatabase database, JobContext context)
        {
            DCPLog.Info("ScanPreviewWindow.Save[START]");

            SaveController saveConroller = new SaveController(saveSetting, this, false);
            saveConroller.PrefilterProgressChanged += PrefilterProgressChangedEvent;
            saveConroller.SaveProgressChanged += SaveProgressChangedEvent;
            saveConroller.Prepare(database);

            FilesDatabase filesDb = null;
            if (saveSetting.ShowConfirmation)
            {
                DCPLog.Info($"saveSetting.ShowConfirmation : true");
                jobContext.ExecutionInfo.AddDatabasePropertiesAll(database);
                IStorageDirectory dir;
                using (var lockObj = database.CreateCacheLock())
                {
                    dir = await saveConroller.CreateVirtualSaveResult(saveSetting, database);
                }
                viewModel.RootDirectory = dir;
                context.CurrentStageName = "SaveFileConfirmaion";
                DCPLog.Info("FinalizePreJpegCompression [START]");
                await database.FinalizePreJpegCompression();
                using (var lockObj = database.CreateCacheLock())
                {
                    filesDb = await saveConroller.SaveWithVirtualDirecotry(database, dir);
                }
                saveConroller.CompleteTask(database, filesDb);
            }
            else
            {
                DCPLog.Info($"saveSetting.ShowConfirmation : false");
                DCPLog.Info("FinalizePreJpegCompression [START]");
                await database.FinalizePreJpegCompression();
                using (var lockObj = database.CreateCacheLock())
                {
                    filesDb = await saveConroller.SaveFiles(database);
                }
            }
            DCPLog.Info("ScanPreviewWindow.Save[END]");
            return filesDb;
        }

        private void SetupPageInfo()
        {
            for (int i = 0; i < imageDatabase.ItemCount; i++)
            {
                var imageFile = imageDatabase.GetImageFile(i);
                try
                {
                    var id = imageFile.GetImageId();
                    for (int j = 0; j < viewModel.Images.Count; j++)
                    {
                        if (viewModel.Images[j].ImageId == id)
                        {
                            imageDatabase.SetImageProperty(imageDatabase.FindIndex(id), "ViewModel.PageInfo", viewModel.Images[j]);
                            break;
                        }
                    }
                }
                catch
                {
                    //ignore
                }
            }
        }

        private void RefreshImageDatabase(IImageDatabase database)
        {
            for (int i = imageDatabase.ItemCount - 1; i > 0; i--)
            {
                bool contain = false;
                var imageFile = imageDatabase.GetImageFile(i);
                for (int j = 0; j < database.ItemCount; j++)
                {
                    var newFile = database.GetImageFile(j);
                    if (imageFile.FileName.Equals(newFile.FileName))
                    {
                        contain = true;
                        break;
                    }
                }
                if (!contain)
                {
                    imageDatabase.RemoveAt(i);
                    viewModel.Images.RemoveAt(i);
                }
            }
        }

        public async Task<ProjectResultCode> StartJobAsDialog(JobContext jobContext)
        {
            isShownAsDialog = false;
            JobContextParentWindowSync.SetParentWindowHandlebyDispatcher(this.Dispatcher.InvokeAsync(()=> {
                dumWindow.Show();
                return dumWindow.HWND;
            }));

            return await StartJob(jobContext);
        }

        public async Task<int> StartJobAsDialog(DeviceInfo device, ProjectInfo projectInfo, Window parent = null)
        {
            isShownAsDialog = true;
            dumWindow.Owner = parent;
            dumWindow.Show();
            if (projectInfo.ScanProfile.ShowScanPreview)
            {
                Task.Run(() =>
                {
                    Dispatcher.Invoke(new Func<bool?>(
                        () => ShowDialog()));
                });
            }

            return (int)await StartJob(device, projectInfo, dumWindow);
        }

        public async Task StartLoadFileAsDialog(DeviceInfo device, ProjectInfo projectInfo, Window parent = null)
        {
            isShownAsDialog = true;
            SetLoadFromFileMode();
            UpdateJob(CreateJobContext(parent, device, projectInfo));
            await Task.Run(() =>
            {
                Dispatcher.Invoke(new Func<bool?>(
                    () => ShowDialog()));
            });
        }

        private void UpdateJob(JobContext jobContext)
        {
            this.jobContext = jobContext;
            viewModel.JobContext = jobContext;
            viewModel.ScanCommand = new ScanCommand(jobContext.Device, this);
        }

        public void DoDispacherAction(Action action)
        {
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    action();
                });
            }
        }

        private async Task<bool> ShowJobResult(ProjectResultCode result)
        {
            viewModel.ShowCloseButton = true;
            viewModel.IsBusy = true;
            viewModel.ProgressValue = 100;
            viewModel.ShowCancelButton = false;
            viewModel.ProgressText = Properties.Resources.Message_JobComplete;
            if (result == ProjectResultCode.ErrorNoDocument)
            {
                viewModel.ShowCloseButton = true;
                viewModel.ProgressText = Properties.Resources.Message_NoDocument;
                await ForceCloseAfterSecWindow(30);
            }
            else if (result == ProjectResultCode.ErrorIgnoreConfirmation)
            {
                viewModel.ShowCloseButton = true;
                viewModel.ProgressText = Properties.Resources.Message_Error_ConfirmationIgnore;
                await ForceCloseAfterSecWindow(30);
            }
            else if (result == ProjectResultCode.ErrorNoActiveLicnse)
            {
                viewModel.ShowCloseButton = true;
                viewModel.ProgressText = Properties.Resources.ERROR_RUNJOB_INVALID_LICENSE;
                await ForceCloseAfterSecWindow(30);
            }
            else
            {
                await ForceCloseAfterSecWindow(5);
            }
            return true;
        }

        private static string CreateTitleText(JobContext jobContext)
        {
            if (jobContext.Project.IsSimpleScan)
            {
                return String.Format("{0} - {1}", Properties.Resources.String_SimpleScan_Title, Properties.Resources.String_AppName);
            }
            else
            {
                return String.Format("{0} - {1}", jobContext.Project.Name, Properties.Resources.String_AppName);
            }
        }

        private bool IsNeedPreJpegCompression(SaveSetting setting)
        {
            bool ret = false;
            if (setting.Format == SaveFormat.PDF)
            {
                ret = true;
                if (bool.TryParse(setting.FileFormatSettings.GetData(SaveFormat.PDF, "HasSearchText", "false"), out bool hasSearch))
                {
                    ret = ret && !hasSearch;
                }
                if (int.TryParse(setting.FileFormatSettings.GetData(SaveFormat.PDF, "CompressionLevel", "1"), out int compressionLevel))
                {
                    ret = ret && (compressionLevel == 1);
                }
            }
            else if (setting.Format == SaveFormat.JPEG)
            {
                ret = true;
            }

            DCPLog.Info("=" + ret);
            return ret;
        }

        private int GetPreCompressionQuality(SaveSetting setting)
        {
            if (setting.Format == SaveFormat.PDF)
            {
                if (int.TryParse(setting.FileFormatSettings.GetData(SaveFormat.PDF, "JpegQuality", "37"), out int quality))
                {
                    return quality;
                }
            }
            else if (setting.Format == SaveFormat.JPEG)
            {
                string defaultQuality = setting.FileFormatSettingsVer == 2 ? "70" : "84";

                if (int.TryParse(setting.FileFormatSettings.GetData(SaveFormat.JPEG, "Quality", defaultQuality), out int quality))
                {
                    return quality;
                }
            }
            return 0;
        }

        private bool IsPreCompressonProgressive(SaveSetting setting)
        {
            if (setting.Format == SaveFormat.JPEG)
            {
                if (bool.TryParse(setting.FileFormatSettings.GetData(SaveFormat.JPEG, "IsProgressive", "false"), out bool isProgressive))
                {
                    return isProgressive;
                }
            }
            return false;
        }

        private bool HasPreCompressonICCProfile(SaveSetting setting)
        {
            if (setting.Format == SaveFormat.JPEG)
            {
                if (bool.TryParse(setting.FileFormatSettings.GetData(SaveFormat.JPEG, "HasEmbedICCProfile", "false"), out bool hasIccProfile))
                {
                    return hasIccProfile;
                }
            }
            return false;
        }

        public async Task<ProjectResultCode> StartJob(JobContext jobContext)
        {
            if (jobContext.Project.ScanProfile.IsMultiStream)
            {
                return await StartJobwithoutPreview(jobContext);
            }

            ProjectResultCode result = ProjectResultCode.Success;
            try
            {
                using (var server = new ScanServer())
                {
                    DoDispacherAction(() =>
                    {
                        Title = CreateTitleText(jobContext);
                    });

                    this.jobContext = jobContext;

                    SaveSetting setting = jobContext.Project.ScanProfile.SaveSettings;
                    if (jobContext.Project.IsSimpleScan)
                    {
                        setting = SimpleScanController.CreateTransferSaveSetting();
                    }

                    if (IsNeedPreJpegCompression(setting))
                        imageDatabase.StartPreJpegCompression(GetPreCompressionQuality(setting), IsPreCompressonProgressive(setting), HasPreCompressonICCProfile(setting));

                    jobContext.PipeServerHandleString = server.ClientHandleString;
                    jobContext.ImageDatabaseFactory = viewModel;
                    jobContext.ProgressCallback = this;

                    viewModel.JobContext = jobContext;
                    viewModel.ScanCommand = new ScanCommand(jobContext.Device, this);

                    SetupListner();

                    Task task = server.StartTask((file) => { AddScanPage(file); })
                        .ContinueWith(a => { server.Dispose(); });
                    try
                    {
                        result = !DocumentCaptureCore.Utility.CheckJobLicenseStatus(jobContext.Device, jobContext.Project)
                            ? ProjectResultCode.ErrorNoActiveLicnse
                            : await JobRunnerImpl.RunProject(jobContext,
                            e=> {
                                if (e.result.Code == ScanResult.Cancelled)
                                {
                                    //Scanprocess was aborted. Delete file added to database if exist.
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        ViewModel.DeleteAddedScanFile(e.result.Files.ToList());
                                    });
                                }
                            }, null);
                        viewModel.ClearDisplay();
                        await ShowJobResult(result);
                    }
                    catch (Exception ex)
                    {
                        viewModel.ClearDisplay();
                        ShowError(ex);
                        await ForceCloseAfterSecWindow(30);
                    }
                    finally
                    {
                        try
                        {
                            // The job is over: the pipe's writing end is released, so that the
                            // reader ends even where no scan wrote its end of data.
                            server.Dispose();
                            task.Wait();
                            task.Dispose();
                        }
                        catch
                        {//ignore
                        }
                    }
                }
            }
            finally
            {
                jobContext = null;
            }
            return result;
        }

        public async Task<ProjectResultCode> StartJobwithoutPreview(JobContext jobContext)
        {
            DCPLog.Info("");

            ProjectResultCode result = ProjectResultCode.Success;
            try
            {
                using (var server = new ScanServer())
                {
                    DoDispacherAction(() =>
                    {
                        Title = CreateTitleText(jobContext);
                    });

                    this.jobContext = jobContext;

                    jobContext.PipeServerHandleString = string.Empty;
                    jobContext.ImageDatabaseFactory = viewModel;
                    jobContext.ProgressCallback = this;

                    viewModel.JobContext = jobContext;
                    viewModel.ScanCommand = new ScanCommand(jobContext.Device, this);

                    SetupListner();

                    try
                    {
                        if (!DocumentCaptureCore.Utility.CheckJobLicenseStatus(jobContext.Device, jobContext.Project))
                        {
                            result = ProjectResultCode.ErrorNoActiveLicnse;
                        }
                        if (result != ProjectResultCode.ErrorNoActiveLicnse)
                        {
                            result = await JobRunnerImpl.RunProject(jobContext, null, null);
                        }
                        viewModel.ClearDisplay();
                        await ShowJobResult(result);
                    }
                    catch (Exception ex)
                    {
                        viewModel.ClearDisplay();
                        ShowError(ex);
                        await ForceCloseAfterSecWindow(30);
                    }
                }
            }
            finally
            {
                await ForceCloseAfterSecWindow(5);
                jobContext = null;
            }
            return result;
        }

        private async Task<bool> ForceCloseAfterSecWindow(int sec)
        {
            try
            {
                await Task.Run(() =>
                {
                    for (int i = 0; i < sec * 10; i++)
                    {
                        Thread.Sleep(100);
                        if (!Dispatcher.Invoke(() => IsLoaded))
                        {
                            return;
                        }
                    }
                    DoDispacherAction(() => JobCompleteButton_Click(this, new RoutedEventArgs()));
                });
            }
            catch { }
            return true;
        }

        private void ShowError(Exception e)
        {
            DCPLog.Error(e);
            viewModel.IsBusy = true;
            viewModel.ShowCloseButton = true;
            viewModel.ShowCancelButton = false;
            viewModel.ProgressValue = 100;

            string message = e.Message;
            ParseInnerExceptions(e, ref message, 1);
            viewModel.ProgressText = message;
        }

        private static void ParseInnerExceptions(Exception e, ref string message, int depth)
        {
            if (e.InnerException != null && e.InnerException.Message != null)
            {
                message += string.Format("\r\n[{0}] ", depth) + e.InnerException.Message;
                ParseInnerExceptions(e.InnerException, ref message, ++depth);
            }
        }

        private async void AddScanPage(string file)
        {
            await Dispatcher.InvokeAsync(() => {
            viewModel.AddPage(file, true);
            });
        }

        public async Task<ProjectResultCode> StartJob(DeviceInfo device, ProjectInfo projectInfo, Window owner)
        {
            return await StartJob(CreateJobContext(owner, device, projectInfo));
        }

        private void SetupListner()
        {
            if (jobContext.Project.ScanProfile.IsMultiStream)
            {
                jobContext.SetStageListner("ResetViewForSecondStream", ResetViewForSecondStream);
            }
            if (jobContext.Project.IsSimpleScan)
            {
                jobContext.SetStageListner("ScanConfirmation", SimpleScanResultConfirmation);
                return;
            }
            if(jobContext.Project.ScanProfile.ShowScanPreview)
			{
                jobContext.SetStageListner("ScanConfirmation", ScanCompleted);
            }
            else
            {
                jobContext.SetStageListner("ScanConfirmation", ScanCompletedHidden);
            }
            if (jobContext.IsRecognitionConfirmationRequired)
            {
                jobContext.SetStageListner("RecognitionResultConfirmation", RecoginitionCompleted);
            }

            if (jobContext.IsShowSaveConfirmationRequired)
            {
                jobContext.SetStageListner("SaveFileConfirmaion", FileNamePrepared);
            }
        }

        public void FileNamePrepared(object sender, EventArgs e)
        {
            viewModel?.UpdateImages();
            viewModel?.UpdateMRZProperties();
            viewModel?.UpdatePageProperties(PreviewWindowViewModel.State.ForResultEdit);

            Dispatcher.Invoke(() =>
            {
                viewModel.IsScanning = false;
                viewModel.IsRecognizing = false;
                viewModel.IsSaving = true;
            });
            viewModel.IsBusy = false;
            if (isDemoMode)
            {
                viewModel.IsBusy = true;
                CreateFileSystemModel().Wait();
                viewModel.IsBusy = false;
            }
            viewModel.IsDragEnable = true;

            OpenSavePanel();
            if (viewModel?.JobContext?.Project?.LogSettings?.CreateLog == true
                || viewModel?.JobContext?.Project?.LogSettings2?.CreateLog == true)
            {
                OpenRecognitionPanel();
            }
            else
            {
                CloseRecognitionPanel();
            }

            DoDispacherAction(() => viewModel.GoToFirstPageCommand.Execute(null));
            WaitSaveStepCompletion();
            viewModel.IsBusy = true;

        }

        public void ResetViewForSecondStream(object sender, EventArgs e)
        {
            CloseSavePanel();
            viewModel.IsSecondStreamEditing = true;
        }

        private void WaitSaveStepCompletion()
        {
#if DEBUG
            step = 5;
#endif
            try
            {
                while (!stepCompletedEvent.WaitOne(100))
                {
                    if (closed)
                    {
                        throw new OperationCanceledException();
                    }
                }
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            { }
#if DEBUG
            step = 0;
#endif
        }

        public void ScanCompleted(object sender, EventArgs e)
        {
#if DEBUG
            step = 1;
#endif
            viewModel.IsScanning = false;

            if (viewModel.SelectedIndex < 0)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    viewModel.GoToFirstPageCommand?.Execute(null);
                }));
            }

            viewModel.IsBusy = true;
        }

        public void ScanCompletedHidden(object sender, EventArgs e)
        {
            if (Visibility != System.Windows.Visibility.Visible)
            {
                Task.Run(() =>
                {
                    Dispatcher.Invoke(new Func<bool?>(
                        () => ShowDialog()));
                });
            }
            ScanCompleted(sender, e);
        }

        private void OpenRecognitionPanel()
        {
            DoDispacherAction(()=>
            {
                if (viewModel?.IsRightPanelCollapsed == true)
                {
                    ToggleRightPanelState();
                }
            });
        }

        private void CloseRecognitionPanel()
        {
            DoDispacherAction(() =>
            {
                if (viewModel?.IsRightPanelCollapsed == false)
                {
                    ToggleRightPanelState();
                }
            });
        }

        public void RecoginitionCompleted(object sender, EventArgs e)
        {
#if DEBUG
            step = 2;
#endif
            viewModel?.UpdateMRZProperties();
            viewModel?.UpdatePageProperties(PreviewWindowViewModel.State.ForRecognitionEdit);
            OpenRecognitionPanel();
            Dispatcher.Invoke(new Action(() =>
            {
                viewModel.IsBusy = false;
                viewModel.IsScanning = false;
                viewModel.IsRecognizing = true;
                viewModel.IsSaving = false;
                viewModel.SelectedIndex = 0;
            }));
            WaitRecognitionStepCompletion();
            viewModel.IsRecognizing = false;
            viewModel.IsBusy = true;
        }

        private void WaitRecognitionStepCompletion()
        {
#if DEBUG
            step = 3;
#endif

            try
            {
                while (!stepCompletedEvent.WaitOne(100))
                {
                    if (closed)
                    {
                        throw new OperationCanceledException();
                    }
                }
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            { }

#if DEBUG
            step = 0;
#endif
        }

        public void SimpleScanResultConfirmation(object sender, EventArgs e)
        {
            if (Visibility != System.Windows.Visibility.Visible)
            {
                Task.Run(() =>
                {
                    Dispatcher.Invoke(new Func<bool?>(
                        () => ShowDialog()));
                });
            }

            ScanCompleted(sender, e);
            Dispatcher.Invoke(new Action(() =>
            {
                viewModel.IsBusy = false;
                viewModel.BusyIndex = -1;
                viewModel.IsScanning = false;
                viewModel.IsRecognizing = false;
                viewModel.IsSaving = false;

                viewModel.IsSimpleScanSaving = true;
                viewModel.SelectedIndex = 0;
                viewModel.IsDragEnable = true;
            }));
            WaitSaveStepCompletion();
            viewModel.IsBusy = true;
        }

        public PreviewWindowViewModel ViewModel
        {
            get { return viewModel; }
        }

        private bool IsLoadFromFile { get; set; }

        private void Border_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ViewModel.IsScanning)
            {
                return;
            }
            var senderBorder = sender as Border;
            Point p = senderBorder.PointToScreen(new Point(0, 0));
            Point q = senderBorder.PointToScreen(new Point(senderBorder.ActualWidth, senderBorder.ActualHeight));
            Rect rc = new Rect(p, q);
            if (viewModel != null && (int)rc.Width != (int)viewModel.ThumbnailSize.Width || (int)rc.Height != (int)viewModel.ThumbnailSize.Height)
            {
                viewModel.ThumbnailSize = rc.Size;
            }
            if (!rc.Size.IsEmpty)
            {
                foreach (var i in viewModel.Images)
                {
                    i.ThumbnailSize = rc.Size;
                }
            }
        }

        async Task ShowMagnifierImage(Image img, Point cursorPoint, PageInfo pageInfo)
        {
            if (magnifierWindow != null)
            {
                Int32Rect rc = GetMagnifierImageArea(img, cursorPoint, pageInfo);
                if (rc.HasArea && !acquiringMagnifierImage)
                {
                    acquiringMagnifierImage = true;
                    try
                    {
                        CroppedBitmap previewImage = new CroppedBitmap(await GetMagnifierImage(pageInfo), rc);
                        magnifierWindow?.SetPreview(previewImage);
                    }
                    catch { }
                    acquiringMagnifierImage = false;
                }
                else
                {
                    magnifierWindow?.SetPreview(null);
                }
            }
        }

        Int32Rect GetMagnifierImageArea(Image img, Point cursofrPoint, PageInfo pageInfo)
        {
            var windowSize = magnifierWindow?.GetPreviewAreaSize();
            if (!windowSize.HasValue)
            {
                return Int32Rect.Empty;
            }

            double x = pageInfo.PixelWidth * cursofrPoint.X / img.ActualWidth;
            double y = pageInfo.PixelHeight * cursofrPoint.Y / img.ActualHeight;

            int sourceStartX = (int)Math.Min(Math.Max(x - windowSize.Value.Width / 2, 0), pageInfo.PixelWidth - windowSize.Value.Width);
            int sourceEndX = (int)Math.Min(sourceStartX + windowSize.Value.Width, pageInfo.PixelWidth - 1);

            int sourceStartY = (int)Math.Min(Math.Max(y - windowSize.Value.Height / 2, 0), pageInfo.PixelHeight - windowSize.Value.Height);
            int sourceEndY = (int)Math.Min(sourceStartY + windowSize.Value.Height, pageInfo.PixelHeight - 1);

            return new Int32Rect(sourceStartX, sourceStartY, sourceEndX - sourceStartX, sourceEndY - sourceStartY);
        }

        async Task<BitmapSource> GetMagnifierImage(PageInfo pageInfo)
        {
            BitmapSource bitmap = null;
            if (magnifierImage?.TryGetTarget(out MagnifierImage image) == true && image.Info == pageInfo)
            {
                bitmap = image.Bitmap;
            }
            else
            {
                await Task.Run(()=> {
                    var img = pageInfo?.GetPageImage(pageInfo.PixelWidth, pageInfo.PixelHeight);
                    bitmap = img;
                    return img;
                });
                magnifierImage = new WeakReference<MagnifierImage>(new MagnifierImage() { Info = pageInfo, Bitmap = bitmap });
            }
            return bitmap;
        }

        private void UnselectTreeViewItem(TreeView treeView)
        {
            try
            {
                if (treeView.SelectedItem == null)
                {
                    return;
                }

                if (treeView.SelectedItem is TreeViewItem)
                {
                    (treeView.SelectedItem as TreeViewItem).IsSelected = false;
                }
                else
                {
                    TreeViewItem tvItem = treeView.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
                    if (tvItem != null)
                    {
                        tvItem.IsSelected = true;
                        tvItem.IsSelected = false;
                    }
                }
            }
            catch
            {
            }
        }

        bool block_tree_selchange;
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var imgView = sender as PageImageView;

            imgView?.Focus();
            PageInfo pageInfo = imgView?.ImageInfo;
            ModifierKeys mod = Keyboard.Modifiers;
            tmpPageInfo_for_MouseUpEvent = null;

            block_tree_selchange = true;
            using (new DisposeAction(() => block_tree_selchange = false))
            {
                if ((mod & ModifierKeys.Shift) != 0 && pageInfo != null && viewModel.SelectedIndex >= 0)
                {
                    int clickedIndex = viewModel.Images.IndexOf(pageInfo);
                    if(clickedIndex >= 0)
                    {
                        ShiftSelectCommand(clickedIndex);
                        viewModel.UpdatePageItemList();
                        return;
                    }
                }

                if ((mod & ModifierKeys.Control) != 0)
                {
                    if (pageInfo.IsSelected)
                    {
                        // clear only this in mouse up event. Set tmp.
                        tmpPageInfo_for_MouseUpEvent = pageInfo;
                    }
                    else
                    {
                        viewModel.SelectedIndex = viewModel.Images.IndexOf(pageInfo);
                        viewModel.UpdatePageItemList();
                    }
                    return;
                }
                else
                {
                    if (pageInfo.IsSelected)
                    {
                        tmpPageInfo_for_MouseUpEvent = pageInfo;
                    }
                    else
                    {
                        viewModel.MoveToSelectedIndex(viewModel.Images.IndexOf(pageInfo));
                        viewModel.UpdatePageItemList();
                    }
                }
            }

            if (e.ClickCount == 2)
            {
                viewModel?.ZoomToImageCommand?.Execute(null);
            }

            if ((e.RightButton & MouseButtonState.Pressed) != 0)
            {
                ShowPageMenu(e, imgView);
            }
        }

        PageInfo tmpPageInfo_for_MouseUpEvent;
        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (tmpPageInfo_for_MouseUpEvent != null)
            {
                block_tree_selchange = true;
                using (new DisposeAction(() => block_tree_selchange = false))
                {
                    var clickedPageInfo = tmpPageInfo_for_MouseUpEvent;
                    tmpPageInfo_for_MouseUpEvent = null;

                    if (viewModel.Images.Where(i => i.IsSelected && i.ImageId != clickedPageInfo.ImageId).Any())
                    {
                        if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                        {
                            var targetPageInfo = viewModel.Images.Where(i => i.ImageId == clickedPageInfo.ImageId).FirstOrDefault();
                            if (targetPageInfo != null)
                            {
                                int selectedIndex = -1;
                                int targetIndex = viewModel.Images.IndexOf(targetPageInfo);
                                for (int i = targetIndex - 1; i >= 0; i--)
                                {
                                    if (viewModel.Images[i].IsSelected)
                                    {
                                        selectedIndex = i;
                                        break;
                                    }
                                }
                                if (selectedIndex == -1)
                                {
                                    for (int i = targetIndex + 1; i < viewModel.Images.Count; i++)
                                    {
                                        if (viewModel.Images[i].IsSelected)
                                        {
                                            selectedIndex = i;
                                            break;
                                        }
                                    }
                                }
                                viewModel.SelectedIndex = selectedIndex;
                                targetPageInfo.IsSelected = false;
                            }
                        }
                        else
                        {
                            viewModel.MoveToSelectedIndex(viewModel.Images.IndexOf(clickedPageInfo));
                        }
                        viewModel.UpdatePageItemList();
                    }
                }
            }
        }

        private void ShowPageMenu(MouseButtonEventArgs e, PageImageView imgView)
        {
            if (imgView?.ContextMenu != null)
            {
                imgView.ContextMenu.DataContext = viewModel;
                imgView.ContextMenu.PlacementTarget = imgView;
                imgView.ContextMenu.IsOpen = true;
                e.Handled = true;
            }
        }
        private void LeftThumb_DragDelta(object sender, DragDeltaEventArgs e)
		{
			if (viewModel?.IsLeftPanelCollapsed == false)
			{
				leftTreeView.Width = Math.Max(Math.Min(this.ActualWidth / 3, e.HorizontalChange + leftTreeView.ActualWidth), leftTreeView.MinWidth);
			}
		}

		private void RightThumb_DragDelta(object sender, DragDeltaEventArgs e)
		{
			if (viewModel?.IsRightPanelCollapsed == false)
			{
				rightPanelContent.Width = Math.Max(Math.Min(this.ActualWidth / 3, rightPanelContent.ActualWidth - e.HorizontalChange), rightPanelContent.MinWidth);
			}
		}
        /// <summary>
        /// 左シフトクリック時の動作
        /// </summary>
        /// <param name="index"></param>
        private void ShiftSelectCommand(int index)
        {
            int startIndex = Math.Min(index, viewModel.SelectedIndex);
            int endIndex = Math.Max(index, viewModel.SelectedIndex);

            for (int i = 0; i < startIndex; i++)
            {
                viewModel.Images[i].IsSelected = false;
            }
            for (int i = startIndex; i <= endIndex; i++)
            {
                viewModel.Images[i].IsSelected = true;
            }
            for (int i = endIndex + 1; i < viewModel.Images.Count; i++)
            {
                viewModel.Images[i].IsSelected = false;
            }
        }

        public ProgressChangedEventHandler SaveProgressChangedEvent
        {
            get
            {
                return delegate (object o, ProgressChangedEventArgs e)
                {
                    viewModel.ProgressText = Properties.Resources.Saving_Label;
                    ShowProgress(e);
                };
            }
        }

        private void ShowProgress(ProgressChangedEventArgs e)
        {
            viewModel.IsBusy = true;
            viewModel.ProgressValue = e.ProgressPercentage;
        }

        public ProgressChangedEventHandler ActionProgressChangedEvent
        {
            get
            {
                return delegate (object o, ProgressChangedEventArgs e)
                {
                    if ((o as IAction) != null)
                    {
                        currentAction = o as IAction;
                    }
                    ViewModel.ShowCancelButton = (e.ProgressPercentage != 100);
                    viewModel.ProgressText = Properties.Resources.Processing_Label;
                    ShowProgress(e);
                };
            }
        }

        public ProgressChangedEventHandler PrefilterProgressChangedEvent
        {
            get
            {
                return delegate (object o, ProgressChangedEventArgs e)
                {
                    viewModel.ProgressText = Properties.Resources.Processing_Label;
                    ShowProgress(e);
                };
            }
        }

        private bool SaveProc(FileEncodeManager fileEncoder, SaveSetting saveSetting)
        {
            try
            {
                fileEncoder.Save(saveSetting, DoFileNamePrompt);
                return true;
            }
            catch (IOException e)
            {
                DCPLog.Error(e);
                if (!Application.Current.Dispatcher.CheckAccess())
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {

                    });
                }
            }
            catch (Exception) { }
            return false;
        }

        private void ThumbnailArea_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (viewModel.SelectedPageInfo.DetectedAreaBitmap != null)
            {
                ZoomPreviewDialog zpd = new ZoomPreviewDialog(viewModel.SelectedPageInfo.DetectedAreaBitmap);
                zpd.Owner = this;
                zpd.ShowDialog();
            }
        }

        private async void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.IsBusy)
            {
                return;
            }
            viewModel.IsBusy = true;
            viewModel.IsScanning = false;

            if (jobContext?.Project?.IsSimpleScan == true || IsLoadFromFile)
            {
                var controller = new SimpleScanController();
                controller.PrefilterProgressChanged += this.PrefilterProgressChangedEvent;
                controller.ActionProgressChanged += this.ActionProgressChangedEvent;
                controller.SaveProgressChanged += this.SaveProgressChangedEvent;

                viewModel.IsBusy = true;
                var res = await controller.SimpleScanSaveSequence(imageDatabase, this, jobContext?.Device);

                viewModel.IsBusy = false;
                switch (res)
                {
                    case SimpleScanController.Result.Back:
                        break;
                    case SimpleScanController.Result.Dispose:
                        viewModel.Images.Clear();
                        viewModel.IsScanning = false;
                        viewModel.IsRecognizing = false;
                        viewModel.IsSaving = false;
                        if (isShownAsDialog)
                        {
                            DialogResult = true;
                        }
                        else
                        {
                            Close();
                        }
                        break;
                    case SimpleScanController.Result.Complete:
                        stepCompletedEvent.Set();
                        if (IsLoadFromFile)
                        {
                            _ = ShowJobResult(ProjectResultCode.Success);
                        }
                        break;
                }
            }
            else
            {
                stepCompletedEvent.Set();
            }
        }

        [Conditional("DEBUG")]
        private void StopTimer()
        {
            if (isDemoMode)
            {
            }
        }

        private void OpenSavePanel()
        {
            DoDispacherAction(() =>
            {
                if (viewModel?.IsLeftPanelCollapsed == true)
                {
                    ToggleLeftPanelState();
                }
            });
        }

        private void CloseSavePanel()
        {
            DoDispacherAction(() =>
            {
                if (viewModel?.IsLeftPanelCollapsed == false)
                {
                    ToggleLeftPanelState();
                }
            });
        }

        private async Task CreateFileSystemModel()
        {
#if DEBUG
            step = 10;
#endif

            try
            {
                await Save();
            }
            catch { }

#if DEBUG
            step = 0;
#endif
        }

        private async Task DoFilter()
        {
#if DEBUG
            step = 9;
#endif

            foreach (PageInfo i in viewModel.Images)
            {
            }
            await Task.Delay(500);

#if DEBUG
            step = 0;
#endif
        }

        private async Task Save()
        {
            SaveSetting setting = new SaveSetting()
            {
                Format = SaveFormat.PDF,
                TargetFolderIndex = TargetFolderIndex.Custom,
                TargetFolder = @"C:\temp"
            };

            if (jobContext != null)
            {
                setting = jobContext.Project.ScanProfile.SaveSettings;
            }

            DCPLog.Info("FinalizePreJpegCompression [START]");
            await imageDatabase.FinalizePreJpegCompression();

            var encodeManager = new FileEncodeManager();
            for (int i = 0; i < imageDatabase.ItemCount; i++)
            {
                var imageFile = imageDatabase.GetImageFile(i);
                try
                {
                    var id = imageFile.GetImageId();
                    for(int j=0; j < viewModel.Images.Count; j++)
                    {
                        if (viewModel.Images[j].ImageId == id)
                        {
                            imageDatabase.SetImageProperty(imageDatabase.FindIndex(id), "ViewModel.PageInfo", viewModel.Images[j]);
                            break;
                        }
                    }
                }
                catch
                {
                    //ignore
                }
                encodeManager.AddSourceFile(imageFile);
            }

            DcpImageStorageDirectory directory 
                = new DcpImageStorageDirectory(setting.GetSaveFolder(), true);
            encodeManager.FileSystem = new VirtualFileSystem(directory);
            encodeManager.EncoderFactoryMethod
                = () => new VirtualEncoder(setting, directory);
            bool result = false;

            await Task.Run(() =>
            {
                result = SaveProc(encodeManager, setting);
            });

            viewModel.RootDirectory = directory;
        }

		private void ToggleRightPanelState()
		{
            try
            {

                if (viewModel.IsRightPanelCollapsed)
                {
                    ((System.Windows.Media.Animation.Storyboard)rightPanel.Resources["expandAnimation"]).Begin(rightPanel);
                }
                else
                {
                    ((System.Windows.Media.Animation.Storyboard)rightPanel.Resources["collapseAnimation"]).Begin(rightPanel);
                }
            }
            catch { }
            viewModel.IsRightPanelCollapsed = !viewModel.IsRightPanelCollapsed;

        }

        private void ToggleLeftPanelState()
		{
            try
            {
                if (viewModel.IsLeftPanelCollapsed)
                {
                    ((System.Windows.Media.Animation.Storyboard)leftPanel.Resources["expandAnimation"]).Begin(leftPanel);
                }
                else
                {
                    ((System.Windows.Media.Animation.Storyboard)leftPanel.Resources["collapseAnimation"]).Begin(leftPanel);
                }
            }
            catch { }
            viewModel.IsLeftPanelCollapsed = !viewModel.IsLeftPanelCollapsed;
		}

		private void LeftThumb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			ToggleLeftPanelState();
		}

		private void RightThumb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			ToggleRightPanelState();
		}

        private void ViewModel_ImageZoomed(object sender, EventArgs e)
        {
            SetupViewport();
            this.UpdateLayout();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //Global Key
            switch (e.Key)
            {
                case Key.PageUp:
                    if (viewModel.GoToPrevPageCommand.CanExecute(null))
                    {
                        viewModel.GoToPrevPageCommand.Execute(null);
                    }
                    e.Handled = true;
                    break;
                case Key.PageDown:
                    if (viewModel.GoToNextPageCommand.CanExecute(null))
                    {
                        viewModel.GoToNextPageCommand.Execute(null);
                    }
                    e.Handled = true;
                    break;
            }
            KeyboardPageMove(e);
        }

        public static double ConvertPosition(int sizeInPixel, double pointInImage, double renderedActualSize, double dpiValue)
        {
            return pointInImage / renderedActualSize * (sizeInPixel / dpiValue);
        }

        private void SelectImageProperty(PageProperty prop)
        {
            foreach (var pr in prop.ParentImage.Properties)
            {
                pr.IsSelected = (pr == prop);
            }
            int index = viewModel.Images.IndexOf(prop.ParentImage);
            if (index >= 0)
            {
                viewModel.SelectedIndex = index;
            }
        }

        private void PropertyEditor_GotFocus(object sender, RoutedEventArgs e)
        {
            PageProperty property = (PageProperty)((TextBox)sender).Tag;
            property.GotFocus();
            SelectImageProperty(property);
        }

        private void PropertyEditor_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            PageProperty property = (PageProperty)((TextBox)sender).Tag;
            if (!property.IsIndex)
            {
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    if (e.Text.IndexOf(c) >= 0)
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }
            return;
        }

        private void PropertyEditor_BarcodeComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            PageProperty property = (PageProperty)((ComboBox)sender).Tag;
            property.ConboBoxSelectionChanged();
        }

        private void PropertyEditor_BarcodeComboBoxGotFocus(object sender, RoutedEventArgs e)
        {
            PageProperty property = (PageProperty)((ComboBox)sender).Tag;
            property.GotFocus();
            SelectImageProperty(property);
        }

        private void PropertyEditor_FormComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            PageProperty property = (PageProperty)((ComboBox)sender).Tag;
            property.ConboBoxSelectionChanged();
        }

        private void PropertyEditor_FormComboBoxGotFocus(object sender, RoutedEventArgs e)
        {
            PageProperty property = (PageProperty)((ComboBox)sender).Tag;
            property.GotFocus();
            SelectImageProperty(property);
        }

        private void ImageView_ImageSelected(object sender, EventArgs e)
        {
            var view = (PageImageView)sender;
            int index = viewModel.Images.IndexOf(view.ImageInfo);
            if (index >= 0)
            {
                viewModel.SelectedIndex = index;
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            magnifierWindow?.Close();
            magnifierWindow = null;

            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (magnifierWindow != null)
            {
                AdjustMagnifierWindowPosition(this, e.GetPosition(this));
            }

            if(tmpPageInfo_for_MouseUpEvent != null)
            {
                tmpPageInfo_for_MouseUpEvent = null;
            }
            base.OnPreviewMouseMove(e);
        }

        private void MagnifierCommand()
        {
            if (magnifierWindow == null)
            {
                magnifierWindow = new MagnifierWindow();
                magnifierWindow.Owner = this;
                thumbnailView.Cursor = new Cursor(Application.GetResourceStream(new Uri("../Resources/cur_zoom_pointer.cur", UriKind.Relative)).Stream);
                magnifierWindow.Closed += (o, _) => 
                {
                    magnifierWindow = null;
                    thumbnailView.Cursor = Cursors.Arrow;
                };
                AdjustMagnifierWindowPosition(this, Mouse.GetPosition(this));
                magnifierWindow.Show();
            }
            else
            {
                magnifierWindow?.Close();
                magnifierWindow = null;
            }
        }

        async void ThumbnailImageView_PreviewImageMouseMove(object sender, MouseEventArgs e)
        {
            if (sender is PageImageView imageView)
            {
                if (magnifierWindow != null)
                {
                    //turn off magnifier preview if cursor doesn't in image area.
                    Point pt = e.GetPosition(imageView.image);
                    if (pt.X < 0 || pt.Y < 0 || pt.X > imageView.ActualWidth || pt.Y > imageView.ActualHeight)
                    {
                        magnifierWindow?.Hide();
                        return;
                    }
                    pt = e.GetPosition(imageView.image);
                    var pageInfo = imageView.ImageInfo;
                    if (pageInfo != null)
                    {
                        await ShowMagnifierImage(imageView.image, pt, pageInfo);
                    }
                }
            }
        }

        private void AdjustMagnifierWindowPosition(FrameworkElement element, Point pt)
        {
            MagnifierWindow magnifier = magnifierWindow;
            Point pt_screen = new Point() { X = pt.X + MagnifierWindowOffset + magnifier.ActualWidth, Y = pt.Y + MagnifierWindowOffset + magnifier.ActualHeight };

            pt_screen = element.PointToScreen(pt_screen);

            var scr = this.GetScreen();

            if (magnifier != null)
            {

                pt = element.PointToScreen(pt);

                var scale = this.GetDpiScaleFactor();
                pt.X = pt.X / scale.X;
                pt.Y = pt.Y / scale.Y;

                if (pt_screen.X > scr.Bounds.Right)
                {
                    var size = this.GetElementPixelSize(new Size(magnifier.ActualWidth, magnifier.ActualHeight));
                    magnifier.Left = pt.X - (MagnifierWindowOffset / scale.X) - (size.Width / scale.X);
                }
                else
                {
                    magnifier.Left = pt.X + (MagnifierWindowOffset / scale.X);
                }

                if(pt_screen.Y > scr.Bounds.Bottom)
                {
                    var size = this.GetElementPixelSize(new Size(magnifier.ActualWidth, magnifier.ActualHeight));
                    magnifier.Top = pt.Y - (MagnifierWindowOffset / scale.Y) - (size.Height / scale.Y);
                }
                else
                {
                    magnifier.Top = pt.Y + (MagnifierWindowOffset / scale.Y);
                }
            }
        }

        private void LeftTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                if (block_tree_selchange)
                {
                    e.Handled = true;
                    return;
                }
                block_tree_selchange = true;
                using (new DisposeAction(() => block_tree_selchange = false))
                {
                    if (leftTreeView.SelectedItem is DcpImageStorageDirectory)
                    {
                        // １ページのみの場合にイメージ選択をSelectedItemChanged で行うので、ディレクトリな場合、選択状態であれば、選択状態を解除する
                        // ( Preview toolbarの Image の状態と合わせる )
                        UnselectTreeViewItem(leftTreeView);
                    }
                    else if (leftTreeView.SelectedItem is DcpVirtualImageFile)
                    {
                        var file = leftTreeView.SelectedItem as DcpVirtualImageFile;
                        DeSelectPage(file, viewModel.RootDirectory);

                        foreach (var i in file.Pages)
                        {
                            ((DcpImagePage)i).IsSelected = true;
                        }

                        if (!file.IsMultiPageFormat)
                        {
                            if (file.PageCount == 1)
                            {
                                var page = (DcpImagePage)file.Pages.ElementAt(0);
                                var imageId = page?.ImageFile?.GetImageId();
                                PageInfo target = viewModel.Images.FirstOrDefault((p) => p.ImageId == imageId);
                                if (target != null)
                                {
                                    viewModel.SelectedIndex = viewModel.Images.IndexOf(target);
                                }
                            }
                        }
                        viewModel.UpdateContentPageIndex();
                    }
                    else if (leftTreeView.SelectedItem is DcpImagePage)
                    {
                        var page = leftTreeView.SelectedItem as DcpImagePage;
                        var imageId = page?.ImageFile?.GetImageId();
                        PageInfo target = viewModel.Images.FirstOrDefault((p) => p.ImageId == imageId);
                        if (target != null)
                        {
                            viewModel.MoveToSelectedIndex(viewModel.Images.IndexOf(target));
                        }
                        viewModel.UpdatePageItemList();
                    }
				}
			}
            catch
			{
				//ignore
			}
		}

        private static void DeSelectPage(DcpVirtualImageFile file, IStorageDirectory dirCurrent)
        {
            foreach (var f in dirCurrent.Files)
            {
                if (f != file)
                {
                    foreach (var p in f.Pages)
                    {
                        ((DcpImagePage)p).IsSelected = false;
                    }
                }
            }

            foreach (var d in dirCurrent.Directories)
            {
                DeSelectPage(file, d);
            }
        }

        private void FitModeArrowButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            fitModeArrowButton.ContextMenu.PlacementTarget = fitModeArrowButton;
            fitModeArrowButton.ContextMenu.IsOpen = true;
        }

        private void LayoutArrowButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            layoutArrowButton.ContextMenu.PlacementTarget = layoutArrowButton;
            layoutArrowButton.ContextMenu.IsOpen = true;
        }

        public DialogServiceResult ShowDialog(string dialogKey, object arg)
        {
            if (dialogKey == "Adjust Angle")
            {
                return ShowAdjustAngleDialog(arg);
            }
            else if (dialogKey == "Scan Setting")
            {
                return ShowScanSettingsDialog(arg);
            }
            else if (dialogKey == "Exit")
            {
                MessageBox.Show("[Debug] Closing App...");
                Close();
            }
            if (dialogKey == "Layout Setting")
            {
                return ShowLayoutSettings();
            }
            else if (dialogKey == "Magnifier")
            {
                MagnifierCommand();
            }
            else if (dialogKey == "DeskewModes" || dialogKey == "RotateModes")
            {
                ShowContextMenu(arg);
            }
            return null;
        }

		private static void ShowContextMenu(object arg)
		{
            if (arg is Button button)
            {
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.IsOpen = true;
            }
        }

		private DialogServiceResult ShowLayoutSettings()
        {
            ViewLayoutSettingWindow dialog = new ViewLayoutSettingWindow();
            dialog.Owner = this;
            dialog.ShowDialog();
            return new DialogServiceResult { Result = true };
        }

        private DialogServiceResult ShowAdjustAngleDialog(object arg)
        {
            AdjustAngleWindow dialog = new AdjustAngleWindow();
            dialog.Owner = this;
            dialog.Image = (BitmapSource)arg;
            DialogServiceResult result = new DialogServiceResult { Result = dialog.ShowDialog() };
            result.SetData("Angle", dialog.Angle);
            return result;
        }

        private DialogServiceResult ShowScanSettingsDialog(object arg)
        {
            JobContext jobContext = (JobContext)arg;
            DeviceInfo deviceInfo = jobContext.Device;

            if (deviceInfo.Capability == null)
            {
                deviceInfo = new DeviceManager().GetDeviceInfo(deviceInfo.DriverInfo.Name);
            }
            ScanSettingsWindow dialog = new ScanSettingsWindow(deviceInfo) { Owner = this };
            dialog.scanSettingsControl.ViewModel.SetCurrentSettings(jobContext.Project.ScanProfile, false);
            DialogServiceResult result = new DialogServiceResult();
            if ((result.Result = dialog.ShowDialog()) == true)
            {
                result.SetData("ScanSetting", dialog.scanSettingsControl.ViewModel.ScanSetting);
                if (this.jobContext?.Project?.IsSimpleScan == true)
                {
                    dialog.scanSettingsControl.ViewModel.DeviceInfo.DeviceStting.SelectedSimpleScanProfileId
                        = dialog.scanSettingsControl.ViewModel.SelectedProfileId.ToString();
                    dialog.scanSettingsControl.ViewModel.DeviceInfo.DeviceStting.SaveToXmlFile();
                }
            }
            return result;
        }

        public string[] ShowOpenFileDialog(string filter, bool multiSelect)
        {
            OpenFileDialog dlg = new OpenFileDialog() { Filter = filter, FilterIndex = 0, Multiselect=multiSelect };
            if (dlg.ShowDialog() == true)
            {
                return dlg.FileNames;
            }
            return new string[0];
        }

        public MessageBoxResult ShowMessageBox(string messageBoxText, MessageBoxButton button, MessageBoxImage image, MessageBoxResult result, MessageBoxOptions options)
        {
            if (Dispatcher.CheckAccess())
            {
                return MessageBox.Show(this, messageBoxText, Properties.Resources.String_AppName, button, image, result, options);
            }
            MessageBoxResult returnResult = MessageBoxResult.None;

            Dispatcher.Invoke(() => returnResult = MessageBox.Show(this, messageBoxText, Properties.Resources.String_AppName, button, image, result, options));
            return returnResult;
        }

        /// <summary>
        /// Asks before the selected pages are deleted.
        /// </summary>
        public MessageBoxResult ConfirmBeforeChanges()
        {
            return ShowMessageBox(Properties.Resources.Message_DeleteCaution.Replace("\\n", Environment.NewLine),
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, ProjectUtility.GetMessageBoxOptions());
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (isShownAsDialog)
            {
                DialogResult = true;
            }
            else
            {
                Close();
            }
        }

        private void Window_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                viewModel.ContentPageIndex--;
            }
            else
            {
                viewModel.ContentPageIndex++;
            }
        }

        private void KeyboardPageMove(KeyEventArgs e)
        {
            var imgView = e.OriginalSource as PageImageView;
            if (viewModel.IsSinglePageMode)
            {
                return;
            }

            if (imgView == null)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Up:
                    if (viewModel.GoToUpperPageCommand.CanExecute(null))
                    {
                        viewModel.GoToUpperPageCommand.Execute(null);
                    }
                    e.Handled = true;
                    break;
                case Key.Down:
                    if (viewModel.GoToUnderPageCommand.CanExecute(null))
                    {
                        viewModel.GoToUnderPageCommand.Execute(null);
                    }
                    e.Handled = true;
                    break;
                case Key.Right:
                    if (this.FlowDirection == System.Windows.FlowDirection.LeftToRight)
                    {
                        if (viewModel.GoToNextPageCommand.CanExecute(null))
                        {
                            viewModel.GoToNextPageCommand.Execute(null);
                        }
                    }
                    else
                    {
                        if (viewModel.GoToPrevPageCommand.CanExecute(null))
                        {
                            viewModel.GoToPrevPageCommand.Execute(null);
                        }
                    }
                    e.Handled = true;
                    break;
                case Key.Left:
                    if (this.FlowDirection == System.Windows.FlowDirection.LeftToRight)
                    {
                        if (viewModel.GoToPrevPageCommand.CanExecute(null))
                        {
                            viewModel.GoToPrevPageCommand.Execute(null);
                        }
                    }
                    else
                    {
                        if (viewModel.GoToNextPageCommand.CanExecute(null))
                        {
                            viewModel.GoToNextPageCommand.Execute(null);
                        }
                    }
                    e.Handled = true;
                    break;
            }
        }

        private void ActionCancelButton_Click(object sender, RoutedEventArgs e)
        {            
            currentAction?.Cancel();
            currentAction = null;
        }
        private void JobCompleteButton_Click(object sender, RoutedEventArgs e)
        {
            viewModel.IsScanning = false;
            viewModel.IsRecognizing = false;
            viewModel.IsSaving = false;
            viewModel.IsBusy = false;
            if (IsLoaded)
            {
                if (isShownAsDialog)
                {
                    DialogResult = true;
                }
                else
                {
                    Close();
                }
            }
        }

        private void CurrentPageTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).Text = "";
        }

        private void CurrentPageTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if(string.IsNullOrEmpty(tb.Text))
            {
                tb.Text = (viewModel.SelectedIndex + 1).ToString();
            }
        }

        private void CurrentPageTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            bool result = false;

            // "0" is not permitted.
            int selectPos = tb.SelectionStart;  // TextBox で選択されているテキストの先頭
            int selectLen = tb.SelectionLength; // TextBox で選択されているテキストの長さ
            // TextBoxのテキストに入力された文字列を仮挿入する
            string curText = tb.Text.Substring(0, selectPos);   // 先頭から選択開始前までの文字列
            curText += tb.Text.Substring(selectPos + selectLen);// 選択終了から末尾までの文字列

            result = int.TryParse(curText.Substring(0, selectPos) + e.Text + curText.Substring(selectPos), out int idx);

            if (result)
            {
                result = viewModel.IsVisibleItemIndex(idx - 1);
            }

            e.Handled = !result;
        }

        private void CurrentPageTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (block_tree_selchange)
            {
                return;
            }
            block_tree_selchange = true;
            using (new DisposeAction(() => block_tree_selchange = false))
            {
                TextBox tb = (TextBox)sender;
                if (int.TryParse(tb.Text, out int idx))
                {
                    viewModel.MoveToSelectedIndex(idx - 1);
                }
            }
        }

        private void CurrentPageTextBox_OnPastingEvnetHandler(object sender, DataObjectPastingEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null)
            {
                return;
            }

            // 現在クリップボードに保存されているものが、指定フォーマットに見合う文字列かどうか判定        
            string clipboardText = e.DataObject.GetData(typeof(string)) as string;

            bool isText = false;         // クリップボードのものが文字列として判定

            // "0" is not permitted.
            int selectPos = tb.SelectionStart;  // TextBox で選択されているテキストの先頭
            int selectLen = tb.SelectionLength; // TextBox で選択されているテキストの長さ
            // TextBoxのテキストに入力された文字列を仮挿入する
            string curText = tb.Text.Substring(0, selectPos);   // 先頭から選択開始前までの文字列
            curText += tb.Text.Substring(selectPos + selectLen);// 選択終了から末尾までの文字列

            isText = int.TryParse(curText.Substring(0, selectPos) + clipboardText + curText.Substring(selectPos), out int idx);
            if (isText)
            {
                isText = viewModel.IsVisibleItemIndex(idx - 1);
            }
            if (!isText)
            {
                e.CancelCommand();
            }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (dumWindow != null)
            {
                await Task.Run(() => Dispatcher.Invoke(() => dumWindow.Owner = this));
            }


            if (IsLoadFromFile)
            {
                await viewModel.AddFromFile();
                if (!viewModel.HasImages)
                {
                    DialogResult = false;
                }
            }

            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

            WindowActivate.Activate(this);
        }


        private void SinglePageViewContainer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                ZoomImage(e);
                e.Handled = true;
            }
        }

        private void ZoomImage(MouseWheelEventArgs e)
        {
            var newZoom = 0.0;
            if (e.Delta<0)
            {
                newZoom = viewModel.ZoomValue + (viewModel.MaxZoomRatio - 1) * -1 / 10d;
            }
            else
            {
                newZoom = viewModel.ZoomValue + (viewModel.MaxZoomRatio - 1) * 1 / 10d;
            }
            viewModel.ZoomValue = Math.Min(Math.Max(1, newZoom), viewModel.MaxZoomRatio);
        }

        private void zoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            var newZoom = viewModel.ZoomValue + (viewModel.MaxZoomRatio - 1) * -1 / 10d;
            viewModel.ZoomValue = Math.Min(Math.Max(1, newZoom), viewModel.MaxZoomRatio);
        }

        private void zoomInButton_Click(object sender, RoutedEventArgs e)
        {
            var newZoom = viewModel.ZoomValue + (viewModel.MaxZoomRatio - 1) * 1 / 10d;
            viewModel.ZoomValue = Math.Min(Math.Max(1, newZoom), viewModel.MaxZoomRatio);
        }

        private void SinglePageViewContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            singlePageViewContainer.UpdateLayout();
            SetupViewport();
        }

        private void SetupViewport()
        {
            if(viewModel != null)
            {
                if (singlePageViewContainer.ViewportWidth >= 8 && singlePageViewContainer.ViewportHeight >= 8)
                {

                    viewModel.PageViewportWidth = singlePageViewContainer.ViewportWidth - 25;
                    viewModel.PageViewportHeight = singlePageViewContainer.ViewportHeight - 8;
                }
            }
        }

        private void SinglePageViewContainer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (singlePageViewContainer.Visibility == Visibility.Visible)
            {
                singlePageViewContainer.UpdateLayout();
                SetupViewport();
            }
        }

        private void SinglePageViewContainer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            bool vscrollbarEnabled = false;
            if (singlePageViewContainer.Template.FindName("PART_VerticalScrollBar", singlePageViewContainer) 
                is ScrollBar barV)
            {
                if (barV.IsEnabled)
                {
                    if (VisualTreeHelper.HitTest(barV, Mouse.GetPosition(barV)) != null)
                    {
                        return;
                    }

                    vscrollbarEnabled = true;
                }
            }

            bool hscrollbarEnabled = false;
            if (singlePageViewContainer.Template.FindName("PART_HorizontalScrollBar", singlePageViewContainer)
                is ScrollBar barH)
            {
                if (barH.IsEnabled)
                {
                    if (VisualTreeHelper.HitTest(barH, Mouse.GetPosition(barH)) != null)
                    {
                        return;
                    }

                    hscrollbarEnabled = true;
                }
            }

            if (!vscrollbarEnabled && !hscrollbarEnabled)
            {
                return;
            }

            LastPoint = Mouse.GetPosition(singlePageViewContainer);
            singlePageViewContainer.CaptureMouse();
            Mouse.OverrideCursor = new Cursor(Application.GetResourceStream(new Uri("../Resources/cur_hand_close.cur", UriKind.Relative)).Stream);
        }

        private Point LastPoint { get; set; }

        private void MoveScrollBar(Point lastPoint, Point newPoint)
        {

            if (singlePageViewContainer.Template.FindName("PART_HorizontalScrollBar", singlePageViewContainer)
                is ScrollBar barH)
            {
                if (barH.IsEnabled)
                {
                    double moveX = lastPoint.X - newPoint.X;
                    singlePageViewContainer.ScrollToHorizontalOffset(Math.Min(barH.Maximum, Math.Max(barH.Minimum, barH.Value + moveX)));
                }
            }

            if (singlePageViewContainer.Template.FindName("PART_VerticalScrollBar", singlePageViewContainer)
                is ScrollBar barV)
            {
                if (barV.IsEnabled)
                {
                    double moveY = lastPoint.Y - newPoint.Y;
                    singlePageViewContainer.ScrollToVerticalOffset(Math.Min(barV.Maximum, Math.Max(barV.Minimum, barV.Value + moveY)));
                }
            }
        }

        private void SinglePageViewContainer_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (singlePageViewContainer.IsMouseCaptured)
            {
                Point currentPoint = Mouse.GetPosition(singlePageViewContainer);
                MoveScrollBar(LastPoint, currentPoint);
                LastPoint = currentPoint;
            }
            else
            {
                if (magnifierWindow == null)
                {
                    bool vscrollbarEnabled = false;
                    bool vscrollbarMousePressed = false;
                    if (singlePageViewContainer.Template.FindName("PART_VerticalScrollBar", singlePageViewContainer)
                        is ScrollBar barV)
                    {
                        if (barV.IsEnabled)
                        {
                            if (VisualTreeHelper.HitTest(barV, Mouse.GetPosition(barV)) != null)
                            {
                                vscrollbarMousePressed = true;
                            }

                            vscrollbarEnabled = true;
                        }
                    }

                    bool hscrollbarEnabled = false;
                    bool hscrollbarMousePressed = false;
                    if (singlePageViewContainer.Template.FindName("PART_HorizontalScrollBar", singlePageViewContainer)
                        is ScrollBar barH)
                    {
                        if (barH.IsEnabled)
                        {
                            if (VisualTreeHelper.HitTest(barH, Mouse.GetPosition(barH)) != null)
                            {
                                hscrollbarMousePressed = true;
                            }
                            hscrollbarEnabled = true;
                        }
                    }

                    if ((!vscrollbarEnabled && !hscrollbarEnabled) || vscrollbarMousePressed || hscrollbarMousePressed)
                    {
                        Mouse.OverrideCursor = null;
                    }
                    else
                    {
                        Mouse.OverrideCursor = new Cursor(Application.GetResourceStream(new Uri("../Resources/cur_hand_open.cur", UriKind.Relative)).Stream);
                    }
                }
            }
        }

        private void SinglePageViewContainer_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (singlePageViewContainer.IsMouseCaptured)
            {
                Point currentPoint = Mouse.GetPosition(singlePageViewContainer);
                MoveScrollBar(LastPoint, currentPoint);
                LastPoint = new Point(0, 0);
                Mouse.OverrideCursor = null;
                singlePageViewContainer.ReleaseMouseCapture();
            }
        }

        private void ScrollViewer_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }
    }
}
