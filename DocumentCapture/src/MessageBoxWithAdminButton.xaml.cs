/*
 * A modal message window whose OK and Cancel buttons close it with DialogResult true and false
 * respectively; its layout is adjusted by ApplicationUtility.SetLayout after the components are
 * built.
 */
using System.ComponentModel;
using System.Windows;

namespace DocumentCapture
{
    /// <summary>
    /// MessageBoxWithAdminButton.xaml の相互作用ロジック
    /// </summary>
    public partial class MessageBoxWithAdminButton : Window, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// プロパティーの変更通知
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises no change notification, so it has to be set before the window is shown for the
        /// binding to pick it up.
        /// </summary>
        public string Message { get; set; }

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MessageBoxWithAdminButton()
        {
            InitializeComponent();
            // Runs after InitializeComponent, because the controls it lays out must exist first.
            ApplicationUtility.SetLayout(this);
            DataContext = this;
        }

        #region User Event handlers

        /// <summary>
        /// OKボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Cancelボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        #endregion
    }
}
