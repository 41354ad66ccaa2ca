/*
 * Edits one GoogleDriveActionImpl through a login/logout pair, a folder combo filled from the
 * account and a root-folder check box. Each control writes straight into the action and raises
 * SettingsValueChanged. Assigning Action refreshes every control and starts a background Login
 * when the action already has an access token. Login cancels any login still in flight, awaits the
 * action's Login, and then runs UpdateLoginState on the UI thread. That method either restores the
 * logged-out view with an error or fills the folder list.
 */
using Mivolix.Action;
using Mivolix.DocumentCapture.Action;
using GoogleDriveActionUI.Properties;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GoogleDriveActionUI
{
	public partial class GoogleDriveSettingControl : UserControl
	{
		private GoogleDriveActionImpl action;
		private CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
		/// <summary>
		/// Number of Login calls in flight. When it is above zero, a new login cancels the previous
		/// token source, and errors are shown only when it is exactly 1.
		/// </summary>
		private volatile int loginClickCount = 0;
		/// <summary>
		/// True only inside the Action setter, so albumCombo_SelectedIndexChanged does not write
		/// back values that are being loaded.
		/// </summary>
		private bool updating = false;

		public GoogleDriveSettingControl()
		{
			InitializeComponent();

			this.Action = new GoogleDriveActionImpl();
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public GoogleDriveActionImpl Action
		{
			get { return this.action; }
			set
			{
				this.updating = true;

				this.action = value;
				this.ShowActionInfo();

				// A saved folder is shown as combo text only; the items are filled later by
				// UpdateLoginState.
				if (!string.IsNullOrEmpty(this.action.Folder))
				{
					this.folderCombo.Text = this.action.Folder;
				}
				else
				{
					this.folderCombo.Items.Clear();
				}

				if (this.Action != null)
				{
					instructionLabel.Visible = !this.action.HasAccessToken;
					// The updating flag does not guard this: if the box state changes,
					// CheckedChanged writes the same value back and raises SettingsValueChanged.
					rootFolderCheckBox.Checked = this.action.IsRootFolder;
				}

				if (this.Action?.HasAccessToken ?? false)
				{
					loginButton.Visible = false;
					logoutButton.Visible = true;
					rootFolderCheckBox.Enabled = true;
					// Login runs on a pool thread and Wait blocks that thread, not the UI; Login
					// marshals its UI update through Invoke.
					Task.Run(() => { this.Login().Wait(); return; });
				}
				else
				{
					loginButton.Visible = true;
					logoutButton.Visible = false;
					rootFolderCheckBox.Enabled = false;
				}

				this.updating = false;
			}
		}

		private void ShowActionInfo()
		{
		}

		public event EventHandler SettingsValueChanged;

		/// <summary>
		/// RTL文字列対応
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

		private async void loginButton_Click(object sender, EventArgs e)
		{
			// The button comes back after 3 seconds on the UI thread, whether or not login has
			// finished.
			this.loginButton.Enabled = false;
			Task.Run(() =>
			{
				Thread.Sleep(3000);
				this.Invoke((MethodInvoker)(() =>
				{
					this.loginButton.Enabled = true;
				}));
			});

			await this.Login();

			this.SettingsValueChanged?.Invoke(this, EventArgs.Empty);
		}

		private async Task Login()
		{
			try
			{
				// A login still in flight is cancelled before its token source is replaced, so
				// only the newest request keeps running.
				if (loginClickCount > 0)
				{
					try
					{
						this.cancelTokenSource.Cancel();
					}
					catch
					{
						// exceptions on cancel
					}
				}
				this.loginClickCount++;
				this.cancelTokenSource = new CancellationTokenSource();
				await this.Action.Login(this.cancelTokenSource.Token);
			}
			catch
			{
				// suppress 'exceptions escaping top-level event handler'
			}

			if (this.InvokeRequired)
			{
				this.Invoke((MethodInvoker)(() =>
				{
					UpdateLoginState();
				}));
			}
			else
			{
				UpdateLoginState();
			}

			loginClickCount--;
		}

		private void UpdateLoginState()
		{
			try
			{
				// Example: a single failed click sees count 1 and shows the error; with a second
				// click pending, count is 2 and the logged-in branch runs instead, with its
				// exceptions caught below.
				if (!this.Action.IsLoggedIn && this.loginClickCount == 1)
				{
					this.loginButton.Visible = true;
					this.logoutButton.Visible = false;
					this.rootFolderCheckBox.Enabled = false;

					if (!this.Action.IsNeedScopeGranted)
					{
						this.ShowInsufficientScopeEroor();
					}
					else
					{
						this.ShowLoginError();
					}
				}
				else
				{
					this.loginButton.Visible = false;
					this.logoutButton.Visible = true;
					this.instructionLabel.Visible = false;
					this.rootFolderCheckBox.Enabled = true;

					var folders = this.Action.GetFolderList().ToArray<DirectoryInfo>();
					this.folderCombo.Items.Clear();
					this.folderCombo.Items.AddRange(folders);
					// An account with no folders still gets one default DirectoryInfo entry.
					if (this.folderCombo.Items.Count == 0)
					{
						this.folderCombo.Items.Add(new DirectoryInfo());
					}

					this.folderCombo.Enabled = !this.Action.IsRootFolder;
					this.rootFolderCheckBox.Checked = this.Action.IsRootFolder;
				}
			}
			catch
			{
				// suppress exceptions from UI thread
			}
		}

		private void ShowLoginError()
		{
			MessageBox.Show(
				this,
				Properties.Resources.String_LoginFailed,
				Properties.Resources.String_AppName,
				MessageBoxButtons.OK,
				MessageBoxIcon.Error,
				MessageBoxDefaultButton.Button1,
				GetMessageBoxOptions(this));
		}

		/// <summary>
		/// ログイン時に要求したスコープが拒否されたときのエラー
		/// </summary>
		private void ShowInsufficientScopeEroor()
		{
			string message = string.Format(
				CultureInfo.CurrentCulture,
				Properties.Resources.MESSAGE_ERROR_INSUFFICIENT_SCOPE,
				Properties.Resources.String_AppName);
			MessageBox.Show(
				this,
				message,
				Properties.Resources.String_AppName,
				MessageBoxButtons.OK,
				MessageBoxIcon.Error,
				MessageBoxDefaultButton.Button1,
				GetMessageBoxOptions(this));
		}

		private async void logoutButton_Click(object sender, EventArgs e)
		{
			try
			{
				this.logoutButton.Enabled = false;
				this.cancelTokenSource = new CancellationTokenSource();
				// If action is null the awaited task is null and throws; the catch absorbs it and
				// the view is reset either way.
				await (this.action?.Logout(this.cancelTokenSource.Token));
			}
			catch
			{
				// suppress 'exceptions escaping top-level event handler'
			}
			this.logoutButton.Enabled = true;
			this.logoutButton.Visible = false;
			this.loginButton.Visible = true;
			this.instructionLabel.Visible = true;
			// If the box was unchecked, CheckedChanged sets IsRootFolder true and disables the
			// combo.
			this.rootFolderCheckBox.Checked = true;
			this.rootFolderCheckBox.Enabled = false;

			this.AssignDefaultFolder();
			this.SettingsValueChanged?.Invoke(this, EventArgs.Empty);
		}

		private void AssignDefaultFolder()
		{
			this.folderCombo.Items.Clear();
			this.folderCombo.Items.Add(new DirectoryInfo());
			// Selecting index 0 raises SelectedIndexChanged, which stores that entry's Name as the
			// folder unless updating is set.
			this.folderCombo.SelectedIndex = 0;
			this.folderCombo.Enabled = false;
		}

		private void albumCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (updating)
			{
				return;
			}

			if (this.Action != null && (this.folderCombo.SelectedItem is DirectoryInfo))
			{
				DirectoryInfo folder = (DirectoryInfo)this.folderCombo.SelectedItem;
				if (folder != null)
				{
					this.Action.Folder = folder.Name;
					this.SettingsValueChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		private void folderCombo_Format(object sender, ListControlConvertEventArgs e)
		{
			try
			{
				// An item that is not a DirectoryInfo fails the cast and keeps its default text.
				if (e.DesiredType == typeof(string))
				{
					DirectoryInfo folder = (DirectoryInfo)e.ListItem;
					e.Value = folder.Name;
				}
			}
			catch
			{
				// suppress exceptions on folder enum
			}
		}

		private void folderCombo_TextUpdate(object sender, EventArgs e)
		{
			if (this.Action != null)
			{
				this.Action.Folder = this.folderCombo.Text;
				this.SettingsValueChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		private void rootFolderCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (this.Action != null)
			{
				this.Action.IsRootFolder = this.rootFolderCheckBox.Checked;
				// The root folder and a chosen folder exclude each other, so the combo is disabled
				// while the box is checked.
				this.folderCombo.Enabled = !this.rootFolderCheckBox.Checked;
				this.SettingsValueChanged?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
