/*
 * Runs a capture project or a file action on a background delegate while this dialog shows its
 * progress, result and any error text. The first constructor prepares a project run through
 * TaskProc, which starts at once when standalone and otherwise waits for DoTask; the second runs
 * an action over a file list through ActionProc. Progress events raised on the worker thread wait
 * for the form to exist and are then marshalled to the UI thread, where they update the label and
 * progress bar. When the worker ends, EndTaskCallback reaches DoFinish, which calls EndInvoke,
 * shows the outcome and either closes the form or offers the close button. The worker writes
 * errorMessage, errorLevel, isCancelled and currentAction, and the UI thread reads them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Mivolix.Action;
using DocumentCapture;
using JobRunner.Properties;

namespace DocumentCaptureCore
{
	internal partial class BatchJobForm : Form , IRecognitionResultWindow
	{
		#region プロパティ

		/// <summary>
		/// WCFのEndpointUIDを取得・設定します。<br />
		/// 自身と関連した処理をEvent受信者に識別させることに用います。
		/// </summary>
		public string EventUid { get; set; }

		#endregion

		#region アクションを実行開始したことを示すイベントの宣言

		/// <summary>
		/// アクション実行が開始されたタイミングのイベントを宣言したEventHandler
		/// </summary>
		public event EventHandler ActionStarted;

		#endregion

		#region JobRunnerの戻り値を取得・設定するためのプロパティ
		/// <summary>
		/// Both constructors preset this to Cancel, and only a normal return from RunProject in
		/// TaskProc overwrites it, so action runs and project runs that throw report Cancel.
		/// </summary>
		public ProjectResultCode ResultCode { get; set; }
		#endregion

		#region ファイル処理実行用デリゲータの型宣言
		/// <summary>運用実行デリゲート</summary>
		/// <param name="projectInfo">プロジェクトデータ</param>
		internal delegate void FileProcessDelegate(ProjectInfo projectInfo);
		#endregion

		#region 確認ダイアログ表示用デリゲータの型宣言
		/// <summary>ダイアログ表示</summary>
		/// <param name="window">表示のparent</param>
		/// <param name="setting">フィルター設定</param>
		/// <param name="databse">ファイル情報</param>
		/// <param name="isSeparator">分離方法を変更するならtrue</param>
		/// <returns></returns>
		private delegate DialogResult ShowConfirmationDelegate(IWin32Window window, IImageFilterSetting setting, IImageDatabase databse, bool isSeparator);
		#endregion
		#region ジョブ実行進捗報告用コールバッククラスの宣言

		/// <summary>ジョブの実行状況を通知するクラスの宣言</summary>
		private class TaskProgress : IProjectProgressCallback
		{
			#region メンバー変数

			#region 確認UI
			/// <summary>分離結果確認UI</summary>
			public IRecognitionResultWindow ConfirmationUI { get; set; }
			#endregion

			//----------------------------------------------------
			#region 保存処理イベントハンドラー
			/// <summary>保存処理イベントハンドラー</summary>
			public System.ComponentModel.ProgressChangedEventHandler SaveProgressChangedEvent
			{
				get;
				protected set;
			}
			#endregion

			#region アクション実行イベントハンドラー
			/// <summary>アクション実行イベントハンドラー</summary>
			public System.ComponentModel.ProgressChangedEventHandler ActionProgressChangedEvent
			{
				get;
				protected set;
			}
			#endregion

			#region プレフィルタリングイベントハンドラー
			/// <summary>プレフィルタリングイベントハンドラー</summary>
			public System.ComponentModel.ProgressChangedEventHandler PrefilterProgressChangedEvent
			{
				get;
				protected set;
			}

			#endregion

			#endregion

			#region コンストラクタ

			/// <summary>コンストラクタ</summary>
			/// <param name="prefilterHandler">プレフィルタリングイベントの発生オブジェクト</param>
			/// <param name="saveHandler">保存処理イベントの発生オブジェクト</param>
			/// <param name="actionHandler">アクション実行イベントの発生オブジェクト</param>
			public TaskProgress(System.ComponentModel.ProgressChangedEventHandler prefilterHandler,
								ProgressChangedEventHandler saveHandler,
								ProgressChangedEventHandler actionHandler)
			{
				// TaskProc passes save_ProgressChanged, action_ProgressChanged and
				// prefilter_ProgressChanged here, so these properties lead back into this form.
				this.PrefilterProgressChangedEvent = prefilterHandler;
				this.SaveProgressChangedEvent = saveHandler;
				this.ActionProgressChangedEvent = actionHandler;
			}

			#endregion
		}

		#endregion

		#region ターゲットファイルリストをアクションに通知するクラスの宣言

		/// <summary>アクションの対象ファイル情報を示すクラスの宣言</summary>
		private class TargetFileInto : IFileInfo
		{
			#region プロパティ
			/// <summary>  ファイル名 </summary>
			/// <returns> ファイル名</returns>
			public string FileName { get; set; }
				#endregion

			#region コンストラクタ

			/// <summary>コンストラクタ</summary>
			/// <param name="fileName">ファイル名</param>
			public TargetFileInto(string fileName)
			{
				FileName = fileName;
			}

			#endregion

			#region メソッド
				/// <summary>  プロパティ情報取得 </summary>
				/// <param name="name">プロパティ名</param>
				/// <returns>プロパティ情報</returns>
			public Object GetProperty(string name)
			{
				// Every name yields null; only FileName carries data to the action.
				return null;
			}

			#endregion

		}

		#endregion

		/// <summary>正常:0	情報:1 エラー:2</summary>
		private enum ErrorLevel
		{
			/// <summary>
			/// errorLevel is never initialised, so it starts at None and stays there unless a run
			/// records a message.
			/// </summary>
			None = 0,
			Info,
			Error,
		}

		/// <summary>プロジェクト運用の実行結果メッセージを保持する変数</summary>
		private String errorMessage = string.Empty;

		/// <summary>ジョブの実行が停止されていたらtrue</summary>
		private bool isCancelled = false;

		/// <summary>UIを単独で実行させるか?</summary>
		private bool runAsStandalone = true;

		/// <summary>親ウインドウのハンドルを保持する変数</summary>
		private IntPtr parentWindowHandle = IntPtr.Zero;

		/// <summary>アクションの中止のために使用する変数</summary>
		private IAction currentAction;

		/// <summary>ファイル実行デリゲータ</summary>
		private FileProcessDelegate delegateProc;

		/// <summary>	処理するプロジェクトデータ</summary>
		private ProjectInfo project;

		/// <summary>	端末情報</summary>
		private DeviceInfo deviceInfo;

		/// <summary>ジョブの実行結果を示すErrorLevel</summary>
		private ErrorLevel errorLevel;

		/// <summary>ジョブの実行結果確認ダイアログのデリゲート</summary>
		private IRecognitionResultWindow confirmationUI = null;

        /// <summary>アクション実行が開始されたことを示すフラグ</summary>
        public bool actionStarted = false;

		#region アクション実行時に使用する変数

		/// <summary>アクションの実行に使用するプロジェクトデータ</summary>
		private ProjectInfo actionProject;

		/// <summary>アクションを実行させるファイルを保持する変数</summary>
		private List<string> actionTargetFiles;

		/// <summary>アクションを実行するデフォルトフォルダー</summary>
		private string actionDir;

		/// <summary>ネットワークスキャンとして実行</summary>
		private bool isNetwork;

		#endregion

		#region コンストラクタ

		/// <summary>	コンストラクタ</summary>
		/// <param name="deviceInfo">	端末情報</param>
		/// <param name="projectInfo">プロジェクトデータ</param>
		/// <param name="runAsStandalone"></param>
		/// <param name="isNetwork">ネットワークスキャンか否か</param>
		public BatchJobForm(DeviceInfo deviceInfo, ProjectInfo projectInfo, bool runAsStandalone, bool isNetwork)
		{
			// Preset so that a run ending in an exception or a cancel still leaves a defined
			// result.
			ResultCode = ProjectResultCode.Cancel;

			this.deviceInfo = deviceInfo;
			this.project = projectInfo;
			this.isNetwork = isNetwork;

            AppEnvironment.Verify(deviceInfo);

			InitializeComponent();

			// With a null project the title keeps whatever the resources set.
			if (null != projectInfo)
			{
				this.Text = projectInfo.Name + " - " + Resources.Batch_Label;
			}

			this.resultLabel.Text = string.Empty;
			this.runAsStandalone = runAsStandalone;
			// Standalone runs start the worker inside the constructor, before the form has a
			// handle; progress handlers cover this with WaitUntilCreated. Otherwise the worker
			// starts only in DoTask.
			if (runAsStandalone)
			{
				parentWindowHandle = IntPtr.Zero;
				confirmationUI = this;
				this.runAsStandalone = runAsStandalone;
				delegateProc = new FileProcessDelegate(this.TaskProc);
				// BeginInvoke runs TaskProc on a thread-pool thread, and EndTaskCallback runs on
				// that thread when it returns.
				delegateProc.BeginInvoke(this.project, new AsyncCallback(EndTaskCallback), null);
			}
		}

		/// <summary>コンストラクタ</summary>
		/// <param name="pi">	プロジェクトデータ</param>
		/// <param name="actionDir">アクション実行の参照フォルダ</param>
		/// <param name="fileList">アクション実行のターゲットファイル</param>
		public BatchJobForm(ProjectInfo pi, string actionDir, List<string> fileList)
		{
			// This constructor leaves runAsStandalone at its initial true, so OnSizeChanged pins
			// the form to the corner and DoFinish closes it after a clean run; deviceInfo and
			// confirmationUI stay null.
			InitializeComponent();
			ResultCode = ProjectResultCode.Cancel;

			if (null != pi)
			{
				this.Text = pi.Name + " - " + Resources.Batch_Label;
			}
			this.resultLabel.Text = string.Empty;

			this.actionDir = actionDir;
			actionProject = pi;
			actionTargetFiles = fileList;

			// The action starts at once, with no DoTask call needed.
			delegateProc = new FileProcessDelegate(this.ActionProc);
			delegateProc.BeginInvoke(this.actionProject, new AsyncCallback(this.EndTaskCallback), null);
		}

		#endregion

		#region イベントハンドラ

        /// <summary>
        /// ビュー表示開始のイベントハンドラ
        /// </summary>
		public void billboard_StartEvent()
        {
        }
		#endregion

		#region Overrideメソッド

		/// <summary>リサイズ終了</summary>
		/// <param name="e"></param>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);

			//一人で実行するとき、位置調整する
			if (this.runAsStandalone)
			{
				// Pins the form flush to the bottom-right of the working area; with a 1920x1040
				// area and a 400x200 form the location becomes (1520, 840).
				int displayOriginX = Screen.GetWorkingArea(this).Width - this.Bounds.Width;
				int displayOriginY = Screen.GetWorkingArea(this).Height - this.Bounds.Height;

				this.Location = new Point(displayOriginX, displayOriginY);
			}
		}

		#endregion

		#region プロセスビューの更新イベント処理

		/// <summary>フォームの作成待ちを実行するメソッド</summary>
		private void WaitUntilCreated()
		{
			// 30秒待ってだめならあきらめます
			int countNum = 0;
			// Polls every 10 ms for up to 3000 tries (about 30 seconds), then returns quietly, and
			// the caller goes on to Invoke either way.
			while (!this.Created)
			{
				System.Threading.Thread.Sleep(10);
				if (countNum >= 3000)
				{
					return;
				}
				countNum++;
			}
		}

		/// <summary>プレフィルタ処理のタスクイベントハンドラ</summary>
		/// <param name="sender">処理発生オブジェクト</param>
		/// <param name="e">イベント情報</param>
		private void prefilter_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			MethodInvoker method = null;

			// Progress arrives on the worker thread; Invoke blocks the worker until the UI update
			// has run, so updates apply in order.
			if (this.InvokeRequired)
			{
				WaitUntilCreated();
				method = method ?? new MethodInvoker(() =>
				{
					DoFilterProgress(sender, e);
				});
				this.Invoke(method);
				return;
			}
			DoFilterProgress(sender, e);
		}

		/// <summary>保存処理のタスクイベントハンドラ</summary>
		/// <param name="sender">処理発生オブジェクト</param>
		/// <param name="e">イベント情報</param>
		private void save_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			MethodInvoker method = null;

			if (this.InvokeRequired)
			{
				WaitUntilCreated();
				method = method ?? new MethodInvoker(() =>
				{
					DoSaveProgress(sender, e);
				});
				this.Invoke(method);
				return;
			}
			DoSaveProgress(sender, e);
		}

		/// <summary>運用のアクション実行タスクイベントハンドラ</summary>
		/// <param name="sender">実行オブジェクト</param>
		/// <param name="e">イベント情報</param>
		private void action_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			MethodInvoker method = null;

			// Runs on the calling thread before marshalling, so ActionStarted subscribers run on
			// the worker thread when the worker reports.
			this.InvokeActionStart();

			if (this.InvokeRequired)
			{
				WaitUntilCreated();
				method = method ?? new MethodInvoker(() =>
				{
					DoActionProgress(sender, e);
				});
				this.Invoke(method);
				return;
			}
			DoActionProgress(sender, e);
		}

		/// <summary>
		/// アクション実行の開始をセットして、アクション実行が開始したタイミングのイベントをコールします。
		/// </summary>
		private void InvokeActionStart()
		{
			// The flag lets the event fire only on the first call; the sender passed is EventUid,
			// not the form.
			if (!this.actionStarted)
			{
				if (this.ActionStarted != null)
				{
					this.ActionStarted(this.EventUid, EventArgs.Empty);
				}

				this.actionStarted = true;
			}
		}

		/// <summary>保存処理の進行プロセスビュー更新処理</summary>
		/// <param name="sender">処理発生オブジェクト</param>
		/// <param name="e">イベント情報</param>
		private void DoSaveProgress(object sender, ProgressChangedEventArgs e)
		{
			this.processLabel.Text = Resources.Saving_Label;
			this.saveProgress.Visible = true;
			// ProgressBar.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, so
			// reported percentages must fall in that range.
			this.saveProgress.Value = e.ProgressPercentage;
		}

		/// <summary>運用のアクション実行の進行プロセスビュー更新処理</summary>
		/// <param name="sender">実行オブジェクト</param>
		/// <param name="e">イベント情報</param>
		private void DoActionProgress(object sender, ProgressChangedEventArgs e)
		{
			// A 0% report sent by an IAction records it as currentAction, which cancelButton_Click
			// can then cancel, and swaps the close button for the cancel button.
			if (e.ProgressPercentage == 0)
			{
				if (sender is Mivolix.Action.IAction)
				{
					currentAction = (IAction)sender;
					this.buttonLayoutPanel.Visible = true;
					this.closeButton.Visible = false;
					this.cancelButton.Visible = true;
                }
			}
			this.processLabel.Text = Resources.Processing_Label;
			this.saveProgress.Visible = true;
			this.saveProgress.Value = e.ProgressPercentage;
		}

		/// <summary>プレフィルタ処理の進行プロセスビュー更新処理</summary>
		/// <param name="sender">処理発生オブジェクト</param>
		/// <param name="e">イベント情報</param>
		private void DoFilterProgress(object sender, ProgressChangedEventArgs e)
		{
			this.processLabel.Text = Resources.Analysing_Label;
			this.saveProgress.Visible = true;
			this.saveProgress.Value = e.ProgressPercentage;
		}

		#endregion

		#region ファイル命名を促すイベントの処理

		/// <summary>排他的の呼び出し処理を実行するメソッドの呼び出し</summary>
		/// <returns> ファイル命名の方法</returns>
		private FileNameCreationMode DoFileNamePrompt()
		{
			if (this.InvokeRequired)
			{
				WaitUntilCreated();
				// Blocks the worker until the user closes the prompt on the UI thread; Invoke
				// returns object, hence the cast.
				return (FileNameCreationMode)this.Invoke(new FileNameRequiredDelegate(this.FileNamePrompt));
			}
			else
			{
				return this.FileNamePrompt();
			}
		}

		/// <summary>プロジェクト運用処理でファイル命名が必要になったときに処理待ちするメソッド</summary>
		/// <returns> 処理後のファイル命名作成方法</returns>
		private FileNameCreationMode FileNamePrompt()
		{
			// Shown modal over this form; the Mode it holds after closing is returned whatever
			// button closed it.
			using (FileNamePromptForm fileNamePromptForm = new FileNamePromptForm())
			{
				fileNamePromptForm.ShowDialog(this);
				return fileNamePromptForm.Mode;
			}
		}

		#endregion

		#region プロジェクト処理非同期実行の処理

		/// <summary>Start the project</summary>
		/// <param name="pi">Target project information</param>
		private void TaskProc(ProjectInfo pi)
		{
			#region タスクの実行に使用するイベントハンドラの生成
			//進捗状況画面のイベントをセットする
			// 保存イベントをセットする
			var save = new System.ComponentModel.ProgressChangedEventHandler(this.save_ProgressChanged);
			// アクション処理イベントをセットする
			var action = new ProgressChangedEventHandler(this.action_ProgressChanged);
			// プレフィルタ処理イベントをセットする
			var prefilter = new ProgressChangedEventHandler(this.prefilter_ProgressChanged);

			// ConfirmationUI is this form unless DoTask was given another window.
			TaskProgress progress = new TaskProgress(prefilter, save, action);
			progress.ConfirmationUI = confirmationUI;

			#endregion

			try
			{
				// Blocks this worker thread for the whole run; file-name requests go through
				// DoFileNamePrompt, which marshals to the UI thread.
				ProjectResultCode retCode = JobRunnerImpl.RunProject(parentWindowHandle,
																	  deviceInfo,
																	  pi,
																	  progress,
																	  new FileNameRequiredDelegate(this.DoFileNamePrompt),
                                                                      isNetwork);

				// Only NoDocument and MergeCancel record a message; any other returned code leaves
				// errorLevel at None, which DoFinish treats as success.
				if (ProjectResultCode.NoDocument == retCode)
				{
					errorMessage = Resources.Message_NoDocument;
					errorLevel = ErrorLevel.Error;
				}

				if (ProjectResultCode.MergeCancel == retCode)
				{
					errorMessage = Resources.Message_Error_ConfirmationIgnore;
					// Info still shows the completion text, but because it is not None a
					// standalone form stays open so the message can be read.
					errorLevel = ErrorLevel.Info;
				}

				this.ResultCode = retCode;
			}
            catch(Mivolix.Action.ActionException ex)
			{
				errorMessage = ex.Message;
				errorLevel = ErrorLevel.Error;
			}
			catch (OperationCanceledException)
			{
				// A cancel records no message; DoFinish sees isCancelled and closes the form.
				isCancelled = true;
			}
			catch (Exception)
			{
				errorMessage = Resources.Message_UnknownError;
				errorLevel = ErrorLevel.Error;
			}

			// Cleared so the cancel button no longer reaches an action that has ended.
			currentAction = null;
        }

		/// <summary>アクションを実行する。</summary>
		/// <param name="pi">対象のプロジェクト設定</param>
		private void ActionProc(ProjectInfo pi)
		{
			// アクション処理イベントをセットする
			var action = new ProgressChangedEventHandler(this.action_ProgressChanged);
			try
			{
				// An empty list passes an empty array; a null list throws inside the try and ends
				// as Message_UnknownError.
				List<IFileInfo> tf = new List<IFileInfo>();
				foreach (string f in this.actionTargetFiles)
				{
					tf.Add(new TargetFileInto(f));
				}
				// アクションの実行
				JobRunnerImpl.RunAction(this.actionDir, pi.Action, tf.ToArray(), action);
			}
            catch(Mivolix.Action.ActionException ex)
            {
				errorMessage = ex.Message;
				errorLevel = ErrorLevel.Error;
			}
			catch (OperationCanceledException)
			{
				isCancelled = true;
			}
			catch (Exception)
			{
				errorMessage = Resources.Message_UnknownError;
				errorLevel = ErrorLevel.Error;
			}
		}

		/// <summary>非同期処理が終了したイベント処理</summary>
		/// <param name="ar">非同期情報</param>
		private void EndTaskCallback(IAsyncResult ar)
		{
			MethodInvoker method = null;

			if (this.InvokeRequired)
			{
				WaitUntilCreated();
				method = method ?? new MethodInvoker(() =>
				{
					DoFinish(ar);
				});
				this.Invoke(method);
				return;
			}
			DoFinish(ar);
		}

		/// <summary>非同期処理の終了イベント</summary>
		/// <param name="ar">非同期情報</param>
		private void DoFinish(IAsyncResult ar)
		{
			// ActionStarted is raised here for runs that reported no action progress, unless the
			// run stopped for exceeding the maximum scan count.
			if (this.ResultCode != ProjectResultCode.CancelByMaxScanCountExceeded)
			{
				this.InvokeActionStart();
			}

			this.saveProgress.Visible = true;
			// Forces a full bar whatever the last reported percentage was.
			this.saveProgress.Value = 100;

			// 終了させる必要あり
			EndTask(ar);

			// Styling must come after EndTask so all worker results are final.
			SetErrorStyle();

			SetErrorMessage();

			// Closes on cancel, or after a clean run in standalone mode; Info and Error outcomes
			// keep the form open for reading.
			if (isCancelled || (ErrorLevel.None == errorLevel && runAsStandalone))
			{
				Close();
			}

			// Replaces the cancel button with the close button so the user dismisses the result.
			this.buttonLayoutPanel.Visible = true;
			this.cancelButton.Visible = false;
			this.closeButton.Visible = true;
		}

		/// <summary>非同期処理の終了処理メソッド</summary>
		/// <param name="ar">非同期情報</param>
		private void EndTask(IAsyncResult ar)
		{
			try
			{
				if (null != delegateProc)
				{
					// EndInvoke pairs the earlier BeginInvoke; clearing the delegate makes a
					// second call a no-op.
					delegateProc.EndInvoke(ar); // 終了させる必要あり
					delegateProc = null;
				}
			}
			catch
			{
				// スルーする
			}
		}
		#endregion

		#region スクロールバーの表示

		/// <summary>エラーメッセージのスクロールバーを表示する処理</summary>
		private void ShowScrollBar()
		{
			try
			{
				// Measures the text wrapped to the box width and adds a vertical scrollbar only
				// when it is taller than the box, e.g. 140 px of text in a 100 px box.
				using (Graphics gr = errorTextBox.CreateGraphics())
				{
					SizeF sf = gr.MeasureString(errorTextBox.Text, errorTextBox.Font,
											errorTextBox.ClientSize.Width);
					if (sf.Height > errorTextBox.ClientSize.Height)
					{
						errorTextBox.ScrollBars = ScrollBars.Vertical;
					}
				}
			}
			catch
			{
				// スルーする
			}
		}

		#endregion

		#region 結果表示処理

		/// <summary>エラー詳細表示のテキストエリアに詳細メッセージを表示させます。</summary>
		private void SetErrorMessage()
		{
			if (!string.IsNullOrEmpty(errorMessage))
			{
				errorTextBox.Text = errorMessage;
				errorTextBox.Visible = true;
				ShowScrollBar();
				// Resizes the client so it ends 10 px below the text box: top 120 and height 80
				// give a client height of 210.
				this.ClientSize = new Size(this.ClientSize.Width, errorTextBox.Top + errorTextBox.Height + 10);
			}
		}

        /// <summary>
        /// 開始要求を設定する
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">e</param>
		public void startHandler(Object sender, EventArgs e)
		{
            // Sets the shared static start flag on DeviceRunner and does nothing else.
            DeviceRunner.StartRequest = true;
		}

		#endregion

		#region スタイルの設定

		/// <summary>処理結果に応じてUIのスタイルを設定する。</summary>
		private void SetErrorStyle()
		{
			// None and Info both report completion; only Error shows the failure text and the
			// error icon.
			switch (this.errorLevel)
			{
				case ErrorLevel.None:
				case ErrorLevel.Info:
					this.resultLabel.Text = Resources.Message_BatchComplete;
					break;

				case ErrorLevel.Error:
					this.resultLabel.Text = Resources.Message_BatchFail;
					this.errorPicture.Visible = true;
					break;
			}

			this.processLabel.Visible = false;
			this.resultLabel.Visible = true;
		}

		#endregion

		#region Public Methods

		/// <summary>タスクを実行する処理</summary>
		/// <param name="parent">親ウインドウ</param>
		/// <param name="confirmationUI"> 分離結果確認メソッド</param>
		internal void DoTask(IWin32Window parent, IRecognitionResultWindow confirmationUI)
		{
			// The handle is handed to RunProject; a null parent passes IntPtr.Zero.
			if (parent != null)
			{
				parentWindowHandle = parent.Handle;
			}
			else
			{
				parentWindowHandle = IntPtr.Zero;
			}

			// Without a caller window, confirmations are shown by this form through
			// ShowConfirmation.
			if (confirmationUI != null)
			{
				this.confirmationUI = confirmationUI;
			}
			else
			{
				this.confirmationUI = this;
			}

			delegateProc = new FileProcessDelegate(this.TaskProc);
			delegateProc.BeginInvoke(this.project, new AsyncCallback(this.EndTaskCallback), null);
			// The worker starts before the dialog is shown, so early progress relies on
			// WaitUntilCreated; ShowDialog blocks the caller until the form closes.
			this.ShowDialog(parent);
		}

		#endregion

		#region EventHanlder

		/// <summary>Form 閉じるイベント</summary>
		/// <param name="sender">実行オブジェクト</param>
		/// <param name="e">イベント情報</param>
		private void closeButton_Click(object sender, EventArgs e)
		{
			// On a modal dialog, setting DialogResult ends it; the standalone form also calls
			// Close.
			DialogResult = DialogResult.OK;
			if (runAsStandalone)
			{
				Close();
			}
		}

		/// <summary>分離結果確認メソッド</summary>
		/// <param name="setting">分離フィルター設定</param>
		/// <param name="database">分離情報</param>
		/// <param name="isSeparator">メソッド変更するならtrue</param>
		/// <returns></returns>
		public DialogResult ShowConfirmation(IImageFilterSetting setting, IImageDatabase database, bool isSeparator)
		{
			// Called from the worker during a run; Invoke blocks it until the confirmation on the
			// UI thread returns, and this form is passed as the owner.
			if (this.InvokeRequired)
			{
				return (DialogResult)this.Invoke(new ShowConfirmationDelegate(
					   JobSeparationFilterManager.ShowFilterResultConfirmation), new object[] { this, setting, database, isSeparator });
			}
			else
			{
				return JobSeparationFilterManager.ShowFilterResultConfirmation(this, setting, database, isSeparator);
			}
		}

		/// <summary>キャンセルボタン押下処理</summary>
		/// <param name="sender">送信元</param>
		/// <param name="e">イベント情報</param>
		private void cancelButton_Click(object sender, EventArgs e)
		{
			// Does nothing until an action has reported 0%; a NotImplementedException from Cancel
			// is ignored, but the button is still disabled and isCancelled set, so DoFinish closes
			// the form.
			if (currentAction != null)
			{
				try
				{
					currentAction.Cancel();
				}
				catch (NotImplementedException)
				{ }
				this.cancelButton.Enabled = false;
				isCancelled = true;
			}
		}

		#endregion

	}
}
