/*
 * Confirmation dialog for job creation: the constructor can hide two grid rows, and OK records the
 * do-not-show-again choice and reports OK.
 */
using DocumentCaptureCore;
using System.Windows;

namespace DocumentCapture
{
    /// <summary>
    /// JobCreateConfirmationWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class JobCreateConfirmationWindow : Window
    {
        public JobCreateConfirmationWindow(bool showButtonAssignDescription = true)
        {
            ApplicationUtility.SetLayout(this);

            InitializeComponent();

            if (showButtonAssignDescription == false)
            {
                GridRow1.Height = new GridLength(0);
                GridRow2.Height = new GridLength(0);
            }
        }

        /// <summary>
        /// 処理結果を取得・設定する。
        /// </summary>
        public MessageBoxResult Result { get; set; }

        /// <summary>
        /// OKボタンクリック
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // The notice stays on only when the box is unchecked; a checked or indeterminate
            // (null) box turns it off, since null == false is false.
            AppGlobalSettings.Instance.ShowJobCreateNotice = disableMessageCheck.IsChecked == false;
            DialogResult = true;
            // Result is None by default, so it reads OK only after this click.
            Result = MessageBoxResult.OK;
        }
    }
}
