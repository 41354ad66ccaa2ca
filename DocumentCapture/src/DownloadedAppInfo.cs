/*
 * Plain data carrier for a downloaded installer: its location, target install path, silent-install
 * arguments and whether it is an update.
 */
namespace DocumentCapture
{
    public class DownloadedAppInfo
    {
        public string SoftwareName { get; set; }
        public string InstallerPath { get; set; }
        public string InstallPath { get; set; }
        public string SilentInstallParam { get; set; }
        public bool IsUpdate { get; set; }
    }
}
