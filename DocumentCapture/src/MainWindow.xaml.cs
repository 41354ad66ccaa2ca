/*
 * Runs the main scanning window: on load it builds a ScanController, wraps it in an
 * ImagesRepresentation that becomes the DataContext, and sends toolbar, menu, zoom, selection and
 * drag-and-drop events into that model. Until a device is found, the DataContext is a read-only
 * placeholder, and handlers that dereference imagesRepresentation without a null check only work
 * once InitializeViewModel has run. Boolean flags (updatingViewScroll, isSelectingItems,
 * updatingZoom, updatingToolbarItems) are raised around programmatic changes so the event handlers
 * those changes trigger skip their usual reaction. The window also acts as the model's
 * IUserInteractionService, so file pickers, message boxes and the save dialog are owned by this
 * window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using DocumentCaptureCore;
using Microsoft.Win32;
using System.Windows.Threading;

namespace DocumentCapture
{
    public partial class MainWindow : Window, IUserInteractionService
    {
        /// <summary>
        /// Raised while the image view is scrolled to follow the thumbnail selection. While it is
        /// set, UpdateVisibleItemIndex does not scroll the thumbnail list back, so the two lists do
        /// not chase each other.
        /// </summary>
        private bool updatingViewScroll = false;
        /// <summary>
        /// True only when the last left-button press landed on a thumbnail container.
        /// PreviewMouseMove needs it before starting a drag, and Drop clears it.
        /// </summary>
        private bool dragIsStarting = false;
        /// <summary>
        /// Index of the first item in the sliding window of shown toolbar actions.
        /// AdjustToolbarItems resets it to 0, and the left and right arrow buttons move it.
        /// </summary>
        private int toolbarItemIndex = 0;
        /// <summary>
        /// Reentrance guard. Changing action visibility and calling UpdateLayout can raise
        /// SizeChanged, which calls AdjustToolbarItems again, so that method returns at once while
        /// this is set.
        /// </summary>
        private bool updatingToolbarItems = false;
        /// <summary>
        /// Press position relative to the window (GetPosition(null)). Later moves are compared
        /// against it using the system minimum drag distance.
        /// </summary>
        private Point dragStartPoint;
        /// <summary>
        /// True while code changes the selection in bulk. SelectionChanged and
        /// ScrollViewToSelection then skip scrolling the image view, so it does not jump once for
        /// every item selected.
        /// </summary>
        private volatile bool isSelectingItems = false;
        /// <summary>
        /// Null until Window_Loaded finds a usable device. It is replaced, with the old instance
        /// disposed, when the scanner changes, and disposed in OnClosed.
        /// </summary>
        private ImagesRepresentation imagesRepresentation;

        /// <summary>
        /// Zoom steps in ascending order; zoom in and out rely on that order. Zoom combo index k
        /// &gt;= 1 maps to entry k-1 (index 3 gives 100, a ratio of 1.0), and index 0 stands for
        /// the not-zoomed fit modes.
        /// </summary>
        private readonly int[] zoomPercetages = new[] { 25, 50, 100, 150, 200 };
        /// <summary>
        /// Set while SelectZoom changes the combo, so zoomRatioCombo_SelectionChanged ignores that
        /// programmatic selection instead of writing the ratio back.
        /// </summary>
        private bool updatingZoom = false;
        /// <summary>
        /// Last known viewport size of the image list, 300 until the first ScrollChanged. It is
        /// kept here so a view model created later starts with the current size, and LayoutUpdated
        /// uses it for the screen rectangle.
        /// </summary>
        private double previewAreaWidth = 300;
        private double previewAreaHeight = 300;

        /// <summary>
        /// delegate to get the current implementation of GetPosition.
        /// </summary>
        private delegate Point GetPositionDelegate(IInputElement element);
        
        /// <summary>
        /// Shows the window before any device is loaded, then restores the saved size or maximized
        /// state.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            ProjectUtility.SetMessageBoxOptions(this);
            // Placeholder anonymous object, so the XAML bindings have values such as the
            // loading-device message until InitializeViewModel replaces it. Its properties are
            // read-only, so it never changes. Saving is allowed only when the job is not
            // protected.
            DataContext = new
            {
                IsNow_initializing = true,
                SelectedScannerName = AppGlobalSettings.Instance.LastSelectedScanner,
                DriverName = Properties.Resources.Message_LoadingDevice,
                IsScanningPossible = true,
                IsMoveItemPossible = false,
                IsZoomRatioEnabled = false,
                IsPageFitModePossible = false,
                IsSaveCommandPossible = !ApplicationUtility.IsJobProtected,
                ShowInstruction = !AppGlobalSettings.Instance.ShowInstructionInStdMode,
            };


            // User's previous window state
            InitializeWindowState();
        }

        /// <summary>
        /// A saved maximized state takes precedence. Otherwise the saved size is applied only when
        /// both dimensions exceed 100, so an unset or tiny saved size (for example 800 x 50) leaves
        /// the XAML default in place.
        /// </summary>
        private void InitializeWindowState()
        {
            if (AppGlobalSettings.Instance.IsMaximized)
            {
                this.WindowState = WindowState.Maximized;
            }
            else
            {
                if (AppGlobalSettings.Instance.WindowWidth > 100 && AppGlobalSettings.Instance.WindowHeight > 100)
                {
                    this.Width = AppGlobalSettings.Instance.WindowWidth;
                    this.Height = AppGlobalSettings.Instance.WindowHeight;
                }
            }
        }

        /// <summary>
        /// Records the size only in the Normal state, because the actual size of a maximized or
        /// minimized window is not a size to restore. The maximized flag is tracked separately by
        /// Window_StateChanged.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                AppGlobalSettings.Instance.WindowWidth = (int)ActualWidth;
                AppGlobalSettings.Instance.WindowHeight = (int)ActualHeight;
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Releases the model and clears the DataContext so bindings no longer point at the
        /// disposed object.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            imagesRepresentation?.Dispose();
            this.DataContext = null;
            base.OnClosed(e);
        }


        /// <summary>
        /// Has the model rebuild its actions. The optional forced layout pass makes the toolbar
        /// measure the new items before AdjustToolbarItems reads HasOverflowItems.
        /// </summary>
        private void InitializeAction(bool forceLayoutUpdate = false)
        {
            imagesRepresentation.InitializeActions();

            if (forceLayoutUpdate)
                (destinationToolBarContent).UpdateLayout();

            AdjustToolbarItems();
        }

        /// <summary>
        /// Asks Yes/No/Cancel, with Cancel as the default. Yes runs the save synchronously; if the
        /// model is still dirty afterwards (the dialog was cancelled or the save threw), the result
        /// becomes Cancel so the caller aborts. No means go on and discard the changes.
        /// </summary>
        public MessageBoxResult ConfirmBeforeChanges()
        {
            var result = MessageBox.Show(this, Properties.Resources.Message_SaveCaution, Properties.Resources.String_AppName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel, ProjectUtility.GetMessageBoxOptions());
            if (result == MessageBoxResult.Yes)
            {
                SaveAsModal();
                if (imagesRepresentation?.IsDirty == true)
                {
                    result = MessageBoxResult.Cancel;
                }
            }
            return result;
        }

        /// <summary>
        /// Calling Wait on the UI thread alone would stall continuations of awaits inside Save,
        /// which resume on this dispatcher. Waiting in 10 ms slices and pumping the dispatcher
        /// between them lets those continuations run until the task finishes.
        /// </summary>
        private void SaveAsModal()
        {
            Task task = Save();
            while (!task.Wait(10) && !task.IsCompleted)
            {
                DoEvents();
            }
        }

        /// <summary>
        /// Pushes a nested dispatcher frame and queues ExitFrames at Background priority, which is
        /// below input and render. Pending higher-priority work is therefore processed before the
        /// frame ends and PushFrame returns.
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrames), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Clearing Continue ends the frame that DoEvents pushed.
        /// </summary>
        public static object ExitFrames(object f)
        {
            ((DispatcherFrame)f).Continue = false;

            return null;
        }

        /// <summary>
        /// When the user picks a thumbnail, scrolls the image view to the page at SelectedIndex
        /// after a bounds check (-1 means no selection). It then forwards the event to the model.
        /// Exceptions are swallowed, and updatingViewScroll is always cleared at the end.
        /// </summary>
        private void thumbnailListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!isSelectingItems)
                {
                    if (imagesRepresentation?.Images?.Count > thumbnailListView.SelectedIndex && thumbnailListView.SelectedIndex >= 0)
                    {
                        updatingViewScroll = true;
                        imageListView.ScrollIntoView(imagesRepresentation.Images[thumbnailListView.SelectedIndex]);
                    }
                }
                imagesRepresentation.UpdateSelection(e);
            }
            catch
            {
            }
            updatingViewScroll = false;
        }

        /// <summary>
        /// Same scroll as the selection handler, without notifying the model. It is called after
        /// fit, zoom or scroll-unit changes so the selected page stays in view under the new
        /// template.
        /// </summary>
        private void ScrollViewToSelection()
        {
            try
            {
                if (!isSelectingItems)
                {
                    if (imagesRepresentation?.Images?.Count > thumbnailListView?.SelectedIndex && thumbnailListView?.SelectedIndex >= 0)
                    {
                        updatingViewScroll = true;
                        imageListView.ScrollIntoView(imagesRepresentation.Images[thumbnailListView.SelectedIndex]);
                    }
                }
            }
            catch
            {
            }
            updatingViewScroll = false;
        }

        /// <summary>
        /// Takes the vertical scrollbar width off whenever the visibility is Auto or Visible, even
        /// if an Auto bar is not showing at the moment, with a floor of 1. Example: width 800 with
        /// a 17-pixel bar gives 783.
        /// </summary>
        private double GetImageViewActualWidth()
        {
            if (ScrollViewer.GetVerticalScrollBarVisibility(imageListView) == ScrollBarVisibility.Auto || ScrollViewer.GetVerticalScrollBarVisibility(imageListView) == ScrollBarVisibility.Visible)
            {
                return Math.Max(1, imageListView.ActualWidth - System.Windows.SystemParameters.VerticalScrollBarWidth);
            }
            else
            {
                return imageListView.ActualWidth;
            }
        }

        /// <summary>
        /// Height counterpart of GetImageViewActualWidth: the horizontal scrollbar height is taken
        /// off for Auto or Visible, with a floor of 1.
        /// </summary>
        private double GetImageViewActualHeight()
        {
            if (ScrollViewer.GetHorizontalScrollBarVisibility(imageListView) == ScrollBarVisibility.Auto || ScrollViewer.GetHorizontalScrollBarVisibility(imageListView) == ScrollBarVisibility.Visible)
            {
                return Math.Max(1, imageListView.ActualHeight - System.Windows.SystemParameters.HorizontalScrollBarHeight);
            }
            else
            {
                return imageListView.ActualHeight;
            }
        }

        /// <summary>
        /// Keeps the preview-area size current for this window and the model, then recomputes which
        /// page is visible. All exceptions are swallowed.
        /// </summary>
        private void imageListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                // With pixel scrolling, the viewport in the event arguments is measured in pixels
                // and is used whenever it changed.
                if (VirtualizingPanel.GetScrollUnit(imageListView) == ScrollUnit.Pixel)
                {
                    if (Math.Abs(e.ViewportWidthChange) > 0)
                    {
                        previewAreaWidth = e.ViewportWidth;
                    }
                    if (Math.Abs(e.ViewportHeightChange) > 0)
                    {
                        previewAreaHeight = e.ViewportHeight;
                    }
                }
                else
                {
                    // With item scrolling, the viewport counts items rather than pixels, so the
                    // size is taken from the control's actual size minus the scrollbar instead.
                    if (GetImageViewActualWidth() != previewAreaWidth)
                    {
                        previewAreaWidth = GetImageViewActualWidth();
                    }
                    if (GetImageViewActualHeight() != previewAreaHeight)
                    {
                        previewAreaHeight = GetImageViewActualHeight();
                    }
                }

                // The fields above are updated even before the model exists, so
                // InitializeViewModel can pass on the latest size.
                if (imagesRepresentation != null)
                {
                    if (VirtualizingPanel.GetScrollUnit(imageListView) == ScrollUnit.Pixel)
                    {
                        if (Math.Abs(e.ViewportHeightChange) > 0)
                        {
                            imagesRepresentation.PreviewAreaHeight = e.ViewportHeight;
                        }
                        if (Math.Abs(e.ViewportWidthChange) > 0)
                        {
                            imagesRepresentation.PreviewAreaWidth = e.ViewportWidth;
                        }
                    }
                    else
                    {
                        if (GetImageViewActualHeight() != imagesRepresentation.PreviewAreaHeight)
                        {
                            imagesRepresentation.PreviewAreaHeight = GetImageViewActualHeight();
                        }
                        if (GetImageViewActualWidth() != imagesRepresentation.PreviewAreaWidth)
                        {
                            imagesRepresentation.PreviewAreaWidth = GetImageViewActualWidth();
                        }
                    }
                }

                UpdateVisibleItemIndex();
            }
            catch
            {
            }
        }

        private void simpleModeMenu_Click(object sender, RoutedEventArgs e)
        {
            SwitchToSimpleMode();
        }

        /// <summary>
        /// Persists mode 1, then closes this window and shows StartWindow in its place. Explicit
        /// shutdown mode keeps the application alive while its main window closes. The temporary
        /// Closed handler detects whether Close went through, since Window_Closing can cancel it
        /// when the user chooses Cancel on unsaved changes. The finally block restores
        /// close-on-main-window, now tied to whichever window is main.
        /// </summary>
        private void SwitchToSimpleMode()
        {
            bool isClosed = false;
            AppGlobalSettings.Instance.TaskLauncherMode = 1;
            try
            {
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                EventHandler closed = (o, e) => isClosed = true;
                Closed += closed;
                Close();
                Closed -= closed;
            }
            catch
            {
            }

            try
            {
                if (isClosed)
                {
                    var newMainWindow = new StartWindow();
                    Application.Current.MainWindow = newMainWindow;
                    newMainWindow.Show();
                }
            }
            catch
            {
            }
            finally
            {
                Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            }
        }

        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ApplicationUtility.HideToolBarOverflowGrip(sender);
        }

        private void simpleModeButton_Click(object sender, RoutedEventArgs e)
        {
            SwitchToSimpleMode();
        }

        private void scanSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            ShowScanSettings();
        }

        /// <summary>
        /// Opens the scan settings dialog for the current device. On OK, profiles are reloaded so
        /// the one last selected in the dialog becomes current (Guid.Empty if the dialog had no
        /// view model), and the info texts are refreshed. The model must exist here.
        /// </summary>
        private void ShowScanSettings()
        {
            var scanSettingsWindow = new ScanSettingsWindow(imagesRepresentation?.Device);
            scanSettingsWindow.Owner = this;
            if (scanSettingsWindow.ShowDialog() == true)
            {
                Guid recentlySelectedProfileId = Guid.Empty;
                if (scanSettingsWindow.scanSettingsControl.ViewModel != null)
                    recentlySelectedProfileId = scanSettingsWindow.scanSettingsControl.ViewModel.SelectedProfileId;
                imagesRepresentation.LoadScanProfiles(recentlySelectedProfileId);
                ShowProfileInfo(imagesRepresentation.CurrentScanProfile);
            }
        }

        /// <summary>
        /// Enables Windows Forms visual styles, then initializes a ScanController with the last
        /// used scanner. A view model is built only when the device reports its capabilities;
        /// otherwise a Close is queued on the dispatcher and any exception from it is swallowed.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            var scanController = new ScanController();
            await scanController.Initialize(null, this, AppGlobalSettings.Instance.LastSelectedScanner);
            if (scanController.ProjectManager?.Device?.Capability != null)
            {
                InitializeViewModel(scanController);
            }
            else
            {
                await Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        this.Close();
                    }
                    catch
                    {
                    }
                }));
            }
        }

        /// <summary>
        /// Order matters: the old model is disposed first, and the new one gets the thumbnail size
        /// and carried-over preview size before its actions are built and it becomes the
        /// DataContext. The ThumbnailSize resource must hold a boxed double, which is truncated to
        /// int here.
        /// </summary>
        private void InitializeViewModel(ScanController scanController)
        {
            imagesRepresentation?.Dispose();
            imagesRepresentation = new ImagesRepresentation(this, scanController);
            imagesRepresentation.ThumbnailSize = (int)(double)Resources["ThumbnailSize"];
            imagesRepresentation.PreviewAreaWidth = previewAreaWidth;
            imagesRepresentation.PreviewAreaHeight = previewAreaHeight;
            InitializeAction();
            DataContext = imagesRepresentation;
            ShowProfileInfo(imagesRepresentation.CurrentScanProfile);
        }


        private void exitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private async void selectScannerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            await SelectScanner();
        }

        /// <summary>
        /// Asks about unsaved work only when the model is dirty and holds at least one page, and
        /// stops on Cancel. A fresh ScanController then shows the device chooser preselected with
        /// the current driver name, and the view model is rebuilt only if a device was chosen.
        /// </summary>
        private async Task SelectScanner()
        {
            if (imagesRepresentation?.IsDirty == true)
            {
                if (imagesRepresentation?.Images?.Count > 0 && ConfirmBeforeChanges() == MessageBoxResult.Cancel)
                    return;
            }
            ScanController scanController = new ScanController();
            if (await scanController.ShowDeviceSelecter(imagesRepresentation, this, imagesRepresentation?.Device?.DriverInfo?.Name))
            {
                this.InitializeViewModel(scanController);
            }
        }

        private void jobSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowJobSettings();
        }

        /// <summary>
        /// Moves the selected pages down in the model, copies the model selection back into the
        /// list, and keeps the selected thumbnail visible.
        /// </summary>
        private void itemDownButton_Click(object sender, RoutedEventArgs e)
        {
            imagesRepresentation.MoveDownItems();
            UpdateSelection();

            if (thumbnailListView.SelectedItem != null)
                (thumbnailListView).ScrollIntoView(thumbnailListView.SelectedItem);
        }

        /// <summary>
        /// Mirror of itemDownButton_Click for moving the selected pages up.
        /// </summary>
        private void itemUpButton_Click(object sender, RoutedEventArgs e)
        {
            imagesRepresentation.MoveUpItems();
            UpdateSelection();

            if (thumbnailListView.SelectedItem != null)
                (thumbnailListView).ScrollIntoView(thumbnailListView.SelectedItem);
        }

        /// <summary>
        /// Select pages based on the value of evenOrOdd.
        /// 
        /// evenOrOdd is used to identify even or odd numbered pages...
        /// 
        /// To select odd numbered pages: i % 2 == 0
        /// To select even numbered pages: i % 2 == 1 
        /// </summary>
        /// <param name="evenOrOdd"></param>
        private void SelectPages(int evenOrOdd)
        {
            // i is zero-based, so index 0 is page 1. Example with 5 pages and evenOrOdd 1: indexes
            // 1 and 3 are selected, which are pages 2 and 4. The flag stops SelectionChanged from
            // scrolling the view for each change, and it is reset even when an exception is
            // swallowed.
            isSelectingItems = true;
            try
            {
                for (int i = 0; i < imagesRepresentation.Images.Count; i++)
                {
                    imagesRepresentation.Images[i].IsSelected = ((i % 2) == (evenOrOdd));
                }

                UpdateSelection();
            }
            catch
            {
                // Nothing
            }
            isSelectingItems = false;
        }

        /// <summary>
        /// The list selection is cleared first because UpdateSelection only adds items and never
        /// removes them.
        /// </summary>
        private void selectEvenPagesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            thumbnailListView.Focus();
            thumbnailListView.UnselectAll();
            SelectPages(1);
        }

        private void selectOddPagesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            thumbnailListView.Focus();
            thumbnailListView.UnselectAll();
            SelectPages(0);
        }

        /// <summary>
        /// Same pattern as the even/odd selection: the list is cleared, the model marks every page,
        /// and the list is resynced, all under isSelectingItems.
        /// </summary>
        private void selectAllPagesMenutItem_Click(object sender, RoutedEventArgs e)
        {
            isSelectingItems = true;
            thumbnailListView.Focus();
            thumbnailListView.UnselectAll();
            imagesRepresentation?.SelectAllPages();
            UpdateSelection();
            isSelectingItems = false;
        }

        /// <summary>
        /// Copies the model's IsSelected flags into the ListView by adding each selected item to
        /// SelectedItems. The layout pass first brings the containers up to date. Nothing is
        /// deselected here, so callers that need an exact selection clear the list beforehand.
        /// </summary>
        private void UpdateSelection()
        {
            thumbnailListView.UpdateLayout();

            if (thumbnailListView.SelectedItems != null)
            {
                foreach (IImageDbItem item in imagesRepresentation.Images)
                {
                    if (item.IsSelected)
                    {
                        thumbnailListView.SelectedItems.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the shared selection context menu anchored to the button that was clicked.
        /// </summary>
        private void selectMenuCmdButton_Click(object sender, RoutedEventArgs e)
        {
            ((ContextMenu)Resources["itemsSelectionMenu"]).PlacementTarget = (Button)sender;
            ((ContextMenu)Resources["itemsSelectionMenu"]).IsOpen = true;
        }

        /// <summary>
        /// Fits the whole page. The horizontal scrollbar is disabled because the page never needs
        /// to be wider than the view. The template is swapped, the selected page is kept in view,
        /// and the zoom combo is resynced from the model.
        /// </summary>
        private void pageFitButton_Click(object sender, RoutedEventArgs e)
        {
            imagesRepresentation.PageFitMode = PageFitMode.WidthAndHeight;
            ScrollViewer.SetHorizontalScrollBarVisibility(imageListView, System.Windows.Controls.ScrollBarVisibility.Disabled);
            imageListView.ItemTemplate = (DataTemplate)Resources["pageFitTemplate"];
            ScrollViewToSelection();
            SelectZoom();
        }

        /// <summary>
        /// IsZoomed is read before SetPercentageView changes the fit mode. From a fit mode, zoom
        /// starts at 100%. Otherwise the ratio is rounded to a percentage and the first larger step
        /// is taken: 1.0 becomes 150%, and 0.8 becomes 100%. At 200% no larger step exists, so the
        /// ratio stays.
        /// </summary>
        private void zoomInButton_Click(object sender, RoutedEventArgs e)
        {
            var wasZoomed = imagesRepresentation.IsZoomed;
            SetPercentageView();

            if (wasZoomed == false)
            {
                imagesRepresentation.ZoomRatio = 1;
            }
            else
            {
                int ratio = (int)Math.Round(imagesRepresentation.ZoomRatio * 100);
                for (int i = 0; i < zoomPercetages.Length; i++)
                {
                    if (zoomPercetages[i] > ratio)
                    {
                        imagesRepresentation.ZoomRatio = (double)zoomPercetages[i] / 100;
                        break;
                    }
                }
            }

            ScrollViewToSelection();
            SelectZoom();
        }

        /// <summary>
        /// Switches to fixed-percentage display. The horizontal scrollbar is set to Auto because a
        /// zoomed page can be wider than the view.
        /// </summary>
        private void SetPercentageView()
        {
            imagesRepresentation.PageFitMode = PageFitMode.None;
            ScrollViewer.SetHorizontalScrollBarVisibility(imageListView, System.Windows.Controls.ScrollBarVisibility.Auto);
            imageListView.ItemTemplate = (DataTemplate)Resources["percentViewTemplate"];
        }

        /// <summary>
        /// From a fit mode, zoom starts at 25%. Otherwise the loop walks the steps downward and
        /// takes the first one smaller than the rounded current percentage: 100 becomes 50, and 120
        /// becomes 100. At 25% nothing is smaller, so the ratio stays.
        /// </summary>
        private void zoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            var wasZoomed = imagesRepresentation.IsZoomed;
            SetPercentageView();

            if (wasZoomed == false)
            {
                imagesRepresentation.ZoomRatio = 0.25;
            }
            else
            {
                int ratio = (int)Math.Round(imagesRepresentation.ZoomRatio * 100);
                for (int i = zoomPercetages.Length - 1; i >= 0; i--)
                {
                    if (zoomPercetages[i] < ratio)
                    {
                        imagesRepresentation.ZoomRatio = (double)zoomPercetages[i] / 100;
                        break;
                    }
                }
            }

            ScrollViewToSelection();
            SelectZoom();
        }

        /// <summary>
        /// Puts the combo on index 0 when the model is not zoomed. Otherwise it selects the item
        /// whose string content equals the truncated percentage, for example "150%". If the ratio
        /// is not one of the listed steps, nothing matches and the selection stays. Every combo
        /// item must be a ComboBoxItem with string content. The finally block clears updatingZoom
        /// on both exits.
        /// </summary>
        private void SelectZoom()
        {
            updatingZoom = true;
            try
            {
                if (!imagesRepresentation.IsZoomed)
                {
                    zoomRaioCombo.SelectedIndex = 0;
                    return;
                }

                string ratioPercentStr = string.Format(CultureInfo.InvariantCulture, "{0}%", (int)(imagesRepresentation.ZoomRatio * 100));

                foreach (ComboBoxItem item in zoomRaioCombo.Items)
                {
                    if ((string)item.Content == ratioPercentStr)
                        zoomRaioCombo.SelectedItem = item;
                }
            }
            finally
            {
                updatingZoom = false;
            }
        }

        /// <summary>
        /// Ignores changes made by SelectZoom. Index 0 leaves the ratio alone, and index k maps to
        /// step k-1 (index 2 gives 0.5). The null checks let this run before the combo or the model
        /// exists.
        /// </summary>
        private void zoomRatioCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (updatingZoom)
                return;

            if (zoomRaioCombo?.SelectedIndex >= 1)
            {
                if (zoomRaioCombo?.SelectedIndex - 1 < zoomPercetages.Length)
                {
                    if (imagesRepresentation != null)
                        imagesRepresentation.ZoomRatio = (double)zoomPercetages[zoomRaioCombo.SelectedIndex - 1] / 100;
                }
            }

            ScrollViewToSelection();
        }

        /// <summary>
        /// Fits the page width. There is no horizontal scrolling, and the vertical direction
        /// scrolls through the pages.
        /// </summary>
        private void widthFitButton_Click(object sender, RoutedEventArgs e)
        {
            imagesRepresentation.PageFitMode = PageFitMode.Width;
            ScrollViewer.SetHorizontalScrollBarVisibility(imageListView, System.Windows.Controls.ScrollBarVisibility.Disabled);
            imageListView.ItemTemplate = (DataTemplate)Resources["widthFitTemplate"];
            ScrollViewToSelection();
            SelectZoom();
        }

        /// <summary>
        /// Fits the page height. The horizontal scrollbar stays on Auto because a height-fitted
        /// page can be wider than the view.
        /// </summary>
        private void heightFitButton_Click(object sender, RoutedEventArgs e)
        {
            imagesRepresentation.PageFitMode = PageFitMode.Height;
            ScrollViewer.SetHorizontalScrollBarVisibility(imageListView, System.Windows.Controls.ScrollBarVisibility.Auto);
            imageListView.ItemTemplate = (DataTemplate)Resources["heightFitTemplate"];
            ScrollViewToSelection();
            SelectZoom();
        }

        /// <summary>
        /// Item scrolling moves a whole page per step. It also makes ScrollChanged measure the view
        /// from its actual size instead of the viewport.
        /// </summary>
        private void singlePageModeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            VirtualizingPanel.SetScrollUnit(imageListView, ScrollUnit.Item);
            ScrollViewToSelection();
        }

        /// <summary>
        /// Pixel scrolling gives continuous page flow, and ScrollChanged then reads the viewport
        /// sizes directly.
        /// </summary>
        private void continuousPageModeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            VirtualizingPanel.SetScrollUnit(imageListView, ScrollUnit.Pixel);
            ScrollViewToSelection();
        }

        /// <summary>
        /// Drops the model's cached data, then forces a collection so the released memory is
        /// reclaimed.
        /// </summary>
        private void ClearCahces()
        {
            imagesRepresentation.PurgeCache();
            ApplicationUtility.ForceGC();
        }

        private async void saveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            await Save();
        }

        /// <summary>
        /// Serves IUserInteractionService.ShowDialog("FileSaveDialog"). It shows the save dialog
        /// with freshly created settings and the current database. On OK it collects garbage,
        /// persists the chosen settings and returns true; the save itself is left to the caller. A
        /// cancelled dialog returns false, never null.
        /// </summary>
        private bool? ShowSaveDialog()
        {
            var saveDialog = new FileSaveWindow();
            saveDialog.SaveSettings = ImagesRepresentation.CreateSaveSetting();
            saveDialog.Owner = this;
            saveDialog.SetImageDatabase(imagesRepresentation.Database);
            if (saveDialog.ShowDialog() == true)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                saveDialog.SaveSettings.Save(ApplicationUtility.GetSaveSettingPath());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same dialog as ShowSaveDialog, but after persisting the settings it awaits the model's
        /// own save. IsDirty is cleared only when that save completes without an exception.
        /// Exceptions are swallowed, so a failed save leaves the model dirty, which
        /// ConfirmBeforeChanges reads as a failure.
        /// </summary>
        private async Task Save()
        {
            var saveDialog = new FileSaveWindow();
            saveDialog.SaveSettings = ImagesRepresentation.CreateSaveSetting();
            saveDialog.Owner = this;
            saveDialog.SetImageDatabase(imagesRepresentation.Database);
            if (saveDialog.ShowDialog() == true)
            {
                ApplicationUtility.ForceGC();

                saveDialog.SaveSettings.Save(ApplicationUtility.GetSaveSettingPath());
                try
                {
                    if (imagesRepresentation != null)
                        await imagesRepresentation.Save();
                    imagesRepresentation.IsDirty = false;
                }
                catch (Exception)
                {
                }
            }
        }

        private void scanSettingsComboMenu_Click(object sender, RoutedEventArgs e)
        {
            ShowScanSettings();
        }

        private void jobSettingsMenu_Click(object sender, RoutedEventArgs e)
        {
            ShowJobSettings();
        }

        /// <summary>
        /// Proceeds on OK and also when a job was imported before the dialog was cancelled. It then
        /// refreshes the projects, reloads profiles keeping the current profile id (Guid.Empty if
        /// none), and selects the job chosen in the dialog.
        /// </summary>
        private void ShowJobSettings()
        {
            JobManagementWindow jobManagementWindow = new JobManagementWindow(imagesRepresentation?.Device);
            jobManagementWindow.Owner = this;
            if (jobManagementWindow.ShowDialog() == true || jobManagementWindow.JobImported)
            {
                var targetJobId = jobManagementWindow.SelectedJobId;
                imagesRepresentation?.UpdateProjects(jobManagementWindow.ProjectManager.Projects);
                imagesRepresentation?.LoadScanProfiles((imagesRepresentation?.SelectedScanProfile?.Id) ?? Guid.Empty);
                imagesRepresentation?.SetSelectedJobId(targetJobId);
            }
        }

        /// <summary>
        /// The entry with ItemType -2 opens the settings dialog instead of being kept as a profile.
        /// Dispatcher.Invoke from the UI thread runs at once, so the selection goes back to the
        /// previous entry, or to the first one, before the dialog opens. That reassignment raises
        /// this handler again with an ordinary entry.
        /// </summary>
        private void scanProfileCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((scanProfileCombo.SelectedItem as ScanProfileMenuItemViewModel)?.ItemType == -2)
            {
                try
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (e.RemovedItems.Count > 0)
                            scanProfileCombo.SelectedItem = e.RemovedItems[0];
                        else if (scanProfileCombo.Items.Count > 0)
                            scanProfileCombo.SelectedItem = scanProfileCombo.Items[0];
                    }));
                }
                catch { }
                ShowScanSettings();
            }
            ShowProfileInfo(imagesRepresentation.CurrentScanProfile);
        }

        /// <summary>
        /// Builds the four info labels from the profile. Resolution uses the current culture
        /// followed by the DPI suffix. scanSetting must not be null.
        /// </summary>
        private void ShowProfileInfo(ScanSetting scanSetting)
        {
            documentSourceInfoText.Text = Properties.Resources.InputSourceLabel_Text + PropertyFormatter.GetString(scanSetting.DocumentSource, imagesRepresentation?.Device);
            documentSizeInfoText.Text = Properties.Resources.DocumentSizeLabel_Text + PropertyFormatter.GetString(scanSetting.PaperSize);
            imageTypeInfoText.Text = Properties.Resources.ImageTypeLabel_Text + PropertyFormatter.GetString(scanSetting.ImageType);
            resolutionInfoText.Text = Properties.Resources.ResolutionLabel_Text + scanSetting.Resolution.ToString(System.Globalization.CultureInfo.CurrentCulture) + Properties.Resources.DpiLabel_Text;
        }

        private async void selectScannerButton_Click(object sender, RoutedEventArgs e)
        {
            await SelectScanner();
        }

        /// <summary>
        /// Fits the actions into the toolbar width, starting again from index 0. If something
        /// overflows, items are collapsed from the end. If some are already collapsed, it tries
        /// showing all of them and collapses again only if that overflows. The arrow buttons are
        /// hidden only when nothing overflows and nothing is collapsed. Every toolbar item must be
        /// a DcpAction.
        /// </summary>
        private void AdjustToolbarItems()
        {
            // Prevent reentrance.
            if (updatingToolbarItems)
                return;
            toolbarItemIndex = 0;
            updatingToolbarItems = true;

            if (destinationToolBarContent.HasOverflowItems)
            {
                // Needs remove items
                CollapseToolbarItem();
                this.updatingToolbarItems = false;
                return;
            }

            if (HasCollapasedToolBarItem())
            {
                // Try to show all items
                for (int i = 0; i < destinationToolBarContent.Items.Count; i++)
                {
                    ((DcpAction)destinationToolBarContent.Items[i]).Visibility = Visibility.Visible;
                }
                destinationToolBarContent.UpdateLayout();
                if (destinationToolBarContent.HasOverflowItems)
                {
                    // Showing all items failed.
                    CollapseToolbarItem();
                }
            }

            if (!destinationToolBarContent.HasOverflowItems && !this.HasCollapasedToolBarItem())
            {
                this.toolBarLeftMove.Visibility = this.toolBarRightMove.Visibility = Visibility.Collapsed;
            }

            this.updatingToolbarItems = false;
        }

        /// <summary>
        /// The arrows are shown first, since they take space. Items are then collapsed from the
        /// last one backward, remeasuring after each. When a collapse clears the overflow, that
        /// item is set back to Visible and the loop stops. Example with 6 items: collapsing 5 still
        /// overflows, collapsing 4 clears it, so 4 is shown again and only 5 stays collapsed.
        /// </summary>
        private void CollapseToolbarItem()
        {
            this.toolBarLeftMove.Visibility = this.toolBarRightMove.Visibility = Visibility.Visible;
            for (int i = destinationToolBarContent.Items.Count - 1; i >= 0; i--)
            {
                ((DcpAction)destinationToolBarContent.Items[i]).Visibility = Visibility.Collapsed;
                destinationToolBarContent.UpdateLayout();
                if (!destinationToolBarContent.HasOverflowItems)
                {
                    ((DcpAction)destinationToolBarContent.Items[i]).Visibility = Visibility.Visible;
                    break;
                }
            }
        }

        /// <summary>
        /// True as soon as any toolbar action is collapsed.
        /// </summary>
        private bool HasCollapasedToolBarItem()
        {
            for (int i = 0; i < destinationToolBarContent.Items.Count; i++)
            {
                if (((DcpAction)destinationToolBarContent.Items[i]).Visibility == Visibility.Collapsed)
                {
                    return true;
                }
            }
            return false;
        }

        private void destinationToolBarContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Any resize of the toolbar refits the actions and resets the scroll position.
        /// </summary>
        private void destinationToolbar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.AdjustToolbarItems();
        }

        private void versionInformationMenu_Click(object sender, RoutedEventArgs e)
        {
            new AboutWindow()
            {
                Owner = this,
                IsNuanceOCRSupported = OcrEngineConfiguration.Instance.IsNuanceOcrSupported
            }.ShowDialog();
        }

        private void networkScanSettingsMenu_Click(object sender, RoutedEventArgs e)
        {
            new NetworkScanSettingsWindow() { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// After the settings dialog closes, job protection is read again so a change made there is
        /// applied to the model.
        /// </summary>
        private void appSettingsMenu_Click(object sender, RoutedEventArgs e)
        {
            new ApplicationSettingsWindow() { Owner = this }.ShowDialog();
            imagesRepresentation.IsJobSettingsAllowed = !ApplicationUtility.IsJobProtected;
        }

        /// <summary>
        /// A drag may start only when the press lands on a thumbnail container. The hit test uses
        /// the event's GetPosition relative to each item.
        /// </summary>
        private void thumbnailListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int index = GetCurrentIndex(e.GetPosition);
            this.dragIsStarting = index >= 0;

            if (this.dragIsStarting)
                this.dragStartPoint = e.GetPosition(null);
        }

        private void thumbnailListView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Walks up the visual tree starting with current itself and returns the first element of
        /// type T, or null when the root is passed.
        /// </summary>
        private static T FindAnchestor<T>(DependencyObject current)
            where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        /// <summary>
        /// Starts a move drag once the left button is still held and the pointer has moved past the
        /// system minimum distance on either axis. The dragged page is the one under the pointer at
        /// that moment, wrapped under the ImageDbItem type. DoDragDrop blocks until the drop
        /// finishes.
        /// </summary>
        private void thumbnailListView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point position = e.GetPosition(null);
            Vector diff = this.dragStartPoint - position;
            if (e.LeftButton == MouseButtonState.Pressed && this.dragIsStarting)
            {
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    var i = this.GetCurrentIndex(e.GetPosition);
                    if (i >= 0 && i < this.imagesRepresentation.Images.Count)
                    {
                        var data = this.imagesRepresentation.Images[i];
                        if (data != null)
                        {
                            var dragData = new DataObject(typeof(ImageDbItem), data);
                            var effect = DragDrop.DoDragDrop(this.thumbnailListView, dragData, DragDropEffects.Move);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Data without an ImageDbItem payload is refused, so only pages dragged from this list can
        /// be dropped.
        /// </summary>
        private void thumbnailListView_DragEnter(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(ImageDbItem)))
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Linear scan that returns the first item whose container contains the pointer, or -1.
        /// Items without a generated container, such as virtualized ones or those seen before
        /// generation finishes, never match.
        /// </summary>
        private int GetCurrentIndex(GetPositionDelegate getPosition)
        {
            int index = -1;
            for (int i = 0; i < this.thumbnailListView.Items.Count; ++i)
            {
                var item = GetListViewItem(i);
                if (item != null && this.IsMouseOverTarget(item, getPosition))
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Returns null until the generator has finished creating containers, so callers never see
        /// partial results.
        /// </summary>
        private ListViewItem GetListViewItem(int index)
        {
            if (this.thumbnailListView.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return null;
            }

            return this.thumbnailListView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }

        /// <summary>
        /// The pointer position is taken relative to the target itself, which puts it in the same
        /// local coordinates as the target's descendant bounds.
        /// </summary>
        private bool IsMouseOverTarget(Visual target, GetPositionDelegate getPosition)
        {
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            Point mousePos = getPosition((IInputElement)target);
            return bounds.Contains(mousePos);
        }

        /// <summary>
        /// The drop index is the thumbnail under the pointer, and the source index is the dragged
        /// page's own Index. The two pages are swapped only when both are known and different, so
        /// dropping outside any item or onto itself does nothing. The drag flag is cleared in every
        /// case.
        /// </summary>
        private void thumbnailListView_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ImageDbItem)))
            {
                var listboxPosition = Mouse.GetPosition(this);
                var dragFromIndex = this.GetCurrentIndex(e.GetPosition);

                var swapPageInfo = e.Data.GetData(typeof(ImageDbItem)) as ImageDbItem;
                if (dragFromIndex >= 0)
                {
                    if (swapPageInfo != null && swapPageInfo.Index != dragFromIndex)
                    {
                        imagesRepresentation?.Swap(swapPageInfo.Index, dragFromIndex);
                    }
                }
            }
            this.dragIsStarting = false;
        }

        /// <summary>
        /// Runs after every layout pass. It converts the preview area, from the top-left corner to
        /// the stored width and height, into screen coordinates, and pushes it to the shared
        /// ImageViewControl.ParentRect and the model only when it changed. It returns early only
        /// when the model holds zero images. PointToScreen throws when the view is not on screen,
        /// and that exception is swallowed.
        /// </summary>
        private void imageListView_LayoutUpdated(object sender, EventArgs e)
        {
            try
            {
                if (imagesRepresentation?.Images?.Count == 0)
                    return;

                var screenRect = new Rect(imageListView.PointToScreen(new Point(0, 0)), imageListView.PointToScreen(new Point(previewAreaWidth, previewAreaHeight)));
                if (ImageViewControl.ParentRect != screenRect)
                {
                    if (imagesRepresentation != null)
                        imagesRepresentation.ParentRect = screenRect;
                    ImageViewControl.ParentRect = screenRect;
                    UpdateVisibleItemIndex();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Picks the last item in the first unbroken run of visible items. Flags F,T,T,F,T give
        /// index 2, because the loop stops at index 3. The model records that index, and the
        /// thumbnail list follows it unless the image view is currently following the thumbnails.
        /// With no visible item, nothing changes.
        /// </summary>
        private void UpdateVisibleItemIndex()
        {
            IImageDbItem visibleItem = null;
            if (imagesRepresentation?.Images != null)
            foreach (var item in imagesRepresentation.Images)
            {
                if (visibleItem != null)
                {
                    if (!item.IsVisible)
                        break;
                }
                if (item.IsVisible)
                {
                    visibleItem = item;
                }
            }

            if (visibleItem != null )
            {
                imagesRepresentation.VisibleItemIndex = visibleItem.Index;
                if (!updatingViewScroll)
                {
                    thumbnailListView.ScrollIntoView(visibleItem);
                }
            }
        }

        private void folderEventSettingsMenu_Click(object sender, RoutedEventArgs e)
        {
            new FolderEventSettingsWindow() { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Builds a fresh dictionary keyed by TypeId string, reusing each existing option object so
        /// its other settings survive while Visible and OrderHint are overwritten. Actions missing
        /// from items are dropped because the whole dictionary is replaced, and a repeated TypeId
        /// would make Add throw.
        /// </summary>
        private void SaveActionToolBarSettings(IEnumerable<DcpActionToolBarItem> items)
        {
            SerializableDictionary<string, ActionOption> actionConfigData = new SerializableDictionary<string, ActionOption>();
            foreach (DcpActionToolBarItem item in items)
            {
                ActionOption option = new ActionOption();
                if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(item.TypeId.ToString()))
                    option = AppGlobalSettings.Instance.ActionOptions[item.TypeId.ToString()];
                option.Visible = item.IsActionEnabled;
                option.OrderHint = item.OrderHint;
                actionConfigData.Add(item.TypeId.ToString(), option);
            }
            AppGlobalSettings.Instance.ActionOptions = actionConfigData;
        }

        /// <summary>
        /// Offers only actions with a non-empty TypeId that support one-time use, sorted by
        /// OrderHint. On OK, it saves the choices and rebuilds the toolbar with a forced layout
        /// pass so the fitting measures the new items.
        /// </summary>
        private void editToolbarMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var toolBarEditor = new ToolBarEditorWindow();
            toolBarEditor.Owner = this;

            var actionManagers = imagesRepresentation?.GetAvailableActions().Where(am => am.TypeId != Guid.Empty && am.IsOnetimeActionSupported).OrderBy(am => am.OrderHint);
            var toolbarItems = new List<DcpActionToolBarItem>();
            foreach (var am in actionManagers)
            {
                toolbarItems.Add(new DcpActionToolBarItem(am));
            }


            toolBarEditor.SetActions(toolbarItems);

            if (toolBarEditor.ShowDialog() == true)
            {
                SaveActionToolBarSettings(toolBarEditor.ToolbarItems);
                InitializeAction(true);
            }
        }

        /// <summary>
        /// Shifts the window of shown actions one step left, never below 0, keeping the number of
        /// hidden items the same. The guard flag keeps the SizeChanged refit from undoing the
        /// shift.
        /// </summary>
        private void toolBarLeftMove_Click(object sender, RoutedEventArgs e)
        {
            this.updatingToolbarItems = true;

            if (HasCollapasedToolBarItem())
            {
                int hiddenItemCount = GetHiddenItemCount();
                if (this.toolbarItemIndex > 0)
                    this.toolbarItemIndex--;

                UpdateToolbarItems(hiddenItemCount);
            }
            this.updatingToolbarItems = false;
        }

        /// <summary>
        /// Counts the collapsed actions; this is the width of the scroll range for the arrow
        /// buttons.
        /// </summary>
        private int GetHiddenItemCount()
        {
            int hiddenItemCount = 0;
            for (int i = 0; i < destinationToolBarContent.Items.Count; i++)
            {
                if (((DcpAction)destinationToolBarContent.Items[i]).Visibility == Visibility.Collapsed)
                {
                    hiddenItemCount++;
                }
            }
            return hiddenItemCount;
        }

        /// <summary>
        /// Increments while the index is at most hiddenItemCount - 1, so it can reach
        /// hiddenItemCount. Example with 2 hidden: 0, then 1, then 2, then it stops.
        /// </summary>
        private void toolBarRightMove_Click(object sender, RoutedEventArgs e)
        {
            this.updatingToolbarItems = true;

            if (HasCollapasedToolBarItem())
            {
                int hiddenItemCount = GetHiddenItemCount();
                if (this.toolbarItemIndex <= hiddenItemCount - 1)
                    this.toolbarItemIndex++;

                UpdateToolbarItems(hiddenItemCount);
            }
            this.updatingToolbarItems = false;

        }

        /// <summary>
        /// Shows a run of (Count - hidden) actions beginning at toolbarItemIndex and collapses the
        /// rest. Example with 6 items, 2 hidden and index 1: items 0 and 1 are collapsed, items 1
        /// to 4 are shown (i &lt; 1 + 6 - 2), and item 5 is collapsed, leaving 1 to 4 visible.
        /// </summary>
        private void UpdateToolbarItems(int hiddenItemCount)
        {
            for (int i = 0; i < destinationToolBarContent.Items.Count; i++)
            {
                if (i <= this.toolbarItemIndex)
                    ((DcpAction)destinationToolBarContent.Items[i]).Visibility = Visibility.Collapsed;
            }

            int lastVisibleIndex = 0;
            for (int i = this.toolbarItemIndex; i < destinationToolBarContent.Items.Count; i++)
            {
                if (i < this.toolbarItemIndex + destinationToolBarContent.Items.Count - hiddenItemCount)
                {
                    ((DcpAction)destinationToolBarContent.Items[i]).Visibility = Visibility.Visible;
                    lastVisibleIndex = i;
                }
            }

            for (int i = lastVisibleIndex + 1; i < destinationToolBarContent.Items.Count; i++)
            {
                ((DcpAction)destinationToolBarContent.Items[i]).Visibility = Visibility.Collapsed;
            }
            destinationToolBarContent.UpdateLayout();
        }

        private void helpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            HelpUtility.ShowHelp(this, 4096);
        }

        /// <summary>
        /// Records only whether the window is maximized; minimized counts as not maximized. The
        /// saved size comes from OnClosing.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                AppGlobalSettings.Instance.IsMaximized = true;
            }
            else
            {
                AppGlobalSettings.Instance.IsMaximized = false;
            }
        }

        /// <summary>
        /// A checked box means hide, so the stored setting is inverted. An unchecked or
        /// indeterminate box stores true.
        /// </summary>
        private void hideInstructionCheck_Click(object sender, RoutedEventArgs e)
        {
            AppGlobalSettings.Instance.ShowInstructionInStdMode = !(hideInstructionCheck.IsChecked == true);
        }

        /// <summary>
        /// Shows pages at 100% in percentage view and syncs the combo.
        /// </summary>
        private void pixelFitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SetPercentageView();
            imagesRepresentation.ZoomRatio = 1;
            SelectZoom();
        }

        /// <summary>
        /// Same revert-then-open pattern as the profile combo, but through the application
        /// dispatcher. It null-checks RemovedItems and opens the job settings instead.
        /// </summary>
        private void jobSelectionCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((jobSelectionCombo.SelectedItem as JobMenuItemViewModel)?.ItemType == -2)
            {
                try
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (e.RemovedItems != null && e.RemovedItems.Count > 0)
                            jobSelectionCombo.SelectedItem = e.RemovedItems[0];
                        else if (jobSelectionCombo.Items.Count > 0)
                            jobSelectionCombo.SelectedIndex = 0;
                    }));
                }
                catch { }
                ShowJobSettings();
            }
        }

        #region IUserInteractionService

        /// <summary>
        /// Returns the chosen paths, or an empty array when the dialog is cancelled, never null.
        /// </summary>
        public string[] ShowOpenFileDialog(string filter, bool multiSelect)
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = filter;
            dlg.FilterIndex = 0;
            dlg.Multiselect = multiSelect;
            if (dlg.ShowDialog() == true)
            {
                return dlg.FileNames;
            }
            return new string[0];
        }

        /// <summary>
        /// Uses this window as owner and the application name as caption.
        /// </summary>
        public MessageBoxResult ShowMessageBox(string messageBoxText, MessageBoxButton button, MessageBoxImage image, MessageBoxResult result, MessageBoxOptions options)
        {
            return MessageBox.Show(this, messageBoxText, Properties.Resources.String_AppName, button, image, result, options);
        }
        #endregion  // IUserInteractionService

        /// <summary>
        /// Prompts only when the model is dirty and holds pages. Cancel, or a Yes whose save did
        /// not clear the dirty flag, keeps the window open; No closes and discards the changes.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (imagesRepresentation?.IsDirty == true)
            {
                if (imagesRepresentation?.Images?.Count > 0)
                {
                    if (ConfirmBeforeChanges() == MessageBoxResult.Cancel)
                    {
                        e.Cancel = true;
                    }
                }
            }
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            HelpUtility.ShowHelp(this, 4096);
        }

        /// <summary>
        /// Only the "FileSaveDialog" key is recognized; any other key returns false.
        /// </summary>
        public bool? ShowDialog(string dialogKey)
        {
            if (dialogKey == "FileSaveDialog")
                return ShowSaveDialog();
            return false;
        }

        /// <summary>
        /// Returns the default result for every key and argument.
        /// </summary>
        public DialogServiceResult ShowDialog(string dialogKey, object arg)
        {
            return default(DialogServiceResult);
        }
    }
}
