/*
 * Edits an FtpActionImpl through a WinForms settings panel with two-way binding. UpdateUI copies
 * the action's values into the controls, and each control's change handler writes its value back
 * into the same action and raises SettingsValueChanged. The isUpdatingUI flag marks programmatic
 * refreshes, so the address and host handlers reset credentials only on user edits. The protocol
 * combo switches between the FTP fields (address, passive, SSL) and the SFTP fields (host, port,
 * path).
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Mivolix.Action.Ftp;
using FTPActionUI2.Properties;
using System.Globalization;

namespace FTPActionUI2
{
	public partial class FTPSettingControl : UserControl
	{
		private bool isAddressTextEditedByUser = false;
		private bool isUpdatingUI = false;
		private FtpActionImpl action = new FtpActionImpl();
		/// <summary>
		/// Seeds a fresh action with defaults and then pushes them into the controls. Protocol is
		/// first taken from the combo and then overwritten with 0, which selects the first combo
		/// item; the selection handler treats that item as FTP. A Uri constructor failure would
		/// only leave DestinationUri unset, because the exception is swallowed.
		/// </summary>
		public FTPSettingControl()
		{
			InitializeComponent();
			
			action = new FtpActionImpl();

            action.UserName = "Anonymous";
            action.Password = string.Empty;
            action.Protocol = ProtocolCombobox.SelectedIndex;
			action.SftpPath = "";

			action.UsePassive = false;

            action.Host = "sftp://www.example.com";
            action.Port = "22";
            action.Protocol = 0;

            action.SftpPath = "/upload";

            try
            {
                action.DestinationUri = new Uri("ftp://www.example.com/upload/");
            }
            catch { }

            UpdateUI();
		}

		/// <summary>
		/// Setting replaces the edited instance and refreshes every control from it. A null value
		/// leaves the controls showing their old values, and later edits are then stored nowhere.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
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
        /// Assigning control values raises their change handlers, which write the same values back
        /// into the action and may fire SettingsValueChanged. isUpdatingUI is held true around the
        /// assignments, so the address and host handlers do not reset the user name and password to
        /// Anonymous. Does nothing when action is null.
        /// </summary>
        private void UpdateUI()
		{
			if (this.action != null)
			{
                isUpdatingUI = true;
                if (this.action.DestinationUri != null)
				{
					this.addressText.Text = this.action.DestinationUri.ToString();
				}
				else
				{
					this.addressText.Text = string.Empty;
				}

				this.userNameText.Text = this.action.UserName;
				this.passwordText.Text = this.action.Password;
				this.overwriteCheck.Checked = this.action.OverwriteFie;
				this.createFolderCheck.Checked = this.action.CreateFolder;

				this.pasvCheck.Checked = this.action.UsePassive;
				this.sslCheck.Checked = this.action.UseSsl;

				// Protocol is used directly as the combo index. A change raises the selection
				// handler, which swaps the visible FTP or SFTP fields.
				this.ProtocolCombobox.SelectedIndex = this.action.Protocol;
				this.HostText.Text = this.action.Host;
				this.PortText.Text = this.action.Port;
				this.SftpText.Text = this.action.SftpPath;
                isUpdatingUI = false;
            }
			
		}

		public event EventHandler SettingsValueChanged;

		private void addressText_TextChanged(object sender, EventArgs e)
		{
			if (this.action != null)
			{
				try
				{
					// Once settings have been confirmed, a user edit of the address discards the
					// stored credentials. Writing the text boxes also runs their handlers, which
					// store the same values again.
					if (this.action.hasConfirmedSettings == true)
					{
						if (this.isUpdatingUI == false)
						{
							this.action.UserName = "Anonymous";
							this.action.Password = "";
							userNameText.Text = this.action.UserName;
							passwordText.Text = this.action.Password;
						}
					}

					// Relative, empty or malformed text makes the Uri constructor throw. The catch
					// then clears DestinationUri, which FTPSettingsUI.IsValidSetting reports as an
					// invalid setting.
					this.action.DestinationUri = new Uri(this.addressText.Text, UriKind.Absolute);
				}
				catch
				{
					this.action.DestinationUri = null;
				}
			}

			this.FireChange();
		}

		/// <summary>
		/// Raises SettingsValueChanged if any handler is attached. Each change handler calls it,
		/// even when action is null.
		/// </summary>
		private void FireChange()
		{
			if (this.SettingsValueChanged != null)
			{
				this.SettingsValueChanged(this, EventArgs.Empty);
			}
		}

		private void passwordText_TextChanged(object sender, EventArgs e)
		{
			if (this.action != null)
			{
				this.action.Password = this.passwordText.Text;
			}

			this.FireChange();
		}

		private void userNameText_TextChanged(object sender, EventArgs e)
		{
			if (this.action != null)
			{
				this.action.UserName = this.userNameText.Text;
			}

			this.FireChange();
		}

		//FTP menu
        private void HostText_TextChanged(object sender, EventArgs e)
        {
            if (this.action != null)
            {
                this.action.Host = this.HostText.Text;
				// Applies the same credential reset as the address handler, after the new host has
				// been stored.
				if (this.action.hasConfirmedSettings == true)
				{
					if (this.isUpdatingUI == false)
					{
						this.action.UserName = "Anonymous";
						this.action.Password = "";
						userNameText.Text = this.action.UserName;
						passwordText.Text = this.action.Password;
					}
				}
				
            }

			this.FireChange();
        }
		private void PortText_TextChanged(object sender, EventArgs e)
        {
            if (this.action != null)
			{
				this.action.Port = this.PortText.Text;
			}

			this.FireChange();
        }
		private void SftpText_TextChanged(object sender, EventArgs e)
        {
            if (this.action != null)
            {
                this.action.SftpPath = this.SftpText.Text;
            }

			this.FireChange();
        }

        private void overwriteCheck_CheckedChanged(object sender, EventArgs e)
		{
			if (this.action != null)
			{
				this.action.OverwriteFie = this.overwriteCheck.Checked;
			}

			this.FireChange();
        }

        private void createFolderCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (this.action != null)
            {
                this.action.CreateFolder = this.createFolderCheck.Checked;
            }

            this.FireChange();
        }
        /// <summary>
        /// Tests with the protocol currently selected in the combo, not the stored Protocol. A
        /// return value of 0 counts as success and any other value as failure. An exception shows
        /// its message instead.
        /// </summary>
        private void TestConnectionButton_Click(object sender, EventArgs e)
		{
			if (this.action != null)
			{
				try
				{
					bool success = this.action.TestConnection(ProtocolCombobox.SelectedIndex) == 0;
					MessageBox.Show(
						this,
						success ? Resources.Message_ConnectionTest_Success : Resources.Message_ConnectionTest_Fail,
						Resources.Message_ConnectionTest_Title,
						MessageBoxButtons.OK,
						success ? MessageBoxIcon.Information : MessageBoxIcon.Warning,
						MessageBoxDefaultButton.Button1,
						GetMessageBoxOptions(this));
				}
				catch (Exception ex)
				{
					MessageBox.Show(
						this,
						ex.Message,
						Resources.Message_ConnectionTest_Title,
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning,
						MessageBoxDefaultButton.Button1,
						GetMessageBoxOptions(this));
				}
			}
		}
		/// <summary>
		/// Returns right-aligned, right-to-left reading flags when the control is right-to-left or,
		/// failing that, when the current UI culture reads right to left. Otherwise it returns no
		/// options (0).
		/// </summary>
		static MessageBoxOptions GetMessageBoxOptions(Control control)
		{
			MessageBoxOptions options = (MessageBoxOptions)0;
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
		/// Stores the selected index as Protocol, then picks a layout. Index 0 shows the FTP
		/// address with the passive and SSL options. Any other index, including -1 for no
		/// selection, shows host, port and path instead. The create-folder box stays hidden in both
		/// layouts.
		/// </summary>
		private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.action != null)
            {
                this.action.Protocol = this.ProtocolCombobox.SelectedIndex;
			}
			//FTP選択時、SFTP選択項目を非表示
            if (this.ProtocolCombobox.SelectedIndex == 0)
            {
				this.pasvCheck.Visible = true;
				this.sslCheck.Visible = true;

				this.HostText.Visible = false;
				this.PortLabel.Visible = false;
				this.PortText.Visible = false;
				this.addressText.Visible = true;
				this.SftpLabel.Visible = false;
				this.SftpText.Visible = false;

				this.createFolderCheck.Visible = false;
            }
			//SFTPを選択したら、FTPの選択項目非表示
            else
            {
				this.pasvCheck.Visible = false;
				this.sslCheck.Visible = false;

                this.HostText.Visible = true;
				this.PortLabel.Visible = true;
				this.PortText.Visible = true;
				this.addressText.Visible = false;
				this.SftpLabel.Visible = true;
				this.SftpText.Visible = true;

				this.createFolderCheck.Visible = false;
            }
			this.FireChange();
		}
	}
}
