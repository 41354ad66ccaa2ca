/*
 * Backs the general settings page: it edits values held by GeneralSettingsViewModel and handles
 * the job-protection check box, which sets or removes a password through an external
 * JobProtectionTool process. Checking the box asks for confirmation and a new password, hashes it
 * with a fresh salt and passes the hash to the tool. Unchecking it asks for the current password,
 * checks it and records each success or failure with AuthFailManager, which may impose a wait.
 * Whenever an action does not complete, the check box is set back to the real protection state,
 * with a guard flag so that reset does not fire the handlers again.
 */
using DocumentCapture;
using DocumentCaptureCore;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DocumentCapture
{
	/// <summary>
	/// AppSetting_GeneralControl.xaml の相互作用ロジック
	/// </summary>
	public partial class AppSetting_GeneralControl : UserControl, INotifyPropertyChanged
	{
		GeneralSettingsViewModel viewModel;
		/// <summary>
		/// While true, code is setting the check box itself, and both Checked and Unchecked
		/// handlers return without prompting.
		/// </summary>
		private bool updatingCheckBox = false;

		public event PropertyChangedEventHandler PropertyChanged;

		public AppSetting_GeneralControl()
		{
			InitializeComponent();
			ApplicationUtility.SetLayout(this);
			// The same view model serves as DataContext and as the target of Save, Update and
			// SetDevice.
			this.DataContext = viewModel = new GeneralSettingsViewModel();
			updatingCheckBox = true;
			protectJobSettingCheck.IsChecked = ApplicationUtility.IsJobProtected;
			updatingCheckBox = false;
		}

		private void resetDialogWarnningsButton_Click(object sender, RoutedEventArgs e)
		{
			// Turns each listed notice back on in the shared settings; they are written to disk
			// only when the settings are saved.
			AppGlobalSettings.Instance.ShowInstructionInStdMode = true;
			AppGlobalSettings.Instance.ShowOfficeUpdateNotice = true;
			AppGlobalSettings.Instance.ShowJobCreateNotice = true;
			AppGlobalSettings.Instance.ShowOCRComponentProDownloadNotice = true;
			AppGlobalSettings.Instance.ShowJobAuthenticationNotice = true;
			MessageBoxOptions mbOption = ProjectUtility.GetMessageBoxOptions();
			MessageBox.Show(
				Window.GetWindow(this),
				Properties.Resources.Message_CompleteResetWarning,
				Properties.Resources.String_AppName,
				MessageBoxButton.OK,
				MessageBoxImage.Information,
				MessageBoxResult.OK,
				mbOption
			);
		}

		private void protectJobSettingCheck_Checked(object sender, RoutedEventArgs e)
		{
			if (updatingCheckBox)
			{
				return;
			}

			var message = Properties.Resources.String_Preference_DisableJobEdit
						+ Environment.NewLine
						+ Environment.NewLine
						+ Properties.Resources.String_Preference_EnableJobEdit;

			// Only a Yes answer and a confirmed password dialog lead to saving; No, Cancel or a
			// closed dialog fall through to the reset below.
			if (MessageBox.Show(
					Window.GetWindow(this),
					message,
					Properties.Resources.ProtectJobSettingsCheck_Text,
					MessageBoxButton.YesNoCancel,
					MessageBoxImage.Question,
					MessageBoxResult.Yes,
					ProjectUtility.GetMessageBoxOptions()
				) == MessageBoxResult.Yes)
			{
				var window = new DocumentCapture.PasswordWindow();
				window.Owner = Window.GetWindow(this);
				window.NewPasswordMode = true;
				if (window.ShowDialog() == true)
				{
					this.SaveProtectionSettings(window.NewPassword);
					return;
				}
			}
			// Sets the check box back to the stored protection state, since no password was set.
			this.ResetProtectIsChecked();
		}

		/// <summary>
		/// ジョブ設定画面の保護設定を反映します。
		/// </summary>
		/// <param name="password"></param>
		private void SaveProtectionSettings(string password)
		{
			// ユーザがパスワードを入力した時、
			// JobProtectionTool を起動して、authnz.dat ファイルを作成する

			Guid salt2 = Guid.NewGuid();
			// A new random GUID serves as the salt each time, and the same iteration count and key
			// length are sent to the tool below, so the stored hash can be checked later.
			string hash = ApplicationUtility.GetSecureHash(password, salt2.ToString(), 200000, 32);
			string version = "2.0";
			int rfc_iter = 200000;                  // 既定値＝200000
			int dkLen = 32;                         // 既定値＝32
			string toolPath = GetToolPath();
			string toolOption = string.Format(CultureInfo.InvariantCulture,
				"/update /salt:{0} /hash:{1} /ver:{2} /iter:{3} /dkLen:{4}",
				salt2, hash, version, rfc_iter, dkLen);
			try
			{
				using (var proc = Process.Start(toolPath, toolOption))
				{
					// セマフォをかけないと、ファイル更新途中で
					// 起動時に 'authnz.dat' のパースに失敗する
					// 場合がある
					proc.WaitForExit();
				}
			}
			catch
			{
				// ユーザがキャンセルボタンを押した場合
				this.ResetProtectIsChecked();
			}
			// The stored flag is refreshed from the actual protection state, whatever the tool
			// returned.
			AppGlobalSettings.Instance.IsJobSettingProtected = ApplicationUtility.IsJobProtected;
		}

		/// <summary>
		/// Reads the real state rather than toggling, so it is correct whether or not the last
		/// action succeeded.
		/// </summary>
		private void ResetProtectIsChecked()
		{
			updatingCheckBox = true;
			protectJobSettingCheck.IsChecked = ApplicationUtility.IsJobProtected;
			updatingCheckBox = false;
		}

		private void protectJobSettingCheck_Unchecked(object sender, RoutedEventArgs e)
		{
			AuthFailManager authFailManager = new AuthFailManager();
			AuthFailManager.AuthScreen screen = AuthFailManager.AuthScreen.Protection;
			if (updatingCheckBox)
			{
				return;
			}

			var window = new DocumentCapture.PasswordWindow();
			window.Owner = Window.GetWindow(this);
			if (window.ShowDialog() == true)
			{
				if (ApplicationUtility.ValidateJobProtectionHash(window.NewPassword))
				{
					// A correct password is also reported, with true, and any wait it returns is
					// shown before the protection is removed.
					int retryInterval = authFailManager.ProcessResultAndGetWait(screen, true);
					if (retryInterval > 0)
					{
						WaitWindow wait = new WaitWindow(retryInterval);
						wait.Owner = Application.Current.MainWindow;
						wait.ShowDialog();
					}
					this.DeleteProtectionPassword();
					return;
				}
				else
				{
					// A failed attempt is reported with false; the returned interval in seconds or
					// other units is shown as a modal WaitWindow before the error message.
					int retryInterval = authFailManager.ProcessResultAndGetWait(screen, false);
					if (retryInterval > 0)
					{
						WaitWindow wait = new WaitWindow(retryInterval);
						wait.Owner = Application.Current.MainWindow;
						wait.ShowDialog();
					}
					MessageBox.Show(
						Window.GetWindow(this),
						Properties.Resources.Message_PasswordError,
						Properties.Resources.String_AppName,
						MessageBoxButton.OK,
						MessageBoxImage.Warning,
						MessageBoxResult.OK,
						ProjectUtility.GetMessageBoxOptions()
					);
					// ユーザーがパスワードを間違えた場合は、ジョブ設定の保護を維持する
					this.ResetProtectIsChecked();
					return;
				}
			}
			// Reached when the password dialog is closed without OK, keeping the protection on.
			this.ResetProtectIsChecked();
		}
		
		private void DeleteProtectionPassword()
		{
			string toolPath = GetToolPath();
			try
			{
				using (var proc = Process.Start(toolPath, "/delete"))
				{
					// セマフォをかけないと、ファイル更新途中で
					// 起動時に 'authnz.dat' のパースに失敗する
					// 場合がある
					proc.WaitForExit();
				}
			}
			catch
			{
				// パスワードが存在しない場合
				this.ResetProtectIsChecked();
			}
			AppGlobalSettings.Instance.IsJobSettingProtected = ApplicationUtility.IsJobProtected;
		}

		/// <summary>
		/// The tool is expected beside the running assembly.
		/// </summary>
		private static string GetToolPath()
		{
			return Path.Combine(
				Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
				"JobProtectionTool.exe"
			);
		}

		public void Save()
		{
			if (viewModel != null)
			{
				viewModel.Save();
			}
		}

		public void Update()
		{
			if (viewModel != null)
			{
				viewModel.Update();
			}
		}

		/// <summary>
		/// This check box saves the settings file immediately, unlike the values written by Save.
		/// </summary>
		private void ConfirmConnectorVersionCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			AppGlobalSettings.Instance.IsNotifyCanUpdateConnector = true;
			AppGlobalSettings.SaveToXmlFile();
		}

		private void ConfirmConnectorVersionCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			AppGlobalSettings.Instance.IsNotifyCanUpdateConnector = false;
			AppGlobalSettings.SaveToXmlFile();
		}

		private void UnavailableLicenseCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			// The hosting window must be an EnvironmentSettings; the direct cast throws otherwise.
			var window = (EnvironmentSettings)Window.GetWindow(this);
			window.UpdateView();
		}

		private void UnavailableLicenseCheckBox_UnChecked(object sender, RoutedEventArgs e)
		{
			var window = (EnvironmentSettings)Window.GetWindow(this);
			window.UpdateView();
		}

		/// <summary>
		/// Must be called before the view model's license properties are read, as they use Device.
		/// </summary>
		internal void SetDevice(DeviceInfo device)
		{
			viewModel.Device = device;
		}

    }
}
