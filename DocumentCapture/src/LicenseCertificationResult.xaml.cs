/*
 * Shows a license connection error with an OK button and a clickable text that opens the offline
 * activation dialog. OK closes with DialogResult true and leaves Result at 100. When the offline
 * dialog reports a result other than 100, this window stores it in Result and also closes with
 * true, so callers must read Result to tell the two outcomes apart.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace DocumentCapture
{
    /// <summary>
    /// LicenseCertificationResult.xaml の相互作用ロジック
    /// </summary>
    public partial class LicenseCertificationResult : Window
    {
        #region Properties

        /// <summary>
        /// メッセージ
        /// </summary>
        public string MessageText
        {
            get
            {
                // The resource holds literal backslash-n sequences, which are replaced with real
                // line breaks on each read.
                string message = Properties.Resources.MESSAGE_LICENSE_CONNECTION_ERR.Replace("\\n", Environment.NewLine);
                return message;
            }
        }

        /// <summary>
        /// ライセンス認証結果
        /// </summary>
        public int Result { get; set; } = 100;

        /// <summary>
        /// シリアルナンバー
        /// </summary>
        public string SerialNumber { get; set; } = string.Empty;

        #endregion

        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LicenseCertificationResult()
        {
            InitializeComponent();
            DataContext = this;
        }

        #endregion

        #region Event handlers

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
        /// テキストブラックマウス押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_MouseDown(object sender, MouseEventArgs e)
        {
            // The window owns the offline dialog; its SerialNumber is passed on unchanged.
            Result = ShowOfflineActivationDialog(GetWindow(this), SerialNumber);
            if (Result != 100)
            {
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// オフラインアクティベーションダイアログの表示
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        private int ShowOfflineActivationDialog(Window owner, string serialNumber)
        {
            LicenseCertificationOffline licenseCertificationOfflineDialog = new LicenseCertificationOffline()
            {
                Owner = owner,
                SerialNumber = serialNumber
            };

            var ret = licenseCertificationOfflineDialog.ShowDialog();

            // A false or null ShowDialog result yields 100, the same value as this window's
            // initial Result.
            if (ret == true)
            {
                return licenseCertificationOfflineDialog.Result;
            }

            return 100;
        }
        #endregion
    }

}
