/*
 * Edits the connection settings of a SharePoint action and also serves as the action's runner UI.
 * An action passed in through SelectedAction is copied into the controls, and each read of
 * SelectedAction builds a new SharePointActionImpl from the current control values, so the form
 * keeps no action object of its own. Every change to the host name or address text re-checks the
 * OK button. The test button builds an action the same way and reports its connection result in a
 * message box.
 */
using System;
using System.Text;
using System.Windows.Forms;

using Mivolix.Action;
using Mivolix.Action.SharePoint;

namespace SharePointActionUI
{
    /// <summary>
    /// SharePointアクションの設定画面を表示したり、設定処理を行うメソッドを提供するUIクラス
    /// </summary>
    public partial class SharePointDetailSettingForm : Form, IActionRunnerUI
    {
        /// <summary>
        /// 実行中のアクションのユーザインターフェースかどうか
        /// </summary>
        private bool showAsRunnerUI = false;

        /// <summary>
        /// SharePointDetailSettingForm
        /// </summary>
        public SharePointDetailSettingForm()
        {
            InitializeComponent();
        }

        #region プロパティ

        /// <summary>HostName</summary>
        public string HostName
        {
            get { return this.textboxHostName.Text; }
            set { this.textboxHostName.Text = value; }
        }

        /// <summary>UserName</summary>
        public string UserName
        {
            get { return this.textboxUserName.Text; }
            set { this.textboxUserName.Text = value; }
        }

        /// <summary>Password</summary>
        public string Password
        {
            get { return this.textboxPassword.Text; }
            set { this.textboxPassword.Text = value; }
        }

        /// <summary>Address</summary>
        public string Address
        {
            get { return this.textboxAddress.Text; }
            set { this.textboxAddress.Text = value; }
        }

        /// <summary>OverwriteFile</summary>
        public bool OverwriteFile
        {
            get { return this.checkboxOverwrite.Checked; }
            set { this.checkboxOverwrite.Checked = value; }
        }

        /// <summary>ShowAsRunnerUI</summary>
        public bool ShowAsRunnerUI
        {
            get { return this.showAsRunnerUI; }
            set
            {
                // Hiding panelContent1 hides the host-name row, which is why CheckOKButtonEnable
                // drops the host-name requirement while showAsRunnerUI is set.
                this.panelContent1.Visible = !value;
                this.showAsRunnerUI = value;
            }
        }

        #endregion

        #region 入力チャック

        /// <summary>
        /// エンコーディングから指定したバイト長さより大きいかどうかを判者する
        /// </summary>
        /// <param name="value">判定する文字列</param>
        /// <param name="maxLength">最大データ長さ</param>
        private static bool IsOverMaxLength(string value, int maxLength)
        {
            // Counts bytes in Encoding.Default rather than characters, so a character that encodes
            // to several bytes uses that many bytes of maxLength.
            return (Encoding.Default.GetByteCount(value) > maxLength);
        }

        /// <summary>
        /// エンコーディングから指定したバイト長さに該当いる文字列を返します
        /// </summary>
        /// <param name="value">判定する文字列</param>
        /// <param name="maxLength">最大データ長さ</param>
        private static string GetMaxValue(string value, int maxLength)
        {
            // Running byte total of the characters kept so far.
            int nLimitByte = 0;

            StringBuilder strbuilder = new StringBuilder();
            foreach (char c in value)
            {
                // Each character is encoded alone and kept only if it still fits. With maxLength
                // 30 and two-byte characters, 15 are kept, because the 16th would bring the total
                // to 32. The loop stops at the first character that does not fit instead of
                // skipping it.
                byte[] tmp = Encoding.Default.GetBytes(new char[] { c });
                if (tmp.Length + nLimitByte > maxLength)
                {
                    break;
                }
                strbuilder.Append(c);
                nLimitByte += tmp.Length;
            }
            return strbuilder.ToString();
        }

        /// <summary>
        /// textboxHostName_Validating
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textboxHostName_Validating(Object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps focus in the host-name box. The text is then cut to the longest
            // prefix that fits in 30 bytes, so leaving the box works once the text fits.
            e.Cancel = IsOverMaxLength(this.textboxHostName.Text, 30);
            if (e.Cancel)
            {
                this.textboxHostName.Text = GetMaxValue(this.textboxHostName.Text, 30);
            }
        }

        /// <summary>
        /// textboxHostName_TextChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textboxHostName_TextChanged(object sender, EventArgs e)
        {
            CheckOKButtonEnable();
        }

        /// <summary>
        /// CheckOKButtonEnable
        /// </summary>
        private void CheckOKButtonEnable()
        {
            // Only whether new Uri throws matters here. Empty or relative text throws, leaves
            // isvalidurl false, and disables OK.
            bool isvalidurl = false;
            try
            {
                Uri uri = new Uri(this.textboxAddress.Text);
                isvalidurl = true;
            }
            catch
            {
            }
            
            // Example: when showAsRunnerUI is false, an empty host name with a valid address still
            // leaves OK disabled.
            this.buttonOK.Enabled =
                    (this.showAsRunnerUI || this.textboxHostName.Text.Length > 0) &&
                    isvalidurl;
        }

        /// <summary>
        /// textboxAddress_TextChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textboxAddress_TextChanged(object sender, EventArgs e)
        {
            CheckOKButtonEnable();
        }

        /// <summary>
        /// buttonTest_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonTest_Click(object sender, EventArgs e)
        {
            // On success the message is string 2 with an information icon; otherwise it is string
            // 1 with a warning icon. Both use string 3 as the caption.
            if (this.CreateAction().TestConnection())
            {
                MessageBox.Show(this, ResourceStrings.GetLocalizedString2(),
                    ResourceStrings.GetLocalizedString3(), MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(this, ResourceStrings.GetLocalizedString1(),
                    ResourceStrings.GetLocalizedString3(), MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// CreateAction
        /// </summary>
        private SharePointActionImpl CreateAction()
        {
            // Each call creates a new action, so changes made to a returned action never reach the
            // form.
            SharePointActionImpl action = new SharePointActionImpl();
            action.Name = this.HostName;
            action.UserName = this.UserName;
            action.Password = this.Password;
            // An address that cannot be parsed is swallowed, and TargetUri keeps whatever value
            // the new action starts with.
            try
            {
                action.TargetUri = new Uri(this.Address);
            }
            catch
            {
            }
            action.OverwriteFile = this.OverwriteFile;

            return action;
        }
        #endregion

        #region IActionRunnerUI メンバ

        /// <summary>
        /// 操作の対象となるアクション
        /// </summary>
        public IAction SelectedAction
        {
            get { return this.CreateAction(); }
            set 
            {
                // Actions of any other type are ignored, and the controls keep their current
                // values.
                if (value is SharePointActionImpl)
                {
                    SetActionToUI((SharePointActionImpl)value);
                }
            }
        }

        /// <summary>
        /// アクション情報を画面に設定する
        /// </summary>
        /// <param name="action"></param>
        private void SetActionToUI(SharePointActionImpl action)
        {
            // Setting HostName and Address fires their TextChanged handlers, so the OK button
            // state is re-checked against the loaded values.
            this.HostName = action.Name;
            this.UserName = action.UserName;
            this.Password = action.Password;
            this.Address = action.TargetUri.ToString();
            this.OverwriteFile = action.OverwriteFile;
        }

        /// <summary>
        /// アクション設定用ダイアログを表示する
        /// </summary>
        /// <param name="parent">親ウインドウ</param>
        public DialogResult ShowSetting(IWin32Window parent)
        {
            // Shown modally. buttonOK and buttonCancel carry DialogResult values, so clicking
            // either one closes the dialog and that value is returned.
            return this.ShowDialog(parent);
        }

        #endregion
    }
}
