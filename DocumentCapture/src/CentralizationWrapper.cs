/*
 * Wraps a DownloadLibraryController and turns its raw results into lists the application can use.
 * GetProductInfo parses a comma- and colon-separated string into category/name pairs.
 * CheckVersions sends those pairs to the controller and reads each returned item's share file, an
 * INI document, into a SoftwareInfo. DownloadApp sends the chosen items back for download and
 * reads installer details from each result's share file. While DownloadApp runs, the controller's
 * progress events are re-raised here as separate typed events through ProgressHandler, and
 * CancelDownload returns the controller's cancel result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace DocumentCapture
{
    public class CentralizationWrapper
    {
        /// <summary>
        /// One controller instance serves every method here, and the progress subscription made in
        /// DownloadApp is attached to this same instance.
        /// </summary>
        private DownloadLibraryController DownloadLib = new DownloadLibraryController();

        public event EventHandler<ProgressEventArgs> ProcessStarted;
        public event EventHandler<ProgressEventArgs> DownloadStarted;
        public event EventHandler<ProgressEventArgs> DownloadProgress;
        public event EventHandler<ProgressEventArgs> DownloadFinished;
        public event EventHandler<ProgressEventArgs> ExpandStarted;
        public event EventHandler<ProgressEventArgs> ExpandFinished;
        public event EventHandler<ProgressEventArgs> ProcessFinished;

        public async Task<List<PrdSoftInfo>> GetProductInfo(string productName, string productCategory)
        {
            List<PrdSoftInfo> result = new List<PrdSoftInfo>();

            // The reply is a list of "category:name" entries; for example "3:A,5:B" becomes two
            // entries, (3,"A") and (5,"B").
            string infos = await DownloadLib.GetProductSoftwareInfo(productName, productCategory);

            // A null or empty reply yields an empty list rather than null.
            if (!String.IsNullOrEmpty(infos))
            {
                foreach (string info in infos.Split(new char[] { ',' }))
                {
                    var data = info.Split(new char[] { ':' });
                    // Entries are dropped silently when they do not split into exactly two parts
                    // (such as "3" or "3:a:b") or when the category is not an integer.
                    if (data.Length == 2)
                    {
                        int cate;
                        if (int.TryParse(data[0], out cate))
                        {
                            result.Add(new PrdSoftInfo(cate, data[1]));
                        }
                    }
                }
            }

            return result;
        }

        public async Task<List<SoftwareInfo>> CheckVersions(List<PrdSoftInfo> infos)
        {
            var versionList = await DownloadLib.CheckVersions(infos);

            List<SoftwareInfo> swInfos = new List<SoftwareInfo>();

            foreach (var info in versionList)
            {
                // Items whose share file is missing come back as null and are skipped, so the
                // result can be shorter than versionList.
                SoftwareInfo swInfo = ReadSharedat(info);
                if (swInfo != null)
                {
                    swInfos.Add(swInfo);
                }
            }
            return swInfos;
        }

        /// <summary>
        /// Builds a SoftwareInfo from the controller's fields plus the Common and DownloadCheckInfo
        /// sections of the share INI, and returns null when the path is empty or the file does not
        /// exist. A flag counts as true only when it equals 1. Any missing key reads as an empty
        /// string, and surrounding double quotes are trimmed from every value.
        /// </summary>
        private SoftwareInfo ReadSharedat(DownloadLibraryController.SOFTWARE_INFO info)
        {
            SoftwareInfo result = new SoftwareInfo();

            if (!String.IsNullOrEmpty(info.ShareFilePath) && File.Exists(info.ShareFilePath))
            {
                IniDocument iniShare = new IniDocument();
                iniShare.Load(info.ShareFilePath);

                result.CTI = info.iCategory;
                result.KeyName = info.SoftwareName;
                result.DownloadSoftwareSize = info.dwSoftwareFileSize;
                result.IsInstalled = info.bInstalled == 1;
                result.IsNeedDownload = info.bDownload == 1;
                result.SoftwareName = iniShare.GetValueAsString("Common", "ApplicationName", "").Trim('"');
                result.SoftwareDescription = iniShare.GetValueAsString("Common", "ApplicationDescription", "").Trim('"');
                result.InstalledVer = iniShare.GetValueAsString("Common", "CurrentVersion", "").Trim('"');
                result.NewVer = iniShare.GetValueAsString("Common", "NewVersion", "").Trim('"');

                result.SupportMaxVer = iniShare.GetValueAsString("DownloadCheckInfo", "SupportMaxVer", "").Trim('"');
                result.SupportMinVer = iniShare.GetValueAsString("DownloadCheckInfo", "SupportMinVer", "").Trim('"');
                result.ApproveDeviceName = iniShare.GetValueAsString("DownloadCheckInfo", "ApproveDeviceName", "").Trim('"');
                result.IgnoreDeviceName = iniShare.GetValueAsString("DownloadCheckInfo", "IgnoreDeviceName", "").Trim('"');

                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Re-raises a controller progress notification with this object as the sender and picks
        /// the event by ProgressType; for example, a DOWNLOAD_EXECUTE value fires DownloadProgress.
        /// Unknown types are ignored, and each re-raise builds a new ProgressEventArgs with the
        /// same type and value.
        /// </summary>
        public void ProgressHandler(object o, ProgressEventArgs e)
        {
            switch (e.ProgressType)
            {
                default:
                    break;

                case (int)ProgressType.PROCESS_START:
                    ProcessStarted?.Invoke(this, new ProgressEventArgs(e.ProgressType, e.Value));
                    break;

                case (int)ProgressType.DOWNLOAD_START:
                    DownloadStarted?.Invoke(this, new ProgressEventArgs(e.ProgressType, e.Value));
                    break;

                case (int)ProgressType.DOWNLOAD_EXECUTE:
                    DownloadProgress?.Invoke(this, new ProgressEventArgs(e.ProgressType, e.Value));
                    break;

                case (int)ProgressType.DOWNLOAD_END:
                    DownloadFinished?.Invoke(this, new ProgressEventArgs(e.ProgressType, e.Value));
                    break;

                case (int)ProgressType.EXPAND_START:
                    ExpandStarted?.Invoke(this, new ProgressEventArgs(e.ProgressType, e.Value));
                    break;

                case (int)ProgressType.EXPAND_END:
                    ExpandFinished?.Invoke(this, new ProgressEventArgs(e.ProgressType, e.Value));
                    break;

                case (int)ProgressType.PROCESS_END:
                    ProcessFinished?.Invoke(this, new ProgressEventArgs(e.ProgressType, e.Value));
                    break;
            }
        }

        public async Task<List<DownloadedAppInfo>> DownloadApp(List<SoftwareInfo> swInfos)
        {
            // The subscription is made before the download begins so that progress from the first
            // step is relayed.
            DownloadLib.ProgressEvent += ProgressHandler;

            List<DownloadedAppInfo> downloaded = new List<DownloadedAppInfo>();
            List<DownloadLibraryController.SOFTWARE_INFO> downloads = new List<DownloadLibraryController.SOFTWARE_INFO>();

            foreach (var sw in swInfos)
            {
                // Only the download flag, category and key name are passed to the controller; the
                // other SoftwareInfo fields are not sent.
                DownloadLibraryController.SOFTWARE_INFO downloadInfo = new DownloadLibraryController.SOFTWARE_INFO()
                {
                    bDownload = sw.IsNeedDownload ? 1 : 0,
                    iCategory = sw.CTI,
                    SoftwareName = sw.KeyName
                };

                downloads.Add(downloadInfo);
            }

            var downloadResult = await DownloadLib.DownloadSoftware(downloads);

            foreach (var info in downloadResult)
            {
                var downloadedAppinfo = new DownloadedAppInfo();

                IniDocument iniShare = new IniDocument();
                // Each downloaded item's share file supplies the installer path, the
                // silent-install parameters and the install folder, with quotes trimmed.
                iniShare.Load(info.ShareFilePath);

                downloadedAppinfo.InstallerPath = iniShare.GetValueAsString("Common", "Installer", "").Trim('"');
                downloadedAppinfo.SilentInstallParam = iniShare.GetValueAsString("Common", "SilentInstall", "").Trim('"');
                downloadedAppinfo.InstallPath = iniShare.GetValueAsString("Common", "InstallFolderPath", "").Trim('"');
                downloadedAppinfo.SoftwareName = info.SoftwareName;

                downloaded.Add(downloadedAppinfo);
            }

            // Detaching here means later controller progress is no longer forwarded through this
            // object's events.
            DownloadLib.ProgressEvent -= ProgressHandler;

            return downloaded;
        }

        public int CancelDownload()
        {
            return DownloadLib.DownloadCancel();
        }
    }
}
