/*
 * Edits application-wide options: whether logging is on, whether the tray icon is shown, a
 * password lock on job settings, and the log's fields. The constructor reads these from the
 * AppGlobalSettings singleton, the event setting INI file and the global log INI file.
 * okButton_Click writes them all back. Ticking or unticking the lock opens a passcode dialog, and
 * the resulting salt and hash stay in fields until OK. suppressProtectSetting lets code set the
 * lock checkbox without reopening that dialog.
 */
namespace DocumentCapture
{
    using System;
    using System.Windows.Forms;
    using DocumentCapture.Properties;
    using DocumentCaptureCore;

    /// <summary>
    /// アプリ設定の画面
    /// </summary>
    public partial class AppOptionForm : Form
    {
        /// <summary>
        /// INI section and key that hold the tray icon flag in the event setting file; 0 hides the
        /// icon and any other number shows it.
        /// </summary>
        private const string TrayIconKey = "DCU_TrayIcon";
        private const string TrayIconShowKey = "bShow";
        private const string LogFileName = "globallog.ini";

        /// <summary>
        /// Salt and hash live only on this form until okButton_Click copies them to
        /// AppGlobalSettings, so closing with Cancel leaves the stored values as they were.
        /// </summary>
        private string jobSettingsSalt = string.Empty;
        private string jobSettingsHash = string.Empty;

        /// <summary>
        /// While true, checkBox1_CheckedChanged returns at once, so code can change
        /// protectJobSettingCheck without showing the passcode dialog.
        /// </summary>
        private bool suppressProtectSetting = false;

        /// <summary>
        /// Decides which dialog mode the next checkbox change uses: false asks for a new password,
        /// true asks for the existing one.
        /// </summary>
        private bool isJobSettingProtected = false;

        /// <summary>
        /// Stays null until LoadLogSettings runs; logSettingsButton_Click replaces it when the log
        /// settings dialog closes with OK.
        /// </summary>
        private LogSetting _logSettings;

        /// <summary>
        /// Initializes a new instance of the AppOptionForm class.
        /// </summary>
        public AppOptionForm()
        {
            this.InitializeComponent();

            this.useOCRLog.Checked = AppGlobalSettings.Instance.ShouldOutputLog;

            if (AppGlobalSettings.Instance.IsJobSettingProtected)
            {
                // Setting Checked raises CheckedChanged, so the guard is raised around it to avoid
                // asking for the password on open.
                this.suppressProtectSetting = true;
                this.protectJobSettingCheck.Checked = true;
                this.suppressProtectSetting = false;
                this.jobSettingsHash = AppGlobalSettings.Instance.JobSettingsHash;
                this.jobSettingsSalt = AppGlobalSettings.Instance.JobSettingsSalt;
                this.isJobSettingProtected = true;
            }

            string path = SpecialPath.EventSettingFile;
            IniDocument doc = new IniDocument();
            doc.Load(path);
            // A missing key defaults to 1, so the tray icon counts as shown unless the file holds
            // 0.
            this.showTrayIconCheck.Checked = doc.GetValueAsInt(TrayIconKey, TrayIconShowKey, 1) != 0;
            this.LoadLogSettings();

            if (this.RightToLeft == RightToLeft.Yes)
            {
                ProjectUtility.SetRtlLayout(this.groupBox2);
                ProjectUtility.SetRtlLayout(this.groupBox3);
                ProjectUtility.SetRtlLayout(this.groupBox4);
            }
        }

        private void LoadLogSettings()
        {
            // Loads only once, so later calls keep edits that have not been saved yet.
            if (this._logSettings == null)
            {
                var logFilePath = GetLogSettingPath();
                this._logSettings = new LogSetting();
                if (System.IO.File.Exists(logFilePath))
                {
                    IniDocument document = new IniDocument();
                    document.Load(logFilePath);
                    // The section name must match the one SaveLogSettings writes.
                    this._logSettings.Load(document, "LogSettings");
                }
                else
                {
                    // With no log file on disk, the built-in default keys are used instead.
                    AssignDefaultLogValue(this._logSettings);
                }
            }
        }

        private static string GetLogSettingPath()
        {
            return System.IO.Path.Combine(SpecialPath.DocumentCaptureDataFolder, LogFileName);
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            DocumentCaptureCore.AppGlobalSettings.Instance.ShouldOutputLog = this.useOCRLog.Checked;

            string path = SpecialPath.EventSettingFile;

            IniDocument doc = new IniDocument();
            doc.Load(path);
            // The file is loaded before the value is set, so its other sections and keys are
            // written back unchanged.
            doc.SetValueAsInt(TrayIconKey, TrayIconShowKey, this.showTrayIconCheck.Checked ? 1 : 0);
            doc.Save(path);

            // Salt and hash are stored whatever the checkbox state; IsJobSettingProtected is what
            // marks the lock as active.
            DocumentCaptureCore.AppGlobalSettings.Instance.JobSettingsSalt = this.jobSettingsSalt;
            DocumentCaptureCore.AppGlobalSettings.Instance.JobSettingsHash = this.jobSettingsHash;
            DocumentCaptureCore.AppGlobalSettings.Instance.IsJobSettingProtected = this.protectJobSettingCheck.Checked;

            DocumentCaptureCore.AppGlobalSettings.SaveToXmlFile();

            DeviceManager.UpdateTaskTray();

            DocumentCaptureCore.AppGlobalSettings.Instance.ShouldOutputLog = this.useOCRLog.Checked;
            SaveLogSettings();
        }

        private void SaveLogSettings()
        {
            // Nothing is written while the log settings were never loaded.
            if (this._logSettings != null)
            {
                var logFilePath = GetLogSettingPath();
                IniDocument document = new IniDocument();
                // Loading the existing file first keeps any other sections it holds when it is
                // saved.
                document.Load(logFilePath);
                this._logSettings.Save(document, "LogSettings");
                document.Save(logFilePath);
            }
        }

        /// <summary>
        /// イベント発生時
        /// </summary>
        private void logFileNameText_TextChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// イベント発生時
        /// </summary>
        private void saveCustomFolderRadio_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateFolderUI();
        }

        /// <summary>
        /// UIの更新
        /// </summary>
        private void UpdateFolderUI()
        {
            // The log settings button is usable only while logging is on.
            this.logSettingsButton.Enabled = this.useOCRLog.Checked;
        }

        /// <summary>
        /// イベント発生時
        /// </summary>
        private void saveToImageFolderRadio_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateFolderUI();
        }

        /// <summary>
        /// Called when [folder browse button click].
        /// </summary>
        private void folderBrowseButton_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// イベント発生時
        /// </summary>
        private void useOCRLog_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateFolderUI();
        }

        /// <summary>
        /// イベント発生時
        /// </summary>
        private void showTrayIconCheck_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// イベント発生時
        /// </summary>
        private void helpButton_Click(object sender, EventArgs e)
        {
            DocumentCaptureCore.HelpUtility.ShowHelp(this, 0x5100); // Help File ID = 20992
        }

        /// <summary>
        /// イベント発生時
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            // Skips the dialog for changes made by code rather than by the user.
            if (this.suppressProtectSetting)
            {
                return;
            }

            using (PasscodeForm passForm = new PasscodeForm())
            {
                // With no lock in place the user has just ticked the box, so a new password is
                // asked for; with a lock in place the user has just unticked it, so the current
                // password must be entered.
                passForm.NewPasswordMode = !this.isJobSettingProtected;
                if (passForm.ShowDialog(this) == DialogResult.OK)
                {
                    if (passForm.NewPasswordMode)
                    {
                        this.ProtectJobSetting(passForm.Password);
                    }
                    else
                    {
                        this.ValidatePassword(passForm.Password);
                    }
                }
                else
                {
                    // Putting the box back to its previous state on cancel keeps the checkbox in
                    // step with isJobSettingProtected.
                    this.CancelPasswordSetting(passForm.NewPasswordMode);
                }
            }
        }

        private void CancelPasswordSetting(bool isNewPassword)
        {
            this.suppressProtectSetting = true;
            // In new-password mode the box had just been ticked, so it is unticked again;
            // otherwise it had just been unticked, so it is ticked again.
            if (isNewPassword)
            {
                this.protectJobSettingCheck.Checked = false;
            }
            else
            {
                this.protectJobSettingCheck.Checked = true;
            }

            this.suppressProtectSetting = false;
        }

        private void ProtectJobSetting(string password)
        {
            // A fresh GUID string is used as the salt each time, so setting the same password
            // twice gives two different hashes.
            this.jobSettingsSalt = System.Guid.NewGuid().ToString();
            this.jobSettingsHash = GetHash(password, this.jobSettingsSalt);
            this.isJobSettingProtected = true;
        }

        private void ValidatePassword(string password)
        {
            // The entered password is hashed with the stored salt and compared with the stored
            // hash.
            var hash = GetHash(password, this.jobSettingsSalt);
            if (hash == this.jobSettingsHash)
            {
                // On a match the lock is released only on this form; it is saved when OK is
                // pressed, with the box left unticked.
                this.isJobSettingProtected = false;
            }
            else
            {
                MessageBoxOptions options = ProjectUtility.GetMessageBoxOptions(this);
                MessageBox.Show(
                    this,
                    Resources.Message_PasswordError,
                    Resources.String_AppName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1,
                    options);

                // On a wrong password the box is ticked again under the guard, so the lock stays
                // in place.
                this.suppressProtectSetting = true;
                this.protectJobSettingCheck.Checked = true;
                this.suppressProtectSetting = false;
            }
        }

        /// <summary>
        /// Computes HMAC-SHA512 over the UTF-8 bytes of s, using the UTF-8 bytes of key as the HMAC
        /// key. The 64-byte result becomes 128 lowercase hex characters. For example, bytes 0A FF
        /// give "0A-FF" from BitConverter, then "0a-ff", then "0aff".
        /// </summary>
        private static string GetHash(string s, string key)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(s);  // 暗号化する文字列をバイト型配列に変換
            using (var hmac = new System.Security.Cryptography.HMACSHA512(System.Text.Encoding.UTF8.GetBytes(key)))
            {
                var bytesHmac = hmac.ComputeHash(bytes);

                return System.BitConverter.ToString(bytesHmac).ToLower(System.Globalization.CultureInfo.InvariantCulture).Replace("-", string.Empty);
            }
        }

        private void resetWarningButton_Click(object sender, EventArgs e)
        {
            // Each settings file is reloaded before its flag is cleared and saved, so the values
            // already stored in it are written back unchanged.
            TaskSettings.LoadFromXmlFile();
            TaskSettings.Instance.DisableSwitchWarning = false;
            TaskSettings.SaveToXmlFile();

            AppGlobalSettings.LoadFromXmlFile();
            AppGlobalSettings.Instance.DisableFWUpdateWarning = false;
            AppGlobalSettings.SaveToXmlFile();

            MessageBoxOptions options = ProjectUtility.GetMessageBoxOptions(this);
            MessageBox.Show(
                this,
                Resources.Message_CompleteResetWarning,
                Resources.String_AppName,
                MessageBoxButtons.OK,
                MessageBoxIcon.Information,
                MessageBoxDefaultButton.Button1,
                options);
        }

        private void logSettingsButton_Click(object sender, EventArgs e)
        {
            using (IndexSettingForm dlg = new IndexSettingForm())
            {
                // Makes sure the settings exist before the dialog is given a LogSetting built from
                // them.
                this.LoadLogSettings();
                dlg.Settings = new LogSetting(this._logSettings);

                DialogResult result = dlg.ShowDialog(this);
                if (result == DialogResult.OK)
                {
                    // Only OK takes the dialog's settings; on Cancel _logSettings is left as it
                    // was.
                    this._logSettings = dlg.Settings;
                }
            }
        }

        /// <summary>
        /// Fills in the defaults used when no log file exists: the log file name and the list of
        /// fields to log.
        /// </summary>
        private static void AssignDefaultLogValue(LogSetting logSettings)
        {
            logSettings.LogFileName = "savelog";
            string[] keys =
            {
                /* Document */
                "ScanPageNumber",
                "IsSeparator",
                "IsDeleted",

                /* Document Index */
                "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.00.Text",
                "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.01.Text",
                "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.02.Text",
                "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.03.Text",
                "Folder.6116993a-66de-4244-b8c1-4613495f19a4.00.Text",

                /* File index */
                "File.da96a910-7429-4af0-abaa-60c76a7b99e0.00.Text",
                "File.da96a910-7429-4af0-abaa-60c76a7b99e0.01.Text",
                "File.da96a910-7429-4af0-abaa-60c76a7b99e0.02.Text",
                "File.da96a910-7429-4af0-abaa-60c76a7b99e0.03.Text",
                "File.6116993a-66de-4244-b8c1-4613495f19a4.00.Text",

                /* Common Index */
                "FileCreationDate",
                "FilePath",
            };
            // The key order in the array is the order handed to SetLogKeys.
            logSettings.SetLogKeys(keys);
        }
    }
}
