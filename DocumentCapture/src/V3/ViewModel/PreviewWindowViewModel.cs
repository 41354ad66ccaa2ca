using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DocumentCapture.Utility;
using DocumentCapture.V3.Behaviors;
using DocumentCapture.V3.StorageModel;
using DocumentCaptureCore;

namespace DocumentCapture.V3.ViewModel
{
    /// <summary>
    /// The view model of ScanPreviewWindow: the pages of the job (one PageInfo per image of the
    /// window's image database), the selection, the view (single page or a grid of pages, fit
    /// mode and zoom), the file tree of a save confirmation, the progress overlay, and the pages'
    /// reordering by drag and drop. It is also the job's image-database factory: the scanned
    /// pages land in the window's database.
    /// </summary>
    public class PreviewWindowViewModel : INotifyPropertyChanged, IImageDatabaseFactory, IDisposable
    {
        /// <summary>
        /// Which recognition results a page offers for editing.
        /// </summary>
        public enum State
        {
            /// <summary>After recognition: file-naming, separation and user-index values.</summary>
            ForRecognitionEdit,
            /// <summary>After naming: the index values of the log.</summary>
            ForResultEdit,
        }

        /// <summary>
        /// A page dropped onto another one (PageInfo's drag and drop).
        /// </summary>
        public class DropPageInfo
        {
            public Guid draggedId;
            public Guid droppedId;
            public InsertPos insertPos;
        }

        private const double DefaultMaxZoomRatio = 4.0;

        private readonly ImageDatabase imageDatabase;
        private readonly IUserInteractionService service;
        private int selectedIndex = -1;
        private bool isScanning = true;
        private bool isRecognizing;
        private bool isSaving;
        private bool isSimpleScanSaving;
        private bool isBusy;
        private bool isDragEnable;
        private bool isSecondStreamEditing;
        private bool isLeftPanelCollapsed = true;
        private bool isRightPanelCollapsed = true;
        private bool showCloseButton;
        private bool showCancelButton;
        private int progressValue;
        private string progressText;
        private int busyIndex = -1;
        private JobContext jobContext;
        private IStorageDirectory rootDirectory;
        private Size thumbnailSize;
        private double pageViewportWidth;
        private double pageViewportHeight;
        private double zoomValue = 1.0;
        private int contentPageIndex;
        private bool isSinglePageMode = true;
        private PageFitMode pageFitMode = PageFitMode.WidthAndHeight;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The zoom or the fit mode changed: the window lays out its page view again.
        /// </summary>
        public event EventHandler ImageZoomed;

        public PreviewWindowViewModel(ImageDatabase imageDatabase, IUserInteractionService service)
        {
            this.imageDatabase = imageDatabase;
            this.service = service;
            Images.CollectionChanged += (s, e) =>
            {
                OnPropertyChanged(nameof(HasImages));
                OnPropertyChanged(nameof(ImageCount));
                OnPropertyChanged(nameof(IsPageContentView));
                OnPropertyChanged(nameof(ContentPageScrollbarMaximum));
                UpdatePageItemList();
            };

            GoToFirstPageCommand = new DelegateCommand(_ => MoveToSelectedIndex(0), () => HasImages);
            GoToPrevPageCommand = new DelegateCommand(_ => MoveToSelectedIndex(SelectedIndex - 1), () => SelectedIndex > 0);
            GoToNextPageCommand = new DelegateCommand(_ => MoveToSelectedIndex(SelectedIndex + 1), () => SelectedIndex >= 0 && SelectedIndex < Images.Count - 1);
            GoToUpperPageCommand = new DelegateCommand(_ => MoveToSelectedIndex(SelectedIndex - MultiStreamColumns), () => SelectedIndex - MultiStreamColumns >= 0);
            GoToUnderPageCommand = new DelegateCommand(_ => MoveToSelectedIndex(SelectedIndex + MultiStreamColumns), () => SelectedIndex >= 0 && SelectedIndex + MultiStreamColumns < Images.Count);
            ZoomToImageCommand = new DelegateCommand(_ => ZoomToImage());
            FitWidthPageCommand = new DelegateCommand(_ => PageFitMode = PageFitMode.Width);
            GridCommand = new DelegateCommand(_ => PageFitMode = PageFitMode.WidthAndHeight);
            // The toggle's two-way IsChecked switches the view; the command only keeps it off while
            // scanning, when the view stays on one page.
            BackgroundCommand = new DelegateCommand(_ => { }, () => !IsScanning);
            ViewLayoutSettingCommand = new DelegateCommand(_ => ShowLayoutSetting());
            DetectedAreaImageCommand = new DelegateCommand(_ => SelectNextProperty(), () => SelectedPageInfo?.Properties.Count > 0);
            MrzInputCommand1 = new DelegateCommand(_ => SelectMrzProperty(0), () => MrzProperties.Count > 0);
            MrzInputCommand2 = new DelegateCommand(_ => SelectMrzProperty(1), () => MrzProperties.Count > 1);
            DropCommand = new DelegateCommand(p => MovePage(p as DropPageInfo), () => IsDragEnable);
        }

        #region pages and selection

        public ObservableCollection<PageInfo> Images { get; } = new ObservableCollection<PageInfo>();

        public bool HasImages => Images.Count > 0;

        /// <summary>
        /// The number of pages, null while there are none ("/ -").
        /// </summary>
        public int? ImageCount => Images.Count > 0 ? Images.Count : (int?)null;

        public bool IsPageContentView => HasImages;

        /// <summary>
        /// The page shown (and the last one selected); -1 for none. Setting it selects that page
        /// too, keeping other selected pages (Ctrl-click).
        /// </summary>
        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                selectedIndex = (value >= 0 && value < Images.Count) ? value : -1;
                if (selectedIndex >= 0)
                {
                    Images[selectedIndex].IsSelected = true;
                }
                OnPropertyChanged();
                OnPropertyChanged(nameof(SelectedPageInfo));
                OnSelectedPageChanged();
            }
        }

        public PageInfo SelectedPageInfo => selectedIndex >= 0 && selectedIndex < Images.Count ? Images[selectedIndex] : null;

        /// <summary>
        /// Selects only the page at index and shows it.
        /// </summary>
        public void MoveToSelectedIndex(int index)
        {
            if (!IsVisibleItemIndex(index))
            {
                return;
            }
            foreach (var page in Images)
            {
                page.IsSelected = false;
            }
            SelectedIndex = index;
            UpdateContentPageIndex();
        }

        public bool IsVisibleItemIndex(int index)
        {
            return index >= 0 && index < Images.Count;
        }

        /// <summary>
        /// Adds a scanned or loaded image file as a page (while scanning, the new page is shown).
        /// </summary>
        public void AddPage(string file, bool isTemporary)
        {
            if (!imageDatabase.AddImage(file, isTemporary))
            {
                return;
            }
            var id = imageDatabase.GetImageFile(imageDatabase.ItemCount - 1).GetImageId();
            Images.Add(CreatePageInfo(imageDatabase, id));
            if (IsScanning || SelectedIndex < 0)
            {
                MoveToSelectedIndex(Images.Count - 1);
            }
        }

        private PageInfo CreatePageInfo(ImageDatabase database, Guid id)
        {
            var page = new PageInfo(database, id) { DoDropItem = DropCommand, IsDragEnable = IsDragEnable };
            if (!thumbnailSize.IsEmpty)
            {
                page.ThumbnailSize = thumbnailSize;
            }
            return page;
        }

        /// <summary>
        /// Asks for image files and adds them as pages ("open files").
        /// </summary>
        public async Task AddFromFile()
        {
            var files = service.ShowOpenFileDialog(
                Properties.Resources.String_AllSupportedFile
                + "|*.jpg;*.bmp;*.tiff;*tif;*.jpe;*.jpeg;*.pdf;*.png;|JPEG|*.jpg;*.jpe;*.jpeg|BITMAP|*.bmp;|TIFF|*.tiff;*.tif|PDF|*.pdf;|PNG|*.png",
                true);
            if (files.Length == 0)
            {
                return;
            }
            IsBusy = true;
            try
            {
                foreach (var file in files)
                {
                    await Task.Yield();
                    AddPage(file, false);
                }
            }
            finally
            {
                IsBusy = false;
            }
            MoveToSelectedIndex(Math.Max(SelectedIndex, 0));
        }

        /// <summary>
        /// Removes the pages of a scan that was cancelled.
        /// </summary>
        public void DeleteAddedScanFile(List<string> files)
        {
            for (int i = imageDatabase.ItemCount - 1; i >= 0; i--)
            {
                var imageFile = imageDatabase.GetImageFile(i);
                if (files.Contains(imageFile.FileName))
                {
                    RemovePage(imageFile.GetImageId());
                }
            }
        }

        private void RemovePage(Guid id)
        {
            var page = Images.FirstOrDefault(p => p.ImageId == id);
            if (page != null)
            {
                Images.Remove(page);
            }
            int index = imageDatabase.FindIndex(id);
            if (index >= 0)
            {
                imageDatabase.RemoveAt(index);
            }
        }

        /// <summary>
        /// The job is over: the progress overlay and the panels' edit states are reset.
        /// </summary>
        public void ClearDisplay()
        {
            DoOnUIThread(() =>
            {
                IsScanning = false;
                IsRecognizing = false;
                IsSaving = false;
                IsSimpleScanSaving = false;
                IsDragEnable = false;
                BusyIndex = -1;
            });
        }

        /// <summary>
        /// The database changed under the pages (a filter ran): each page is read again.
        /// </summary>
        public void UpdateImages()
        {
            DoOnUIThread(() =>
            {
                var ids = Enumerable.Range(0, imageDatabase.ItemCount).Select(i => imageDatabase.GetImageFile(i).GetImageId()).ToList();
                foreach (var page in Images.Where(p => !ids.Contains(p.ImageId)).ToList())
                {
                    Images.Remove(page);
                }
                foreach (var page in Images)
                {
                    page.InvalidateBitmap();
                    page.UpdateForImageModified(RootDirectory, Images.Count);
                }
                SelectedIndex = Math.Min(SelectedIndex, Images.Count - 1);
            });
        }

        /// <summary>
        /// Reads the passport and ID-card values of every page for editing.
        /// </summary>
        public void UpdateMRZProperties()
        {
            DoOnUIThread(() =>
            {
                foreach (var page in Images)
                {
                    page.ApplyMRZProperties(JobContext);
                }
                OnMrzChanged();
            });
        }

        /// <summary>
        /// Reads the recognition results of every page for editing.
        /// </summary>
        public void UpdatePageProperties(State state)
        {
            DoOnUIThread(() =>
            {
                foreach (var page in Images)
                {
                    page.ApplyProperties(JobContext, IsSecondStreamEditing, state);
                    page.UpdateForImageModified(RootDirectory, Images.Count);
                }
                OnMrzChanged();
            });
        }

        #endregion

        #region job state

        public JobContext JobContext
        {
            get => jobContext;
            set { jobContext = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The scanner of the job's device, as the window sets it (no control of the window scans
        /// more pages through it).
        /// </summary>
        internal ScanCommand ScanCommand { get; set; }

        /// <summary>
        /// The file tree a save confirmation shows; the pages' file properties follow it.
        /// </summary>
        public IStorageDirectory RootDirectory
        {
            get => rootDirectory;
            set
            {
                rootDirectory = value;
                OnPropertyChanged();
                DoOnUIThread(() =>
                {
                    foreach (var page in Images)
                    {
                        page.UpdateForImageModified(rootDirectory, Images.Count);
                    }
                    UpdatePageItemList();
                });
            }
        }

        public bool IsScanning
        {
            get => isScanning;
            set { isScanning = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsSinglePageMode)); }
        }

        public bool IsRecognizing
        {
            get => isRecognizing;
            set { isRecognizing = value; OnPropertyChanged(); }
        }

        public bool IsSaving
        {
            get => isSaving;
            set { isSaving = value; OnPropertyChanged(); }
        }

        public bool IsSimpleScanSaving
        {
            get => isSimpleScanSaving;
            set { isSimpleScanSaving = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The progress overlay is shown and the pages are not to be edited.
        /// </summary>
        public bool IsBusy
        {
            get => isBusy;
            set { isBusy = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The page the job works on (-1: none).
        /// </summary>
        public int BusyIndex
        {
            get => busyIndex;
            set { busyIndex = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Pages may be dragged to another place.
        /// </summary>
        public bool IsDragEnable
        {
            get => isDragEnable;
            set
            {
                isDragEnable = value;
                foreach (var page in Images)
                {
                    page.IsDragEnable = value;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The second stream of a multi-stream job is being edited.
        /// </summary>
        public bool IsSecondStreamEditing
        {
            get => isSecondStreamEditing;
            set { isSecondStreamEditing = value; OnPropertyChanged(); }
        }

        public bool IsLeftPanelCollapsed
        {
            get => isLeftPanelCollapsed;
            set { isLeftPanelCollapsed = value; OnPropertyChanged(); }
        }

        public bool IsRightPanelCollapsed
        {
            get => isRightPanelCollapsed;
            set { isRightPanelCollapsed = value; OnPropertyChanged(); }
        }

        public bool ShowCloseButton
        {
            get => showCloseButton;
            set { showCloseButton = value; OnPropertyChanged(); }
        }

        public bool ShowCancelButton
        {
            get => showCancelButton;
            set { showCancelButton = value; OnPropertyChanged(); }
        }

        public int ProgressValue
        {
            get => progressValue;
            set { progressValue = value; OnPropertyChanged(); }
        }

        public string ProgressText
        {
            get => progressText;
            set { progressText = value; OnPropertyChanged(); }
        }

        #endregion

        #region view

        public bool IsRTL => CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;

        /// <summary>
        /// One page at a time (always so while scanning) rather than a grid of pages.
        /// </summary>
        public bool IsSinglePageMode
        {
            get => isSinglePageMode || IsScanning;
            set
            {
                isSinglePageMode = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsSinglePageModeIgnoreScanning));
                OnPropertyChanged(nameof(ContentPageScrollbarMaximum));
                UpdateContentPageIndex();
                ImageZoomed?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsSinglePageModeIgnoreScanning => isSinglePageMode;

        public PageFitMode PageFitMode
        {
            get => pageFitMode;
            set
            {
                pageFitMode = value;
                ZoomValue = 1.0;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsFitPageWidth));
                OnPropertyChanged(nameof(IsGridMode));
            }
        }

        /// <summary>
        /// The page fills the width of the view; set to true, it selects that mode.
        /// </summary>
        public bool IsFitPageWidth
        {
            get => pageFitMode == PageFitMode.Width;
            set { if (value) PageFitMode = PageFitMode.Width; }
        }

        /// <summary>
        /// The whole page fits the view; set to true, it selects that mode.
        /// </summary>
        public bool IsGridMode
        {
            get => pageFitMode == PageFitMode.WidthAndHeight;
            set { if (value) PageFitMode = PageFitMode.WidthAndHeight; }
        }

        public double MaxZoomRatio => DefaultMaxZoomRatio;

        public double MaxZoomValue => MaxZoomRatio;

        /// <summary>
        /// The zoom of the single page, 1 (fitted) to MaxZoomRatio.
        /// </summary>
        public double ZoomValue
        {
            get => zoomValue;
            set
            {
                zoomValue = Math.Min(Math.Max(1.0, value), MaxZoomRatio);
                OnPropertyChanged();
                OnPageSizeChanged();
                ImageZoomed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The size of a thumbnail cell, as the window measured it.
        /// </summary>
        public Size ThumbnailSize
        {
            get => thumbnailSize;
            set { thumbnailSize = value; OnPropertyChanged(); }
        }

        public double PageViewportWidth
        {
            get => pageViewportWidth;
            set { pageViewportWidth = value; OnPropertyChanged(); OnPageSizeChanged(); }
        }

        public double PageViewportHeight
        {
            get => pageViewportHeight;
            set { pageViewportHeight = value; OnPropertyChanged(); OnPageSizeChanged(); }
        }

        /// <summary>
        /// The grid's columns (the custom layout of the view layout settings).
        /// </summary>
        public int MultiStreamColumns => Math.Max(1, AppGlobalSettings.Instance.ScanPreviewCustomLayoutColumnCount);

        private int GridRows => Math.Max(1, AppGlobalSettings.Instance.ScanPreviewCustomLayoutRowCount);

        private int PagesPerView => IsSinglePageModeIgnoreScanning ? 1 : MultiStreamColumns * GridRows;

        /// <summary>
        /// The width of a grid cell.
        /// </summary>
        public double ImagePreviewWidth => Math.Max(1, PageViewportWidth / MultiStreamColumns - 8);

        /// <summary>
        /// The height of the page image: a grid cell's, or the single page's.
        /// </summary>
        public double PageContentImageHeight => IsSinglePageModeIgnoreScanning ? SinglePageContentImageHeight : Math.Max(1, PageViewportHeight / GridRows - 32);

        /// <summary>
        /// The single page's height: fitted to the view by the fit mode, times the zoom.
        /// </summary>
        public double SinglePageContentImageHeight => GetFittedSize().Height * ZoomValue;

        private Size GetFittedSize()
        {
            var page = SelectedPageInfo;
            if (page == null || PageViewportWidth <= 0 || PageViewportHeight <= 0)
            {
                return new Size(Math.Max(PageViewportWidth, 1), Math.Max(PageViewportHeight, 1));
            }
            double pageWidth = Math.Max(1, page.PixelWidth / Math.Max(1, page.HorizontalResolution));
            double pageHeight = Math.Max(1, page.PixelHeight / Math.Max(1, page.VerticalResolution));
            double scale = PageViewportWidth / pageWidth;
            if (pageFitMode != PageFitMode.Width)
            {
                scale = Math.Min(scale, PageViewportHeight / pageHeight);
            }
            return new Size(pageWidth * scale, pageHeight * scale);
        }

        /// <summary>
        /// Which view of pages is shown: the page index in single-page mode, the grid page
        /// otherwise.
        /// </summary>
        public int ContentPageIndex
        {
            get => contentPageIndex;
            set
            {
                int index = Math.Min(Math.Max(0, value), ContentPageScrollbarMaximum);
                if (index == contentPageIndex)
                {
                    return;
                }
                contentPageIndex = index;
                OnPropertyChanged();
                if (IsSinglePageModeIgnoreScanning && IsVisibleItemIndex(index) && index != SelectedIndex)
                {
                    MoveToSelectedIndex(index);
                }
                UpdatePageItemList();
            }
        }

        public int ContentPageScrollbarMaximum => Math.Max(0, (Images.Count + PagesPerView - 1) / PagesPerView - 1);

        /// <summary>
        /// The pages of the grid page shown, each with the file it is saved to.
        /// </summary>
        public ObservableCollection<PageContentViewModel> FileContentViewModel { get; } = new ObservableCollection<PageContentViewModel>();

        /// <summary>
        /// Shows the view that holds the selected page.
        /// </summary>
        public void UpdateContentPageIndex()
        {
            if (SelectedIndex < 0)
            {
                return;
            }
            int index = SelectedIndex / PagesPerView;
            if (index != contentPageIndex)
            {
                contentPageIndex = index;
                OnPropertyChanged(nameof(ContentPageIndex));
            }
            UpdatePageItemList();
        }

        /// <summary>
        /// Rebuilds the grid page's cells.
        /// </summary>
        public void UpdatePageItemList()
        {
            FileContentViewModel.Clear();
            foreach (var page in Images.Skip(contentPageIndex * PagesPerView).Take(PagesPerView))
            {
                FileContentViewModel.Add(new PageContentViewModel(this, page,
                    RootDirectory == null ? page.PageNumber.ToString(CultureInfo.CurrentCulture)
                                          : PreviewUtilities.GetFileName(RootDirectory, page, CultureInfo.CurrentCulture)));
            }
            OnPropertyChanged(nameof(ContentPageScrollbarMaximum));
        }

        private void ZoomToImage()
        {
            if (!IsSinglePageModeIgnoreScanning)
            {
                IsSinglePageMode = true;
            }
            ZoomValue = 1.0;
        }

        private void ShowLayoutSetting()
        {
            if (service.ShowDialog("Layout Setting", null)?.Result == true)
            {
                OnPropertyChanged(nameof(MultiStreamColumns));
                OnPageSizeChanged();
                UpdateContentPageIndex();
            }
        }

        private void OnPageSizeChanged()
        {
            OnPropertyChanged(nameof(PageContentImageHeight));
            OnPropertyChanged(nameof(ImagePreviewWidth));
            foreach (var cell in FileContentViewModel)
            {
                cell.OnSizeChanged();
            }
        }

        private void OnSelectedPageChanged()
        {
            OnPageSizeChanged();
            OnMrzChanged();
        }

        #endregion

        #region recognition values

        private List<PageProperty> MrzProperties =>
            SelectedPageInfo?.Properties.Where(p => p.IndexItem != null || p.PropertyId.Contains(PassportCharacterNamingItem.GetTypeId().ToString()) || p.PropertyId.Contains(TD1DocCharacterNamingItem.GetTypeId().ToString())).ToList()
            ?? new List<PageProperty>();

        /// <summary>
        /// The page has a second MRZ value (ID card) besides the first.
        /// </summary>
        public bool IsMrz2ButtonAvailable => MrzProperties.Count > 1;

        /// <summary>
        /// The first MRZ value's area is shown (null: the page has none).
        /// </summary>
        public bool? ShowButtonMrz1 => MrzProperties.Count > 0 ? MrzProperties[0].IsSelected : (bool?)null;

        public bool? ShowButtonMrz2 => MrzProperties.Count > 1 ? MrzProperties[1].IsSelected : (bool?)null;

        private void SelectMrzProperty(int index)
        {
            var properties = MrzProperties;
            if (index < properties.Count)
            {
                SelectProperty(properties[index]);
            }
        }

        private void SelectNextProperty()
        {
            var properties = SelectedPageInfo?.Properties;
            if (properties == null || properties.Count == 0)
            {
                return;
            }
            var current = properties.FirstOrDefault(p => p.IsSelected);
            SelectProperty(properties[(properties.IndexOf(current) + 1) % properties.Count]);
        }

        private void SelectProperty(PageProperty property)
        {
            foreach (var p in property.ParentImage.Properties)
            {
                p.IsSelected = p == property;
            }
            OnMrzChanged();
        }

        private void OnMrzChanged()
        {
            OnPropertyChanged(nameof(IsMrz2ButtonAvailable));
            OnPropertyChanged(nameof(ShowButtonMrz1));
            OnPropertyChanged(nameof(ShowButtonMrz2));
        }

        #endregion

        #region page commands

        public ICommand GoToFirstPageCommand { get; }
        public ICommand GoToPrevPageCommand { get; }
        public ICommand GoToNextPageCommand { get; }
        public ICommand GoToUpperPageCommand { get; }
        public ICommand GoToUnderPageCommand { get; }
        public ICommand ZoomToImageCommand { get; }
        public ICommand FitWidthPageCommand { get; }
        public ICommand GridCommand { get; }
        public ICommand BackgroundCommand { get; }
        public ICommand ViewLayoutSettingCommand { get; }
        public ICommand DetectedAreaImageCommand { get; }
        public ICommand MrzInputCommand1 { get; }
        public ICommand MrzInputCommand2 { get; }
        /// <summary>A page was dropped onto another (DropPageInfo).</summary>
        public ICommand DropCommand { get; }

        private List<PageInfo> SelectedPages => Images.Where(p => p.IsSelected).ToList();

        private void MovePage(DropPageInfo info)
        {
            if (info == null)
            {
                return;
            }
            var target = Images.FirstOrDefault(p => p.ImageId == info.droppedId);
            var dragged = Images.FirstOrDefault(p => p.ImageId == info.draggedId);
            if (target == null || dragged == null || target == dragged)
            {
                return;
            }
            var moved = dragged.IsSelected ? SelectedPages.Where(p => p != target).ToArray() : new[] { dragged };
            PreviewWindowVMStrageHelper.MovePages(target, moved, info.insertPos, RootDirectory as DcpImageStorageDirectory, imageDatabase,
                CreateNewFileName);
            foreach (var page in moved)
            {
                Images.Remove(page);
            }
            int index = Images.IndexOf(target) + (info.insertPos == InsertPos.Back ? 1 : 0);
            foreach (var page in moved)
            {
                Images.Insert(index++, page);
            }
            foreach (var page in Images)
            {
                page.UpdateForImageModified(RootDirectory, Images.Count);
            }
            MoveToSelectedIndex(Images.IndexOf(moved[0]));
        }

        /// <summary>
        /// A name for a file moved into a folder that has one of its name: the name with the
        /// first free "_n" suffix.
        /// </summary>
        private static string CreateNewFileName(DcpImageStorageDirectory dir, DcpVirtualImageFile file)
        {
            for (int n = 1; ; n++)
            {
                string name = file.FileName + "_" + n.ToString(CultureInfo.InvariantCulture);
                if (!dir.Files.Any(f => f.FileName == name))
                {
                    return name;
                }
            }
        }

        #endregion

        #region IImageDatabaseFactory

        /// <summary>
        /// The scan is over: its pages (shown while they came in) are the window's database; pages
        /// that did not come in through the pipe are added now, and the scanner's properties of
        /// each page are copied over.
        /// </summary>
        public IImageDatabase MergeImageDatabase(ScanImageResult scanImageResult)
        {
            DoOnUIThread(() =>
            {
                var files = scanImageResult.Files.ToList();
                for (int i = 0; i < files.Count; i++)
                {
                    int index = FindImageIndex(files[i]);
                    if (index < 0)
                    {
                        AddPage(files[i], true);
                        index = FindImageIndex(files[i]);
                    }
                    if (index >= 0)
                    {
                        foreach (var key in scanImageResult.GetPropertyKeys(i))
                        {
                            imageDatabase.SetImageProperty(index, key, scanImageResult.GetProperty(i, key));
                        }
                    }
                }
            });
            return imageDatabase;
        }

        /// <summary>
        /// A stream of a multi-stream scan: the window's database shows it (emptied first where
        /// it holds the other stream).
        /// </summary>
        public IImageDatabase CreateNewImageDatabase(ScanImageResult scanImageResult)
        {
            return MergeImageDatabase(scanImageResult);
        }

        /// <summary>
        /// The second stream of a simple scan comes: the pages of the first go.
        /// </summary>
        public void ResetImageDatabase()
        {
            DoOnUIThread(() =>
            {
                Images.Clear();
                imageDatabase.Clear();
                SelectedIndex = -1;
            });
        }

        private int FindImageIndex(string file)
        {
            for (int i = 0; i < imageDatabase.ItemCount; i++)
            {
                var imageFile = imageDatabase.GetImageFile(i);
                if (string.Equals(imageFile.FileName, file, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        #endregion

        private static void DoOnUIThread(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public void Dispose()
        {
            (rootDirectory as IDisposable)?.Dispose();
            rootDirectory = null;
            Images.Clear();
        }
    }

    /// <summary>
    /// One cell of the grid of pages: the page and the name of the file it goes to, with the
    /// sizes of the view it sits in.
    /// </summary>
    public class PageContentViewModel : INotifyPropertyChanged
    {
        private readonly PreviewWindowViewModel owner;

        public event PropertyChangedEventHandler PropertyChanged;

        public PageContentViewModel(PreviewWindowViewModel owner, PageInfo imageInfo, string fileName)
        {
            this.owner = owner;
            ImageInfo = imageInfo;
            FileName = fileName;
        }

        public PageInfo ImageInfo { get; }

        public string FileName { get; }

        public bool IsRTL => owner.IsRTL;

        public bool IsSecondStreamEditing => owner.IsSecondStreamEditing;

        public double PageContentImageHeight => owner.PageContentImageHeight;

        public double ImagePreviewWidth => owner.ImagePreviewWidth;

        internal void OnSizeChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PageContentImageHeight)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ImagePreviewWidth)));
        }
    }
}
