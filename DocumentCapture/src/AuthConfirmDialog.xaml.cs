/*
 * Modal confirmation dialog that shows the system warning icon and reports the user's choice
 * through both DialogResult and Result; either button also saves the "disable message" checkbox
 * into the global job authentication notice setting.
 */
using System.Windows;
using System.Windows.Interop;

namespace DocumentCapture
{
    /// <summary>
    /// Interaction logic for AuthConfirmDialog.xaml
    /// </summary>
    public partial class AuthConfirmDialog : Window
    {

        /// <summary>
        /// 確認ダイアログの結果
        /// </summary>
        public MessageBoxResult Result { get; set; }
        /// <summary>
        /// 新しい確認ダイアログを作成します。
        /// </summary>
        public AuthConfirmDialog()
        {
            InitializeComponent();

            // システムの "warning" アイコンをビットマップイメージとして取得する。
            this.IconImage.Source = this.GetWarningIcon();
        }

        private void Yes_Click( object sender, RoutedEventArgs e )
        {
            // IsChecked is a nullable bool, so the notice stays on only when the box is explicitly
            // unchecked; an indeterminate (null) state turns it off.
            DocumentCaptureCore.AppGlobalSettings.Instance.ShowJobAuthenticationNotice = ( disableMessageCheck.IsChecked == false );
            // Setting DialogResult ends ShowDialog, and Result still gets set before the caller
            // resumes.
            this.DialogResult = true;
            this.Result = MessageBoxResult.Yes;
        }

        private void No_Click( object sender, RoutedEventArgs e )
        {
            DocumentCaptureCore.AppGlobalSettings.Instance.ShowJobAuthenticationNotice = ( disableMessageCheck.IsChecked == false );
            this.DialogResult = false;
            this.Result = MessageBoxResult.No;
        }

        /// <summary>
        /// システムの Warningアイコン を System.Windows.Media.Imaging.BitmapSource として取得する。
        /// </summary>
        private System.Windows.Media.ImageSource GetWarningIcon()
        {
            // Int32Rect.Empty converts the whole icon at its native size.
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                    System.Drawing.SystemIcons.Warning.Handle,
                    System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions() );
        }
    }
}
