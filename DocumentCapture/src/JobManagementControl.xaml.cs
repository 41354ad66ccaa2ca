/*
 * Code-behind for a WPF user control that lists jobs and passes button, toolbar and list events to
 * a JobManagementControlViewModel, which does the editing, selection, import, export and saving.
 * Initialize must run before any handler, because it creates the view model and makes it the
 * DataContext. The complete and cancel paths end by invoking the JobSettingComplete or
 * JobSettingCancel delegates that the host assigns. Jobs can be reordered by dragging: a left
 * press records the drag state, a move past the system drag threshold starts a blocking DoDragDrop
 * with a ghost adorner, and the drop hands the target index to the view model. A list entry whose
 * id is Guid.Empty acts as an add-new entry and creates a project instead of being selected for
 * dragging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Runtime.InteropServices;
using DocumentCapture;
using DocumentCapture.Utility;

namespace DocumentCapture
{
    /// <summary>
    /// ジョブ管理コントロール
    /// </summary>

    public partial class JobManagementControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Reads through viewModel, so it can be used only after Initialize has assigned it.
        /// </summary>
        internal ProjectManager ProjectManager => viewModel.ProjectManager;

        JobManagementControlViewModel viewModel;

        private DeviceInfo device;

        /// <summary>
        /// Public delegate fields set by the host; each is null-checked before it is invoked, so
        /// leaving one unset just skips the callback.
        /// </summary>
        public DelegateJobSettingComplete JobSettingComplete;
        public DelegateJobSettingCancel JobSettingCancel;

        public delegate void DelegateJobSettingComplete();
        public delegate void DelegateJobSettingCancel();

        #region 初期化

        public JobManagementControl()
        {
            InitializeComponent();
            // レイアウト設定（FlowDirection）
            ApplicationUtility.SetLayout(this);
        }

        /// <summary>
        /// Repeats the constructor's component and layout setup, then builds the view model from
        /// the device and the window hosting this control at the time of the call.
        /// </summary>
        public void Initialize(DeviceInfo device)
        {
            InitializeComponent();
            // レイアウト設定（FlowDirection）
            ApplicationUtility.SetLayout(this);

            viewModel = new JobManagementControlViewModel(device, Window.GetWindow(this));

            this.device = device;
            this.DataContext = viewModel;
        }

        /// <summary>
        /// Display order is pushed to the view model before the settings are saved, so the saved
        /// data reflects the order of the list at this moment; completeButton_Click runs the same
        /// sequence.
        /// </summary>
        public void Save()
        {
            UpdateDisplayOrder();
            viewModel.SaveEventSettings();

            if (JobSettingComplete != null)
                JobSettingComplete();
        }

        public void Cancel()
        {
            if (JobSettingCancel != null)
                JobSettingCancel();
        }
        #endregion

        #region 所有イベント

        private void editButton_Click(object sender, RoutedEventArgs e)
        {
            viewModel.EditProject();
        }

        private void newButton_Click(object sender, RoutedEventArgs e)
        {
            viewModel.AddNewProject();
        }
       

        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ApplicationUtility.HideToolBarOverflowGrip(sender);
        }

        private void UpdateDisplayOrder()
        {
            viewModel?.UpdateDisplayOrder();
        }

        /// <summary>
        /// The confirmation defaults to Yes, and only a Yes answer deletes the selected job.
        /// </summary>
        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show(Window.GetWindow(this), Properties.Resources.String_JobDeleteConfirmation_MSG, Properties.Resources.String_JobDeleteConfirmation_Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, ProjectUtility.GetMessageBoxOptions()) == MessageBoxResult.Yes)
            {
                viewModel.DeleteProject();
            }
        }

        private void duplicateButton_Click(object sender, RoutedEventArgs e)
        {
            viewModel.DuplicateProject();
        }
        #endregion

        #region 下部ボタンイベント 

        private void previousButton_Click(object sender, RoutedEventArgs e)
        {
           viewModel.MovePreviousProject();
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
           viewModel.MoveNextProject();
        }

        /// <summary>
        /// Keeps the view model's selection in step with the list, which drives edit, duplicate and
        /// delete.
        /// </summary>
        private void jobListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A job chosen in the list (by keyboard, or by the drag code) becomes the selected job.
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is JobManagementControlViewModel.JobData data)
                viewModel.UpdateSelection(data.ProjectId);
        }

        /// <summary>
        /// The button's Tag must hold a Guid, or the cast throws. Guid.Empty marks the add-new
        /// entry, which is selected and then opens a new project.
        /// </summary>
        private void job_Click(object sender, RoutedEventArgs e)
        {
            var id = (Guid)((System.Windows.Controls.Primitives.ButtonBase)sender).Tag;
            viewModel.UpdateSelection(id);

            if (id == Guid.Empty)
            {
                viewModel.AddNewProject();
                return;
            }
        }

        private void exportButton_Click(object sender, RoutedEventArgs e)
        {
            viewModel.ExportJobSettings();
        }

        /// <summary>
        /// A successful import finishes the same way as the complete button: order update, save and
        /// the completion callback.
        /// </summary>
        private void inputButton_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.ImportJobSettings())
                completeButton_Click(this, null);
        }

        private void eventSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            viewModel.ShowEventSettings(Window.GetWindow(this));
        }
        #endregion

        #region Image＆表示イベント
        /// <summary>
        /// Drag state is cleared first, because the preceding left press already recorded a drag
        /// start, and a later mouse move would otherwise begin a drag.
        /// </summary>
        private void jobItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            CleraDragAndDrop();
            viewModel.EditProject();
        }

        /// <summary>
        /// Right-clicking selects the job under the pointer; the add-new entry (Guid.Empty) gets no
        /// menu.
        /// </summary>
        private void jobItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var id = (Guid)((System.Windows.Controls.Primitives.ButtonBase)sender).Tag;
            viewModel.UpdateSelection(id);
            if (id != Guid.Empty)
            {
                var menu = FindResource("JobItemMenu") as ContextMenu;
                menu.IsOpen = true;

                // Only entries whose string form contains "MenuItem" are kept before the cast,
                // which skips other entries such as separators. The names "Edit", "Duplcate" and
                // "Delete" must match the menu's item names exactly, or FirstOrDefault returns
                // null and setting IsEnabled throws.
                var items = menu.Items.Cast<object>().Where(i => i.ToString().Contains("MenuItem"));
                items.Cast<MenuItem>().FirstOrDefault(i => i.Name == "Edit").IsEnabled = viewModel.CanEditJob;
                items.Cast<MenuItem>().FirstOrDefault(i => i.Name == "Duplcate").IsEnabled = viewModel.CanDuplicateJob;
                items.Cast<MenuItem>().FirstOrDefault(i => i.Name == "Delete").IsEnabled = viewModel.CanDeleteJob;
                (sender as System.Windows.Controls.Primitives.ToggleButton).ContextMenu = menu;

                // Marking the event handled stops it from being processed further along the route
                // once the menu is open.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Set only while a drag started by JobList_PreviewMouseMove is in progress; it keeps the
        /// move handler from starting a second DoDragDrop.
        /// </summary>
        private bool IsDragging { get; set; }

        private void completeButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateDisplayOrder();
            viewModel.SaveEventSettings();

            if (JobSettingComplete != null)
                JobSettingComplete();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (JobSettingCancel != null)
                JobSettingCancel();
        }
        #endregion Image＆表示イベント
        #region DragAndDrop

        /// <summary>
        /// ドラッグ＆ドロップ情報を扱うデータフォーマット
        /// </summary>
        private const string DRAG_DATA_FORMAT = "ScannedPageDragAndDropData";

        #region プロパティ
        /// <summary>
        /// Drag state from the left press: the press point in screen coordinates, the index of the
        /// pressed job in ItemsSource, the DataObject carrying it, and the point given to
        /// PointToItem for placing the ghost.
        /// </summary>
        private Point? dragStartPosition = null;
        private int? dragItemIndex = null;
        private DataObject dragData = null;
        private Point? initialPosition = null;
        #endregion プロパティ

        #region プロパティ
        /// <summary>
        /// The pressed job's container, the ghost adorner that follows the cursor, and the
        /// insertion marker shown over the drop target.
        /// </summary>
        private ListBoxItem dragGhostItem = null;
        private DragAdorner dragGhost = null;
        private InsertionAdorner insertionAdorner = null;
        #endregion プロパティ

        #region コンテナ操作補助

        /// <summary>
        /// 指定したアイテムのコンテナ要素が保持するデータを取得する
        /// </summary>
        /// <param name="itemsControl"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private object GetItemData(ItemsControl itemsControl, DependencyObject item)
        {
            // Resolves the container that holds the element, which may be a child deep inside an
            // item, and returns its DataContext, so any click inside a job yields that job's data.
            var itemContainer = itemsControl.GetItemContainer(item);
            if (itemContainer != null)
            {
                return itemContainer.DataContext;
            }
            return null;
        }

        /// <summary>
        /// 指定したデータがコントロール内でインデックスを取得する
        /// </summary>
        /// <param name="itemsControl"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private int? GetItemIndex(ItemsControl itemsControl, object data)
        {
            // ItemsSource is expected to be an IList (the bound Jobs); anything else makes list
            // null here.
            IList list = itemsControl.ItemsSource as IList;
            // IndexOf returns -1 when data is not in the list, and that becomes null so callers
            // can tell "no item" from index 0.
            var index = list.IndexOf(data);
            return index == -1 ? null : (int?)index;
        }

        /// <summary>
        /// データからコンテナ要素が取得する
        /// </summary>
        /// <param name="itemsControl"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private object GetItemsControlItem(ItemsControl itemsControl, object data)
        {
            return itemsControl.ItemContainerGenerator.ContainerFromItem(data);
        }

        #endregion コンテナ操作補助


        /// <summary>
        /// ドラッグ開始判断をします
        /// </summary>
        /// <param name="delta"></param>
        /// <returns></returns>
        private bool IsDragStartable(Vector delta)
        {
            // A drag starts only once either axis strictly exceeds the system minimum; for
            // example, with a minimum of 4 a delta of (3, 5) starts a drag through Y, while (4, 4)
            // does not.
            return SystemParameters.MinimumHorizontalDragDistance < Math.Abs(delta.X) || SystemParameters.MinimumVerticalDragDistance < Math.Abs(delta.Y);
        }
        #region インサートアドーナ／再配置操作

        /// <summary>
        /// Insertionアドーナを作成します
        /// </summary>
        /// <param name="draggedItem"></param>
        /// <param name="itemsControl"></param>
        private void CreateInsertionAdorner(DependencyObject draggedItem, ItemsControl itemsControl)
        {
            // When the pointer is not over any job container, the marker goes after the last
            // container.
            var itemContainer = itemsControl.GetItemContainer(draggedItem);
            var forward = false;

            if (itemContainer == null)
            {
                itemContainer = itemsControl.GetLastContainer();
                forward = true;
            }
            else
            {
                var data = GetItemData(itemsControl, draggedItem);
                if (data != null)
                {
                    var index = GetItemIndex(itemsControl, data);
                    // Comparing nullable ints yields false when either side is null. For example,
                    // dragging index 1 over index 3 sets forward to true, so the marker is drawn
                    // on the far side of item 3, while dragging over index 0 leaves it on the near
                    // side.
                    if (dragItemIndex < index)
                    {
                        forward = true;
                    }
                }
            }

            insertionAdorner = new InsertionAdorner(itemContainer, forward, Orientation.Horizontal, 0);
        }

        /// <summary>
        /// インサートアドーナをクリーンアップします
        /// </summary>
        private void CreanUpInsertionAdorner()
        {
            if (insertionAdorner != null)
            {
                insertionAdorner.Detach();
                insertionAdorner = null;
            }
        }

        /// <summary>
        /// ドラッグドロップ情報を破棄します
        /// </summary>
        private void CleanUpDragAndDropData()
        {
            // Clearing dragStartPosition is what stops JobList_PreviewMouseMove from starting a
            // drag; the view model is told that the drag has ended.
            dragStartPosition = null;
            dragItemIndex = null;
            dragData = null;
            IsDragging = false;
            viewModel.EndDrag();
        }

        #endregion  インサートアドーナ／再配置操作


        #region ドラッグ操作

        /// <summary>
        /// 左クリック時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void JobList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var itemsControl = sender as ItemsControl;
            if (itemsControl != null)
            {
                var item = e.OriginalSource as FrameworkElement;
                if (item != null)
                {
                    // Only a press on a job's container records drag state; presses elsewhere in
                    // the list leave the fields as they are.
                    var rawData = GetItemData(itemsControl, item);
                    if (rawData != null)
                    {
                        var data = ((JobManagementControlViewModel.JobData)rawData);
                        var id = data.ProjectId;
                        viewModel.UpdateSelection(id);
                        // The add-new entry cannot be dragged; pressing it creates a project at
                        // once.
                        if (id == Guid.Empty)
                        {
                            viewModel.AddNewProject();
                            return;
                        }

                        dragData = new DataObject(DRAG_DATA_FORMAT, rawData);
                        dragItemIndex = GetItemIndex(itemsControl, rawData);
                        var position = e.GetPosition(itemsControl);
                        // The start point is kept in screen coordinates so that later moves can be
                        // compared with it, whatever the list's layout.
                        dragStartPosition = itemsControl.PointToScreen(position);
                        dragGhostItem = GetItemsControlItem(itemsControl, rawData) as ListBoxItem;
                        initialPosition = itemsControl.PointToItem(item, dragStartPosition.Value);
                    }
                }
            }
        }
        /// <summary>
        /// カーソル移動時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void JobList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var itemsControl = sender as ItemsControl;
            // Nothing happens until a left press on a job has stored dragStartPosition.
            if (itemsControl != null && dragStartPosition != null)
            {
                var position = e.GetPosition(itemsControl);
                var delta = itemsControl.PointToScreen(position) - dragStartPosition.Value;
                if (IsDragStartable(delta) && IsDragging == false)
                {
                    IsDragging = true;
                    viewModel.StartDrag();

                    // The ghost is created while the item is selected so that it takes the
                    // selected look, and the item is then deselected for the rest of the drag.
                    var layer = AdornerLayer.GetAdornerLayer(itemsControl);

                    //ドラッグする対象のGhostを表示
                    dragGhostItem.IsSelected = true;

                    dragGhost = new DragAdorner(itemsControl, dragGhostItem, 0.75, initialPosition.Value);
                    layer.Add(dragGhost);

                    //ドラッグする対象のGhostを非表示
                    dragGhostItem.IsSelected = false;
                    // DoDragDrop blocks until the drop or cancel, so the lines after it run only
                    // once the drag is over, after any PreviewDrop has already moved the job.
                    DragDrop.DoDragDrop(itemsControl, dragData, DragDropEffects.Move); // ドラッグ開始

                    //ドラッグする対象のGhostを表示
                    dragGhostItem.IsSelected = true;

                    // Removes the ghost and releases the item references, then clears the marker
                    // and drag state; doing so again after a drop does no harm, since each cleanup
                    // checks for null or just resets fields.
                    if (dragGhost != null)
                    {
                        layer.Remove(dragGhost);
                        dragGhost = null;
                        dragGhostItem = null;
                    }

                    CreanUpInsertionAdorner();
                    CleanUpDragAndDropData();
                }
            }
        }

        /// <summary>
        /// ドラッグ＆ドロップ操作を中断
        /// </summary>
        private void CleraDragAndDrop()
        {
            CreanUpInsertionAdorner();
            CleanUpDragAndDropData();
        }

        /// <summary>
        /// Releasing the button without dragging discards the press state, so a later move with no
        /// button pressed cannot start a drag.
        /// </summary>
        private void JobList_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CreanUpInsertionAdorner();
            CleanUpDragAndDropData();
        }

        #endregion ドラッグ操作

        #region ドラッグ対象（視覚効果）

        private void JobList_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // Only data in this control's own format, arriving where sender is the event source,
            // is accepted as a move; anything else shows the no-drop effect.
            if (e.Data.GetDataPresent(DRAG_DATA_FORMAT) && sender == e.Source)
            {
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;

            var itemsControl = sender as ItemsControl;
            CreateInsertionAdorner(e.OriginalSource as DependencyObject, itemsControl);
        }

        /// <summary>
        /// Leaving an element removes the marker; a new one is created on the next DragEnter.
        /// </summary>
        private void JobList_PreviewDragLeave(object sender, DragEventArgs e)
        {
            CreanUpInsertionAdorner();
        }
        #endregion ドラッグ対象（視覚効果）
        private void JobList_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Same acceptance rule as DragEnter, repeated on every move so that the cursor effect
            // stays consistent.
            if (e.Data.GetDataPresent(DRAG_DATA_FORMAT) && sender == e.Source)
            {
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;

            if (dragGhost != null)
            {
                // The ghost's offsets are the current cursor position converted from screen
                // coordinates into the list's own coordinates.
                var point = (sender as ItemsControl).PointFromScreen(CursorInfo.GetScreenPosition(this));
                dragGhost.LeftOffset = point.X;
                dragGhost.TopOffset = point.Y;
            }

        }

        /// <summary>
        /// ドロップ時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void JobList_PreviewDrop(object sender, DragEventArgs e)
        {
            var itemsControl = sender as ItemsControl;
            if (itemsControl != null)
            {
                var items = itemsControl.ItemsSource;
                var rawData = dragData.GetData(DRAG_DATA_FORMAT);
                var dropTarget = e.OriginalSource as DependencyObject;
                // The target index comes from the job under the drop point; dropping where there
                // is no job gives null data, and the index passed to MoveProject is then null.
                var data = GetItemData(itemsControl, dropTarget);
                var index = GetItemIndex(itemsControl, data);
                // Reselects the dragged item's container, undoing the deselection made when the
                // ghost was created.
                dragGhostItem.IsSelected = true;

                // The view model moves the job to the target index, and the state is then cleared.
                viewModel.MoveProject(index);

                CreanUpInsertionAdorner();
                CleanUpDragAndDropData();
            }
        }
        #endregion DragAndDrop
    }
}
