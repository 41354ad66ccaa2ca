/*
 * Handles page-level editing and view plumbing for the main window. It reports scroll offsets and
 * canvas size to the renderer, and rotates, deletes, reorders, sorts, copies, cuts and pastes
 * pages in imageDatabase. It toggles the toolbars and rebuilds action buttons and menus, and
 * accepts dropped image files for background loading. The thumbnail list's selected indices are
 * the shared source of targets, and imageDatabase and thumbnailListView are kept in step by index.
 * Edits that move or remove pages clear undoDataManager's queue, while transforms record undo data
 * before changing anything, and most edits set isDirty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using Mivolix.DocumentCapture;
using DocumentCapture.Properties;
using DocumentCaptureCore;
using System.Globalization;

namespace DocumentCapture
{
	/// <summary>
	/// MainForm
	/// </summary>
    public partial class MainForm : Form, ICanvasInfo, IRecognitionResultWindow, IJobToolState
    {
		#region ICanvasInfo member

		/// <summary>
		/// Two scrolling schemes exist: in page scroll mode the dedicated page scroll bars supply
		/// the offset (0 when the bar is hidden); otherwise the panel's AutoScrollPosition is used,
		/// which WinForms reports as zero or negative, and 0 is returned when the content is
		/// narrower than the client area.
		/// </summary>
		public int HorizontalScrollPosition
		{
			get
			{
				if (IsPageScrollMode())
				{
					if (pageHorizontalScrollBar.Visible)
						return pageHorizontalScrollBar.Value;
					else
						return 0;
				}
				if (mainPanel.AutoScrollMinSize.Width < mainPanel.ClientSize.Width)
					return 0;
				else
					return mainPanel.AutoScrollPosition.X;
			}
		}

		/// <summary>
		/// Reports unsaved changes only when there is at least one page, so a set flag with an
		/// empty database counts as clean.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				return isDirty && imageDatabase.ItemCount > 0;
			}
		}

		/// <summary>
		/// Mirrors HorizontalScrollPosition on the vertical axis: the page scroll bar in page mode,
		/// otherwise the panel's AutoScrollPosition.Y, or 0 when the content fits vertically.
		/// </summary>
		public int VerticalScrollPosition
		{
			get
			{
				if (IsPageScrollMode())
				{
					if (pageVerticalScrollBar.Visible)
						return pageVerticalScrollBar.Value;
					else
						return 0;
				}
				if (mainPanel.AutoScrollMinSize.Height < mainPanel.ClientSize.Height)
					return 0;
				else
					return mainPanel.AutoScrollPosition.Y;

			}
		}

        public Size CanvasSize
        {
            get
            {
                return mainPanel.ClientSize;
            }
        }

		#endregion

		/// <summary>
		/// Update zoom setting information
		/// </summary>
		private void UpdateZoomInfo()
		{
			// Any failure while measuring is swallowed, so the zoom text simply stays unchanged;
			// nothing happens with no selection or with a zero-sized image.
			try
			{
				IPageZoom zoom = GetPageZoom(pageZoom);
				using (Graphics g = CreateGraphics())
				{
					if (thumbnailListView.SelectedIndices.Count > 0)
					{
						int selIndex = thumbnailListView.SelectedIndices[0];
						Size imageSize = imageDatabase.GetImageSize(selIndex);
						if (imageSize.Width > 0 && imageSize.Height > 0)
						{
							// The ratio combines the screen DPI with the image's own resolution,
							// so the same pixel size can give different ratios for differently
							// scanned pages.
							double zoomRatio = zoom.GetZoomRatio(
								new ImageInfo(mainPanel.ClientSize, g.DpiX, g.DpiY),
								new ImageInfo(imageSize, imageDatabase.GetResolutionX(selIndex), imageDatabase.GetResolutionY(selIndex)),
								pageViewStyle);
							// Actual size leaves the combo text alone; otherwise a ratio of 0.5
							// shows as "50.0%" in the current culture's number format.
							if (pageZoom != PageZoomMode.Actual_Size)
							{
								toolStripViewRangeCombo.Text = (zoomRatio * 100.0).ToString("F1", CultureInfo.CurrentCulture) + "%";
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Event handler for page changing operation
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">EventArgs</param>
		private void pageScrollBar_ValueChanged(object sender, EventArgs e)
        {
                mainPanel.Invalidate();
        }

		/// <summary>
		/// Rotate left 90 degree selected page
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">Event data</param>
		private void left90ToolStripMenuItem_Click(object sender, EventArgs e)
		{
			RotateLeft90();
		}

		/// <summary>
		/// Do transform
		/// </summary>
		/// <param name="cmd">Image transform command</param>
		/// <param name="itemIndices">Transform target item indices</param>
		/// <param name="progressHandler">Progress report handler</param>
		private void DoTransform(IImageTransform cmd, int[] itemIndices, ProgressChangedEventHandler progressHandler)
		{
			// The reporter is disposed even on the early return for an empty index list, and in
			// that case no undo data is recorded.
			using (ProgressReporter reporter = new ProgressReporter(progressHandler))
			{
				if (itemIndices.Length == 0)
					return;

				try
				{
					// Undo data for all targets is captured before the first page changes, so a
					// later undo can restore the pre-transform images.
					undoDataManager.AddUndoData(imageDatabase, itemIndices, reporter.ReportUndoProgress);
					// The cache lock spans the whole loop, and the cache is purged only after the
					// lock is released.
					using (imageDatabase.CreateCacheLock())
					{
						int i = 0;
						foreach (int index in itemIndices)
						{
							imageDatabase.DoImageTransform(index, cmd);
							// Thumbnail repaint failures are ignored so one failed repaint does
							// not abort the remaining pages.
							try{ thumbnailListView.Invalidate();} catch{}
							if (progressHandler != null)
							{
								// The transform phase maps onto 25–100 percent with integer
								// division; for 4 pages the reported values are 43, 62, 81 and
								// 100.
								progressHandler(this, new ProgressChangedEventArgs(((i + 1) * 75 / itemIndices.Length) + 25, null));
							}
							i++;
						}
					}
					imageDatabase.PurgeCache();
				}
				catch (Exception)
				{
					// A failure mid-loop shows a generic error; pages already transformed stay
					// transformed, with their undo data already queued.
					MessageBox.Show(this, Resources.Message_UnknownError, Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, ProjectUtility.GetMessageBoxOptions(this));
				}
			}
		}

		/// <summary>
		/// Do transform
		/// </summary>
		/// <param name="cmd">Image transform command</param>
		private void DoTransform(IImageTransform cmd)
		{
			// Wraps the work in a busy state and a busy dialog, copies the current selection into
			// an array, and hands that array, the command and this form to the dialog's DoTask
			// through a DoTransformDelegate; the views are repainted and isDirty set once it
			// returns.
			using (new BusyLock(this))
			{
				using (BusyDialog dialog = new BusyDialog())
				{
					// The cache is purged before the selection is copied and passed to DoTask.
					imageDatabase.PurgeCache();
					List<int> list = new List<int>();
					foreach (int index in thumbnailListView.SelectedIndices)
					{
						list.Add(index);
					}

					// The selection is snapshotted into an array so later selection changes cannot
					// alter the target set.
					dialog.DoTask(new DoTransformDelegate(DoTransform), list.ToArray(), cmd, this);
					thumbnailListView.Invalidate();
					UpdateAutoScrollSize();
				}
			}			
			thumbnailListView.Invalidate();
			mainPanel.Invalidate();
			// Set unconditionally, including when no page was selected or the transform failed.
			isDirty = true;
		}

		/// <summary>
		/// Report transform procedure progress
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">ProgressChangedEventArgs</param>
		private void ReportTransformProgress(object sender, ProgressChangedEventArgs e)
		{
			toolStripProgressBar1.Value = e.ProgressPercentage;
		}

		/// <summary>
		/// Rotate left 90 degree
		/// </summary>
        private void RotateLeft90()
        {
			// RotateFlipType angles are clockwise, so a 270-degree clockwise turn gives the
			// 90-degree left rotation.
			DoTransform(new RotateTransform(RotateFlipType.Rotate270FlipNone));
		}

		/// <summary>
		/// Rotate 180 degree selected page
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">Event data</param>
		private void rotate180ToolStripButton_Click(object sender, EventArgs e)
		{
			Rotate180();
		}

		/// <summary>
		/// Rotate 180 degree selected page
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">Event data</param>
		private void rotate180toolStripMenuItem_Click(object sender, EventArgs e)
		{
			Rotate180();
		}

		/// <summary>
		/// Rotate 180 degree
		/// </summary>
		private void Rotate180()
		{
			DoTransform(new RotateTransform(RotateFlipType.Rotate180FlipNone));
		}

		/// <summary>
		/// Rotate right 90 degree selected page
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">Event data</param>
		private void right90ToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Rotate90FlipNone is a clockwise quarter turn, i.e. a right rotation.
			DoTransform(new RotateTransform(RotateFlipType.Rotate90FlipNone));
		}

		/// <summary>
		/// Rotate right 90 degree selected page
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">Event data</param>
		private void rotateRight90ToolStripButton_Click(object sender, EventArgs e)
		{
			DoTransform(new RotateTransform(RotateFlipType.Rotate90FlipNone));
		}

		private void pageDeleteToolStripButton_Click(object sender, EventArgs e)
		{
			DeleteSelectedItem();
		}

		/// <remarks>
		/// Clipboard operation : http://support.microsoft.com/kb/311989/en-us?p-csr&CTT=5&origin=kbinf
		/// </remarks>
		private void DeleteSelectedItem()
		{
			// The confirmation appears before the empty-selection check, and the resource text
			// stores line breaks as a literal backslash-n that is expanded here.
			if (MessageBox.Show(this, Resources.Message_DeleteCaution.Replace("\\n", Environment.NewLine),
						Resources.String_AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, ProjectUtility.GetMessageBoxOptions(this))
					== DialogResult.Cancel)
			{
				return;
			}

			if (thumbnailListView.SelectedIndices.Count == 0)
				return;

			// Held true while items are removed and renumbered, and cleared before the scroll size
			// and panel are refreshed.
			lockViewUpdate = true;

			List<int> deleteIndices = new List<int>();

			foreach (int index in thumbnailListView.SelectedIndices)
			{
				deleteIndices.Add(index);
			}

			// Remembers the first selected index in selection order, before sorting, as the place
			// to reselect after deletion.
			int selectedIndex = 0;
			if (deleteIndices.Count > 0)
				selectedIndex = deleteIndices[0];			

			Guid[] guidList = new Guid[deleteIndices.Count];

			// Removing from the highest index down keeps the remaining indices valid; for
			// selection {1,3}, item 3 is removed first, then item 1.
			deleteIndices.Sort();
			for (int i = deleteIndices.Count - 1; i >= 0; i--)
			{
				int index = deleteIndices[i];
				thumbnailListView.Items.RemoveAt(index);
				// The page Id must be read before RemoveAt, because afterwards the index refers to
				// a different page or none.
				guidList[i] = (Guid)imageDatabase.GetImageProperty(index, "Id");
				imageDatabase.RemoveAt(index);
			}

			// Runs after removal, using the collected Ids, so clipboard data referring to deleted
			// pages is dropped.
			UpdateClipboard(guidList);

			// Thumbnail captions are one-based page numbers and must be rewritten after removal to
			// stay contiguous.
			int no = 1;
			foreach (ListViewItem item in thumbnailListView.Items)
			{
				item.Text = no.ToString(CultureInfo.CurrentCulture);
				no++;
			}

			lockViewUpdate = false;
			UpdateAutoScrollSize();
			mainPanel.Invalidate();

			// Recorded undo data refers to the old page positions, so the queue is cleared.
			undoDataManager.ClearQueue();

			//
			// Set image
			//
			if (thumbnailListView.Items.Count > 0)
			{
				// Reselects the page now at the old position, clamped to the end; deleting index 4
				// of 5 pages selects index 3.
				thumbnailListView.Items[Math.Max(Math.Min(thumbnailListView.Items.Count-1, selectedIndex), 0)].Selected = true;
			}
			UpdateToolBar();
			UpdateImageEditorUI();
			thumbnailListView.Invalidate();
			isDirty = true;
		}

		/// <summary>
		/// Delete clipboard data
		/// </summary>
		/// <remarks>
		/// Clipboard operation : http://support.microsoft.com/kb/311989/en-us?p-csr&CTT=5&origin=kbinf
		/// </remarks>
		private void UpdateClipboard(Guid[] itemList)
		{
			// The clipboard is cleared only when it holds page Ids from this same process and at
			// least one of them is among the deleted Ids; other clipboard content is left intact.
			IDataObject item = Clipboard.GetDataObject();
			bool isMustDeleteItem = false;
			if ((item != null) && item.GetDataPresent(typeof(ImageFileIndices)))
			{
				ImageFileIndices copyItems = (ImageFileIndices)item.GetData(typeof(ImageFileIndices));
				imageDatabase.PurgeCache();
				if (copyItems.ProcessId == Process.GetCurrentProcess().Id)
				{
					foreach (Guid itemId in copyItems.Items)
					{
						if (Array.FindIndex<Guid>(itemList, id => id == itemId) >= 0)
						{
							isMustDeleteItem = true;
							break;
						}
					}
				}
			}
			if (isMustDeleteItem)
			{
				Clipboard.Clear();
			}
		}

		private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DeleteSelectedItem();
		}

		private void moveUpToolStripButton_Click(object sender, EventArgs e)
		{
			if (thumbnailListView.SelectedIndices.Count == 0)
				return;

			List<int> swapIndices = new List<int>();

			foreach (int index in thumbnailListView.SelectedIndices)
			{
				swapIndices.Add(index);
			}
			swapIndices.Sort();

			// A selection that already includes the first page is not moved at all, which keeps
			// the relative order of selected pages.
			if ((swapIndices.Count == 0) || (swapIndices[0] == 0))
				return;

			// Ascending order lets a contiguous block move up intact; for {2,3}, 2 swaps with 1,
			// then 3 swaps with 2, and the selection highlight moves with each page.
			foreach (int index in swapIndices)
			{
				imageDatabase.Swap(index, index - 1);
				thumbnailListView.Items[index].Selected = false;
				thumbnailListView.Items[index - 1].Selected = true;
			}
			undoDataManager.ClearQueue();
			UpdateThumbnailList();
			UpdateAutoScrollSize();
			mainPanel.Invalidate();
		}

		private void moveDownToolStripButton_Click(object sender, EventArgs e)
		{
			if (thumbnailListView.SelectedIndices.Count == 0)
				return;

			List<int> swapIndices = new List<int>();
			foreach (int index in thumbnailListView.SelectedIndices)
			{
				swapIndices.Add(index);
			}
			swapIndices.Sort();

			// Nothing moves if the selection includes the last page.
			if (swapIndices[swapIndices.Count - 1] == thumbnailListView.Items.Count - 1)
				return;

			// Processed from the bottom up so a contiguous block moves down without pages
			// overtaking each other, mirroring the move-up handler.
			for (int i = swapIndices.Count - 1; i >= 0; i--)
			{
				int index = swapIndices[i];
				imageDatabase.Swap(index, index + 1);
				thumbnailListView.Items[index].Selected = false;
				thumbnailListView.Items[index + 1].Selected = true;
			}
			undoDataManager.ClearQueue();
			UpdateThumbnailList();
			UpdateAutoScrollSize();
			mainPanel.Invalidate();
		}

		private void networkScanSettingToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (NetworkScanSettingForm form = new NetworkScanSettingForm())
			{
				form.ShowDialog(this);
			}
		}

		private void monitorFolderSettingToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (FolderEventSettingForm form = new FolderEventSettingForm())
			{
				form.ShowDialog(this);
			}
		}

		private void selectToolStripButton_ButtonClick(object sender, EventArgs e)
		{
			selectToolStripButton.ShowDropDown();
		}

		private void sortToolStripButton_ButtonClick(object sender, EventArgs e)
		{
			sortToolStripButton.ShowDropDown();
		}

		/// <summary>
		/// Show context menu
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void thumbnailListView_MouseClick(object sender, MouseEventArgs e)
		{
			// The context menu is suppressed while the background loader is running.
			if ((e.Button & MouseButtons.Right) != MouseButtons.None)
			{
				if (!backgroundWorker1.IsBusy)
				{
					thumbnailContextMenuStrip.Show(thumbnailListView, e.Location);
				}
			}
		}

		private void selectAlltoolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Selection changes are batched under lockViewUpdate, then one repaint and one
			// UpdateItemSelection follow.
			lockViewUpdate = true;
			for (int i = 0; i < thumbnailListView.Items.Count; i++)
			{
				thumbnailListView.Items[i].Selected = true;
			}
			lockViewUpdate = false;
			thumbnailListView.Invalidate();
			UpdateItemSelection();
		}

		private void selectOddPageToolStripMenuItem_Click(object sender, EventArgs e)
		{
			lockViewUpdate = true;
			for (int i = 0; i < thumbnailListView.Items.Count; i++)
			{
				// Page numbers are one-based, so index 0 is page 1 and counts as odd.
				thumbnailListView.Items[i].Selected = ((i + 1) % 2) != 0;
			}
			lockViewUpdate = false;
			thumbnailListView.Invalidate();
			UpdateItemSelection();
		}

		private void selectEvenPageToolStripMenuItem_Click(object sender, EventArgs e)
		{
			lockViewUpdate = true;
			for (int i = 0; i < thumbnailListView.Items.Count; i++)
			{
				// Selects indices 1, 3, 5 and so on, which are pages 2, 4, 6.
				thumbnailListView.Items[i].Selected = ((i + 1) % 2) == 0;
			}
			lockViewUpdate = false;
			thumbnailListView.Invalidate();
			UpdateItemSelection();
		}

		/// <summary>
		/// Do sort
		/// </summary>
		/// <param name="sortType"></param>
		private void DoSort(ImageSortType sortType)
		{
			// The direction flag flips after every sort regardless of type, so choosing the same
			// sort twice reverses the order, and switching sort type continues from the flipped
			// direction.
			imageDatabase.Sort(sortType, isAscendingOrderSort);
			UpdateAutoScrollSize();
			mainPanel.Invalidate(false);
			isAscendingOrderSort = !isAscendingOrderSort;
			UpdateThumbnailList();
			// Sorting changes page positions, which invalidates queued undo data.
			undoDataManager.ClearQueue();
		}

		/// <summary>
		/// Update thumbnail list item
		/// </summary>
		private void UpdateThumbnailList()
		{
			thumbnailListView.Invalidate();
		}

		private void scanOrderSortToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DoSort(ImageSortType.ScanOrder);
		}

		private void colorTypeSortToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DoSort(ImageSortType.ColorType);
		}

		private void imageSizeSortToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DoSort(ImageSortType.ImageSize);
		}

		private void showScanToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The menu check state is the source of truth; it is toggled, applied, and persisted
			// to the global settings.
			showScanToolStripMenuItem.Checked = !showScanToolStripMenuItem.Checked;
			ShowScanToolbar(showScanToolStripMenuItem.Checked);
			AppGlobalSettings.Instance.ScanToolbarVisible = showScanToolStripMenuItem.Checked;
		}

		/// <summary>
		/// Show/Hide Job toolbar
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void showJobToolbarStripMenuItem_Click(object sender, EventArgs e)
		{
			showJobToolbarStripMenuItem.Checked = !showJobToolbarStripMenuItem.Checked;
			ShowJobToolbar(showJobToolbarStripMenuItem.Checked);
			AppGlobalSettings.Instance.JobToolbarVisible = showJobToolbarStripMenuItem.Checked;
		}

		private void ShowScanToolbar(bool visible)
		{
			// toolstrip
			scanToolStripButton.Visible = visible;

			// menu
			if (showScanToolStripMenuItem.Checked != visible)
				showScanToolStripMenuItem.Checked = visible;

			scn_StartLabel.Visible = visible;
			scanLabel.Visible = visible;
			scnBtnStart_Label.Visible = visible;
			scnEndLabel.Visible = visible;
			// The shared strip stays visible while any of the scan, job or action groups is shown.
			scanToolStrip.Visible = visible || showJobToolbarStripMenuItem.Checked || showActionToolStripMenuItem.Checked;
		}

		/// <summary>
		/// Show/Hide Job toolbar
		/// </summary>
		/// <param name="visible"></param>
		private void ShowJobToolbar(bool visible)
		{
			// menu
			if (showJobToolbarStripMenuItem.Checked != visible)
				showJobToolbarStripMenuItem.Checked = visible;

			toolStripJobComboBox.Visible = jobSettingButton.Visible = startJobToolStripButton.Visible = visible;

			// The separator between job and action groups appears only when both are shown; in the
			// else branch the check is false, so it is hidden.
			if (showJobToolbarStripMenuItem.Checked)
			{
				jobToolStripSeparator.Visible = showActionToolStripMenuItem.Checked;
			}
			else
			{
				jobToolStripSeparator.Visible = showJobToolbarStripMenuItem.Checked;
			}
			job_StartLabel.Visible = visible;
			jobLabel.Visible = visible;
			jobBtnStart_Label.Visible = visible;
			toolStripSpace1.Visible = visible;
			jobSeparatorLabel.Visible = visible;
			jobEndLabel.Visible = visible;
			// Uses the parameter for the job group because the check may only just have been
			// synchronised.
			scanToolStrip.Visible = showScanToolStripMenuItem.Checked || visible || showActionToolStripMenuItem.Checked;
		}

		private void ShowActionToolbar(bool visible)
		{
			if (showActionToolStripMenuItem.Checked != visible)
				showActionToolStripMenuItem.Checked = visible;

			// Every entry in actionButtons is cast to ToolStripButton, so only buttons may be
			// stored there or the cast throws.
			foreach (ToolStripItem button in actionButtons)
			{
				((ToolStripButton)button).Visible = visible;
			}

			destinationLabel.Visible = visible;
			toolStripSpace2.Visible = visible;
			// Shown or hidden with the action group directly, without looking at the job group's
			// state.
			jobToolStripSeparator.Visible = visible;
			destinationStartLabel.Visible = visible;
			destinationBtnStartLabel.Visible = visible;
			actionToolEnd.Visible = visible;
			scanToolStrip.Visible = showScanToolStripMenuItem.Checked || showJobToolbarStripMenuItem.Checked || visible;
		}

		private void ShowImageToolbar(bool visible)
		{
			if (showImageToolbarToolStripMenuItem.Checked != visible)
				showImageToolbarToolStripMenuItem.Checked = visible;

			// The image toolbar lives on its own strip, so it is independent of the scan strip's
			// combined visibility.
			editToolStrip.Visible = showImageToolbarToolStripMenuItem.Checked;
		}

		private void showActionToolStripMenuItem_Click(object sender, EventArgs e)
		{
			showActionToolStripMenuItem.Checked = !showActionToolStripMenuItem.Checked;
			ShowActionToolbar(showActionToolStripMenuItem.Checked);
			AppGlobalSettings.Instance.ActionToolbarVisible = showActionToolStripMenuItem.Checked;
		}

		private void showImageToolbarToolStripMenuItem_Click(object sender, EventArgs e)
		{
			showImageToolbarToolStripMenuItem.Checked = !showImageToolbarToolStripMenuItem.Checked;
			ShowImageToolbar(showImageToolbarToolStripMenuItem.Checked);
			AppGlobalSettings.Instance.ImageToolbarVisible = showImageToolbarToolStripMenuItem.Checked;
		}

		/// <summary>
		/// Show/Hide state bar
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void statusbarToolStripMenuItem_Click(object sender, EventArgs e)
		{
			statusbarToolStripMenuItem.Checked = !statusbarToolStripMenuItem.Checked;
			statusStrip1.Visible = statusbarToolStripMenuItem.Checked;
			AppGlobalSettings.Instance.StatusBarVisible = statusStrip1.Visible;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Home)
			{
				// In page scroll mode Home and End move the page scroll bar; otherwise they set
				// the form's own AutoScrollPosition, and the key is still passed to the base
				// handler.
				if (IsPageScrollMode())
				{
					this.pageVerticalScrollBar.Value = 0;
				}
				else
				{
					this.AutoScrollPosition = new Point(0, 0);
				}
			}
			else if (e.KeyCode == Keys.End)
			{
				if (IsPageScrollMode())
				{
					this.pageVerticalScrollBar.Value = this.pageVerticalScrollBar.Maximum;
				}
				else
				{
					this.AutoScrollPosition = new Point(0, this.AutoScrollMinSize.Height);
				}
			}

			base.OnKeyDown(e);
		}

		private void closeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void versionInformationToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (AppEnvironment.IsPremiumMode)
			{
				using (VersionDialog2 dialog = new VersionDialog2())
				{
					dialog.ShowDialog(this);
				}
			}
			else
			{
				using (VersionDialog dialog = new VersionDialog())
				{
					dialog.ShowDialog(this);
				}
			}
        }

		private void actionSettingsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Only an OK result rebuilds the action tools; the order is save settings, remove old
			// buttons, clear both lists and the Send menu, rebuild, reapply visibility.
			using (ActionSettingsForm form = new ActionSettingsForm(actionDataStore))
			{
				if (form.ShowDialog(this) == DialogResult.OK)
				{
					SaveActionToolbarSettings();
					scanToolStrip.SuspendLayout();
					foreach (ToolStripItem button in actionButtons)
					{
						scanToolStrip.Items.Remove(button);
					}
					actionButtons.Clear();
					actionMenus.Clear();
					sendToolStripMenuItem.DropDownItems.Clear();

					InitializeActionTools();
					ShowActionToolbar(AppGlobalSettings.Instance.ActionToolbarVisible);
					scanToolStrip.ResumeLayout();

					foreach (ToolStripMenuItem item in actionMenus)
					{
						// Each action menu item carries its action's Guid in Tag, which is used to
						// look up its manager and sync visibility with Enabled.
						Guid actionId = (Guid)item.Tag;
						ActionManager am = actionDataStore.GetAcionManager(actionId);
						if (am != null)
						{
							item.Visible = am.Enabled;
						}
					}
					UpdateToolBar();
				}
			}
		}

		/// <summary>
		/// Save actiontoolbar settings
		/// </summary>
		private void SaveActionToolbarSettings()
		{
			// Button visibility is synced with each manager's Enabled state before settings are
			// written.
			foreach (ToolStripItem button in actionButtons)
			{
				Guid actionId = (Guid)button.Tag;
				ActionManager am = actionDataStore.GetAcionManager(actionId);
				if (am != null)
				{
					button.Visible = am.Enabled;
				}
			}

			SerializableDictionary<string, ActionOption> dictionary = new SerializableDictionary<string, ActionOption>();
			foreach (ActionManager am in actionDataStore.Item)
			{
				ActionOption o = new ActionOption();
				// An existing option is reused so fields other than Visible and OrderHint survive;
				// actions no longer in the store are dropped because a fresh dictionary replaces
				// the old one.
				if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(am.TypeId.ToString()))
				{
					o = AppGlobalSettings.Instance.ActionOptions[am.TypeId.ToString()];
				}
				o.Visible = am.Enabled;
				o.OrderHint = am.OrderHint;
				// Keys are TypeId strings, so two managers with the same TypeId would make Add
				// throw.
				dictionary.Add(am.TypeId.ToString(), o);
			}
			AppGlobalSettings.Instance.ActionOptions = dictionary;
			AppGlobalSettings.SaveToXmlFile();
		}

		/// <summary>
		/// Initialize action toolbar
		/// </summary>
		private void InitializeActionTools()
		{
			// SORT
			List<ActionManager> sortList = new List<ActionManager>();

			foreach (ActionManager am in actionDataStore.Item)
			{
				// Managers with an empty TypeId are excluded from both the menu and the buttons.
				if (am.TypeId != Guid.Empty)
				{
					sortList.Add(am);
					string imageFile = am.Icon32File;

					if (am.IsOnetimeActionSupported)
					{
						try
						{
							string actionId = am.TypeId.ToString();
							// Saved order and visibility override the managers' own values for
							// one-time actions; an IOException here leaves that manager's
							// defaults.
							if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(actionId))
							{
								am.OrderHint = AppGlobalSettings.Instance.ActionOptions[actionId].OrderHint;
								am.Enabled = AppGlobalSettings.Instance.ActionOptions[actionId].Visible;
							}
						}
						catch (IOException)
						{
						}
					}
				}
			}

			// Menu items are appended, so ascending OrderHint gives ascending menu order; equal
			// hints compare as 0 and may end up in any order.
			sortList.Sort(
				delegate(ActionManager item0, ActionManager item1)
				{
					if (item0.OrderHint == item1.OrderHint)
						return 0;
					return (item0.OrderHint < item1.OrderHint ? -1 : 1);
				}
			);
			CreateActionMenu(sortList);

			// Buttons are each inserted at the same tail position, pushing earlier ones right, so
			// sorting descending yields ascending order on the strip; hints 3, 2, 1 inserted in
			// turn end up as 1, 2, 3.
			sortList.Sort(
				delegate(ActionManager item0, ActionManager item1)
				{
					if (item0.OrderHint == item1.OrderHint)
						return 0;
					return -(item0.OrderHint < item1.OrderHint ? -1 : 1);
				}
			);
			CreateActionButton(sortList);
		}

		/// <summary>
		/// CreateActionMenu
		/// </summary>
		/// <param name="sortList"></param>
		private void CreateActionMenu(List<ActionManager> sortList)
		{
			foreach (ActionManager am in sortList)
			{
				string imageFile = am.Icon32File;
				// Only enabled one-time actions get a menu entry; an IOException while building
				// one skips just that action.
				if (am.IsOnetimeActionSupported && am.Enabled)
				{
					try
					{
						ToolStripMenuItem menu = CreateActionToolMenuItem(am, imageFile);
						menu.Visible = am.Enabled;
						actionMenus.Add(menu);
						sendToolStripMenuItem.DropDownItems.Add(menu);
					}
					catch (IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// CreateActionButton
		/// </summary>
		/// <param name="sortList"></param>
		private void CreateActionButton(List<ActionManager> sortList)
		{
			scanToolStrip.SuspendLayout();
			foreach (ActionManager am in sortList)
			{
				// Only enabled one-time actions with a non-empty TypeId get a button, inserted at
				// ActionToolBarTailPosition; an IOException skips that action alone.
				if ((am.TypeId != Guid.Empty) && am.IsOnetimeActionSupported)
				{
					try
					{
						if (am.Enabled)
						{
							ToolStripItem button = CreateActionToolButton(am, am.Icon32File);
							button.Visible = am.Enabled;
							actionButtons.Add(button);
							scanToolStrip.Items.Insert(ActionToolBarTailPosition, button);
						}
					}
					catch (IOException)
					{
					}
				}
			}
			scanToolStrip.ResumeLayout();
		}

		/// <summary>
		/// Accept dropped image files
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void mainPanel_DragEnter(object sender, DragEventArgs e)
		{
			try
			{
				// Drops are refused while the device reports a scan in progress; errors reading
				// the device state are ignored and the drop check continues.
				if (projectManager.Device.EventType == ScannerEventType.Scanning)
				{
					e.Effect = DragDropEffects.None;
					return;
				}
			}
			catch
			{
			}

			// Data without a file list leaves the effect unchanged; a file list is accepted when
			// at least one file has a supported extension.
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
				if (IsSupported(files))
				{
					e.Effect = DragDropEffects.Copy;
					return;
				}
				e.Effect = DragDropEffects.None;
			}
		}

		/// <summary>
		/// Check whether any file has a supported image extension
		/// </summary>
		/// <param name="files"></param>
		/// <returns></returns>
		private bool IsSupported(string[] files)
		{
			// The dictionary serves as a case-insensitive extension set via upper-casing; its
			// values are unused.
			Dictionary<string, string> extensions = new Dictionary<string, string>()
			{
				{ ".JPG", "" },
				{ ".JPEG", "" },
				{ ".JPE", "" },
				{ ".BMP", "" },
				{ ".TIF", "" },
				{ ".TIFF", "" },
				{ ".PDF", "" },
				{ ".PNG", "" }
			};

			foreach (string file in files)
			{
				// Invariant upper-casing avoids culture-specific case rules; a file with no
				// extension yields an empty string and never matches.
				string extension = Path.GetExtension(file).ToUpper(CultureInfo.InvariantCulture);
				if (extensions.ContainsKey(extension))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Load dropped image files
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void mainPanel_DragDrop(object sender, DragEventArgs e)
		{
			try
			{
				if (projectManager.Device.EventType == ScannerEventType.Scanning)
				{
					e.Effect = DragDropEffects.None;
					return;
				}
			}
			catch
			{
			}

			// All dropped paths are passed on, including ones that IsSupported did not match, and
			// they are loaded as non-temporary files.
			string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
			FileLoadParam param = new FileLoadParam();
			param.Files = files;
			param.IsTemporary = false;
			if (files.Length != 0)
			{
				toolStripProgressBar1.Visible = true;
				StartWorker(param);
			}
		}

		/// <summary>
		/// Start loading files in background
		/// </summary>
		/// <param name="param"></param>
		private void StartWorker(FileLoadParam param)
		{
			// A second request while a load is running is ignored.
			if (backgroundWorker1.IsBusy)
				return;

			imageDatabase.PurgeCache();
			toolStripStatusLabel1.Text = Resources.String_LoadingImage;
			toolStripProgressBar1.Visible = true;
			backgroundWorker1.RunWorkerAsync(param);
			// Yields the current time slice right after the worker starts, before the UI switches
			// to the loading state.
			System.Threading.Thread.Sleep(0);
			UpdateImageEditorUI();
			UpdateToolBar();
			SetLoadingStateUI(true);
		}

		/// <summary>
		/// Put selected pages on the clipboard
		/// </summary>
		/// <param name="sourceMode">0 : copy, 1 : cut</param>
		private void SetClipboardData(int sourceMode)
		{
			try
			{
				// Pages are identified by Id rather than index so the data survives later
				// reordering.
				List<Guid> idList = new List<Guid>();
				foreach (int index in thumbnailListView.SelectedIndices)
				{
					idList.Add((Guid)imageDatabase.GetImageProperty(index, "Id"));
				}

				// The process Id limits page-level paste to this process; sourceMode 0 marks a
				// copy and 1 a cut.
				ImageFileIndices indices = new ImageFileIndices(idList.ToArray(), Process.GetCurrentProcess().Id, sourceMode);
				DataObject data = new DataObject();
				data.SetData(indices);
				// A bitmap of the first selected page is added as well, so other applications can
				// paste an image.
				data.SetImage(imageDatabase.GetImage(thumbnailListView.SelectedIndices[0]));
				Clipboard.SetDataObject(data);
			}
			catch (Exception)
			{
			}
		}

		private void copyToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (thumbnailListView.SelectedIndices.Count > 0)
			{
				SetClipboardData(0);
			}
		}

		private void cutToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (thumbnailListView.SelectedIndices.Count > 0)
			{
				SetClipboardData(1);
			}
		}

		private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			IDataObject data = Clipboard.GetDataObject();
			if (data == null)
				return;

			Cursor oldCursor = this.Cursor;
			try
			{
				// Any paste failure is swallowed; the previous cursor is restored in finally.
				this.Cursor = Cursors.WaitCursor;
				DoPaste(data);
			}
			catch (Exception)
			{
			}
			finally
			{
				this.Cursor = oldCursor;
			}

			// Undo data is cleared and isDirty set even when nothing was pasted.
			undoDataManager.ClearQueue();
			isDirty = true;
		}

		/// <summary>
		/// Paste clipboard data
		/// </summary>
		/// <param name="doo"></param>
		private void DoPaste(IDataObject doo)
		{
			// Page Ids from this process are pasted as page copies or moves; anything else,
			// including page Ids from another process, falls through to bitmap paste.
			if (doo.GetDataPresent(typeof(ImageFileIndices)))
			{
				ImageFileIndices indices = (ImageFileIndices)doo.GetData(typeof(ImageFileIndices));
				imageDatabase.PurgeCache();
				if (indices.ProcessId == Process.GetCurrentProcess().Id)
				{
					thumbnailListView.SuspendLayout();
					// SourceOperation 0 is a copy; any other value is handled as a cut.
					if (indices.SourceOperation == 0)
					{
						DoCopyData(indices);
					}
					else
					{
						DoCutData(indices);
					}
					UpdateAutoScrollSize();
					thumbnailListView.ResumeLayout();
					return;
				}
			}
			// Reached both when the clipboard has no page Ids and when they belong to another
			// process.
			PasteAsBitmap();
		}

		/// <summary>
		/// Paste clipboard image as a new page
		/// </summary>
		private void PasteAsBitmap()
		{
			if (!Clipboard.ContainsImage())
				return;

			try
			{
				// Only Bitmap images are added; the clipboard image is disposed when the using
				// block ends, after AddImage returns.
				using (Image image = Clipboard.GetImage())
				{
					if (image is Bitmap)
					{
						AddImage(image);
					}
				}
			}
			catch (Exception)
			{
				MessageBox.Show(this, Resources.Message_UnknownError, Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, ProjectUtility.GetMessageBoxOptions(this));
			}
		}
	}
}
