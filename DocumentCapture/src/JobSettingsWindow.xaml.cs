/*
 * Code-behind for a modal job settings dialog that leads the user through five panels (scan, save,
 * index, destination, confirm) using navigation toggle buttons and Prev/Next buttons. Each select
 * method tells the view model which panel to show, refreshes the title, checks one toggle and
 * adjusts the OK, Prev and Next buttons. Saving always goes through UpdateJob, which writes the
 * destination choice into the project, checks actions against the device, copies log settings and
 * commits save settings. saveJob then checks the format and sets DialogResult, which
 * Window_Closing reads to decide whether to ask about saving. The test button runs the same update
 * and checks, then runs the job while the window is disabled.
 */
using DocumentCaptureCore;
using Mivolix.DocumentCaptureCore;
using Mivolix.DocumentCaptureCore.ImagingCore;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DocumentCapture
{
#pragma warning disable CA1001
	public partial class JobSettingsWindow : Window
#pragma warning restore CA1001
	{
		/// <summary>
		/// The setter hands each sub view model to its settings control and then rebinds
		/// DataContext, so the named controls must already exist, meaning after InitializeComponent
		/// has run.
		/// </summary>
		internal JobSettingsWindowViewModel ViewModel
		{
			get { return viewModel; }
			set
			{
				viewModel = value;

				scanSettingsControl.ViewModel = viewModel.ScanSettingsViewModel;
				saveSettingsControl.ViewModel = viewModel.SaveSettingsViewModel;
				indexSettingsControl.ViewModel = viewModel.IndexSettingsViewModel;
				destinationSettingsControl.ViewModel = viewModel.DestinationSettingsViewModel;
				confirmSettingsControl.ViewModel = viewModel.ConfirmSettingsViewModel;
				DataContext = viewModel;
			}
		}
		/// <summary>
		/// Created with the window so bindings work before a caller assigns ViewModel; the
		/// constructor only sets DataContext to it and does not wire the sub controls.
		/// </summary>
		private JobSettingsWindowViewModel viewModel = new JobSettingsWindowViewModel();
		// 縮小したときの高さ
		private const int CollapseHeight = 40;
		/// <summary>
		/// Open-file dialog filter made of label|pattern pairs separated by '|'; the first pair
		/// groups every extension under one localized label.
		/// </summary>
		private readonly string FileFilter = Properties.Resources.String_AllSupportedFile +
			"|*.jpg;*.bmp;*.tiff;*tif;*.jpe;*.jpeg;*.png;" +
			"|JPEG|*.jpg;*.jpe;*.jpeg" +
			"|BITMAP|*.bmp;" +
			"|TIFF|*.tiff;*.tif" +
			"|PNG|*.png";

		/// <summary>
		/// コンストラクター
		/// </summary>
		public JobSettingsWindow()
		{
			InitializeComponent();
			ApplicationUtility.SetLayout(this);

			DataContext = viewModel;

			ContentRendered += (s, e) => { jobNameText.Text = jobNameText.Text; };
		}

		private void ToolBar_Loaded(object sender, RoutedEventArgs e)
		{
			ApplicationUtility.HideToolBarOverflowGrip(sender);
		}
		/// <summary>
		/// スキャン設定のナビゲーションボタンをクリックしたときの処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void scanSettingsButton_Click(object sender, RoutedEventArgs e)
		{
			selectScanView();
		}
		/// <summary>
		/// スキャン設定画面表示
		/// </summary>
		private void selectScanView()
		{
			// The scan panel is the first step, so Prev is disabled here, while OK stays visible
			// so the job can be saved from any panel.
			viewModel?.SetScanView();
			viewModel?.UpdateTitle();
			scanSettingsButton.IsChecked = true;
			saveSettingsButton.IsChecked = false;
			indexSettingsButton.IsChecked = false;
			sendSettingsButton.IsChecked = false;
			confirmSettingsButton.IsChecked = false;
			okButton.Visibility = Visibility.Visible;
			prevButton.IsEnabled = false;
			nextButton.Content = Properties.Resources.String_Next;
		}

		/// <summary>
		/// 保存設定のナビゲーションボタンをクリックしたときの処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void saveSettingsButton_Click(object sender, RoutedEventArgs e)
		{
			selectSaveView();
		}

		/// <summary>
		/// 保存設定画面表示
		/// </summary>
		private void selectSaveView()
		{
			viewModel?.SetSaveView();
			viewModel?.UpdateTitle();
			scanSettingsButton.IsChecked = false;
			saveSettingsButton.IsChecked = true;
			indexSettingsButton.IsChecked = false;
			sendSettingsButton.IsChecked = false;
			confirmSettingsButton.IsChecked = false;
			okButton.Visibility = Visibility.Visible;
			prevButton.IsEnabled = true;
			nextButton.Content = Properties.Resources.String_Next;
		}
		/// <summary>
		/// インデックス設定のナビゲーションボタンをクリックしたときの処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void indexSettingsButton_Click(object sender, RoutedEventArgs e)
		{
			selectIndexView();
		}
		/// <summary>
		/// Index設定画面表示
		/// </summary>
		private void selectIndexView()
		{
			viewModel?.SetIndexView();
			viewModel?.UpdateTitle();
			scanSettingsButton.IsChecked = false;
			saveSettingsButton.IsChecked = false;
			indexSettingsButton.IsChecked = true;
			sendSettingsButton.IsChecked = false;
			confirmSettingsButton.IsChecked = false;
			okButton.Visibility = Visibility.Visible;
			prevButton.IsEnabled = true;
			nextButton.Content = Properties.Resources.String_Next;
		}
		/// <summary>
		/// 送信先設定のナビゲーションボタンをクリックしたときの処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void sendSettingsButton_Click(object sender, RoutedEventArgs e)
		{
			selectSendView();
		}
		/// <summary>
		/// 送信先設定画面表示
		/// </summary>
		private void selectSendView()
		{
			viewModel?.SetSendView();
			viewModel?.UpdateTitle();
			scanSettingsButton.IsChecked = false;
			saveSettingsButton.IsChecked = false;
			indexSettingsButton.IsChecked = false;
			sendSettingsButton.IsChecked = true;
			confirmSettingsButton.IsChecked = false;
			okButton.Visibility = Visibility.Visible;
			prevButton.IsEnabled = true;
			nextButton.Content = Properties.Resources.String_Next;
		}
		/// <summary>
		/// 現在の設定確認ボタンをクリックしたときの処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void confirmSettingsButton_Click(object sender, RoutedEventArgs e)
		{
			selectConfirmView();
		}
		/// <summary>
		/// 確認画面表示
		/// </summary>
		private void selectConfirmView()
		{
			// The file view is refreshed before switching so the confirm panel reflects the
			// current settings; Next becomes the save button and OK is hidden, since Next on this
			// panel calls saveJob.
			viewModel.UpdateVirtualFileView();
			viewModel?.SetConfirmView();
			viewModel?.UpdateTitle();
			scanSettingsButton.IsChecked = false;
			saveSettingsButton.IsChecked = false;
			indexSettingsButton.IsChecked = false;
			sendSettingsButton.IsChecked = false;
			confirmSettingsButton.IsChecked = true;
			okButton.Visibility = Visibility.Collapsed;
			prevButton.IsEnabled = true;
			nextButton.Content = Properties.Resources.SaveButton_Text;
		}
		/// <summary>
		/// OKボタンをクリックしたときの処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			saveJob();
		}

		private void RefreshActionDataStore()
		{
			// Rebuilds the project manager's action data store for the current device from the
			// destination control's action store.
			viewModel.ProjectManager.RefreshActionDataStore(viewModel.ProjectManager.Device, destinationSettingsControl.ViewModel.actionStore);
		}

		/// <summary>
		/// ジョブを更新
		/// </summary>
		private bool UpdateJob()
		{
			// Order matters: the store is refreshed and the destination selection is written into
			// the project before the name is trimmed and actions are checked against the device.
			RefreshActionDataStore();
			destinationSettingsControl.ViewModel.UpdateProject(viewModel.ProjectManager.ActionDataStore, viewModel.Project);

			TrimName();

			// デバイスによって使えなくなるアクションをチェック
			var content = viewModel.ValidateActionSettings();
			// A non-empty message means some configured action cannot be used with this device. OK
			// clears the destination with Guid.Empty and rewrites the project; Cancel returns to
			// the destination panel and returns false, so nothing is saved.
			if (!String.IsNullOrEmpty(content))
			{
				if (MessageBox.Show(Window.GetWindow(this),
					content,
					Properties.Resources.String_AppName,
					MessageBoxButton.OKCancel,
					MessageBoxImage.Asterisk,
					MessageBoxResult.OK,
					ProjectUtility.GetMessageBoxOptions()) == MessageBoxResult.OK) // 続行
				{
					// メッセージを表示して続行する場合
					// 送信先設定を初期化してジョブを保存する
					destinationSettingsControl.ViewModel.SelectActionType(Guid.Empty);
					destinationSettingsControl.ViewModel.UpdateProject(viewModel.ProjectManager.ActionDataStore, viewModel.Project);
				}
				else // キャンセル
				{
					selectSendView();
					return false;
				}
			}

			// Log settings live in the index view model and are copied into the project here on
			// every save or test.
			viewModel.Project.LogSettings = viewModel.IndexSettingsViewModel.LogSettings;
			viewModel.Project.LogOutputSettings = viewModel.IndexSettingsViewModel.LogOutputSettings;

			// 保存設定を反映していないケースがあるので最後に呼ぶ
			saveSettingsControl?.ViewModel?.ForceSaveSettings();

			return true;
		}

		/// <summary>
		/// コントロールするプロパティの確定処理
		/// </summary>
		private void saveJob()
		{
			//プロパティの確定処理
			if (UpdateJob() && viewModel.IsValidFormat(this))
			{
				// When the window was opened with ShowDialog, setting DialogResult closes it, and
				// Window_Closing then sees the job as saved and does not prompt.
				DialogResult = true;
			}
		}

		private void prevButton_Click(object sender, RoutedEventArgs e)
		{
			// Scan has no case because it is the first panel; default leaves the view unchanged.
			switch (ViewModel.GetCurrentPanelView())
			{
				case JobSettingsWindowViewModel.PanelViewMode.Save:
					selectScanView();
					break;
				case JobSettingsWindowViewModel.PanelViewMode.Index:
					selectSaveView();
					break;
				case JobSettingsWindowViewModel.PanelViewMode.Destination:
					selectIndexView();
					break;
				case JobSettingsWindowViewModel.PanelViewMode.Confirm:
					selectSendView();
					break;
				default:
					break;
			}
		}

		private void nextButton_Click(object sender, RoutedEventArgs e)
		{
			// On Confirm, Next acts like OK; every other case moves one panel forward in the fixed
			// order scan, save, index, destination, confirm.
			switch (ViewModel.GetCurrentPanelView())
			{
				case JobSettingsWindowViewModel.PanelViewMode.Scan:
					selectSaveView();
					break;
				case JobSettingsWindowViewModel.PanelViewMode.Save:
					selectIndexView();
					break;
				case JobSettingsWindowViewModel.PanelViewMode.Index:
					selectSendView();
					break;
				case JobSettingsWindowViewModel.PanelViewMode.Destination:
					selectConfirmView();
					break;
				case JobSettingsWindowViewModel.PanelViewMode.Confirm:
					// OKボタンと同様の処理
					saveJob();
					break;
				default:
					break;
			}
		}
		private void TrimName()
		{
			if (viewModel.Project != null)
			{
				viewModel.Project.Name = viewModel.Project.Name.Trim();
			}
		}

		#region 表示時にスキャン設定を表示する
		/// <summary>
		/// Opening on the scan panel makes the toggle states and Prev/Next/OK buttons consistent
		/// from the first frame.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			//設定ウィンドウを開いたときは、スキャン設定を表示
			selectScanView();
		}

		#endregion

		#region キャンセルボタンが押されたときに保存するか確認する
		/// <summary>
		/// IsEnabled is false while a test job runs, and an invalid job name also blocks closing.
		/// Otherwise an unsaved dialog asks Yes/No/Cancel: Yes saves and cancels the close if
		/// saving failed, leaving DialogResult null; No closes without saving; Cancel keeps the
		/// window open.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// 「ジョブ設定」が実行中は閉じられないように
			if (!(IsEnabled) || !viewModel.HasValidJobName)
			{
				e.Cancel = true;
				return;
			}

			if (DialogResult != true) // 保存していない場合
			{
				var result = MessageBox.Show(Window.GetWindow(this), Properties.Resources.String_SaveConfirm_Message, Properties.Resources.String_ChangeSettings,
						MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes, ProjectUtility.GetMessageBoxOptions());
				if (result == MessageBoxResult.Yes)
				{	// 保存
					saveJob();

					// 保存できなかった場合は閉じない
					if (DialogResult == null)
					{
						e.Cancel = true;
					}
				}
				else if (result == MessageBoxResult.No)
				{	// 保存せず終了
				}
				else if (result == MessageBoxResult.Cancel)
				{	// キャンセル
					e.Cancel = true;
				}
			}
		}
		#endregion
		#region アイコンを変更する
		private void jobIconSettingsMenu_Click(object sender, RoutedEventArgs e)
		{
			ShowJobIconSelector();
		}
		/// <summary>
		/// ジョブアイコンの選択処理
		/// </summary>
		private void ShowJobIconSelector()
		{
			// Any error while loading, resizing or encoding is swallowed by the empty catch, and
			// the project is not changed if the failure comes before the icon bytes are assigned.
			var dialog = new OpenFileDialog();
			dialog.Filter = FileFilter;
			if (dialog.ShowDialog() == true)
			{
				try
				{
					IBitmapImage image = DcBitmapFactory.CreateBitmap(dialog.FileName);
					// アスペクト比から縮小率を求め72x72内に縮小する
					float ratioW = 72.0F / image.PixelWidth;
					float ratioH = 72.0F / image.PixelHeight;
					float ratio = Math.Min(ratioW, ratioH);
					ratioW = image.PixelWidth * ratio;
					ratioH = image.PixelHeight * ratio;
					image = image.ResizeImage(
							(int)Math.Round(ratioW),
							(int)Math.Round(ratioH), DcBitmapScalingMode.HighQualityBicubic);
					using (var stream = new MemoryStream())
					{
						// The resized image is stored as PNG bytes in the project, JobIconIndex is
						// set to -1 next to them, and LoadJobIcons reloads the icon list
						// afterwards.
						DcBitmapEncoder.Save(image, stream, ImageFileType.PNG, new Dictionary<string, string>());
						viewModel.Project.JobIconData = stream.ToArray();
						viewModel.Project.JobIconIndex = -1;
					}
					viewModel.LoadJobIcons();
				}
				catch
				{
				}
			}
		}
		#endregion

		/// <summary>
		/// A test run first asks for confirmation, then performs the same UpdateJob and
		/// IsValidFormat steps as saving, without setting DialogResult.
		/// </summary>
		private async void testButton_Click(object sender, RoutedEventArgs e)
		{
			// メッセージテキスト生成
			var msg = Properties.Resources.String_JobSetting_TestMessage;

			// メッセージダイアログ表示
			if (MessageBox.Show(this, msg, Properties.Resources.TestScanButton_Text,
				MessageBoxButton.YesNo, MessageBoxImage.Question,
				MessageBoxResult.Yes,
				ProjectUtility.GetMessageBoxOptions()) != MessageBoxResult.Yes)
			{
				return;
			}

			if (!(UpdateJob()))
			{
				return;
			}

			if (!(viewModel.IsValidFormat(this)))
			{
				return;
			}

			// Disabling the window blocks further input and makes Window_Closing refuse to close
			// until the run ends.
			this.IsEnabled = false;
			try
			{
				var manager = viewModel.ProjectManager;
				ProjectInfo project = viewModel.Project;

				// Analytics labels are set for a test job scan; the connection detail is 0 for USB
				// and 1 for network.
				GoogleAnalytics4.GA_LabelScanner = manager.Device.DriverInfo.Name;
				GoogleAnalytics4.GA_LabelConnection = manager.Device.isConnectUSB ? GALabel.CONNECTION_USB : GALabel.CONNECTION_NETWORK;
				GoogleAnalytics4.GA_CategoryScan = GALabel.SCAN_JOB;
				GoogleAnalytics4.GA_LabelMethod = GALabel.METHOD_TEST;
				GoogleAnalytics4.SCAN_DETAIL_SCAN = (int)GoogleAnalytics4.ScanDetailButton.SCAN_TEST;
				GoogleAnalytics4.SCAN_DETAIL_CONNECTION = GoogleAnalytics4.GA_LabelConnection == GALabel.CONNECTION_USB ? 0 : 1;
				GoogleAnalytics4.SCAN_DETAIL_METHOD = (int)GoogleAnalytics4.ScanDetailMethod.JOB_TEST;

				// Depending on the project, the job runs either inside a modal preview window or
				// behind a progress dialog.
				if (JobContext.GetIsPreviewWindowMode(project))
				{
					var previewWindow = new ScanPreviewWindow();
					await previewWindow.StartJobAsDialog(manager.Device, project, Window.GetWindow(this));
				}
				else
				{
					// 処理中ダイアログ
					var dialog = new JobProgressDialog();
					dialog.Owner = this;
					var jobContext = ApplicationUtility.CreateJobContext(this, manager.Device, project, dialog.ViewModel);
					dialog.ViewModel.CloseButtonClicked += (o, a) => dialog.DialogResult = true;

					// The job runs on the thread pool and closes the dialog through the Dispatcher
					// when it finishes. ShowDialog returns when either that happens or the close
					// button sets DialogResult, and awaiting the task afterwards waits for the job
					// and re-raises its exceptions.
					var task = Task.Run(async () =>
					{
						await ApplicationUtility.DoStartJob(jobContext, manager, dialog.ViewModel);
						await Dispatcher.InvokeAsync(() => dialog.DialogResult = true);
					});

					// ダイアログ表示
					dialog.ShowDialog();

					// ジョブ処理の待機
					await task;
				}
			}
			catch (OperationCanceledException) // ユーザによるキャンセル時
			{
			}
			catch (AggregateException ex) when (ex.InnerException?.GetType() == typeof(TaskCanceledException) || ex.InnerException.GetType() == typeof(OperationCanceledException)) // ユーザによるキャンセル時
			{
			}
			catch (Exception ex)
			{
				// Cancellations caught above end silently; any other failure is logged here, and
				// in both cases execution reaches the line that re-enables the window.
				DCPLog.Error(ex);
			}
			this.IsEnabled = true;
		}

		private void helpButton_Click(object sender, RoutedEventArgs e)
		{
			// Falls back to the general job settings topic when no navigation toggle is checked;
			// otherwise the first checked toggle in panel order picks the topic.
			int helpSubNo = (int)HelpSubNo.JobSetting;

			if (scanSettingsButton.IsChecked == true)
			{
				helpSubNo = (int)HelpSubNo.JS_ScanSettings;
			}
			else if (saveSettingsButton.IsChecked == true)
			{
				helpSubNo = (int)HelpSubNo.JS_SaveSettings;
			}
			else if (indexSettingsButton.IsChecked == true)
			{
				helpSubNo = (int)HelpSubNo.JS_IndexSettings;
			}
			else if (sendSettingsButton.IsChecked == true)
			{
				helpSubNo = (int)HelpSubNo.JS_SendSettings;
			}
			else if (confirmSettingsButton.IsChecked == true)
			{
				helpSubNo = (int)HelpSubNo.JS_Confirm;
			}

			HelpUtility.ShowHelpOnBrowser(helpSubNo);
		}
	}
}
