/*
 * Lets the user browse captured images under a root storage directory, pick pages or files, rename
 * multi-page files, and reorder or move pages by drag and drop before closing with a true or false
 * DialogResult. Setting Root builds a view model that becomes the DataContext, and most handlers
 * work through that view model or Root.SelectedNode, so Root must be set before the lists are
 * used. The drag handlers share dragStartPoint: preview mouse-down records it, and mouse-move
 * starts a drag only past the system drag distance. Drop handlers then hit-test the visual tree
 * under the cursor to find the target page or file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DocumentCapture.Properties;
using DocumentCapture.StorageModel;

using MessageBox = System.Windows.MessageBox;

namespace DocumentCapture
{
    /// <summary>
    /// CaptureBrowser.xaml の相互作用ロジック
    /// </summary>
    public partial class CaptureBrowser : Window, IUserInteractionService
    {
        /// <summary>
        /// Stays null until Root is assigned, so Action reads null and GetSelectedImage returns
        /// null until then.
        /// </summary>
        private CaptureBrowserViewModel? viewModel;

        internal DcpImageStorageDirectory? Root
        {
            get { return viewModel?.RootDirectory; }
            set
            {
                // Each assignment builds a fresh view model with this window as its interaction
                // service and replaces the DataContext, so any bindings re-evaluate against the
                // new model.
                DataContext = viewModel = new CaptureBrowserViewModel(value, this);
                // Marks the first child as selected so the browser opens with a node chosen; a
                // root with no children is left with nothing selected.
                if (viewModel.RootDirectory.HasChildren)
                {
                    viewModel.RootDirectory.Children[0].IsSelected = true;
                }
            }
        }

        /// <summary>
        /// The setter is silently dropped while viewModel is null, so Root has to be set before
        /// Action.
        /// </summary>
        public JobActionInfo? Action { get { return viewModel?.Action; } internal set { if (viewModel != null) { viewModel.Action = value; } } }

        /// <summary>
        /// ツールバーのグリップ非表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ApplicationUtility.HideToolBarOverflowGrip(sender);
        }

        public CaptureBrowser()
        {
            InitializeComponent();

            // レイアウト（サイズ、表示位置）適用
            ApplicationUtility.SetLayout(this);
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void sendButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private BitmapSource? GetSelectedImage()
        {
            return viewModel?.GetSelectedImage();
        }

        /// <summary>
        /// Shows the binding error, then switches the target control back into rename mode so the
        /// user can correct the name. Any failure, such as the target not being a PageImageControl,
        /// is swallowed, and the result is always null.
        /// </summary>
        private object? ReturnExceptionHandler(object bindingExpression, Exception exception)
        {
            try
            {
                MessageBox.Show(exception.Message);
                var textBox = (PageImageControl)((BindingExpression)bindingExpression).Target;
                textBox.RenameMode = true;
            }
            catch
            {
                // ignore
            }
            return null;
        }

        private void multiPageFileNameBox_GotKeyboardFocus(object? sender, KeyboardFocusChangedEventArgs? e)
        {
            // Assumes the sender is a TextBox; selecting all means typing replaces the whole name.
            var textBox = (TextBox)sender!;
#pragma warning disable HAA0502 // アロケーション: 型への明示的な変換
            textBox.SelectAll();
#pragma warning restore HAA0502
        }

        private void multiPageFileNameBox_LostKeyboardFocus(object? sender, KeyboardFocusChangedEventArgs? e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
                return;
            // If the FileName setter throws, the message is shown and focus goes back to the box,
            // which re-selects its text, so the user stays in the rename.
            try
            {
                if (textBox.DataContext is DcpVirtualImageFile file)
                {
                    EndRename(file, ((TextBox)sender!).Text);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                try
                {
                    Keyboard.Focus(textBox);
                }
                catch
                {
                    // ignore
                }
            }
        }

        /// <summary>
        /// The name is set before rename mode is cleared, so a setter that throws leaves the file
        /// in rename mode.
        /// </summary>
        private void EndRename(DcpVirtualImageFile file, string newName)
        {
            file.FileName = newName;
            file.RenameMode = false;
        }

        /// <summary>
        /// Copies the ListBox selection into each page's IsSelected and then keeps the selection
        /// inside one file. For example, if pages of file A are selected and a page of file B is
        /// added, every page of A is cleared. Root must be set, because Root.SelectedNode.Files is
        /// read with a null-forgiving operator.
        /// </summary>
        private void multiPageImageList_SelectionChanged(object? sender, SelectionChangedEventArgs? e)
        {
            foreach (DcpImagePage unselectedPage in e!.RemovedItems)
            {
                unselectedPage.IsSelected = false;
            }
            DcpVirtualImageFile? unselectOtherFile = null;
            foreach (DcpImagePage selectedPage in e.AddedItems)
            {
                selectedPage.IsSelected = true;

                // Only the first added page is looked up, and the file that owns it becomes the
                // one whose selection is kept.
                if (unselectOtherFile == null)
                {
                    foreach (var file in Root!.SelectedNode.Files)
                    {
                        if (file.Pages.Contains(selectedPage))
                        {
                            unselectOtherFile = file;
                            break;
                        }
                    }
                }
            }

            if (unselectOtherFile != null)
            {
                foreach (DcpVirtualImageFile file in Root!.SelectedNode.Files)
                {
                    if (!object.ReferenceEquals(file, unselectOtherFile))
                    {
                        foreach (IPage page in file.Pages)
                        {
                            ((DcpImagePage)page).IsSelected = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When the name box becomes visible, it takes keyboard focus, which triggers the
        /// select-all handler.
        /// </summary>
        private void multiPageFileNameBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox?.Visibility == Visibility.Visible)
            {
                Keyboard.Focus(textBox);
            }
        }

        /// <summary>
        /// Copies the single-page list selection into each file's IsSelected flag.
        /// </summary>
        private void singlePageView_SelectionChanged(object? sender, SelectionChangedEventArgs? e)
        {
            foreach (DcpVirtualImageFile? unselectedPage in e!.RemovedItems)
            {
                unselectedPage!.IsSelected = false;
            }
            foreach (DcpVirtualImageFile? selectedPage in e.AddedItems)
            {
                selectedPage!.IsSelected = true;
            }
        }
        /// <summary>
        /// Opens a modal viewer on the view model's selected image, which may be null.
        /// </summary>
        private void PageImageControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            new ImageViewerWindow()
            {
                Owner = this,
                Image = GetSelectedImage()
            }.ShowDialog();
        }

        /// <summary>
        /// A double-click starts a process with the root directory path. Any failure, including a
        /// null view model, is ignored, and the returned Process is disposed at once.
        /// </summary>
        private void folderInfoArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                try
                {
                    using (var _ = Process.Start(viewModel?.RootDirectory.Path!))
                    {
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Shared by both lists and held in window coordinates, because GetPosition(null) is used
        /// on press and on move.
        /// </summary>
        private Point dragStartPoint;
        private void singlePageView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStartPoint = e.GetPosition(null);
        }

        private void singlePageView_PreviewMouseMove(object? sender, MouseEventArgs? e)
        {
            // マウスの位置取得
            Point position = e!.GetPosition(null);
            // The drag starts only when either axis exceeds the system minimum. With thresholds of
            // 4, moving from (100,100) to (103,101) does nothing, while (105,100) starts a drag.
            Vector diff = dragStartPoint - position;
            if (e!.LeftButton == MouseButtonState.Pressed)
            {
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                     Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // マウスの下にあるデータを取得
                    DcpVirtualImageFile? file = GetFile(e.GetPosition);

                    // GetFile returns null when the pointer is not over a realized item, so no
                    // drag begins.
                    if (file != null)
                    {
                        // ドラッグデータ作成
                        DataObject obj = new DataObject(typeof(DcpVirtualImageFile), file);
                        DragDrop.DoDragDrop(singlePageView, obj, DragDropEffects.Move);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null until the containers are generated and for any index without a container.
        /// </summary>
        private ListBoxItem? GetListBoxItem(Int32 index)
        {
            if (singlePageView.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return null;
            }
            return singlePageView.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
        }

        /// <summary>
        /// The descendant bounds are in the target's own coordinates, so the mouse position is also
        /// taken relative to the target before the containment test.
        /// </summary>
        private bool IsMouseOverTarget(Visual target, GetPositionDelegate getPosition)
        {
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            Point mousePos = getPosition((IInputElement)target);
            return bounds.Contains(mousePos);
        }

        private DcpVirtualImageFile? GetFile(GetPositionDelegate getPosition)
        {
            for (int i = 0; i < singlePageView.Items.Count; i++)
            {
                ListBoxItem? item = GetListBoxItem(i);
                if (item != null && IsMouseOverTarget(item, getPosition))
                {
                    return item?.DataContext as DcpVirtualImageFile;
                }
            }
            return null;
        }

        private void multiPageImageList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStartPoint = e.GetPosition(null);
        }

        /// <summary>
        /// Walks the tree depth-first and also searches inside matching elements, so nested matches
        /// are yielded after their parent. A null root yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first ListBoxItem in visual-tree order that holds a page and contains the
        /// cursor, or null.
        /// </summary>
        private DcpImagePage? GetPage(GetPositionDelegate getPosition)
        {
            foreach (var stackPanelItem in FindVisualChildren<ListBoxItem>(multiePageItemsControl))
            {
                if (stackPanelItem.DataContext is DcpImagePage && IsMouseOverTarget(stackPanelItem, getPosition))
                {
                    return stackPanelItem.DataContext as DcpImagePage;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the Border bound to a whole file. The drop handler calls it only after no page is
        /// under the cursor.
        /// </summary>
        private DcpVirtualImageFile? GetMultiPageFile(GetPositionDelegate getPosition)
        {
            foreach (Border listBoxItem in FindVisualChildren<Border>(multiePageItemsControl))
            {
                if (listBoxItem.DataContext is DcpVirtualImageFile && IsMouseOverTarget(listBoxItem, getPosition))
                {
                    return listBoxItem.DataContext as DcpVirtualImageFile;
                }
            }
            return null;
        }

        private void multiPageImageList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // マウスの位置取得
            Point position = e.GetPosition(null);
            Vector diff = dragStartPoint - position;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                     Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // マウスの下にあるデータを取得
                    DcpImagePage? page = GetPage(e.GetPosition);

                    if (page != null)
                    {
                        // ドラッグデータ作成
                        DataObject obj = new DataObject(typeof(DcpImagePage), page);
                        DragDrop.DoDragDrop((DependencyObject)sender, obj, DragDropEffects.Move);
                    }
                }
            }
        }

        /// <summary>
        /// A page dropped onto another page swaps the two; a drop that is not on a page, or that
        /// carries other data, does nothing.
        /// </summary>
        private void multiPageImageList_Drop(object sender, DragEventArgs e)
        {
            // ドラッグデータの判定
            if (e.Data.GetDataPresent(typeof(DcpImagePage)))
            {
                Mouse.GetPosition(this);
                DcpImagePage? page = GetPage(e.GetPosition);
                DcpImagePage? dragDataPage = e.Data.GetData(typeof(DcpImagePage)) as DcpImagePage;
                if (dragDataPage != null && page != null)
                {
                    viewModel?.SwapPage(dragDataPage, page);
                }
            }
        }

        /// <summary>
        /// Swapping with the page under the cursor takes priority. Only when no page is hit does
        /// the dragged page move into the file whose border is under the cursor.
        /// </summary>
        private void multiPageFileBorder_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(DcpImagePage)))
            {
                Mouse.GetPosition(this);
                DcpImagePage? page = GetPage(e.GetPosition);
                DcpImagePage? dragDataPage = e.Data.GetData(typeof(DcpImagePage)) as DcpImagePage;
                if (dragDataPage != null && page != null)
                {
                    viewModel?.SwapPage(dragDataPage, page);
                }
                else
                {
                    DcpVirtualImageFile? file = GetMultiPageFile(e.GetPosition);
                    if (dragDataPage != null && file != null)
                    {
                        viewModel?.MovePage(dragDataPage, file);
                    }
                }
            }
        }

        /// <summary>
        /// Rejects the whole typed input if it contains any character that is invalid in file
        /// names.
        /// </summary>
        private void multiPageFileNameBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            foreach (char invalidChar in Path.GetInvalidFileNameChars())
            {
                if (e.Text.IndexOf(invalidChar) >= 0)
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Matches the signature of the GetPosition methods on MouseEventArgs and DragEventArgs, so
        /// the same hit tests serve both mouse-move and drop.
        /// </summary>
        private delegate Point GetPositionDelegate(IInputElement element);

        #region IUserInteractionService メンバ

        /// <summary>
        /// Always answers OK without asking the user.
        /// </summary>
        public MessageBoxResult ConfirmBeforeChanges()
        {
            return MessageBoxResult.OK;
        }

        /// <summary>
        /// Never shows a dialog and always returns an empty array.
        /// </summary>
        public String[] ShowOpenFileDialog(String filter, Boolean multiSelect)
        {
            return new String[0];
        }

        public MessageBoxResult ShowMessageBox(String messageBoxText, MessageBoxButton button, MessageBoxImage image, MessageBoxResult result, MessageBoxOptions options)
        {
            // Called on the UI thread, it shows the box directly. From another thread,
            // Dispatcher.Invoke blocks the caller until the box is closed and then returns the
            // user's choice, with this window as owner.
            if (this.Dispatcher.CheckAccess())
            {
                return MessageBox.Show(this, messageBoxText, Properties.Resources.String_AppName, button, image, result, options);
            }
            else
            {
                MessageBoxResult returnCode = MessageBoxResult.None;
                this.Dispatcher.Invoke(() =>
                {
                    returnCode = MessageBox.Show(this, messageBoxText, Properties.Resources.String_AppName, button, image, result, options);
                });
                return returnCode;
            }
        }

        /// <summary>
        /// Never shows a dialog and always reports false.
        /// </summary>
        public Boolean? ShowDialog(string dialogKey)
        {
            return false;
        }

        #endregion IUserInteractionService メンバ
    }
}
