/*
 * Holds one software entry for the update window and decides whether it should be listed. Status
 * is worked out from IsInstalled and the two version strings each time it is read. IsDisplay
 * combines that status with the app's own version range and the last selected scanner's name.
 * Changes to IsNeedDownload and Status raise PropertyChanged so bound views refresh.
 */
using DocumentCapture.Properties;
using DocumentCaptureCore;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;

namespace DocumentCapture
{
    public class SoftwareInfo : INotifyPropertyChanged
    {
        public enum enumStatus
        {
            New = 1,
            Update = 2,
            Installed = 3
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public string SoftwareName { get; set; }
        public string SoftwareDescription { get; set; }
        public string InstalledVer { get; set; }
        public string NewVer { get; set; }
        public bool IsInstalled { get; set; }
        public string KeyName { get; set; }
        public int CTI { get; set; }
        public double DownloadSoftwareSize { get; set; }
        public bool isNeedDownload;
        public string SupportMinVer { get; set; }
        public string SupportMaxVer { get; set; }
        public string ApproveDeviceName { get; set; }
        public string IgnoreDeviceName { get; set; }
        public bool IsNeedDownload
        {
            get => isNeedDownload;
            set
            {
                isNeedDownload = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsNeedDownload)));
            }
        }
        public enumStatus status = enumStatus.New;
        /// <summary>
        /// The getter recomputes and overwrites the field on each read. For example, installed
        /// 1.2.0 against new 1.10.0 compares numerically and gives Update, while a version string
        /// that fails to parse counts as Installed.
        /// </summary>
        public enumStatus Status
        {
            get
            {
                if (!IsInstalled)
                {
                    status = enumStatus.New;
                }
                else
                {
                    try
                    {
                        if (Version.Parse(InstalledVer) < Version.Parse(NewVer))
                        {
                            status = enumStatus.Update;
                        }
                        else
                        {
                            status = enumStatus.Installed;
                        }
                    }
                    catch
                    {
                        status = enumStatus.Installed;
                    }
                }
                return status;
            }
            set
            {
                status = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(status)));
                // IsDisplay depends on Status, so its bindings are told to re-read as well.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDisplay)));
            }
        }

        public bool IsDisplay
        {
            get
            {
                bool isShow = true;
                Version docCaptureVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                string formattedVersion = docCaptureVersion.Major.ToString(CultureInfo.InvariantCulture) + "." + docCaptureVersion.Minor.ToString(CultureInfo.InvariantCulture) + "." + docCaptureVersion.Build.ToString(CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(SupportMinVer) && Version.Parse(SupportMinVer) > Version.Parse(formattedVersion))
                {
                    isShow = false;
                }
                if (!string.IsNullOrEmpty(SupportMaxVer) && Version.Parse(formattedVersion) > Version.Parse(SupportMaxVer))
                {
                    isShow = false;
                }
                if (Status == enumStatus.Installed)
                {
                    isShow = false;
                }
                try
                {
                    // ApproveDeviceName is a regular expression, so an empty pattern matches every
                    // scanner. Any exception, such as a null name or a bad pattern, is swallowed,
                    // and this test then does not hide the entry.
                    if (Regex.IsMatch(AppGlobalSettings.Instance.LastSelectedScanner, ApproveDeviceName) == false)
                    {
                        isShow = false;
                    }
                }
                catch { }
                // An exact, case-sensitive match on IgnoreDeviceName hides the entry even when the
                // pattern above accepted it.
                if (AppGlobalSettings.Instance.LastSelectedScanner == IgnoreDeviceName)
                {
                    isShow = false;
                }
                return isShow;
            }
        }
    }
}
