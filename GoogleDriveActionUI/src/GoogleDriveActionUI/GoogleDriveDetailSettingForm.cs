/*
 * Dialog for one Google Drive action: a name box above an embedded GoogleDriveSettingControl,
 * which holds the action being edited. The host sets Action or SelectedAction and then calls
 * ShowSetting; SelectedAction returns a new action carrying the typed name. In settings mode OK
 * needs a name and an access token, while runner mode hides the name panel and always enables OK.
 * Names are capped at 30 bytes, and closing the form cancels the token given to login and logout.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using Mivolix.Action;
using Mivolix.DocumentCapture.Action;

namespace GoogleDriveActionUI
{
	/// <summary>
	/// GoogleDrive詳細設定画面
	/// </summary>
	public partial class GoogleDriveDetailSettingForm : Form, IActionRunnerUI
	{
		/// <summary>
		/// 名前の最大バイト数
		/// </summary>
		private const int MaxNameLengthInBytes = 30;

		/// <summary>
		/// Read by UpdateAcceptButton to skip the name and token checks.
		/// </summary>
		private bool showAsRunnerUI = false;
		/// <summary>
		/// Passed to Login and Logout and cancelled once, in OnClosed.
		/// </summary>
		private CancellationTokenSource cancelTokenSource = new CancellationTokenSource();

		#region 公開プロパティ

		/// <summary>
		/// アクション
		/// </summary>
		public GoogleDriveActionImpl Action
		{
			get { return this.gdriveSettingControl1.Action; }
			set
			{
				// The control is assigned before the name, so UpdateAcceptButton reads the new
				// action's token state; value must be non-null.
				this.gdriveSettingControl1.Action = value;
				this.nameText.Text = value.Name;
				this.UpdateAcceptButton();
			}
		}
		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public GoogleDriveDetailSettingForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 文字列が設定に使用する最大バイト数を超えているかどうかを返す
		/// </summary>
		/// <param name="text">入力された文字列</param>
		/// <param name="maxLen">設定に使用する最大文字列のバイト数</param>
		/// <returns>設定に使用可能でない時は true が返る</returns>
		private static bool IsLongerThanBytes(string text, int maxLen)
		{
			// Counts bytes in Encoding.Default, so one character may cost one byte or several.
			return (System.Text.Encoding.Default.GetByteCount(text) > maxLen);
		}

		/// <summary>
		/// 設定に使用する最大文字列のバイト数で備考の設定を値を文字列コピーして返します。
		/// </summary>
		/// <param name="text">コピー対象の文字列</param>
		/// <param name="maxLenInBytes">文字列の最大バイト数</param>
		/// <returns>フォルダとして入力可能な最大バイト数分コピーした文字列</returns>
		private static string SubStringWithByteLength(string text, int maxLenInBytes)
		{
			// Keeps whole characters while they fit: with a limit of 30, if 29 bytes are used and
			// the next character needs two, the loop stops at 29 rather than splitting it.
			int cntByte = 0;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (char chr in text)
			{
				byte[] bColChr = System.Text.Encoding.Default.GetBytes(new char[] { chr });
				if ((bColChr.Length + cntByte) <= maxLenInBytes)
				{
					sb.Append(chr);
					cntByte += bColChr.Length;
				}
				else
				{
					break;
				}
			}

			return sb.ToString();
		}

		private void nameText_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// NOTE: Firstなどで一部文字をコピーしないように最大文字列分コピ-しない。
			e.Cancel = IsLongerThanBytes(this.nameText.Text, MaxNameLengthInBytes);
			// Cancelling holds focus in the box, and the text is cut to the longest fitting prefix
			// so the next validation passes.
			if (e.Cancel)
			{
				this.nameText.Text = SubStringWithByteLength(this.nameText.Text, MaxNameLengthInBytes);
			}
		}

		private void nameText_TextChanged(object sender, EventArgs e)
		{
			this.UpdateAcceptButton();
		}

		private void UpdateAcceptButton()
		{
			// Length counts characters, not bytes; the byte limit is enforced only in Validating.
			this.okButton.Enabled = this.showAsRunnerUI || (this.nameText.Text.Length > 0 && this.gdriveSettingControl1.Action.HasAccessToken);
		}

		private void addressText_TextChanged(object sender, EventArgs e)
		{
			this.UpdateAcceptButton();
		}

		#region Private Methods

		/// <summary>
		/// アクション作成
		/// </summary>
		/// <returns>作成されたアクション</returns>
		private GoogleDriveActionImpl CreateAction()
		{
			// Builds a new action from the current one, with the name taken from the box.
			GoogleDriveActionImpl action = new GoogleDriveActionImpl(this.Action);
			action.Name = this.nameText.Text;
			return action;
		}
		#endregion

		#region IActionRunnerUI members

		public IAction SelectedAction
		{
			get { return this.CreateAction(); }
			set
			{
				if (value is GoogleDriveActionImpl)
					UpdateSettingUI((GoogleDriveActionImpl)value);
			}
		}

		/// <summary>
		/// UIをアクションで指定された値にアップデート
		/// </summary>
		private void UpdateSettingUI(GoogleDriveActionImpl action)
		{
			// The dialog gets its own GoogleDriveActionImpl instance built from the given one.
			this.Action = new GoogleDriveActionImpl(action);
		}

		/// <summary>
		/// 設定UIを開く
		/// </summary>
		/// <param name="parent">親ウィンドウ</param>
		/// <returns>ダイアログの結果</returns>
		public DialogResult ShowSetting(System.Windows.Forms.IWin32Window parent)
		{
			return this.ShowDialog(parent);
		}
		#endregion

		/// <summary>
		/// ランナーの UI として表示されているか
		/// </summary>
		public bool ShowAsRunnerUI
		{
			get { return this.showAsRunnerUI; }
			set
			{
				// Runner mode hides the name panel and shows OK; leaving runner mode hides OK.
				this.namePanel.Visible = !value;
				this.okButton.Visible = value;
				this.showAsRunnerUI = value;
			}
		}

		private void userNameText_TextChanged(object sender, EventArgs e)
		{
			this.UpdateAcceptButton();
		}

		private void passwordText_TextChanged(object sender, EventArgs e)
		{
			this.UpdateAcceptButton();
		}

		private async void loginButton_Click(object sender, EventArgs e)
		{
			try
			{
				await this.gdriveSettingControl1.Action.Login(this.cancelTokenSource.Token);
			}
			catch
			{
				// suppress 'exceptions escaping top-level event handler'
			}

			// Login exceptions are swallowed, so the outcome is read from IsLoggedIn;
			// IsNeedScopeGranted then picks the scope message or the generic failure.
			if (!this.gdriveSettingControl1.Action.IsLoggedIn)
			{
				if (!this.gdriveSettingControl1.Action.IsNeedScopeGranted)
				{
					this.ShowInsufficientScopeEroor();
				}
				else
				{
					this.ShowLoginError();
				}
			}

			this.UpdateAcceptButton();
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
				System.Globalization.CultureInfo.CurrentCulture,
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

		private static MessageBoxOptions GetMessageBoxOptions(Control control)
		{
			MessageBoxOptions result = 0;
			// An explicit RightToLeft.Yes on the control wins; otherwise the UI culture decides,
			// and left-to-right yields no flags.
			if (control != null && control.RightToLeft == RightToLeft.Yes)
			{
				return MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
			}

			if (System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
			{
				result |= MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;
			}

			return result;
		}

		private async void logoutButton_Click(object sender, EventArgs e)
		{
			await this.gdriveSettingControl1.Action.Logout(this.cancelTokenSource.Token);
			this.UpdateAcceptButton();
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// Runs on Click, before the OK DialogResult closes the form, so the control's action
			// carries the typed name.
			this.gdriveSettingControl1.Action.Name = this.nameText.Text;
			return;
		}

		protected override void OnClosed(EventArgs e)
		{
			try
			{
				// Cancel exceptions are ignored, so base.OnClosed still runs.
				this.cancelTokenSource.Cancel();
			}
			catch
			{
				// suppress exceptions on canceling
			}
			base.OnClosed(e);
		}
	}
}
