/*
 * Edits an FtpActionImpl through a WinForms user control. Each text box, check box and the
 * protocol combo box writes its value into the held action as it changes, then raises
 * SettingsValueChanged. Values flow the other way through UpdateUI, which copies the action's
 * fields into the controls. Because those assignments fire the same change handlers, loading an
 * action writes each value back and raises the event several times. The protocol index decides
 * which fields are shown. The test button asks the action to test a connection and maps the result
 * code to a localized message box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Mivolix.Action.Ftp;
using FTPActionUI2.Properties;

namespace FTPActionUI2
{
    public class FTPSettingControl : System.Windows.Forms.UserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
	    private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox addressText;
	    private System.Windows.Forms.CheckBox overwriteCheck;
        /// <summary>
        /// The settings object that every handler writes into. When it is null, the handlers only
        /// raise the change event and UpdateUI leaves the controls as they are.
        /// </summary>
        private FtpActionImpl action = new FtpActionImpl();
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox userNameText;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox passwordText;
        private System.Windows.Forms.Button testConnectionButton;
        private System.Windows.Forms.CheckBox pasvCheck;
        private System.Windows.Forms.CheckBox sslCheck;
        private System.Windows.Forms.ComboBox ProtocolCombobox;
        private System.Windows.Forms.Label ProtocolLabel;
        private System.Windows.Forms.TextBox PortText;
        private System.Windows.Forms.TextBox HostText;
        private System.Windows.Forms.Label PortLabel;
        private System.Windows.Forms.Label SftpLabel;
        private System.Windows.Forms.TextBox SftpText;
        private GroupBox GroupBox1;
        private FlowLayoutPanel flowLayoutPanel1;

        /// <summary>
        /// The controls are built first because the defaults below are shown through UpdateUI,
        /// which needs every control to exist.
        /// </summary>
        public FTPSettingControl()
        {
            InitializeComponent();
            this.action = new FtpActionImpl();
            this.action.UserName = "Anonymous";
            this.action.Password = String.Empty;
            this.action.Protocol = this.ProtocolCombobox.SelectedIndex;
            this.action.SftpPath = "";
            this.action.UsePassive = false;
            this.action.Host = "sftp://www.example.com/upload/";
            this.action.Port = "22";
            this.action.Protocol = 0;
            this.action.SftpPath = "";
            // Uri's constructor throws on text it cannot parse; the empty catch then leaves
            // DestinationUri unset rather than failing construction.
            try
            {
               this.action.DestinationUri = new Uri("ftp://www.example.com/upload/");
            }
            catch
            {
            }

            // Pushes the defaults into the controls, which also runs their change handlers.
            UpdateUI();
        }

		/// <summary>
		/// Hidden from the designer's property grid and from editor completion. Setting a new
		/// action repopulates every control from it, while setting null leaves the controls showing
		/// the previous values.
		/// </summary>
		[
		Browsable(false),
		EditorBrowsable(EditorBrowsableState.Never)
		]
        public FtpActionImpl Action
		{
            get
            {
                return this.action;
            }

			set
			{
                this.action = value;
				UpdateUI();
			}
		}

		/// <summary>
		/// Each assignment that changes a control's value fires that control's handler, which
		/// writes the same value back into the action and raises SettingsValueChanged. Protocol
		/// must be -1, 0 or 1: the combo box holds two items, and any other SelectedIndex throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private void UpdateUI()
		{
            if (this.action != null)
            {
                if (this.action.DestinationUri != null)
                {
                    this.addressText.Text = this.action.DestinationUri?.ToString();
                }
                else
                {
                    this.addressText.Text = String.Empty;
                }
                this.userNameText.Text = this.action.UserName;
                this.passwordText.Text = this.action.Password;
                this.overwriteCheck.Checked = this.action.OverwriteFie;
                this.pasvCheck.Checked = this.action.UsePassive;
                this.sslCheck.Checked = this.action.UseSsl;
                this.ProtocolCombobox.SelectedIndex = this.action.Protocol;
                this.HostText.Text = this.action.Host;
                this.PortText.Text = this.action.Port;
                this.SftpText.Text = this.action.SftpPath;
            }
        }

        /// <summary>
        /// Raised after every edit of a field, and also while UpdateUI loads an action.
        /// </summary>
        public event EventHandler SettingsValueChanged;

        private void addressText_TextChanged(Object sender, System.EventArgs e)
        {
            if (this.action != null)
            {
                try
                {
                    this.action.DestinationUri = new Uri(this.addressText.Text,
                                                         UriKind.Absolute);
                }
                catch
                {
                    this.action.DestinationUri = null;
                }
            }

            FireChange();
        }

        /// <summary>
        /// Called by every handler even when no action is held, so listeners still hear about
        /// edits.
        /// </summary>
        private void FireChange()
        {
            if (this.SettingsValueChanged != null)
            {
                this.SettingsValueChanged(this, EventArgs.Empty);
            }
        }

        private void passwordText_TextChanged(Object sender, System.EventArgs e)
        {
            if (this.action != null)
            {
                this.action.Password = this.passwordText.Text;
            }

            FireChange();
        }

        private void userNameText_TextChanged(Object sender, System.EventArgs e)
        {
            if (this.action != null)
            {
                this.action.UserName = this.userNameText.Text;
            }

            FireChange();
        }

        private void HostText_TextChanged(object sender, System.EventArgs e)
        {
            if (this.action != null)
            {
                this.action.Host = this.HostText.Text;
            }
            FireChange();
        }

        private void PortText_TextChanged(object sender, System.EventArgs e)
        {
            if (this.action != null)
            {
                this.action.Port = this.PortText.Text;
            }
            FireChange();
        }

        private void SftpText_TextChanged(object sender, System.EventArgs e)
        {
            if (this.action != null)
            {
                this.action.SftpPath = this.SftpText.Text;
            }
            FireChange();
        }

        private void overwriteCheck_CheckedChanged(object sender, System.EventArgs e)
		{
            if (this.action != null)
            {
                this.action.OverwriteFie = this.overwriteCheck.Checked;
            }

            FireChange();
		}

        /// <summary>
        /// Passes the current combo index as the protocol. 0 is the only code shown as success,
        /// codes 3, 10 and 11 pick specific failure messages, and -1 or any other value shows the
        /// generic failure text.
        /// </summary>
        private void TestConnectionButton_Click(object sender, EventArgs e)
        {
            if (this.action != null)
            {
                int result = this.action.TestConnection(this.ProtocolCombobox.SelectedIndex); ;
                switch (result)
                {
                    case -1:
                        DisplayMessageBox(Resources.Message_ConnectionTest_Fail);
                        break;

                    case 0:
                        DisplayMessageBox(Resources.Message_ConnectionTest_Success,true);

                        break;

                    case 3:
                        DisplayMessageBox(Resources.Message_ConnectionTest_Fail_CommunicationError);
                        break;

                    case 10:
                        DisplayMessageBox(Resources.Message_ConnectionTest_Fail_AuthorizationError);
                        break;

                    case 11:
                        DisplayMessageBox(Resources.Message_ConnectionTest_Fail_ConnectionError);
                        break;

                    default:
                        DisplayMessageBox(Resources.Message_ConnectionTest_Fail);
                        break;
                }
            }
        }

        /// <summary>
        /// Success uses the information icon and anything else the warning icon. Both boxes are
        /// owned by this control, so they stay modal to the window holding it.
        /// </summary>
        public void DisplayMessageBox(string Message, bool isSuccess=false)
        {
            if (isSuccess == true)
            {
                MessageBox.Show(this, Message, Resources.Message_ConnectionTest_Title, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, GetMessageBoxOptions(this));
            }
            else
            {
                MessageBox.Show(this, Message, Resources.Message_ConnectionTest_Title, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, GetMessageBoxOptions(this));
            }
        }

        /// <summary>
        /// Right-to-left reading is used when the control itself is right-to-left, or otherwise
        /// when the current UI culture reads right to left. For example, a left-to-right control
        /// under an Arabic UI culture still gets RightAlign | RtlReading.
        /// </summary>
        private static MessageBoxOptions GetMessageBoxOptions(Control control)
        {
            MessageBoxOptions result = 0;
            if (control != null && control.RightToLeft == RightToLeft.Yes)
            {
                return MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
            }

            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                result |= MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
            }

            return result;
        }

        private void pasvCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (this.action != null)
            {
                this.action.UsePassive = this.pasvCheck.Checked;
            }

            FireChange();
        }

        private void sslCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (this.action != null)
            {
                this.action.UseSsl = this.sslCheck.Checked;
            }

            FireChange();
        }

        /// <summary>
        /// Records the protocol index, then switches the layout. Index 0 shows the address box with
        /// the passive and SSL options. Any other index, including -1, hides those and shows the
        /// host, port and path fields instead.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {

            if (this.action != null)
            {
                this.action.Protocol = ProtocolCombobox.SelectedIndex;
            }

            if (ProtocolCombobox.SelectedIndex == 0)
            {
                pasvCheck.Visible = true;
                sslCheck.Visible = true;
                HostText.Visible = false;
                PortLabel.Visible = false;
                PortText.Visible = false;
                addressText.Visible = true;
                SftpLabel.Visible = false;
                SftpText.Visible = false;
            }
            else
            {
                pasvCheck.Visible = false;
                sslCheck.Visible = false;
                HostText.Visible = true;
                PortLabel.Visible = true;
                PortText.Visible = true;
                addressText.Visible = false;
                SftpLabel.Visible = true;
                SftpText.Visible = true;
            }

            FireChange();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is never assigned in the code shown, so disposing the child controls
            // rests on the base call.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FTPSettingControl));
            this.label2 = new System.Windows.Forms.Label();
            this.addressText = new System.Windows.Forms.TextBox();
            this.overwriteCheck = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.userNameText = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.passwordText = new System.Windows.Forms.TextBox();
            this.testConnectionButton = new System.Windows.Forms.Button();
            this.pasvCheck = new System.Windows.Forms.CheckBox();
            this.sslCheck = new System.Windows.Forms.CheckBox();
            this.ProtocolCombobox = new System.Windows.Forms.ComboBox();
            this.ProtocolLabel = new System.Windows.Forms.Label();
            this.PortText = new System.Windows.Forms.TextBox();
            this.HostText = new System.Windows.Forms.TextBox();
            this.PortLabel = new System.Windows.Forms.Label();
            this.SftpLabel = new System.Windows.Forms.Label();
            this.SftpText = new System.Windows.Forms.TextBox();
            this.GroupBox1 = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.GroupBox1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // addressText
            // 
            resources.ApplyResources(this.addressText, "addressText");
            this.addressText.Name = "addressText";
            this.addressText.TextChanged += new System.EventHandler(this.addressText_TextChanged);
            // 
            // overwriteCheck
            // 
            resources.ApplyResources(this.overwriteCheck, "overwriteCheck");
            this.overwriteCheck.Name = "overwriteCheck";
            this.overwriteCheck.UseVisualStyleBackColor = true;
            this.overwriteCheck.CheckedChanged += new System.EventHandler(this.overwriteCheck_CheckedChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // userNameText
            // 
            resources.ApplyResources(this.userNameText, "userNameText");
            this.userNameText.Name = "userNameText";
            this.userNameText.TextChanged += new System.EventHandler(this.userNameText_TextChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // passwordText
            // 
            resources.ApplyResources(this.passwordText, "passwordText");
            this.passwordText.Name = "passwordText";
            this.passwordText.UseSystemPasswordChar = true;
            this.passwordText.TextChanged += new System.EventHandler(this.passwordText_TextChanged);
            // 
            // testConnectionButton
            // 
            resources.ApplyResources(this.testConnectionButton, "testConnectionButton");
            this.testConnectionButton.Name = "testConnectionButton";
            this.testConnectionButton.UseVisualStyleBackColor = true;
            this.testConnectionButton.Click += new System.EventHandler(this.TestConnectionButton_Click);
            // 
            // pasvCheck
            // 
            this.pasvCheck.Checked = true;
            this.pasvCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.pasvCheck, "pasvCheck");
            this.pasvCheck.Name = "pasvCheck";
            this.pasvCheck.UseVisualStyleBackColor = true;
            this.pasvCheck.CheckedChanged += new System.EventHandler(this.pasvCheck_CheckedChanged);
            // 
            // sslCheck
            // 
            resources.ApplyResources(this.sslCheck, "sslCheck");
            this.sslCheck.Name = "sslCheck";
            this.sslCheck.UseVisualStyleBackColor = true;
            this.sslCheck.CheckedChanged += new System.EventHandler(this.sslCheck_CheckedChanged);
            // 
            // ProtocolCombobox
            // 
            this.ProtocolCombobox.FormattingEnabled = true;
            this.ProtocolCombobox.Items.AddRange(new object[] {
            resources.GetString("ProtocolCombobox.Items"),
            resources.GetString("ProtocolCombobox.Items1")});
            resources.ApplyResources(this.ProtocolCombobox, "ProtocolCombobox");
            this.ProtocolCombobox.Name = "ProtocolCombobox";
            this.ProtocolCombobox.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // ProtocolLabel
            // 
            resources.ApplyResources(this.ProtocolLabel, "ProtocolLabel");
            this.ProtocolLabel.Name = "ProtocolLabel";
            // 
            // PortText
            // 
            resources.ApplyResources(this.PortText, "PortText");
            this.PortText.Name = "PortText";
            this.PortText.TextChanged += new System.EventHandler(this.PortText_TextChanged);
            // 
            // HostText
            // 
            resources.ApplyResources(this.HostText, "HostText");
            this.HostText.Name = "HostText";
            this.HostText.TextChanged += new System.EventHandler(this.HostText_TextChanged);
            // 
            // PortLabel
            // 
            resources.ApplyResources(this.PortLabel, "PortLabel");
            this.PortLabel.Name = "PortLabel";
            // 
            // SftpLabel
            // 
            resources.ApplyResources(this.SftpLabel, "SftpLabel");
            this.SftpLabel.Name = "SftpLabel";
            // 
            // SftpText
            // 
            resources.ApplyResources(this.SftpText, "SftpText");
            this.SftpText.Name = "SftpText";
            this.SftpText.TextChanged += new System.EventHandler(this.SftpText_TextChanged);
            // 
            // GroupBox1
            // 
            this.GroupBox1.Controls.Add(this.passwordText);
            this.GroupBox1.Controls.Add(this.userNameText);
            this.GroupBox1.Controls.Add(this.label3);
            this.GroupBox1.Controls.Add(this.label4);
            resources.ApplyResources(this.GroupBox1, "GroupBox1");
            this.GroupBox1.Name = "GroupBox1";
            this.GroupBox1.TabStop = false;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.SftpLabel);
            this.flowLayoutPanel1.Controls.Add(this.SftpText);
            this.flowLayoutPanel1.Controls.Add(this.GroupBox1);
            this.flowLayoutPanel1.Controls.Add(this.sslCheck);
            this.flowLayoutPanel1.Controls.Add(this.pasvCheck);
            this.flowLayoutPanel1.Controls.Add(this.overwriteCheck);
            this.flowLayoutPanel1.Controls.Add(this.testConnectionButton);
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // FTPSettingControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.PortText);
            this.Controls.Add(this.HostText);
            this.Controls.Add(this.PortLabel);
            this.Controls.Add(this.ProtocolLabel);
            this.Controls.Add(this.ProtocolCombobox);
            this.Controls.Add(this.addressText);
            this.Controls.Add(this.label2);
            this.Name = "FTPSettingControl";
            this.GroupBox1.ResumeLayout(false);
            this.GroupBox1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
