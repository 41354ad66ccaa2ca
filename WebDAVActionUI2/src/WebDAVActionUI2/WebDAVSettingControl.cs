/*
 * A WinForms user control for editing one WebDavActionImpl held in the action field. Assigning
 * Action calls UpdateUI, which pushes the action's values into the text boxes and checkbox. Each
 * box's change handler writes its value back to the action and raises SettingsValueChanged through
 * FireChange. The isUpdatingUI flag separates programmatic address updates from user typing. The
 * test button calls TestConnection and shows the localized result.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Mivolix.Action.WebDAV;
using WebDAVActionUI2.Properties;
using System.Globalization;

namespace WebDAVActionUI2
{
    public partial class WebDAVSettingControl : UserControl
    {
        /// <summary>
        /// This is true only while UpdateUI writes the address box, so addressText_TextChanged can
        /// tell that change apart from typing.
        /// </summary>
        private bool isUpdatingUI = false;
        private WebDavActionImpl action = new WebDavActionImpl();

        public WebDAVSettingControl()
        {
            InitializeComponent();
            // A new control starts with empty credentials and a fixed default target URI, so its
            // action is valid before the user types anything.
            action = new WebDavActionImpl();
            action.UserName = string.Empty;
            action.Password = string.Empty;
            try
            {
                action.TargetUri = new Uri("http://www.example.com/upload/");
            }
            catch { }
        }

        /// <summary> ユーザの設定情報を表すアクション情報を表します。
        /// 既に作成されたアクションを渡すことが出来ます。</summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public WebDavActionImpl Action
        {
            get { return action; }
            set
            {
                // The value may be null; UpdateUI then leaves the boxes as they are, and the
                // handlers stop writing to the action.
                action = value;
                UpdateUI();
            }
        }

        /// <summary>UIに設定を反映します</summary>
        private void UpdateUI()
        {
            if (action != null)
            {
                this.isUpdatingUI = true;

                if (action.TargetUri != null)
                {
                    this.addressText.Text = action.TargetUri.ToString();
                }
                else
                {
                    this.addressText.Text = String.Empty;
                }

                // The flag is lowered before the remaining fields are set, so their handlers run
                // normally, write the same values back and each raise SettingsValueChanged.
                this.isUpdatingUI = false;

                this.userNameText.Text = action.UserName;
                this.passwordText.Text = action.Password;
                this.overwriteCheck.Checked = action.OverwriteFile;
            }

        }

        /// <summary>
        /// アクションが変更されたときに発生します
        /// </summary>
        public event EventHandler SettingsValueChanged;

        private void addressText_TextChanged(object sender, EventArgs e)
        {
            if (action != null)
            {
                try
                {
                    // Once settings are confirmed, any user edit of the address clears both
                    // credentials. Setting the two boxes fires their handlers, which store the
                    // empty strings again.
                    if (action.hasConfirmedSettings)
                    {
                        if (!isUpdatingUI)
                        {
                            action.UserName = "";
                            action.Password = "";

                            this.userNameText.Text = action.UserName;
                            this.passwordText.Text = action.Password;
                        }
                    }

                    // Relative text such as "upload/" throws here. The catch then sets TargetUri
                    // to null, which makes IsValidSetting false.
                    action.TargetUri = new Uri(addressText.Text, UriKind.Absolute);
                }
                catch
                {
                    action.TargetUri = null;
                }
            }
            // This is raised even when action is null, so listeners hear about every keystroke.
            this.FireChange();
        }

        private void FireChange()
        {
            if (SettingsValueChanged != null)
            {
                SettingsValueChanged(this, EventArgs.Empty);
            }
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void passwordText_TextChanged(object sender, EventArgs e)
        {
            if (action != null)
            {
                action.Password = this.passwordText.Text;
            }
            this.FireChange();
        }

        private void userNameText_TextChanged(object sender, EventArgs e)
        {
            if (action != null)
            {
                action.UserName = this.userNameText.Text;
            }
            this.FireChange();
        }

        private void overwriteCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (action != null)
            {
                action.OverwriteFile = this.overwriteCheck.Checked;
            }
            this.FireChange();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            if (action != null)
            {
                // The result of TestConnection picks the message and icon. When action is null, no
                // dialog appears.
                if (action.TestConnection())
                {
                    MessageBox.Show(this,
                        Resources.Message_ConnectionTest_Success, Resources.Message_ConnectionTest_Title, MessageBoxButtons.OK, MessageBoxIcon.Information,
                        MessageBoxDefaultButton.Button1, GetMessageBoxOptions(this));
                }
                else
                {
                    MessageBox.Show(
                        this,
                        Resources.Message_ConnectionTest_Fail,
                        Resources.Message_ConnectionTest_Title,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1,
                        GetMessageBoxOptions(this));
                }
            }
        }
        private static MessageBoxOptions GetMessageBoxOptions(Control control)
        {
            // The options start with no flags set.
            MessageBoxOptions options = 0;
            // A control set to RightToLeft.Yes gets right-aligned RTL reading. Any other setting,
            // including Inherit, falls through to the UI culture, so a right-to-left culture gets
            // the same flags.
            if (control != null && control.RightToLeft == RightToLeft.Yes)
            {
                options = MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
            }
            else if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                options |= MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
            }
            return options;
        }
    }
}
