using System.Windows;
using DocumentCaptureCore;

namespace DocumentCapture
{
    /// <summary>
    /// JobCompletionWindow.xaml の相互作用ロジック
    /// </summary>
    public sealed partial class JobCompletionWindow : Window, IConfirmationDialog, System.IDisposable
    {
        /// <summary>
        /// ウィンドウを閉じたかを保持するフラグ.
        /// </summary>
        private bool isClosed;

        /// <summary>
        /// Initializes a new instance of the <see cref="JobCompletionWindow"/> class
        /// JobCompletionWindow class.
        /// コンストラクタ.
        /// </summary>
        public JobCompletionWindow()
        {
            this.InitializeComponent();

            // レイアウト初期化
            ApplicationUtility.SetLayout(this);
        }

        /// <summary>
        /// ウィンドウを閉じた際のイベントを定義する.
        /// </summary>
        /// <param name="e">EventArgs.</param>
        protected override void OnClosed(System.EventArgs e)
        {
            // The flag is set before base.OnClosed raises Closed, so Closed handlers already see
            // IsClosed as true.
            this.isClosed = true;

            base.OnClosed(e);
        }

        /// <summary>
        /// 結果キャンセルボタンを押された場合
        /// </summary>
        /// <param name="sender">原因元<see cref="object"/>.</param>
        /// <param name="e">イベントの引数<see cref="RoutedEventArgs"/>.</param>
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel and Discard both set DialogResult to false. Only ProcessResult tells them
            // apart. Setting DialogResult also closes the dialog.
            this.ProcessResult = ProcessResult.Cancel;
            this.DialogResult = false;
        }

        /// <summary>
        /// 終了確定された場合.
        /// </summary>
        /// <param name="sender">原因元<see cref="object"/>.</param>
        /// <param name="e">イベントの引数<see cref="RoutedEventArgs"/>.</param>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            this.ProcessResult = ProcessResult.No;
            this.DialogResult = true;
        }

        /// <summary>
        /// 廃棄確定された場合
        /// </summary>
        /// <param name="sender">原因元<see cref="object"/>.</param>
        /// <param name="e">イベントの引数<see cref="RoutedEventArgs"/>.</param>
        private void discardButton_Click(object sender, RoutedEventArgs e)
        {
            this.ProcessResult = ProcessResult.Abort;
            this.DialogResult = false;
        }

        #region IConfirmationDialog

        /// <summary>
        /// アイコンのパスを取得する.
        /// </summary>
        /// <value>アイコンパス.</value>
        public System.Uri IconPath
        {
            get { return new System.Uri("Resources/DocumentCapture.ico", System.UriKind.Relative); }
        }

        /// <summary>
        /// 画面を閉じているかを取得する.
        /// </summary>
        /// <value>(true:画面を閉じている。false:画面が閉じていない).</value>
        public bool IsClosed
        {
            get { return this.isClosed; }
        }

        /// <summary>
        /// ユーザーの操作結果を取得する.
        /// </summary>
        public ProcessResult ProcessResult
        {
            get;
            set;
        }

        /// <summary>
        /// 確認ウィンドウを表示する.
        /// </summary>
        public void ShowConfirmation()
        {
            // An Owner that is already assigned is kept. A window that has not been shown cannot
            // become an owner, so an unloaded main window is skipped. CenterOwner needs an owner
            // to center on.
            if (this.Owner == null)
            {
                if (Application.Current.MainWindow?.IsLoaded == true)
                {
                    this.Owner = Application.Current.MainWindow;
                }
            }

            // This blocks until the window closes, so ProcessResult is read after it returns.
            // Closing by the title bar leaves ProcessResult as it was.
            ShowDialog();
        }

        /// <summary>
        /// 確認ウィンドウが開いている場合有効
        /// </summary>
        public void CloseConfirmation()
        {
            // Invoke marshals the close onto the window's thread and waits for it, so callers on
            // other threads may use this.
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                this.Close();
            }));
        }

        /// <summary>
        /// 画面を表示中かを取得する.
        /// </summary>
        public bool Visible
        {
            get { return this.IsVisible; }
        }

        #endregion

        #region IDisposable メンバ

        /// <summary>
        /// クローズ処理を行う.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
