/*
 * Handles the main form's page editing, scanning and viewing commands: moving and copying pages,
 * loading pages from a scanner or from files, stepping the zoom, splitting pages, deskewing, and
 * owner-drawing the thumbnail list. Most edits change imageDatabase and then call RefreshAllViews
 * to rebuild the thumbnail list. Scanner and file loads instead pack their request into a
 * FileLoadParam and hand it to StartWorker. The zoom lives in two places, pageZoomRate and the
 * text of toolStripViewRangeCombo, and each zoom method writes both. Splits record undo data
 * before they run, while loads clear the undo queue.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Mivolix.DocumentCapture;
using Mivolix.DocumentCapture.ImageIO;
using Mivolix.DocumentCapture.TransformFilters;
using Microsoft.Win32;

namespace DocumentCapture
{
	public partial class MainForm : Form, ICanvasInfo, IRecognitionResultWindow, IJobToolState
	{
		/// <summary>
		/// Moves the given pages to a target index taken from the thumbnail selection. The ids are
		/// first copied into a list so they can be walked from last to first, each moved to the
		/// same targetLocation. A negative result from MoveImage steps the target back by one,
		/// clamped at 0.
		/// </summary>
		private void DoCutData(ImageFileIndices files)
		{
			// カットを行う
			int targetLocation = thumbnailListView.Items.Count - 1;
			if(thumbnailListView.SelectedIndices.Count > 0)
			{
				// The last entry of SelectedIndices is the target.
				targetLocation = thumbnailListView.SelectedIndices[thumbnailListView.SelectedIndices.Count - 1];
			}
			List<Guid> items = new List<Guid>();
			foreach(Guid id in files.Items)
			{
				items.Add(id);
			}

			for(int i = items.Count - 1; i >= 0; i--)
			{
				Guid id = items[i];
					// ペーストを行う
				int index = imageDatabase.MoveImage(targetLocation, id);
				if( index < 0 )
				{
					targetLocation = Math.Max(targetLocation - 1, 0);
				}
			}
			RefreshAllViews();
		}

		/// <summary>
		/// Duplicates the given pages at the target index, using the same target and backward walk
		/// as DoCutData. Each image is saved to its own temporary PNG and inserted from that file.
		/// Ids whose image comes back null are skipped. Any exception stops the remaining copies
		/// and shows the generic error, but the views are still refreshed, so copies inserted
		/// before the failure appear.
		/// </summary>
		private void DoCopyData(ImageFileIndices files)
		{
			int targetLocation = thumbnailListView.Items.Count - 1;
			if(thumbnailListView.SelectedIndices.Count > 0)
			{
				targetLocation = thumbnailListView.SelectedIndices[thumbnailListView.SelectedIndices.Count - 1];
			}
			List<Guid> items = new List<Guid>();
			foreach(Guid id in files.Items)
			{
				items.Add(id);
			}

			try
			{
				for(int i = items.Count - 1; i >= 0; i--)
				{
					Guid id = items[i];
					Image img = imageDatabase.GetImage(id);

					if( img != null)
					{
						string tempFileName = ProjectUtility.GetTempFileName();
						ProjectUtility.SaveAsPng(img, tempFileName);
						imageDatabase.InsertImage(targetLocation, tempFileName, true);
					}
				}
			}
			catch(Exception)
			{
				MessageBox.Show(this, Properties.Resources.Message_UnknownError, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, ProjectUtility.GetMessageBoxOptions(this));
			}
			RefreshAllViews();
		}

		/// <summary>
		/// Appends one page without rebuilding the whole list. The image goes to a temporary PNG
		/// and is added to the database, then a single ListViewItem is appended. Its text is the
		/// database's ItemCount, read after the add, and its image is the last entry of
		/// LargeImageList. Layout is suspended so the item and the scroll size are applied in one
		/// pass.
		/// </summary>
		private void AddImage(Image img)
		{
			string tempFileName = ProjectUtility.GetTempFileName();

			ProjectUtility.SaveAsPng(img, tempFileName);

			imageDatabase.AddImage(tempFileName, true);

			thumbnailListView.SuspendLayout();
			ListViewItem item = new ListViewItem(imageDatabase.ItemCount.ToString(CultureInfo.InvariantCulture), thumbnailListView.LargeImageList.Images.Count - 1);
			thumbnailListView.Items.Add(item);
			UpdateAutoScrollSize();
			thumbnailListView.ResumeLayout();
		}

		/// <summary>
		/// Keeps the current selection when any selected index appears in items; otherwise it
		/// selects items[0] and scrolls to it. The inner loop stops once items[i] exceeds the
		/// selected index, so items must be in ascending order. Example: with items {2,5,9} and
		/// selection {5}, 5 matches and nothing changes. With selection {3}, 2 is passed, 5 ends
		/// the loop, and the selection moves to 2. Despite its name, selectionChanged means a match
		/// was found.
		/// </summary>
		private void EnsurePageItemSelectionVisible(int[] items)
		{
			bool selectionChanged = false;

			foreach(int selectedItem in thumbnailListView.SelectedIndices)
			{
				for(int i = 0; i < items.Length; ++i)
				{
					if(items[i] == selectedItem)
					{
						selectionChanged = true;
						break;
					}

					if(items[i] > selectedItem)
						break;
				}

				if(selectionChanged)
					break;
			}

			if(!selectionChanged)
			{
				// lockViewUpdate stays true while the selection is rewritten and is reset
				// afterwards.
				lockViewUpdate = true;
				if(items.Length > 0)
				{
					thumbnailListView.SelectedIndices.Clear();

					// An out-of-range or negative first item leaves the list with nothing
					// selected, because the selection was already cleared.
					if(thumbnailListView.Items.Count > items[0] && items[0] >= 0)
					{
						thumbnailListView.Items[items[0]].Selected = true;
						thumbnailListView.EnsureVisible(items[0]);
						UpdatePageInfoStatus();
					}
				}
				lockViewUpdate = false;
			}
		}

		private void fromScannerToolStripMenuItem_Click(object sender, EventArgs e)
		{
			LoadFromScanner(false, FileLoadOperation.Add, UseMivolixScanMode);
		}

		/// <summary>
		/// With no projectManager a device selection is tried first. Its exceptions are ignored, so
		/// a cancel just ends here through the null check below. showTwainUI picks between the
		/// StartStan path and the ScanDialog path.
		/// </summary>
		private void LoadFromScanner(bool shouldClearData, FileLoadOperation operation, bool showTwainUI)
		{
			if(projectManager == null)
			{
				try
				{
					SelectDevice(false);
				}
				catch(Exception)
				{//  ドキュメントレディのままキャンセルした時の処理です
				}
			}
			if( projectManager == null )
			{
				// もしデバイスが存在しなかったり、設級されてなかったらここで終わり
				return;
			}
			if(showTwainUI)
			{
				ScanWithTwainUI(shouldClearData, operation);

				// STAN 起動でフォーカスを失った場合があるため。
				Activate();
			}
			else
			{
				ScanWithBasicUI(shouldClearData, operation);
			}
		}

		private void ScanWithTwainUI(bool shouldClearData, FileLoadOperation operation)
		{
			// ProcessScanData runs inside the using block, so the dialog is disposed only after
			// the returned file list has been passed on.
			using(ScanProgressDialog form = new ScanProgressDialog())
			{
				List<string> files = form.StartStan(this, projectManager);

				// STAN 起動でフォーカスを失った場合があるため。
				Activate();

				ProcessScanData(shouldClearData, operation, files.ToArray());
			}
		}

		/// <summary>
		/// Shared tail of both scan paths. It optionally clears the database and always clears the
		/// undo queue. The form is marked dirty only when files arrived, yet the worker starts even
		/// with an empty list. InsertPosition is left unset when nothing is selected.
		/// </summary>
		private void ProcessScanData(bool shouldClearData, FileLoadOperation operation, string[] fileList)
		{
			if (shouldClearData)
			{
				imageDatabase.Clear();
			}
			undoDataManager.ClearQueue();

			if(fileList.Length > 0)
				isDirty = true;

			FileLoadParam param = new FileLoadParam();
			param.IsTemporary = true;
			param.Operation = operation;
			if( thumbnailListView.SelectedIndices.Count > 0 )
			{
				param.InsertPosition = thumbnailListView.SelectedIndices[0];
			}
			List<int> items = new List<int>();

			// Both the selection and the replace list must be read before Items.Clear below,
			// because clearing the items also empties SelectedIndices.
			UpdateClipboardState(operation, items);

			param.ReplaceItems = items;

			thumbnailListView.Items.Clear();

			param.Files = fileList;
			StartWorker(param);
		}

		private void ScanWithBasicUI(bool shouldClearData, FileLoadOperation operation)
		{
			using (ScanDialog dialog = new ScanDialog( projectManager.Device ))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					string[] fileList = dialog.CreateFileList();
					ProcessScanData(shouldClearData, operation, fileList);
				}
			}
		}
		
		/// <summary>
		/// Acts only for Replace. It fills the caller's items list in place with the selected
		/// indices and collects each page's Id for UpdateClipboard. If an Id lookup throws, that
		/// slot keeps its default value, but index still advances, so removeIds stays aligned with
		/// items.
		/// </summary>
		private void UpdateClipboardState(FileLoadOperation operation, List<int> items)
		{
			if(operation == FileLoadOperation.Replace)
			{
				Guid[] removeIds = new Guid[thumbnailListView.SelectedIndices.Count];
				int index = 0;
				foreach(int i in thumbnailListView.SelectedIndices)
				{
					items.Add(i);
					try
					{
						removeIds[index] = (Guid)imageDatabase.GetImageProperty(i, "Id");
					}
					catch(Exception)
					{}
					++index;
				}
				UpdateClipboard(removeIds);
			}
		}

		private void deleteImageToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DeleteSelectedItem();
		}

		private void toolStripViewRangeCombo_Click(object sender, EventArgs e)
		{
		}

		private void toolStripViewRangeCombo_TextUpdate(object sender, EventArgs e)
		{
			// updatingZoom blocks a nested call while a zoom update is already running.
			if(updatingZoom)
			{
				return;
			}
			updatingZoom = true;

			UpdateViewZoom();

			updatingZoom = false;
		}

		/// <summary>
		/// Parses the combo text as a percentage with any trailing '%' removed, so "150%" gives a
		/// pageZoomRate of 1.5. d keeps the requested rate. If UpdatePageFitStyle leaves
		/// pageZoomRate different by 0.0001 or more, the text is rewritten to the applied rate,
		/// e.g. "150.0". Text that cannot be parsed reverts to the current rate.
		/// </summary>
		private void UpdateViewZoom()
		{
			double zoom = 100.0;
			if(double.TryParse(toolStripViewRangeCombo.Text.TrimEnd('%'), out zoom))
			{
				double d = pageZoomRate = zoom / 100.0;
				UpdatePageFitStyle(PageZoomMode.Actual_Size);
				if( d + 0.0001 <= pageZoomRate || d - 0.0001 >= pageZoomRate)
				{
					toolStripViewRangeCombo.Text = ((double)pageZoomRate * 100.0).ToString("F1", CultureInfo.CurrentCulture);
				}
			}
			else
			{
				toolStripViewRangeCombo.Text = ((double)pageZoomRate * 100.0).ToString("F1", CultureInfo.CurrentCulture);
			}
		}

		private void scanOrderToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DoSort(ImageSortType.ScanItemOrder);
		}

		private void colorTypeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DoSort(ImageSortType.ColorType);
		}

		private void imageSizeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DoSort(ImageSortType.ImageSize);
		}

		/// <summary>
		/// Does nothing without a selection. The chosen files are inserted at the first selected
		/// index, and IsTemporary is false because these are the user's own files, not scan output.
		/// </summary>
		private void insertFromFileToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (thumbnailListView.SelectedIndices.Count <= 0)
			{
				return;
			}

			using(OpenFileDialog dlg = new OpenFileDialog())
			{

				dlg.Filter = FileFilter;
				dlg.Multiselect = true;
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					undoDataManager.ClearQueue();
					FileLoadParam param = new FileLoadParam();
					param.IsTemporary = false;
					param.Files = dlg.FileNames;
					param.InsertPosition = thumbnailListView.SelectedIndices[0];
					param.Operation = FileLoadOperation.Insert;
					StartWorker(param);
				}
			}
			isDirty = true;
		}

		/// <summary>
		/// Like replacing from the scanner, but the selected indices and Ids are collected inline,
		/// and an Id lookup failure here is not caught.
		/// </summary>
		private void replaceFromFileToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if( thumbnailListView.SelectedIndices.Count <= 0)
				return;

			using(OpenFileDialog dlg = new OpenFileDialog())
			{

				dlg.Filter = FileFilter;
				dlg.Multiselect = true;
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					undoDataManager.ClearQueue();
					FileLoadParam param = new FileLoadParam();
					param.IsTemporary = false;
					param.Files = dlg.FileNames;
					// ここで、上書きしたい画像のチェックを取っていそげっつけてくだされ
					List<int> items = new List<int>();

					Guid[] removeIds = new Guid[thumbnailListView.SelectedIndices.Count];
					int index = 0;
					foreach(int i in thumbnailListView.SelectedIndices)
					{
						items.Add(i);
						removeIds[index] = (Guid)imageDatabase.GetImageProperty(i, "Id");
						++index;
					}
					UpdateClipboard(removeIds);

					param.ReplaceItems = items;
					param.Operation = FileLoadOperation.Replace;
					StartWorker(param);
				}
			}
			isDirty = true;
		}

		private void zoomInToolStripButton_Click(object sender, EventArgs e)
		{
			ZoomIn();
		}

		/// <summary>
		/// Picks the first ZoomList entry greater than the current percentage, so ZoomList is
		/// expected to be ascending. If no entry is greater, it uses the last one. Example with
		/// {50,100,200}: "120" gives 200 and "250" stays at 200. Unparsable text does nothing.
		/// </summary>
		private void ZoomIn()
		{
			double zoom = 100.0;
			if(double.TryParse(toolStripViewRangeCombo.Text.TrimEnd('%'), out zoom))
			{
				double maxZoom = ZoomList[ZoomList.Length - 1];
				for(int i = 0; i < ZoomList.Length; i++)
				{
					if(ZoomList[i] > zoom)
					{
						maxZoom = ZoomList[i];
						break;
					}
				}
				pageZoomRate = maxZoom / 100.0;
				toolStripViewRangeCombo.Text = ((double)pageZoomRate * 100.0).ToString("F1", CultureInfo.CurrentCulture);

				UpdatePageFitStyle(PageZoomMode.Actual_Size);
			}
		}

		private void zoomOutToolStripButton_Click(object sender, EventArgs e)
		{
			ZoomOut();
		}

		/// <summary>
		/// Searches ZoomList from the end for the first entry below the current percentage. If none
		/// is below, the value stays as it is. Example with {50,100,200}: "120" gives 100 and "40"
		/// stays 40.
		/// </summary>
		private void ZoomOut()
		{
			double zoom = 100.0;
			if(double.TryParse(toolStripViewRangeCombo.Text.TrimEnd('%'), out zoom))
			{
				double minZoom = zoom;

				for(int i = ZoomList.Length - 1; i >= 0; i--)
				{
					if(ZoomList[i] < zoom)
					{
						minZoom = ZoomList[i];
						break;
					}
				}
				pageZoomRate = minZoom / 100.0;
				toolStripViewRangeCombo.Text = ((double)pageZoomRate * 100.0).ToString("F1", CultureInfo.CurrentCulture);

				UpdatePageFitStyle(PageZoomMode.Actual_Size);
			}
		}

		/// <summary>
		/// The cursor is restored and isDirty is set whether or not the split threw.
		/// </summary>
		private void verticalSplitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Cursor saveCursor = this.Cursor;

			try
			{
				this.Cursor = Cursors.WaitCursor;
				DoVerticalSplit();
			}
			catch(Exception)
			{
				MessageBox.Show(this, Properties.Resources.Message_UnknownError, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, ProjectUtility.GetMessageBoxOptions(this));
			}

			this.Cursor = saveCursor;

			isDirty = true;
		}

		/// <summary>
		/// Copies the selection and records undo data before anything changes. The comparer i1 - i0
		/// sorts the indices in descending order, so higher pages are handled first. Pages under 2
		/// pixels tall are only flagged: the command still runs on every index, and a single error
		/// message follows the refresh.
		/// </summary>
		private void DoVerticalSplit()
		{
			int[] indices = new int[thumbnailListView.SelectedIndices.Count];
			for (int i = 0; i < thumbnailListView.SelectedIndices.Count; i++)
			{
				indices[i] = thumbnailListView.SelectedIndices[i];
			}
			undoDataManager.AddUndoData(imageDatabase, indices, null);

			Array.Sort(indices, delegate(int i0, int i1) { return i1 - i0; });

			bool errorOccurred = false;
			
			foreach(int index in indices)
			{
				errorOccurred |= (imageDatabase.GetImageSize(index).Height < 2);
			}

			VerticalSplitCommand command = new VerticalSplitCommand(imageDatabase, indices);
			command.DoCommand();
			RefreshAllViews();

			if(errorOccurred)
			{
				string message = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Message_SplitError, 1);
				MessageBox.Show(this, message, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, ProjectUtility.GetMessageBoxOptions(this));
			}
		}

		private void horizontalSplitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Cursor saveCursor = this.Cursor;

			try
			{
				this.Cursor = Cursors.WaitCursor;
				DoHorizontalSplit();
			}
			catch(Exception)
			{
				MessageBox.Show(this, Properties.Resources.Message_UnknownError, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, ProjectUtility.GetMessageBoxOptions(this));
			}

			this.Cursor = saveCursor;

			isDirty = true;
		}
		/// <summary>
		/// Same sequence as DoVerticalSplit, except pages narrower than 2 pixels are the ones
		/// flagged.
		/// </summary>
		private void DoHorizontalSplit()
		{
			int[] indices = new int[thumbnailListView.SelectedIndices.Count];
			for (int i = 0; i < thumbnailListView.SelectedIndices.Count; i++)
			{
				indices[i] = thumbnailListView.SelectedIndices[i];
			}
			undoDataManager.AddUndoData(imageDatabase, indices, null);

			Array.Sort(indices, delegate(int i0, int i1) { return i1 - i0; });

			bool errorOccurred = false;

			foreach (int index in indices)
			{
				errorOccurred |= (imageDatabase.GetImageSize(index).Width < 2);
			}

			HorizontalSplitCommand command = new HorizontalSplitCommand(imageDatabase, indices);
			command.DoCommand();
			RefreshAllViews();

			if(errorOccurred)
			{
				string message = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Message_SplitError, 1);
				MessageBox.Show(this, message, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, ProjectUtility.GetMessageBoxOptions(this));
			}
		}

		/// <summary>
		/// Rebuilds the thumbnail list from the database, repaints it and recomputes the scroll
		/// size. Edits that change the page count or order call it.
		/// </summary>
		private void RefreshAllViews()
		{
			CreateThumbnailList();
			thumbnailListView.Invalidate();
			UpdateAutoScrollSize();
		}

		private void addFromScannerToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			// The three scanner entries differ only in the FileLoadOperation they pass: Add,
			// Insert or Replace.
			LoadFromScanner(false, FileLoadOperation.Add, UseMivolixScanMode);
			isDirty = true;
		}

		private void insertFromScannerToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			LoadFromScanner(false, FileLoadOperation.Insert, UseMivolixScanMode);
			isDirty = true;
		}

		private void replaceFromScannerToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			LoadFromScanner(false, FileLoadOperation.Replace, UseMivolixScanMode);
			isDirty = true;
		}


		private void addFromFileToolStripMenuItem_Click(object sender, EventArgs e)
		{
			LoadFiles(true);
			isDirty = true;
		}

		private void toolStripViewRangeCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateViewZoom();
		}

		private void autoRotationToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DoTransform(new AutoRotateTransform());
		}

		private void autoDeskewToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DoTransform(new AutDeskewTransform());
		}


		/// <summary>
		/// Clicking the button face opens the same dropdown as its arrow.
		/// </summary>
		private void addImageToolStripButton_ButtonClick(object sender, EventArgs e)
		{
			addImageToolStripButton.ShowDropDown();
		}

		private void angleToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DoDeskewByAngle();
		}

		/// <summary>
		/// When the process working set exceeds 300 * 1024 * 1024 = 314,572,800 bytes, the cache is
		/// purged and a collection forced before a full image is loaded. Nothing happens without a
		/// selection. The dialog shows the first selected page, and its Angle is multiplied by 10
		/// and truncated, so 1.25 becomes 12.
		/// </summary>
		private void DoDeskewByAngle()
		{
			if( Environment.WorkingSet > 300 * 1024 * 1024 )
			{
				imageDatabase.PurgeCache();
				ForceGC();
			}

			using(ImageRotationForm dlg = new ImageRotationForm())
			{
				if (thumbnailListView.SelectedIndices.Count > 0)
				{
					dlg.Image = (Bitmap)imageDatabase.GetImage(thumbnailListView.SelectedIndices[0]);
					if(dlg.Image == null)
					{
						MessageBox.Show(this, Properties.Resources.Message_UnknownError, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, ProjectUtility.GetMessageBoxOptions(this));
						return;
					}

					if (dlg.ShowDialog(this) == DialogResult.OK)
					{
						DoTransform(new ManualDeskewTransform((int)(dlg.Angle * 10.0)));
					}
				}
			}
		}

		private void manualDeskewToolStripButton_Click(object sender, EventArgs e)
		{
			DoDeskewByAngle();
		}

		private void applicationOptionToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The previous mode is kept so UpdateMainUIMode runs only when the dialog changed it.
			// The job-setting controls are re-enabled or disabled even when the dialog is
			// cancelled.
			int prevMode = DocumentCaptureCore.AppGlobalSettings.Instance.AppUIMode;

			using(AppOptionForm form = new AppOptionForm())
			{
				if(form.ShowDialog(this) == DialogResult.OK)
				{
					if(prevMode != DocumentCaptureCore.AppGlobalSettings.Instance.AppUIMode)
						UpdateMainUIMode();
				}
				// 有効状態を再設定する。
				jobSettingButton.Enabled = jobSettingToolStripMenuItem.Enabled = ! DocumentCaptureCore.AppGlobalSettings.Instance.IsJobSettingProtected;
			}
		}

		private void autoDeskewToolStripButton_Click(object sender, EventArgs e)
		{
			DoTransform(new AutDeskewTransform());
		}

		private void UpdateMainUIMode()
		{
		}
		#region IRecognitionResultWindow メンバー

		/// <summary>
		/// When called off the UI thread, Invoke marshals the confirmation onto the form's thread
		/// and blocks until it returns, and its object result is cast back to DialogResult.
		/// </summary>
		public DialogResult ShowConfirmation(IImageFilterSetting setting, IImageDatabase database, bool isSeparator)
		{
			if(InvokeRequired)
			{
				return (DialogResult)this.Invoke(new ShowConfirmationDelegate(JobSeparationFilterManager.ShowFilterResultConfirmation),
					this, setting, database, isSeparator);
			}
			else
			{
				return JobSeparationFilterManager.ShowFilterResultConfirmation(this, setting, database, isSeparator);
			}
		}

		#endregion

		private void helpToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			DocumentCaptureCore.HelpUtility.ShowHelp(this, 0);
		}

		private void undoToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The queue is cleared right after the undo, so a second undo has nothing to apply
			// until new undo data is recorded.
			undoDataManager.Undo(imageDatabase);
			undoDataManager.ClearQueue();
			RefreshAllViews();
			isDirty = true;
		}

		private void pageHorizontalScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			mainPanel.Invalidate();
		}

		private void pageHorizontalScrollBar_ValueChanged(object sender, EventArgs e)
		{
			mainPanel.Invalidate();
		}

		private void thumbnailListView_DrawItem(object sender, DrawListViewItemEventArgs e)
		{
			// Any exception while drawing one item is swallowed, so that item may be left partly
			// drawn while the rest of the list still paints.
			try
			{
				DrawImageThumbnail(e);
			}
			catch(OutOfMemoryException)
			{
			}
			catch
			{
			}
		}

		private void imageDatabase_ThumbnailCreated(object sender, EventArgs e)
		{
			try
			{
				// The event may arrive after the list has been disposed, so that case is checked
				// before repainting.
				if(thumbnailListView != null && !thumbnailListView.IsDisposed)
				{
					thumbnailListView.Invalidate();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Each cell has a 128-pixel square at the top, scaled by UIScaleFactor in high-DPI mode.
		/// The thumbnail is centred across the cell and centred vertically in that square, and the
		/// page number is drawn below from 130 pixels down. Example at scale 1.5: the square is
		/// 192, a 100x80 thumbnail is drawn 150x120, and its top offset is (192-120)/2 = 36. A null
		/// thumbnail leaves the square empty for this paint; imageDatabase_ThumbnailCreated
		/// repaints the list later.
		/// </summary>
		private void DrawImageThumbnail(DrawListViewItemEventArgs e)
		{
			if (thumbnailListView.Items[e.ItemIndex].Selected)
			{
				DrawThumbnailSelection(e);
			}

			if (imageDatabase != null)
			{
				Image img = imageDatabase.GetCachedThumbnailAsync(e.ItemIndex);
				if (img != null)
				{
					Rectangle imgRect = Rectangle.Empty;
					if (IsHighDpiMode)
					{
						int baseRectWidth = (int)(128 * UIScaleFactor);
						int imageWiduth = (int)(img.Width * UIScaleFactor);
						int imageHeight = (int)(img.Height * UIScaleFactor);

						imgRect = new Rectangle(
							e.Bounds.Left + ( e.Bounds.Width - imageWiduth ) / 2,
							e.Bounds.Top + ( baseRectWidth - imageHeight ) / 2,
							imageWiduth,
							imageHeight);
					}
					else
					{
						imgRect = new Rectangle(
							e.Bounds.Left + ( e.Bounds.Width - img.Width ) / 2,
							e.Bounds.Top + ( 128 - img.Height ) / 2,
							img.Width,
							img.Height);
					}

					e.Graphics.DrawImage(img,
						imgRect,
						new Rectangle(0, 0, img.Width, img.Height),
						GraphicsUnit.Pixel);
				}
			}

			Rectangle numberRect = Rectangle.Empty;
			if (IsHighDpiMode)
			{
				int margin = (int)(130 * UIScaleFactor);
				numberRect = new Rectangle(
					e.Bounds.Left,
					e.Bounds.Top + margin,
					e.Bounds.Width,
					e.Bounds.Height - margin);
			}
			else
			{
				numberRect = new Rectangle(
					e.Bounds.Left,
					e.Bounds.Top + 128 + 2,
					e.Bounds.Width,
					e.Bounds.Height - 128 - 2);
			}

			using(StringFormat sf = new StringFormat(StringFormat.GenericDefault))
			{
				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Near;
				e.Graphics.DrawString(e.Item.Text, thumbnailListView.Font, Brushes.White, numberRect, sf);
			}
		}

		/// <summary>
		/// Drawn before the thumbnail, so the image sits on top. It fills a half-transparent bluish
		/// 128-pixel square (scaled in high-DPI mode) centred horizontally, outlines it with the
		/// same colour, then adds a translucent white outline inset by one pixel.
		/// </summary>
		private void DrawThumbnailSelection(DrawListViewItemEventArgs e)
		{
			using(SolidBrush backBrush = new SolidBrush(Color.FromArgb(128, 200, 200, 250)))
			{
				Rectangle rect = Rectangle.Empty;
				if (IsHighDpiMode)
				{
					int selectedRectSize = (int)(128 * UIScaleFactor);
					rect = new Rectangle(
						(e.Bounds.Left + e.Bounds.Right) / 2 - (int)(selectedRectSize / 2),
						e.Bounds.Top,
						selectedRectSize,
						selectedRectSize);
				}
				else
				{
					rect = new Rectangle(
						(e.Bounds.Left + e.Bounds.Right) / 2 - 128 / 2,
						e.Bounds.Top,
						128,
						128);
				}
				e.Graphics.FillRectangle(backBrush, rect);

				using(Pen pen = new Pen(backBrush))
				{
					e.Graphics.DrawRectangle(pen, rect);
					rect.X += 1; rect.Width -= 2; rect.Y += 1; rect.Height -= 2;
					using(Pen whitePen = new Pen(Color.FromArgb(128, 255, 255, 255)))
					{
						e.Graphics.DrawRectangle(whitePen, rect);
					}
				}
			}
		}

		private void scanToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			// The scan settings entry is hidden only when a device reports SupportCustomUI. With
			// no project manager or no device it stays visible.
			if(projectManager != null && projectManager.Device != null && projectManager.Device.Capability.SupportCustomUI)
			{
				scanSettingToolStripMenuItem.Visible = false;
			}
			else
			{
				scanSettingToolStripMenuItem.Visible = true;
			}
		}

		private void basicModeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The two scan-mode items are kept mutually exclusive, and ScanUIMode records the
			// choice as 0 or 1.
			basicModeToolStripMenuItem.Checked = true;
			useMIVOLIXScanToolStripMenuItem.Checked = false;
			DocumentCaptureCore.AppGlobalSettings.Instance.ScanUIMode = 0;
		}

		private void useMIVOLIXScanToolStripMenuItem_Click(object sender, EventArgs e)
		{
			basicModeToolStripMenuItem.Checked = false;
			useMIVOLIXScanToolStripMenuItem.Checked = true;
			DocumentCaptureCore.AppGlobalSettings.Instance.ScanUIMode = 1;
		}

		#region IJobToolState メンバー

		public bool ToolbarVisible
		{
			get { return showJobToolbarStripMenuItem.Checked; }
		}

		#endregion
		
		private void switchToSimpleModeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Both values are set before Close, so they are already in place once the form has
			// closed.
			ShouldSwitchMode = true;
			DocumentCaptureCore.AppGlobalSettings.Instance.TaskLauncherMode = 1;
			Close();
		}

		private void mainPanel_WheelZoom(object sender, MouseEventArgs e)
		{
			// A positive wheel delta zooms in; zero or negative zooms out.
			if(e.Delta > 0)
			{
				ZoomIn();
			}
			else
			{
				ZoomOut();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{

				components.Dispose();
				// imageDatabase and undoDataManager are released only inside the
				// disposing-and-components check, together with components.
				if(imageDatabase != null)
				{
					imageDatabase.Dispose();
				}
				if(undoDataManager != null)
				{
					undoDataManager.Dispose();
					undoDataManager = null;
				}
			}
			base.Dispose(disposing);
		}
	}
}
