/*
 * Holds the state of the setup configuration window and writes it out as configuration files. The
 * window's handlers and bindings set the options, output folder, job file paths, password and five
 * license-key blocks. Most changes raise PropertyChanged for the property itself and for
 * CanActivateOutputButton, which decides whether output is allowed. OutputSettingFile runs the
 * steps in order: optional license verification, copying job files next to Setup.ini, writing
 * Setup.ini key by key through the Win32 WritePrivateProfileString call, and writing protect.ini
 * with a salted password hash. Failures after the license check are caught and shown in a message
 * box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using DocumentCapture;
using SetupCofigurationTool.Properties;

namespace SetupCofigurationTool
{
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Iteration count and output length are passed to KeyUtility.GetSecureHash and also
        /// written into protect.ini beside the salt and hash, so the file records the parameters
        /// the hash was made with.
        /// </summary>
        private const int Iiterations = 200000;
        private const int KeySize = 32;
        /// <summary>
        /// Version value written under JobProtection/Ver in protect.ini.
        /// </summary>
        private const string ProtectIniVersion = "2.0";
        private const string SEQUENCE = "SEQUENCE_PLACEHOLDER";
        /// <summary>
        /// Section and key names used in Setup.ini by CreateSetupINI.
        /// </summary>
        private const string JobSettings = "JobSettings";
        private const string GeneralSettings = "GeneralSettings";
        private const string AllUsers = "AllUsers";
        private const string strDate = "Date";
        private const string JobPassword = "JobPassword";
        private const string HideProgress = "HideProgress";
        private const string LicenseKey = "LicenseKey";

        /// <summary>
        /// Win32 INI writer. It creates the file or section as needed, deletes the key when
        /// lpString is null and the whole section when lpKeyName is null, and returns 0 on failure,
        /// which SetValue turns into an exception.
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        private static extern uint WritePrivateProfileString(
        string lpAppName,
        string lpKeyName,
        string lpString,
        string lpFileName);
        /// <summary>
        /// Public backing fields; writing them directly skips the change notifications raised by
        /// the matching properties.
        /// </summary>
        public string password;
        public string passwordOpenText;
        string _firstblocktext;
        string _secondblocktext;
        string _thirdblocktext;
        string _fourthblocktext;
        string _fifthblocktext;
        /// <summary>
        /// job_fullpath and jobName are parallel lists: index i in both refers to the same selected
        /// job file, and RemoveJob removes the same index from each.
        /// </summary>
        public ObservableCollection<string> job_fullpath;
        public ObservableCollection<string> jobName;
        public string selectedJobName;
        public bool isDistributeFirstLogonChecked;
        public bool isSetPasswordChecked;
        public bool isLincenseChecked;
        public bool isJobCheckBoxChecked;
        public bool isHideProgressChecked;
        /// <summary>
        /// Full path of the Setup.ini to write, not just its folder; while it is empty the output
        /// button stays disabled.
        /// </summary>
        public string outputFilePath = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public string OutputFilePath
        {
            get
            {
                return outputFilePath;
            }

            set
            {
                outputFilePath = value;

                // CanActivateOutputButton depends on this path, so it is notified as well; the
                // same pattern repeats in the other setters.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OutputFilePath)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanActivateOutputButton)));
            }
        }

        public string Password
        {
            get
            {
                return password;
            }

            set
            {
                password = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Password)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanActivateOutputButton)));
            }
        }

        public string PasswordOpenText
        {
            get
            {
                return passwordOpenText;
            }

            set
            {
                passwordOpenText = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PasswordOpenText)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanActivateOutputButton)));
            }
        }

        public string TodayDate
        {
            get
            {
                // Formatted with the current culture's short date pattern, so the Date written to
                // Setup.ini follows the machine's regional settings.
                return DateTime.Today.ToShortDateString();
            }
        }

        public ObservableCollection<string> Job_fullpath
        {
            get
            {
                return job_fullpath;
            }

            set
            {
                job_fullpath = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedJobName)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(JobName)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanActivateOutputButton)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsJobSelected)));
            }
        }

        public ObservableCollection<string> JobName
        {
            get
            {
                return jobName;
            }

            set
            {
                jobName = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(JobName)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(job_fullpath)));
            }
        }

        /// <summary>
        /// Destination paths of the copied job files, rebuilt on every output; CreateSetupINI
        /// writes relative forms of these.
        /// </summary>
        public ObservableCollection<string> JobCopyPaths { get; set; }

        public string SelectedJobName
        {
            get
            {
                return selectedJobName;
            }

            set
            {
                selectedJobName = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedJobName)));
            }
        }

        /// <summary>
        /// Plain auto-property without notification; DisplayPassword and HidePassword raise its
        /// change themselves.
        /// </summary>
        public bool IsDisplayPassword { get; set; }

        public bool IsDistributeFirstLogonChecked
        {
            get
            {
                return isDistributeFirstLogonChecked;
            }

            set
            {
                isDistributeFirstLogonChecked = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDistributeFirstLogonChecked)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanActivateOutputButton)));
            }
        }

        public bool IsSetPasswordChecked
        {
            get
            {
                return isSetPasswordChecked;
            }

            set
            {
                isSetPasswordChecked = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSetPasswordChecked)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanActivateOutputButton)));
            }
        }

        public bool IsLincenseChecked
        {
            get
            {
                return isLincenseChecked;
            }

            set
            {
                isLincenseChecked = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLincenseChecked)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanActivateOutputButton)));
            }
        }

        /// <summary>
        /// True only when the first block has 7 characters starting with the fixed four-character
        /// prefix and each of the other four blocks has 4, which is 23 characters in all. Only the
        /// shape is checked here; CheckSerialNumber checks the key itself at output time.
        /// </summary>
        public bool IsInputLicenseKey
        {
            get
            {
                bool IsInput = false;
                if (FirstBlockText?.Length == 7)
                {
                    if (FirstBlockText?.Substring(0, 4) == "DCEO")
                    {
                        if (SecondBlockText?.Length == 4)
                        {
                            if (ThirdBlockText?.Length == 4)
                            {
                                if (FourthBlockText?.Length == 4)
                                {
                                    if (FifthBlockText?.Length == 4)
                                    {
                                        IsInput = true;
                                    }
                                }
                            }
                        }
                    }
                }
                return IsInput;
            }

            // The setter ignores its value and only raises the change notification.
            set
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsInputLicenseKey)));
            }
        }
        public bool IsJobSelected
        {
            get
            {
                bool IsSelect = false;
                // False both for a list that was never set and for one emptied by RemoveJob.
                if (Job_fullpath != null && Job_fullpath.Count != 0)
                {
                    IsSelect = true;
                }
                return IsSelect;
            }
        }


        public bool IsJobCheckBoxChecked
        {
            get
            {
                return isJobCheckBoxChecked;
            }

            set
            {
                isJobCheckBoxChecked = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsJobCheckBoxChecked)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanActivateOutputButton)));
            }
        }

        public bool IsHideProgressChecked
        {
            get
            {
                return isHideProgressChecked;
            }

            set
            {
                isHideProgressChecked = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsHideProgressChecked)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanActivateOutputButton)));
            }
        }

        /// <summary>
        /// Rules, in order: with jobs enabled, at least one job is needed and, if password
        /// protection is on, a password of 8 or more characters; with the license option on, the
        /// key must be fully typed; finally an output path must be set and at least one of jobs,
        /// license or hide-progress must be checked. Example: a path set and only hide-progress
        /// checked gives true, while a path set with jobs checked but none selected gives false.
        /// </summary>
        public bool CanActivateOutputButton
        {
            get
            {
                var isOutputFilePath = !string.IsNullOrEmpty(OutputFilePath);

                var isHideProgress = IsHideProgressChecked;

                //ジョブの機能がチェックされている場合には追加で、前回のジョブが入っているかをチェック
                //パスワードの機能がチェックされている場合には、保護ファイルが正しく入力されているかをチェック
                if (IsJobCheckBoxChecked)
                {
                    if (!IsJobSelected)
                    {
                        return false;
                    }
                    if (IsSetPasswordChecked)
                    {
                        // Password length is checked only inside the jobs branch, whereas
                        // CreateProtectINI looks at IsSetPasswordChecked alone.
                        if (string.IsNullOrEmpty(Password) || Password.Length < 8)
                        {
                            return false;
                        }
                    }
                }

                //ライセンスキーが入力されていない場合にはfalseにして返す
                if (IsLincenseChecked)
                {
                    if (!IsInputLicenseKey)
                    {
                        return false;
                    }
                }
                //設定ファイルのパスが存在し、ジョブかライセンスキーの機能か進捗状況を表示する機能のいずれかがチェックされていれば、trueを返す
                if (isOutputFilePath)
                {
                    if (IsJobCheckBoxChecked || IsLincenseChecked || isHideProgress)
                    {
                        return true;
                    }
                }
                //上記の条件に当てはまらなければfalseを返す
                return false;
            }

            // Assigning any value only re-raises the notification.
            set
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanActivateOutputButton)));
            }
        }

        public string FirstBlockText
        {
            get
            {
                return _firstblocktext;
            }
            set
            {
                // An equal value returns early, so unchanged text raises nothing; the
                // IsInputLicenseKey notification is left to UpdateLicenseKey and
                // AutoCompleteLicenseKey.
                if (_firstblocktext == value)
                {
                    return;
                }
                _firstblocktext = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FirstBlockText)));
            }
        }

        public string SecondBlockText
        {
            get
            {
                return _secondblocktext;
            }
            set
            {
                if (_secondblocktext == value)
                {
                    return;
                }
                _secondblocktext = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SecondBlockText)));
            }
        }

        public string ThirdBlockText
        {
            get
            {
                return _thirdblocktext;
            }
            set
            {
                if (_thirdblocktext == value)
                {
                    return;
                }
                _thirdblocktext = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ThirdBlockText)));
            }
        }

        public string FourthBlockText
        {
            get
            {
                return _fourthblocktext;
            }
            set
            {
                if (_fourthblocktext == value)
                {
                    return;
                }
                _fourthblocktext = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FourthBlockText)));
            }
        }

        public string FifthBlockText
        {
            get
            {
                return _fifthblocktext;
            }
            set
            {
                if (_fifthblocktext == value)
                {
                    return;
                }
                _fifthblocktext = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FifthBlockText)));
            }
        }

        public void BrowseFolder(System.Windows.Forms.FolderBrowserDialog dialog)
        {
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The file name is always Setup.ini; the dialog only picks its folder.
                OutputFilePath = dialog.SelectedPath + Path.DirectorySeparatorChar + "Setup.ini";
            }

            // These are raised even when the dialog is cancelled; on OK the setter has already
            // raised them once.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OutputFilePath)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanActivateOutputButton)));
        }

        public void BrowseJobfile(Microsoft.Win32.OpenFileDialog dialog)
        {
            // ShowDialog returns bool?, so a cancelled or closed dialog leaves the current job
            // list untouched.
            if (dialog.ShowDialog() == true)
            {
                ObservableCollection<string> tmpPath = new ObservableCollection<string>();
                ObservableCollection<string> tmpName = new ObservableCollection<string>();
                // Paths and names are built together so their indexes stay aligned. A new
                // selection replaces the previous list rather than adding to it.
                for (int i = 0; i < dialog.FileNames.Length; i++)
                {
                    tmpPath.Add((dialog.FileNames)[i]);
                    tmpName.Add(Path.GetFileName(dialog.FileNames[i]));
                }
                job_fullpath = tmpPath;
                JobName = tmpName;

            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(job_fullpath)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanActivateOutputButton)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsJobSelected)));
        }

        public void RemoveJob(int selIndex)
        {
            // Unset lists and out-of-range indexes, including -1, are ignored, so a click with
            // nothing selected does nothing.
            if (JobName == null || Job_fullpath == null || selIndex < 0 || selIndex >= JobName.Count || selIndex >= Job_fullpath.Count)
            {
                return;
            }
            // Removing the same index from both lists keeps them parallel.
            JobName.RemoveAt(selIndex);
            Job_fullpath.RemoveAt(selIndex);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(JobName)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanActivateOutputButton)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsJobSelected)));

        }

        /// <summary>
        /// Writes the same text into both properties, so the masked and visible password controls
        /// always show one value.
        /// </summary>
        public void SynchronizePassword(string password)
        {
            Password = password;
            PasswordOpenText = password;
        }


        public void DisplayPassword()
        {
            // This method sets the flag to false and HidePassword sets it to true; bindings on
            // IsDisplayPassword read it in that sense.
            IsDisplayPassword = false;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Password)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PasswordOpenText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDisplayPassword)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanActivateOutputButton)));
        }

        public void HidePassword()
        {
            IsDisplayPassword = true;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Password)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PasswordOpenText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDisplayPassword)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanActivateOutputButton)));
        }

        /// <summary>
        /// Splits a pasted key into the five blocks. With 23 characters the blocks are consecutive
        /// at offsets 0, 7, 11, 15 and 19. With 27, each later block starts one place further on to
        /// skip a hyphen: 0, 8, 13, 18 and 23. Any other length sets nothing but still re-raises
        /// the notifications.
        /// </summary>
        public void AutoCompleteLicenseKey(string tmp, int length)
        {
            switch (length)
            {
                case 23:
                    FirstBlockText = tmp.Substring(0, 7);
                    SecondBlockText = tmp.Substring(7, 4);
                    ThirdBlockText = tmp.Substring(11, 4);
                    FourthBlockText = tmp.Substring(15, 4);
                    FifthBlockText = tmp.Substring(19, 4);
                    break;
                case 27:
                    FirstBlockText = tmp.Substring(0, 7);
                    SecondBlockText = tmp.Substring(8, 4);
                    ThirdBlockText = tmp.Substring(13, 4);
                    FourthBlockText = tmp.Substring(18, 4);
                    FifthBlockText = tmp.Substring(23, 4);
                    break;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsInputLicenseKey)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanActivateOutputButton)));
        }

        public void UpdateLicenseKey()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsInputLicenseKey)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanActivateOutputButton)));
        }

        /// <summary>
        /// Strips every character that is not an ASCII letter or digit, keeps at most
        /// maxStringCount characters and upper-cases the rest, then writes the text back and
        /// restores the caret index read beforehand. Example with a limit of 4: typing ab-c5x
        /// leaves ABC5. The same TextBox instance is returned, so the caller's assignment puts it
        /// straight back.
        /// </summary>
        public TextBox TextBoxStringCheck(TextBox textbox, int maxStringCount)
        {

            var regex = new Regex(@"([^a-zA-Z0-9])");
            // Read before Text is replaced, because assigning Text resets the caret.
            var caretIndex = textbox.SelectionStart;
            var str = regex.Replace(textbox.Text, "");
            if (str.Length >= maxStringCount)
            {
                str = str.Substring(0, maxStringCount);
            }
            str = str.ToUpperInvariant();
            textbox.Text = str;
            textbox.SelectionStart = caretIndex;
            return textbox;
        }

        /// <summary>
        /// Writes Setup.ini through SetValue. Each option either writes its key or deletes it with
        /// a null value, so an option that is switched off removes its key from an existing file.
        /// </summary>
        public void CreateSetupINI(string filepath, ObservableCollection<string> jobCopyPath)
        {
            if (IsJobCheckBoxChecked)
            {
                //SetupJobをからショートカットを作成したものをそのまま使用できるように、絶対パスではなく相対パスを格納する。
                SetValue(JobSettings, "count", Job_fullpath.Count.ToString(), filepath);
                for (int i = 0; i < jobCopyPath.Count; i++)
                {
                    // The path is made relative to Setup.ini, and the copies sit in the same
                    // folder: C:\Out\Setup.ini and C:\Out\a.jxz give just a.jxz. The keys are the
                    // indexes 0, 1, 2 and so on.
                    var newPath = MakeRelativePath(this.outputFilePath, jobCopyPath[i]);
                    SetValue(JobSettings, i.ToString(), newPath, filepath);
                }
                if (IsDistributeFirstLogonChecked)
                {
                    SetValue(JobSettings, AllUsers, "1", filepath);
                    SetValue(JobSettings, strDate, TodayDate, filepath);
                }
                else
                {
                    // A null value deletes the key, which clears a first-logon setting left by an
                    // earlier run.
                    SetValue(JobSettings, AllUsers, null, filepath);
                    SetValue(JobSettings, strDate, null, filepath);
                }
                // JobPassword is removed from GeneralSettings whenever jobs are written.
                SetValue(GeneralSettings, JobPassword, null, filepath);
            }
            else
            {
                // A null key deletes the whole JobSettings section.
                SetValue(JobSettings, null, null, filepath);
            }
            if (IsHideProgressChecked)
            {
                SetValue(GeneralSettings, HideProgress, "1", filepath);
            }
            else
            {
                SetValue(GeneralSettings, HideProgress, null, filepath);
            }
            if (IsLincenseChecked)
            {
                // Written without hyphens, so a complete key is 23 characters.
                var tmp = this.FirstBlockText + this.SecondBlockText + this.ThirdBlockText + this.FourthBlockText + this.FifthBlockText;
                SetValue(GeneralSettings, LicenseKey, tmp, filepath);
            }
            else
            {
                SetValue(GeneralSettings, LicenseKey, null, filepath);
            }
        }
        /// <summary>
        /// Builds each destination from the output folder plus the job's file name and adds it to
        /// list, then copies source i to destination i, overwriting any existing file.
        /// </summary>
        public void CopyJobfile(string targetpath, ObservableCollection<string> list)
        {
            foreach (string fullpath in this.Job_fullpath)
            {
                targetpath = System.IO.Path.GetDirectoryName(this.OutputFilePath) + Path.DirectorySeparatorChar + Path.GetFileName(fullpath);
                list.Add(targetpath);
            }
            JobCopyPaths = list;
            for (int i = 0; i < JobCopyPaths.Count; i++)
            {
                try
                {
                    // Two jobs with the same file name in different folders map to one
                    // destination, and the later copy overwrites the earlier one.
                    File.Copy(Job_fullpath[i], JobCopyPaths[i], true);
                }
                catch (Exception)
                {
                    // A message appears only when nothing exists at the destination. If a file is
                    // already there, for example when a job was picked from the output folder and
                    // copying it onto itself throws, the existing file is used without a message.
                    // Copying continues with the next job either way.
                    if (!File.Exists(JobCopyPaths[i]))
                    {
                        System.Windows.MessageBox.Show(Resources.Message_CopyJob_Fail, Resources.String_SetupConfigrationTool, MessageBoxButton.OK);
                    }
                }
            }

        }
        /// <summary>
        /// Written only when password protection is checked. A fresh GUID string is the salt each
        /// time, so the hash differs on every output even for the same password. protect.ini is
        /// saved in the same folder as Setup.ini.
        /// </summary>
        public void CreateProtectINI()
        {
            if (IsSetPasswordChecked)
            {
                string protectFilePath = Path.Combine(Path.GetDirectoryName(this.OutputFilePath), "protect.ini");
                Guid saltGuid = Guid.NewGuid();
                string salt = saltGuid.ToString();

                string secureHash = KeyUtility.GetSecureHash(this.Password, salt, Iiterations, KeySize);

                IniDocument iniDocument = new IniDocument();
                iniDocument.SetValueAsString("JobProtection", "Ver", ProtectIniVersion);
                iniDocument.SetValueAsString("JobProtection", "Salt", salt);
                iniDocument.SetValueAsString("JobProtection", "Hash", secureHash);
                iniDocument.SetValueAsString("JobProtection", "Iter", Iiterations.ToString());
                iniDocument.SetValueAsString("JobProtection", "DkLen", KeySize.ToString());

                iniDocument.Save(protectFilePath);
            }
        }

        /// <summary>
        /// INIファイルに値を設定する
        /// </summary>
        /// <param name="section">セクション</param>
        /// <param name="key">キー</param>
        /// <param name="value">値</param>
        /// <param name="fileName">ファイル名</param>
        public void SetValue(string section, string key, string value, string fileName)
        {
            // A return of 0 means the Win32 call failed. The exception carries no detail and is
            // caught by OutputSettingFile, which shows it.
            var ret = WritePrivateProfileString(section, key, value, fileName);

            if (ret == 0)
            {
                throw new Exception();
            }
        }
        /// <summary>
        /// Both strings must be absolute paths for the Uri constructor. MakeRelativeUri escapes
        /// characters such as spaces to %20 and uses forward slashes, so the result is unescaped
        /// and turned back into backslashes: My Job.jxz next to Setup.ini comes back as My Job.jxz.
        /// </summary>
        private string MakeRelativePath(string strPath1, string strPath2)
        {
            Uri path1 = new Uri(strPath1);
            Uri path2 = new Uri(strPath2);
            Uri diff = path1.MakeRelativeUri(path2);
            return Uri.UnescapeDataString(diff.ToString().Replace(@"/", @"\"));
        }
        /// <summary>
        /// Joins the five blocks without separators and passes the key and its length, with the
        /// handle of a new LicenseManager, to LicenseDll.EPOSLVerifySerialNumber; a nonzero result
        /// counts as valid. Terminate is called after the check whatever the result.
        /// </summary>
        public bool CheckSerialNumber()
        {
            bool licenseKeyCheck = false;
            var tmp = this.FirstBlockText + this.SecondBlockText + this.ThirdBlockText + this.FourthBlockText + this.FifthBlockText;
            LicenseManager license = new LicenseManager();
            if (LicenseDll.EPOSLVerifySerialNumber(license._licenseHandle, tmp, tmp.Length) != 0)
            {
                licenseKeyCheck = true;
            }
            license.Terminate();
            return licenseKeyCheck;
        }
        public void OutputSettingFile()
        {
            // The license check runs before anything is written, so a rejected key leaves no files
            // behind.
            if (IsLincenseChecked)
            {

                if (!CheckSerialNumber())
                {
                    System.Windows.MessageBox.Show(Resources.MESSAGE_LICENSEKEY_NOT_CONNECT, Resources.String_SetupConfigrationTool, MessageBoxButton.OK);
                    return;
                }
            }

            var targetpath = string.Empty;
            var filepath = this.OutputFilePath;
            try
            {
                // Reset on every output so paths from an earlier run are not written again; when
                // jobs are off it stays empty.
                JobCopyPaths = new ObservableCollection<string>();
                if (IsJobCheckBoxChecked)
                {
                    // Must run before CreateSetupINI, which writes relative forms of the paths
                    // filled in here.
                    CopyJobfile(targetpath, JobCopyPaths);
                }
                CreateSetupINI(filepath, JobCopyPaths);
                CreateProtectINI();
                // Explorer is started with /select, so the new Setup.ini is highlighted in its
                // folder.
                if (System.Windows.MessageBox.Show(Resources.Message_CreateIniFile_Success, Resources.String_SetupConfigrationTool, MessageBoxButton.OK) == MessageBoxResult.OK)
                {
                    string cmd = "/select,\"" + this.OutputFilePath + "\"";
                    System.Diagnostics.Process.Start("EXPLORER.EXE", cmd);
                }

            }
            catch (Exception ex)
            {
                // Catches failures from copying, from the INI writes (SetValue throws on a zero
                // return) and from protect.ini, and shows the exception text under the general
                // failure message.
                System.Windows.MessageBox.Show(Resources.Message_CreateIniFile_Fail + "\n" + ex.Message, Resources.String_SetupConfigrationTool, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            return;
        }
    }
}
