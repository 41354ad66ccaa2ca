using DocumentCapture.Properties;
using DocumentCapture.StorageModel;
using DocumentCaptureCore;
using Mivolix.Imaging;
using Mivolix.Imaging.IO;
using Mivolix.DocumentCaptureCore.ImagingCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DocumentCapture
{
    /// <summary>
    /// Scan passes this instance to ScanController.Initialize, so the progress members below are
    /// the ones the scanning code can reach.
    /// </summary>
    public class CaptureBrowserViewModel : INotifyPropertyChanged, IProgressInfo
    {
        #region Fields
        /// <summary>
        /// Backs Action; null means no job, which makes HasJobInfo false and the action name
        /// properties null.
        /// </summary>
        private JobActionInfo actionInfo;
        private ImageSource progressImage;
        private bool showCloseButton;
        private bool showCancelButton;
        private string progressTitle;
        private string progressText;
        private ImageSource progressIcon;
        private bool isBusy;
        private bool isIndeterminateProgress;
        private int progress;
        /// <summary>
        /// May be null. In that case DeletePage shows no confirmation and deletes straight away,
        /// because the null result never equals Cancel.
        /// </summary>
        private IUserInteractionService uiService;
        #endregion

        #region Properties
        /// <summary>
        /// Every command is assigned in InitializeCommands and has a private setter, so bindings
        /// see one fixed instance per command.
        /// </summary>
        public ICommand RotateClockwiseCommand { get; private set; }
        /// <summary>
        /// Runs RotateCommandImpl with 270, against 90 for RotateClockwiseCommand and 180 for
        /// Rotate180Command.
        /// </summary>
        public ICommand RotateCounterClosewiseCommand { get; private set; }
        public ICommand AutoRotateCommand { get; private set; }
        public ICommand AutoDeskewCommand { get; private set; }
        public ICommand Rotate180Command { get; private set; }
        public ICommand ManualDeskewCommand { get; private set; }

        /// <summary>
        /// The add, insert and replace commands expect the owning Window as their command
        /// parameter, because Scan casts the parameter to Window.
        /// </summary>
        public ICommand AddPageCommand { get; private set; }
        public ICommand InsertPageCommand { get; private set; }
        public ICommand ReplacePageCommand { get; private set; }
        public ICommand DeletePagesCommand { get; private set; }

        public ICommand ProgressCancellationCommand { get; private set; }
        public ICommand ProgressCloseCommand { get; private set; }

        public ICommand RenameFileCommand { get; private set; }

        public ICommand SplitFileCommand { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// rootDir must not be null, because it is dereferenced at once to subscribe to its
        /// changes; uiService may be null.
        /// </summary>
        internal CaptureBrowserViewModel(DcpImageStorageDirectory rootDir, IUserInteractionService uiService)
        {
            RootDirectory = rootDir;
            RootDirectory.PropertyChanged += RootDirectory_PropertyChanged;
            this.uiService = uiService;

            InitializeCommands();
        }

        /// <summary>
        /// All guards except SplitFileCommand's require a selected file and no running operation,
        /// so a second command cannot start while an await in DoCommand or Scan is pending.
        /// </summary>
        private void InitializeCommands()
        {
            RotateClockwiseCommand = new DelegateCommand(async _ => await DoCommand(new RotateCommandImpl(90)), () => { return HasSelectedItem && !IsBusy; });
            RotateCounterClosewiseCommand = new DelegateCommand(async _ => await DoCommand(new RotateCommandImpl(270)), () => { return HasSelectedItem && !IsBusy; });
            Rotate180Command = new DelegateCommand(async _ => await DoCommand(new RotateCommandImpl(180)), () => { return HasSelectedItem && !IsBusy; });
            AutoRotateCommand = new DelegateCommand(async _ => await DoCommand(new AutoRotateTransform()), () => { return HasSelectedItem && !IsBusy; });
            AutoDeskewCommand = new DelegateCommand(async _ => await DoCommand(new AutoDeskewTransform()), () => { return HasSelectedItem && !IsBusy; });
            ManualDeskewCommand = new DelegateCommand(async _ => await ManualDeskewCommandImpl(), () => { return HasSelectedItem && !IsBusy; });

            AddPageCommand = new DelegateCommand(async param => await DoAddPageCommand(param), () => { return HasSelectedItem && !IsBusy; });
            InsertPageCommand = new DelegateCommand(async param => await DoInsertPageCommand(param), () => { return HasSelectedItem && !IsBusy; });
            ReplacePageCommand = new DelegateCommand(async param => await DoReplacePageCommand(param), () => { return HasSelectedItem && !IsBusy; });
            // Any exception thrown by DeletePage, including one from the confirmation dialog, is
            // swallowed, and the command then simply does nothing.
            DeletePagesCommand = new DelegateCommand(_ => { try { DeletePage(); } catch { } }, () => { return HasSelectedItem && !IsBusy; });

            RenameFileCommand = new DelegateCommand(_ => RenameFile(), () => { return HasSelectedItem && !IsBusy; });

            // Split has its own guard, CanSplitFile, which also needs a selected page after the
            // first one.
            SplitFileCommand = new DelegateCommand(_ => SplitFile(), () => { return CanSplitFile && !IsBusy; });
        }

        private void DeletePage()
        {
            // The resource text holds literal backslash-n sequences, which are turned into real
            // line breaks. Only a Cancel answer aborts, and Cancel is the default button.
            if (this.uiService?.ShowMessageBox(Properties.Resources.Message_DeleteCaution.Replace(@"\n", Environment.NewLine), MessageBoxButton.OKCancel,
             MessageBoxImage.Question, MessageBoxResult.Cancel, ProjectUtility.GetMessageBoxOptions()) == MessageBoxResult.Cancel)
            {
                return;
            }

            ((DcpImageStorageDirectory)RootDirectory.SelectedNode)?.DeleteSelectedPage();
        }

        private void SplitFile()
        {
            DcpVirtualImageFile selectedFile = ((DcpImageStorageDirectory)RootDirectory?.SelectedNode).GetSelectedFile();
            if (selectedFile == null) { return; }

            // Takes every page from the first selected one to the end out of the original file;
            // see GetSplitPages.
            List<DcpImagePage> pages = GetSplitPages(selectedFile);

            // Raised with the shortened file as sender, so listeners for that file can refresh its
            // page count.
            this.PropertyChanged?.Invoke(selectedFile, new PropertyChangedEventArgs("PageCount"));

            var dir = Path.GetDirectoryName(selectedFile.FullPath);
            var baseName = Path.GetFileName(selectedFile.FullPath);
            // The new file keeps the folder and the format of the original, with a numbered suffix
            // added to its file name by GetNewFileName.
            var baseFile = GetNewFileName(dir, baseName, SaveSetting.GetFileExtension(selectedFile.Format));

            // Finds the selected file's position so the new file can go right after it. The old
            // file is deselected so that only the new one ends up selected; if none is found,
            // index stays 0.
            int index = 0;
            IStorageDirectory currentDir = this.RootDirectory.SelectedNode;
            for (int i = 0; i < currentDir?.Files?.Count; i++)
            {
                var item = (DcpVirtualImageFile)currentDir.Files[i];
                if (item.IsSelected)
                {
                    index = i;
                    item.IsSelected = false;
                    break;
                }
            }

            // The moved pages' image files become the new file's pages, in their original order.
            var fileList = pages.Select(p => p.ImageFile).ToList();

            // Nothing is created when no page was selected, since GetSplitPages then returns an
            // empty list.
            if (fileList.Count > 0)
            {
                // The thumbnail worker comes from the first moved page.
                var newFile = new DcpVirtualImageFile(fileList, Path.Combine(dir, baseFile), selectedFile.Format, pages[0].ThumbnailWorker, currentDir);
                currentDir.Files.Insert(index + 1, newFile);

                newFile.IsSelected = true;
            }
        }

        /// <summary>
        /// Once the first selected page is met, every later page is collected too, whether selected
        /// or not. Example: with pages 1 to 5 and page 3 selected, pages 3, 4 and 5 are returned
        /// and pages 1 and 2 stay.
        /// </summary>
        private static List<DcpImagePage> GetSplitPages(DcpVirtualImageFile file)
        {
            var pagsToMove = new List<DcpImagePage>();
            var select = false;
            foreach (DcpImagePage page in file.Pages)
            {
                if (page.IsSelected)
                {
                    select = true;
                }

                if (select)
                {
                    pagsToMove.Add(page);
                }
            }

            // Removal runs in a second loop so that file.Pages is not changed while the first loop
            // is enumerating it.
            foreach (var page in pagsToMove)
            {
                file.Pages.Remove(page);
            }

            return pagsToMove;
        }

        private void RenameFile()
        {
            try
            {
                DcpVirtualImageFile selectedFile = ((DcpImageStorageDirectory)RootDirectory?.SelectedNode).GetSelectedFile();
                if (selectedFile != null)
                {
                    selectedFile.FileName = selectedFile.FileName;
                    // Only switches the selected file into rename mode. Any exception, such as a
                    // missing selected node, is swallowed, so the command then does nothing.
                    selectedFile.RenameMode = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// When the dialog is cancelled or the scan fails, Scan returns an empty list; the replace
        /// step then adds nothing, though the multi-page path still renumbers pages and raises
        /// PageCount.
        /// </summary>
        private async Task DoReplacePageCommand(object param)
        {
            DoReplaceCommand(await Scan((Window)param));
        }

        private async Task DoInsertPageCommand(object param)
        {
            DoInsertCommand(await Scan((Window)param));
        }

        private async Task DoAddPageCommand(object param)
        {
            DoAddCommand(await Scan((Window)param));
        }

        /// <summary>
        /// Returns the paths of the temporary files that now hold the scanned images. The list is
        /// empty if the settings dialog is not confirmed.
        /// </summary>
        private async Task<IEnumerable<string>> Scan(Window parent)
        {
            List<string> files = new List<string>();

            ScanController scanController = new ScanController();
            // The last selected scanner from the application settings is passed on, so the
            // controller starts from the device used before.
            await scanController.Initialize(this, parent, DocumentCaptureCore.AppGlobalSettings.Instance.LastSelectedScanner);

            ScanSettingsWindow scanSettingsDialog = new ScanSettingsWindow(scanController?.ProjectManager?.Device);
            scanSettingsDialog.Owner = parent;

            var dialogResult = scanSettingsDialog.ShowDialog();
            if (dialogResult == true)
            {
                var selectedProfileId = scanSettingsDialog.scanSettingsControl?.ViewModel?.SelectedProfileId;
                // Looks up the profile whose Uid equals the one chosen in the dialog; First throws
                // if no profile matches.
                var profile = ScanProfilesManager.GetProfiles(scanController?.ProjectManager?.Device).First(s => s.Uid == selectedProfileId);

                // The busy state is set only after the dialog closes, so the command guards stay
                // enabled while the settings dialog is open.
                this.IsBusy = true;
                this.ProgressTitle = Resources.String_Scanning;
                this.ProgressIcon = null;

                try
                {
                    IEnumerable<string> imageFiles = (await scanController.StartScan(parent, profile)).FileNames;
                    foreach (string file in imageFiles)
                    {
                        string filePath = RootDirectory.CreateTemporaryFile();
                        try
                        {
                            // File.Move throws when the destination exists, so the path returned
                            // by CreateTemporaryFile is deleted first. An image whose move fails
                            // is skipped without notice, and the loop goes on with the next one.
                            File.Delete(filePath);
                            File.Move(file, filePath);

                            files.Add(filePath);
                        }
                        catch { }
                    }
                }
                catch {}

                // Reached even when the scan throws, since the catch above swallows it; any files
                // already moved are still returned.
                this.IsBusy = false;
                ApplicationUtility.BringToFront(parent);
            }

            return files;
        }

        /// <summary>
        /// The dialog runs through the UI dispatcher. Nothing happens when no image is selected or
        /// the dialog is not confirmed.
        /// </summary>
        private async Task ManualDeskewCommandImpl()
        {
            double angle = 0.0;
            var shouldProcess = false;
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var dialog = new AdjustAngleWindow();
                dialog.Owner = Application.Current.MainWindow;
                var image = GetSelectedImage();
                if (image != null)
                {
                    dialog.Image = image;

                    var result = dialog.ShowDialog();
                    if (result == true)
                    {
                        angle = dialog.Angle;
                        shouldProcess = true;
                    }
                }
            });

            if (shouldProcess)
            {
                // The transform receives tenths of the dialog's angle, rounded with Math.Round's
                // default midpoint-to-even rule. Example: an angle of -2.35 becomes -23.5 and then
                // -24.
                await DoCommand(new ManualDeskewTransform((int)Math.Round(angle * 10.0)));
            }
        }

        /// <summary>
        /// Loads a fresh bitmap from the page's file on every call. Returns null when no file is
        /// selected or, in a multi-page file, when no page is selected.
        /// </summary>
        public BitmapSource GetSelectedImage()
        {
            DcpVirtualImageFile file = ((DcpImageStorageDirectory)RootDirectory.SelectedNode)?.GetSelectedFile();
            if (file == null) { return null; }

            // A file that is not multi-page always shows its first page, whatever page selection
            // it has.
            if (!file.IsMultiPageFormat)
            {
                return ((DcpImagePage)file.Pages[0]).ImageFile.GetBitmap()?.Bitmap;
            }

            foreach (DcpImagePage page in file.Pages)
            {
                if (page.IsSelected)
                {
                    return page.ImageFile.GetBitmap()?.Bitmap;
                }
            }

            return null;
        }

        /// <summary>
        /// Shows busy progress and applies cmd to the selected file's pages on a worker task. The
        /// results are collected in a dictionary by page index and written back after the await, on
        /// the calling context.
        /// </summary>
        private async Task DoCommand(IImageTransform cmd)
        {
            DcpVirtualImageFile file = ((DcpImageStorageDirectory)RootDirectory.SelectedNode)?.GetSelectedFile();
            if (file == null) { return; }

            this.IsBusy = true;
            this.ProgressTitle = Resources.Processing_Label;
            this.ProgressIcon = null;

            var pages = new Dictionary<int, DcpImagePage>();
            try
            {
                await Task.Run(() =>
                               {
                                   // A single-page directory transforms only page 0, whatever is
                                   // selected. Otherwise each selected page is transformed.
                                   // Example: with pages 0 to 3 and pages 1 and 3 selected, the
                                   // progress text shows page numbers 2 and then 4.
                                   if (RootDirectory.IsSinglePageFormat)
                                   {
                                       ProgressText = file.FileName;
                                       pages[0] = ProcessTransform(cmd, file, 0);
                                   }
                                   else
                                   {
                                       for (int i = 0; i < file.Pages.Count; i++)
                                       {
                                           if (((DcpImagePage)file.Pages[i]).IsSelected)
                                           {
                                               ProgressText = file.FileName + " - " + string.Format(CultureInfo.CurrentCulture, Resources.String_PageNumber, i + 1);
                                               pages[i] = ProcessTransform(cmd, file, i);
                                           }
                                       }
                                   }
                               });
            } catch {}

            // The pages are replaced outside Task.Run, so the file's page list is changed only on
            // the calling context.
            foreach (var key in pages.Keys)
            {
                file.Pages[key] = pages[key];
            }

            this.IsBusy = false;
        }

        /// <summary>
        /// Leaves the original page untouched. The transformed bitmap is saved as a PNG in a new
        /// temporary file and wrapped in a new page with the same thumbnail worker and the number
        /// index + 1.
        /// </summary>
        private DcpImagePage ProcessTransform(IImageTransform cmd, DcpVirtualImageFile file, int index)
        {
            IBitmapImage bmp = cmd.DoCommand(((DcpImagePage)file.Pages[index]).ImageFile.GetBitmap());

            string file2 = ((DcpImageStorageDirectory)RootDirectory?.SelectedNode).CreateTemporaryFile();
            ProjectUtility.SaveAsPng(bmp, file2);

            return new DcpImagePage(new InternalFile(file2), ((DcpImagePage)file.Pages[index]).ThumbnailWorker, index + 1);
        }

        /// <summary>
        /// Re-raises every RootDirectory change with the original sender, so handlers on this view
        /// model can receive senders other than itself. A change to IsSelected also announces
        /// HasSelectedItem, which is computed and never stored.
        /// </summary>
        private void RootDirectory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasSelectedItem"));
            }
            this.PropertyChanged?.Invoke(sender, e);
        }

        #region Add
        /// <summary>
        /// The directory's format decides the path: in a single-page directory each image becomes
        /// its own file, and otherwise the images are appended to the selected file as pages.
        /// </summary>
        internal void DoAddCommand(IEnumerable<string> files)
        {
            DcpVirtualImageFile selectedFile = ((DcpImageStorageDirectory)RootDirectory.SelectedNode)?.GetSelectedFile();
            if (selectedFile == null) { return; }

            if (RootDirectory.IsSinglePageFormat)
            {
                AddFiles(files, selectedFile);
            }
            else
            {
                AddPages(files, selectedFile);
            }
        }

        /// <summary>
        /// Each page's number is the page count before it is added plus one, so a file with 3 pages
        /// gets pages 4 and 5 for two images. The file must already hold at least one page, which
        /// supplies the thumbnail worker.
        /// </summary>
        private void AddPages(IEnumerable<string> files, DcpVirtualImageFile selectedFile)
        {
            var thumbnailWorker = ((DcpImagePage)selectedFile.Pages[0]).ThumbnailWorker;

            foreach (var file in files)
            {
                selectedFile.Pages.Add(new DcpImagePage(new InternalFile(file), thumbnailWorker, selectedFile.Pages.Count + 1));
            }

            this.PropertyChanged?.Invoke(selectedFile, new PropertyChangedEventArgs("PageCount"));
        }

        private void AddFiles(IEnumerable<string> files, DcpVirtualImageFile selectedFile)
        {
            var thumbnailWorker = ((DcpImagePage)selectedFile.Pages[0]).ThumbnailWorker;

            var dir = Path.GetDirectoryName(selectedFile.FullPath);
            var fileName = selectedFile.FileName;

            // Each new file is added to the list before the next name is picked, so GetNewFileName
            // sees it and moves on. For example, with no clashes, two images get the suffixes _001
            // and _002.
            foreach (var newFile in files)
            {
                var newFileName = GetNewFileName(dir, fileName, SaveSetting.GetFileExtension(selectedFile.Format));
                var newDcpFile = new DcpVirtualImageFile(new List<IImageFile> { new InternalFile(newFile) }, newFileName, selectedFile.Format, thumbnailWorker, RootDirectory.SelectedNode);

                RootDirectory.SelectedNode.Files.Add(newDcpFile);
            }
        }

        /// <summary>
        /// Returns a path without an extension. Each candidate is checked against the FullPath
        /// values of the listed files, using an exact string match, and against the disk as the
        /// name plus extension. Names longer than 60 characters are cut to 60 first.
        /// </summary>
        private string GetNewFileName(string dir, string fileName, string extension)
        {
            int index = 1;
            if (fileName.Length > 60)
            {
                fileName = fileName.Substring(0, 60);
            }

            // D3 pads the counter to three digits, so 1 becomes 001.
            var newFileName = Path.Combine(dir, $"{fileName}_" + index.ToString("D3", CultureInfo.InvariantCulture));
            var fileExists = RootDirectory.SelectedNode?.Files.Where(item => item.FullPath == newFileName);

            // Tries the suffixes _001 up to _997, and _001 is checked twice because the counter is
            // raised after the name is rebuilt. If all of them are taken, a timestamp-based name
            // is used instead.
            do
            {
                if ((fileExists.FirstOrDefault() == null) && !File.Exists(newFileName + extension))
                {
                    return newFileName;
                }

                newFileName = Path.Combine(dir, $"{fileName}_" + index.ToString("D3", CultureInfo.InvariantCulture));
                fileExists = RootDirectory.SelectedNode?.Files.Where(item => item.FullPath == newFileName);
                index++;
            } while (index < 999);

            return GetNewFileNameWithDate(dir, fileName, extension);
        }

        /// <summary>
        /// Uses a 17-digit timestamp down to milliseconds and reads the clock again on each retry.
        /// After 10000 attempts the last candidate is returned even if it is taken.
        /// </summary>
        private string GetNewFileNameWithDate(string dir, string fileName, string extension)
        {
            var now = DateTime.Now;
            var index = 0;
            var newFileName = Path.Combine(dir, $"{fileName}_" + now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture));
            var fileExists = RootDirectory.SelectedNode?.Files.Where(item => item.FullPath == newFileName);
             do
            {
                if ((fileExists.FirstOrDefault() == null) && !File.Exists(newFileName + extension))
                {
                    return newFileName;
                }

                now = DateTime.Now;
                newFileName = Path.Combine(dir, $"{fileName}_" + now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture));
                fileExists = RootDirectory.SelectedNode?.Files.Where(item => item.FullPath == newFileName);
                index++;
            } while (index < 10000);

            return newFileName;
        }
        #endregion

        #region Insert
        /// <summary>
        /// Same split as DoAddCommand, but new items go right after the selected page or file
        /// instead of at the end.
        /// </summary>
        internal void DoInsertCommand(IEnumerable<string> files)
        {
            DcpVirtualImageFile selectedFile = ((DcpImageStorageDirectory)RootDirectory.SelectedNode)?.GetSelectedFile();

            if (selectedFile == null) { return; }

            if (RootDirectory.IsSinglePageFormat)
            {
                InsertFiles(files, selectedFile);
            }
            else
            {
                InsertPages(files, selectedFile);
            }
        }

        /// <summary>
        /// New pages go after the first selected page, or after the first page if none is selected.
        /// Each later image goes after the one before it, so the scan order is kept. Example: with
        /// pages A, B, C, page B selected and images x and y, the result is A, B, x, y, C.
        /// </summary>
        private void InsertPages(IEnumerable<string> files, DcpVirtualImageFile selectedFile)
        {
            var thumbnailWorker = ((DcpImagePage)selectedFile.Pages[0]).ThumbnailWorker;

            int insertPosition = 0;
            for (int i = 0; i < selectedFile.Pages.Count; i++)
            {
                var currentItem = (DcpImagePage)selectedFile.Pages[i];
                if (currentItem.IsSelected)
                {
                    insertPosition = i;
                    break;
                }
            }

            foreach (var file in files)
            {
                // The page number given here is only provisional; ResetPageNumber below renumbers
                // the whole file.
                var newPage = new DcpImagePage(new InternalFile(file), thumbnailWorker, selectedFile.Pages.Count + 1);
                insertPosition++;
                selectedFile.Pages.Insert(insertPosition, newPage);
            }

            ResetPageNumber(selectedFile);
            this.PropertyChanged?.Invoke(selectedFile, new PropertyChangedEventArgs("PageCount"));
        }

        /// <summary>
        /// Works like InsertPages but on the directory's file list: each image becomes a new
        /// single-image file with a numbered name, placed after the selected file.
        /// </summary>
        private void InsertFiles(IEnumerable<string> files, DcpVirtualImageFile selectedFile)
        {
            var thumbnailWorker = ((DcpImagePage)selectedFile.Pages[0]).ThumbnailWorker;

            var selectedDir = RootDirectory.SelectedNode;
            var dir = Path.GetDirectoryName(selectedFile.FullPath);

            int insertPosition = 0;
            for (int i = 0; i < selectedDir.Files.Count; i++)
            {
                var currentItem = (DcpVirtualImageFile)selectedDir.Files[i];
                if (currentItem.IsSelected)
                {
                    insertPosition = i;
                    break;
                }
            }

            var fileName = selectedFile.FileName;

            foreach (var newFile in files)
            {
                var newFileName = GetNewFileName(dir, fileName, SaveSetting.GetFileExtension(selectedFile.Format));
                var newDcpFile = new DcpVirtualImageFile(new List<IImageFile> { new InternalFile(newFile) }, newFileName, selectedFile.Format, thumbnailWorker, RootDirectory.SelectedNode);

                insertPosition++;
                RootDirectory.SelectedNode.Files.Insert(insertPosition, newDcpFile);
            }
        }
        #endregion

        /// <summary>
        /// Numbers the pages 1, 2, 3 and so on by their position. A null file or page list skips
        /// the loop, because the null-lifted comparison is false.
        /// </summary>
        private static void ResetPageNumber(DcpVirtualImageFile selectedFile)
        {
            for (int i = 0; i < selectedFile?.Pages?.Count; i++)
            {
                ((DcpImagePage)selectedFile.Pages[i]).SetPageNumber(i + 1);
            }
        }

        #region Replace
        /// <summary>
        /// In a single-page directory, files in the directory list are replaced; otherwise pages
        /// inside the selected file are replaced.
        /// </summary>
        internal void DoReplaceCommand(IEnumerable<string> files)
        {
            DcpVirtualImageFile selectedFile = ((DcpImageStorageDirectory)RootDirectory.SelectedNode)?.GetSelectedFile();

            if (selectedFile == null) { return; }

            if (RootDirectory.IsSinglePageFormat)
            {
                ReplaceFiles(files);
            }
            else
            {
                ReplacePages(files, selectedFile);
            }
        }

        /// <summary>
        /// Returns the position of the first selected file in the directory, or -1 if no file is
        /// selected.
        /// </summary>
        private int GetSelectedFileIndex()
        {
            int index = 0;
            foreach (var item in RootDirectory.SelectedNode.Files)
            {
                var file = (DcpVirtualImageFile)item;
                if (file.IsSelected)
                {
                    return index;
                }
                index++;
            }

            return -1;
        }

        /// <summary>
        /// The first image replaces the selected file at the same position and keeps its FullPath.
        /// When no selected file remains, each further image gets a new numbered name based on the
        /// last replaced path and is placed right after the previous one.
        /// </summary>
        private void ReplaceFiles(IEnumerable<string> files)
        {
            var selectedDir = (DcpImageStorageDirectory)RootDirectory.SelectedNode;
            var selectedFile = selectedDir?.GetSelectedFile();
            var thumbnailWorker = ((DcpImagePage)selectedFile.Pages[0]).ThumbnailWorker;

            int index = 0;
            var fullPath = selectedFile.FullPath;
            foreach (var file in files)
            {
                // Searched again on each pass, because the selected file object has been removed
                // and replaced by a new one.
                var deletedIndex = GetSelectedFileIndex();
                var deletedFullPath = fullPath;
                if (deletedIndex == -1)
                {
                    var dir = Path.GetDirectoryName(fullPath);
                    var fileName = Path.GetFileName(fullPath);
                    deletedFullPath = GetNewFileName(dir, fileName, SaveSetting.GetFileExtension(selectedFile.Format));
                    index++;
                    deletedIndex = index;
                    var newDcpFile = new DcpVirtualImageFile(new List<IImageFile> { new InternalFile(file) }, deletedFullPath, selectedFile.Format, thumbnailWorker, selectedDir);

                    selectedDir.Files.Insert(deletedIndex, newDcpFile);
                }
                else
                {
                    deletedFullPath = ((DcpVirtualImageFile)selectedDir.Files[deletedIndex]).FullPath;
                    selectedDir.Files.RemoveAt(deletedIndex);

                    var newDcpFile = new DcpVirtualImageFile(new List<IImageFile> { new InternalFile(file) }, deletedFullPath, selectedFile.Format, thumbnailWorker, selectedDir);

                    selectedDir.Files.Insert(deletedIndex, newDcpFile);
                    fullPath = deletedFullPath;
                    index = deletedIndex;
                }
            }
        }

        /// <summary>
        /// Returns the position of the first selected page in file, or -1 if no page is selected.
        /// </summary>
        private int GetSelectedPageIndex(DcpVirtualImageFile file)
        {
            int index = 0;
            foreach (var item in file.Pages)
            {
                var page = (DcpImagePage)item;
                if (page.IsSelected)
                {
                    return index;
                }
                index++;
            }

            return -1;
        }

        /// <summary>
        /// The first image takes the selected page's place: the new page is inserted first and the
        /// old one, now one position further on, is removed. If no selected page remains, the later
        /// images follow it in turn. Example: with A, B, C, page B selected and images x and y, the
        /// result can be A, x, y, C.
        /// </summary>
        private void ReplacePages(IEnumerable<string> files, DcpVirtualImageFile selectedFile)
        {
            var thumbnailWorker = ((DcpImagePage)selectedFile.Pages[0]).ThumbnailWorker;

            int index = 0;
            var fullPath = selectedFile.FullPath;
            foreach (var file in files)
            {
                var deletedIndex = GetSelectedPageIndex(selectedFile);
                if (deletedIndex == -1)
                {
                    // When no page was selected from the start, index begins at 0, so the images
                    // go after the first page.
                    index++;
                    deletedIndex = index;
                    var newDcpPage = new DcpImagePage(new InternalFile(file), thumbnailWorker, deletedIndex);
                    selectedFile.Pages.Insert(deletedIndex, newDcpPage);
                }
                else
                {
                    var newDcpPage = new DcpImagePage(new InternalFile(file), thumbnailWorker, deletedIndex);
                    selectedFile.Pages.Insert(deletedIndex, newDcpPage);
                    selectedFile.Pages.RemoveAt(deletedIndex + 1);
                    index = deletedIndex;
                }
            }

            ResetPageNumber(selectedFile);
            this.PropertyChanged?.Invoke(selectedFile, new PropertyChangedEventArgs("PageCount"));
        }
        #endregion

        /// <summary>
        /// Marks where a page sits: its file's index in the selected directory and its index within
        /// that file.
        /// </summary>
        private class CpItemPosition
        {
            public int FileIndex;
            public int PageIndex;
        }

        /// <summary>
        /// Searches every file in the selected directory and compares pages by reference. Returns
        /// null if the page is in none of them.
        /// </summary>
        private CpItemPosition GetItemPosition(DcpImagePage item)
        {
            int fileIndex = 0;
            foreach (var file in RootDirectory?.SelectedNode?.Files)
            {
                int pageIndex = 0;
                foreach (var page in file.Pages)
                {
                    if ((object)page == item) { return new CpItemPosition { FileIndex = fileIndex, PageIndex = pageIndex }; }
                    pageIndex++;
                }
                fileIndex++;
            }

            return null;
        }

        /// <summary>
        /// Both positions are found before anything is changed, so the swap works within one file
        /// or across two files. Both files are then renumbered; their page counts stay the same, so
        /// no PageCount is raised.
        /// </summary>
        internal void SwapPage(DcpImagePage src, DcpImagePage target)
        {
            var srcPosition = GetItemPosition(src);
            var targetPosition = GetItemPosition(target);

            if (srcPosition != null && targetPosition != null)
            {
                RootDirectory.SelectedNode.Files[srcPosition.FileIndex].Pages[srcPosition.PageIndex] = target;
                RootDirectory.SelectedNode.Files[targetPosition.FileIndex].Pages[targetPosition.PageIndex] = src;
                ResetPageNumber(RootDirectory.SelectedNode.Files[srcPosition.FileIndex] as DcpVirtualImageFile);
                ResetPageNumber(RootDirectory.SelectedNode.Files[targetPosition.FileIndex] as DcpVirtualImageFile);
            }
        }

        /// <summary>
        /// The page leaves its current file, which is dropped from the directory if it becomes
        /// empty, and is appended to the end of targetFile. A page that is already in targetFile
        /// just moves to the end of it.
        /// </summary>
        internal void MovePage(DcpImagePage page, DcpVirtualImageFile targetFile)
        {
            RemovePageFromFile(page);

            targetFile.Pages.Add(page);
            ResetPageNumber(targetFile);
            this.PropertyChanged?.Invoke(targetFile, new PropertyChangedEventArgs("PageCount"));
        }

        /// <summary>
        /// Does nothing when the page is not found in the selected directory.
        /// </summary>
        private void RemovePageFromFile(DcpImagePage page)
        {
            var position = GetItemPosition(page);
            if (position != null)
            {
                IStorageDirectory currentDir = this.RootDirectory.SelectedNode;
                currentDir.Files[position.FileIndex].Pages.Remove(page);
                var file = currentDir.Files[position.FileIndex] as DcpVirtualImageFile;
                // A file left with no pages is removed from the directory list, so it has no page
                // count left to report.
                if (file.Pages.Count == 0)
                {
                    currentDir.Files.Remove(file);
                }
                else
                {
                    ResetPageNumber(file);
                    this.PropertyChanged?.Invoke(file, new PropertyChangedEventArgs("PageCount"));
                }
            }
        }

        public bool HasJobInfo
        {
            get { return actionInfo != null; }
        }

        /// <summary>
        /// Raises the notification on every set, even when the value is unchanged; the other
        /// progress setters behave the same way.
        /// </summary>
        public bool ShowCloseButton
        {
            get { return showCloseButton; }
            set 
            { 
                showCloseButton = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowCloseButton"));
            }
        }

        public EventHandler CancelRequested { get; set; }
        public ImageSource ProgressIcon
        {
            get
            {
                return progressIcon;
            }
            set
            {
                progressIcon = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressIcon"));
            }
        }

        public string ProgressText
        {
            get
            {
                return progressText;
            }
            set
            {
                progressText = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressText"));
            }
        }

        public string ProgressTitle
        {
            get
            {
                return progressTitle;
            }
            set
            {
                progressTitle = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressTitle"));
            }
        }

        /// <summary>
        /// Computed on each read; RootDirectory_PropertyChanged announces it when a selection
        /// changes.
        /// </summary>
        public bool HasSelectedItem
        {
            get
            {
                return ((DcpImageStorageDirectory)RootDirectory.SelectedNode)?.GetSelectedFile() != null;
            }
        }

        /// <summary>
        /// True only when the selected file has more than one page and its first selected page is
        /// not the first page, so a split always leaves at least one page behind. Example: with 3
        /// pages and the page at index 2 selected, one page moves out and two stay.
        /// </summary>
        public bool CanSplitFile
        {
            get
            {
                if (HasSelectedItem)
                {
                    var selectedFile = ((DcpImageStorageDirectory)RootDirectory?.SelectedNode)?.GetSelectedFile();
                    if (selectedFile == null) { return false; }

                    return selectedFile.PageCount > 1 && GetSelectedPageIndex(selectedFile) > 0;
                }
                return false;
            }
        }
        public int Progress
        {
            get
            {
                return progress;
            }
            set
            {
                progress = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Progress"));
            }
        }

        /// <summary>
        /// Also announces HasProgressImage, which is derived from this value.
        /// </summary>
        public ImageSource ProgressImage
        {
            get
            {
                return this.progressImage;
            }
            set
            {
                this.progressImage = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ProgressImage"));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasProgressImage"));
            }
        }

        public bool HasProgressImage
        {
            get
            {
                return ProgressImage != null;
            }
        }

        /// <summary>
        /// Every set resets Progress to 0 and ties IsIndeterminateProgress to the busy flag. The
        /// command guards read this flag, and ApplicationUtility.UpdateCommandState is called after
        /// each change.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                isBusy = value;
                Progress = 0;
                IsIndeterminateProgress = isBusy;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsBusy"));
                ApplicationUtility.UpdateCommandState();
            }
        }

        public bool ShowCancelButton
        {
            get
            {
                return showCancelButton;
            }
            set
            {
                showCancelButton = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowCancelButton"));
            }
        }

        public bool IsIndeterminateProgress
        {
            get
            {
                return isIndeterminateProgress;
            }
            set
            {
                isIndeterminateProgress = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsIndeterminateProgress"));
            }
        }

        /// <summary>
        /// Assigned only in the constructor, which also subscribes to its PropertyChanged.
        /// </summary>
        public DcpImageStorageDirectory RootDirectory { get; private set; }

        /// <summary>
        /// The setter also announces HasJobInfo, ActionTypeName, ActionName and HasActionName,
        /// because they are all derived from actionInfo.
        /// </summary>
        public JobActionInfo Action
        {
            get
            {
                return actionInfo;
            }
            internal set
            {
                actionInfo = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasJobInfo"));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ActionTypeName"));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ActionName"));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasActionName"));
            }
        }

        /// <summary>
        /// Null when there is no action or manager, when the icon file is not on disk, or when
        /// building the Uri throws. Any exception is caught and yields null.
        /// </summary>
        public Uri ActionIconUri
        {
            get
            {
                try
                {
                    if (File.Exists(actionInfo?.ActionManager?.Icon32File ?? string.Empty))
                    {
                        return new Uri(actionInfo?.ActionManager?.Icon32File);
                    }
                }
                catch { }
                return null;
            }
        }

        public string FolderPath
        {
            get
            {
                return RootDirectory?.Path;
            }
        }

        public string ActionTypeName
        {
            get
            {
                return actionInfo?.ActionManager?.Name;
            }
        }

        public string ActionName
        {
            get
            {
                return actionInfo?.ActionProject?.Name;
            }
        }

        public bool HasActionName
        {
            get
            {
                return !string.IsNullOrEmpty(actionInfo?.ActionProject?.Name);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Wraps a temporary image path and loads its bitmap from disk again on each GetBitmap
        /// call.
        /// </summary>
        internal class InternalFile : IImageFile
        {
            public InternalFile(string file)
            {
                FileName = file;
            }

            public string FileName { get; set; }

            public IBitmapImage GetBitmap()
            {
                return DcBitmapFactory.CreateBitmap(FileName);
            }

            /// <summary>
            /// Only the Thumbnail keyword is handled. Other keywords, or a file with no image info,
            /// return null.
            /// </summary>
            public object GetProperty(string keyword)
            {
                if (keyword == "Thumbnail")
                {
                    ImageInfo imageInfo = ImageDatabase.GetImageInfo(FileName);
                    if (imageInfo != null)
                    {
                        // Both sides are divided by the smaller of their two ratios to 128. The
                        // shorter side therefore comes out at about 128 and the aspect ratio is
                        // kept.
                        double imageResizeFactor = imageInfo.Size.Width / 128;
                        double ratio = imageInfo.Size.Height / 128;
                        double imageFactor = Math.Min(imageResizeFactor, ratio);
                        int width = (int)Math.Round(imageInfo.Size.Width / imageFactor);
                        int height = (int)Math.Round(imageInfo.Size.Height / imageFactor);

                        return DcBitmapFactory.CreateBitmap(FileName, width, height);
                    }
                }
                return null;
            }
        }
        #endregion
    }
}
