/*
 * Dialog that edits an FTP action through its controls, with each public property mapped to one
 * control. SelectedAction loads an Ftp.FtpActionImpl into the controls or builds a new one from
 * them, and the test button builds one the same way. Edits to the host name or the site address
 * rerun UpdateStatus to enable or disable OK. The host name is held to 30 bytes when its box is
 * validated.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Text;

namespace Mivolix.Action
{
    public partial class FtpDetailSettingForm : Form, IActionRunnerUI
    {
        public FtpDetailSettingForm()
        {
            InitializeComponent();
        }

        public bool OverwriteFile
        {
            get { return mOverwriteCheckBox.Checked; }
            set { mOverwriteCheckBox.Checked = value; }
        }

        public string HostName
        {
            get
            {
                return mHostNameTextBox.Text;
            }
            set
            {
                mHostNameTextBox.Text = value;
                this.UpdateStatus();
            }
        }

        public string SiteAddress
        {
            get { return mSiteUriTextBox.Text; }
            set { mSiteUriTextBox.Text = value; }
        }

        public string UserName
        {
            get { return mUserNameTextBox.Text; }
            set { mUserNameTextBox.Text = value; }
        }

        public string Password
        {
            get { return mPasswordTextBox.Text; }
            set { mPasswordTextBox.Text = value; }
        }

        public bool UseSsl
        {
            get { return mUseSslCheckBox.Checked; }
            set { mUseSslCheckBox.Checked = value; }
        }

        public bool UsePassive
        {
            get { return mUsePassiveCheckBox.Checked; }
            set { mUsePassiveCheckBox.Checked = value; }
        }

        /// <summary>
        /// Bytes are counted with Encoding.Default, the system ANSI code page, so the same string
        /// can measure differently on another machine.
        /// </summary>
        private static bool IsExceeded(string s, int limit)
        {
            return System.Text.Encoding.Default.GetByteCount(s) > limit;
        }

        /// <summary>
        /// Keeps whole characters from the start while the running byte total stays within limit,
        /// so a character is never split. With limit 30, if the first 29 characters take one byte
        /// each and the next takes two, 29 + 2 = 31 exceeds 30 and only the 29 are kept.
        /// </summary>
        private static string CutExceeded(string s, int limit)
        {
            int byteCount = 0;
            StringBuilder stringBuilder = new StringBuilder();
            foreach (char ch in s)
            {
                var bs = System.Text.Encoding.Default.GetBytes(new[] { ch });
                if ((bs.Length + byteCount) > limit)
                {
                    break;
                }
                stringBuilder.Append(ch);
                byteCount += bs.Length;
            }
            return stringBuilder.ToString();
        }

        private void OnHostNameValidating(object sender, CancelEventArgs e)
        {
            // Cancelling keeps focus in the box. The trimmed text passes the next validation, and
            // assigning it fires TextChanged, which reruns UpdateStatus.
            e.Cancel = IsExceeded(mHostNameTextBox.Text, 30);
            if (e.Cancel)
            {
                mHostNameTextBox.Text = CutExceeded(mHostNameTextBox.Text, 30);
            }
        }

        private void OnHostUriValidating(object sender, CancelEventArgs e)
        {
        }

        private void OnTestButtonClick(object sender, EventArgs e)
        {
            // Tests the values currently in the controls, before OK is pressed. Any code not
            // listed below, -1 included, is reported as a failure with a warning icon.
            var ret = CreateActionFromSetting().TestConnection(0);

            switch (ret)
            {
                case 0: // Success
                    MessageBox.Show(this, Resources.L_ConnectionSuccess,
                        Resources.L_TestConnection, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
                case 3: // URI is not ftp
                    MessageBox.Show(this, ActionResources.L_NotFtpUriScheme,
                        Resources.L_TestConnection, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
                case 10:                // Timeout
                    MessageBox.Show(this, ActionResources.L_ConnectTimeout,
                        Resources.L_TestConnection, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
                case -1:
                default:
                    MessageBox.Show(this, Resources.L_ConnectionFailed,
                        Resources.L_TestConnection, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
            }
        }

        /// <summary>
        /// If the site address does not parse as a Uri, the exception is swallowed and
        /// DestinationUri keeps whatever the new instance holds.
        /// </summary>
        Ftp.FtpActionImpl CreateActionFromSetting()
        {
            var ret = new Ftp.FtpActionImpl();
            ret.Name = HostName;
            ret.UserName = UserName;
            ret.Password = Password;
            try
            {
                ret.DestinationUri = new Uri(SiteAddress);
            }
            catch
            {
            }
            ret.UseSsl = UseSsl;
            ret.UsePassive = UsePassive;
            ret.OverwriteFie = OverwriteFile;
            return ret;
        }

        /// <summary>
        /// Each read builds a new action. A value written here that is not an Ftp.FtpActionImpl is
        /// ignored and the controls keep their contents.
        /// </summary>
        public IAction SelectedAction
        {
            get
            {
                return CreateActionFromSetting();
            }
            set
            {
                if (value is Ftp.FtpActionImpl)
                {
                    InitializeUIElements((Ftp.FtpActionImpl)value);
                }
            }
        }

        /// <summary>
        /// The HostName setter runs UpdateStatus before the address is loaded. Setting SiteAddress
        /// then fires TextChanged, which corrects the OK state.
        /// </summary>
        void InitializeUIElements(Ftp.FtpActionImpl action)
        {
            HostName = action.Name;
            UserName = action.UserName;
            Password = action.Password;
            SiteAddress = action.DestinationUri.ToString();
            UseSsl = action.UseSsl;
            UsePassive = action.UsePassive;
            OverwriteFile = action.OverwriteFie;
        }

        public DialogResult ShowSetting(IWin32Window parent)
        {
            return ShowDialog(parent);
        }

        /// <summary>
        /// Runner mode hides the host-name panel and sets OK on or off at once. Later calls to
        /// UpdateStatus skip the host-name check but still need an address that parses.
        /// </summary>
        public bool ShowAsRunner
        {
            get
            {
                return asRunner;
            }
            set
            {
                mPanel4.Visible = !value;
                mOkButton.Enabled = value;
                asRunner = value;
            }
        }

        private bool asRunner;

        private void OnOkButtonClick(object sender, EventArgs e)
        {
        }

        private void OnHostUriTextChanged(object sender, EventArgs e)
        {
            UpdateStatus();
        }

        /// <summary>
        /// A blank host name with a valid address disables OK unless ShowAsRunner is true. An
        /// address that throws in the Uri constructor disables OK in both modes.
        /// </summary>
        private void UpdateStatus()
        {
            Uri uri = null;
            try
            {
                uri = new Uri(mSiteUriTextBox.Text);
            }
            catch { }
            mOkButton.Enabled = (ShowAsRunner || (mHostNameTextBox.Text.Length > 0)) && uri != null;
        }

        private void OnHostNameChanged(object sender, EventArgs e)
        {
            UpdateStatus();
        }
    }
}
