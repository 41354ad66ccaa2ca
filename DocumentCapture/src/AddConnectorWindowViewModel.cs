/*
 * Holds the state bound by the add-connector dialog and drives the CentralizationWrapper calls
 * behind it. The window calls GetConnectors, then CheckVersion with a non-empty result, which
 * fills SoftwareInfos with the connectors that are not installed. The user's checks set
 * IsNeedDownload, and DownloadProduct then downloads only those entries. Replacing SoftwareInfos
 * raises change notifications for the computed total, count and flags, while SetCallback turns the
 * wrapper's progress events into StatusString and Progress updates. Each operation sets IsBusy,
 * IsDownloading and IsShowProgressAreaButton before awaiting the wrapper and sets them again
 * afterwards, but DownloadProduct leaves the busy state in place after a failure or cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;

namespace DocumentCapture
{
    /// <summary> 
    /// AddConnectorWindowのビューモデル
    /// </summary>

    public class AddConnectorWindowViewModel : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary> 
        /// SoftwareInfoクラスのリストインスタンス(接続モジュール情報群)
        /// </summary>
        private List<SoftwareInfo> softwareInfos;

        public List<SoftwareInfo> SoftwareInfos
        {
            get
            {
                return softwareInfos;
            }
            set
            {
                softwareInfos = value;
                // Replacing the list is the only place the computed properties TotalSize,
                // CheckedSoftwareCount, IsEnableDownload and IsExistDisplaySoftware are announced.
                // A check toggled on an item inside the list therefore needs a manual binding
                // refresh.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SoftwareInfos)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExistDisplaySoftware)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TotalSize)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CheckedSoftwareCount)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnableDownload)));
            }
        }

        /// <summary> 
        /// プログレスバーの進捗情報
        /// </summary>
        private int progress;

        /// <summary> 
        /// Downloadボタンの制御
        /// </summary>
        private bool isBusy;

        /// <summary> 
        /// ステータスラインの文字
        /// </summary>
        private string status;

        /// <summary> 
        /// ダウンロード中フラグ
        /// </summary>
        private bool isDownloading;

        /// <summary> 
        /// チェックがついているモジュールの数
        /// </summary>
        private int checkedSoftwareCount;

        /// <summary> 
        /// ステータスラインのOKボタン・Cancelボタンの制御
        /// </summary>
        private bool isShowProgressAreaButton;

        /// <summary> 
        /// 進捗状況表示
        /// </summary>
        private string currentSoftwareName;

        /// <summary> 
        /// プログレスバーの進捗情報のプロパティ
        /// </summary>
        public int Progress
        {
            get
            {
                return this.progress;
            }
            set
            {
                this.progress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Progress)));
            }
        }

        /// <summary> 
        /// Downloadボタンの制御フラグのプロパティ(処理中)
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }
            set
            {
                this.isBusy = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsBusy)));
            }
        }

        /// <summary> 
        /// ステータスラインの文字のプロパティ
        /// </summary>
        public string StatusString
        {
            get
            {
                return this.status;
            }
            set
            {
                this.status = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.StatusString)));
            }
        }

        /// <summary> 
        /// ダウンロードする合計サイズ
        /// </summary>
        public double TotalSize
        {
            get
            {
                // Adds DownloadSoftwareSize over checked entries only: checked sizes 10 and 25
                // with an unchecked 5 give 35. Like the other computed properties it needs
                // SoftwareInfos to be assigned, which GetConnectors does first.
                double total = 0;

                foreach (SoftwareInfo info in this.SoftwareInfos)
                {
                    if (info.IsNeedDownload)
                    {
                        total += info.DownloadSoftwareSize;
                    }
                }
                return total;
            }
        }

        /// <summary> 
        /// ダウンロード中フラグのプロパティ
        /// </summary>
        public bool IsDownloading
        {
            get
            {
                return this.isDownloading;
            }
            set
            {
                this.isDownloading = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsDownloading)));
            }
        }

        /// <summary> 
        /// チェックが付いたコネクターの数
        /// </summary>
        public int CheckedSoftwareCount
        {
            get
            {
                // Counts entries with IsNeedDownload set; in the example above it is 2.
                int count = 0;

                foreach (SoftwareInfo info in this.SoftwareInfos)
                {
                    if (info.IsNeedDownload)
                    {
                        count++;
                    }
                }
                return count;
            }
        }
        /// <summary> 
        /// Downloadボタンの制御フラグのプロパティ
        /// </summary>
        public bool IsEnableDownload
        {
            get 
            {
                // False when nothing is checked, including when the list is empty.
                if (this.CheckedSoftwareCount > 0)
                { 
                    return true; 
                }
                else
                { 
                    return false; 
                }
            }
        }

        /// <summary> 
        /// ステータスラインのOKボタン・Cancelボタンの表示制御
        /// </summary>
        public bool IsShowProgressAreaButton
        {
            get
            {
                return this.isShowProgressAreaButton;
            }
            set
            {
                this.isShowProgressAreaButton = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsShowProgressAreaButton)));
            }
        }

        /// <summary> 
        /// 表示すべきコネクターがあるかどうか
        /// </summary>
        public bool IsExistDisplaySoftware
        {
            get
            {
                // Any single displayed entry makes the result true; an empty list gives false.
                bool isExist = false;
                // 表示すべきSoftwareInfoがあるかどうか
                foreach (SoftwareInfo info in this.SoftwareInfos)
                {
                    if (info.IsDisplay)
                    {
                        isExist = true;
                    }
                }
                
                return isExist;
            }
        }

        /// <summary>
        /// ユーザーアカウント制御(UAC)イメージ
        /// </summary>
        public BitmapSource UACImage
        {
            get
            {
                // Builds a new 12 by 12 shield icon on every read and converts its handle to a WPF
                // image; the empty Int32Rect takes the whole icon.
                System.Drawing.Icon icon = new System.Drawing.Icon(System.Drawing.SystemIcons.Shield, 12, 12);
                BitmapSource source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, new System.Windows.Int32Rect(),
                                                                        BitmapSizeOptions.FromEmptyOptions());
                return source;
            }
        }

        /// <summary>
        /// Plain flag with no change notification. The window's progress Cancel button sets it, and
        /// so does DownloadProduct's general catch; the window clears it after every download
        /// attempt.
        /// </summary>
        public bool IsCanceled { get; set; }
        #region メソッド

        /// <summary> 
        /// チェックしたものをキャッシュにとる
        /// </summary>
        public void CacheLatestSoftwareVersionInfo()
        {
            Mivolix.DocumentCaptureCore.DCPLog.Info("");

            // Maps each connector name to its NewVer, so the latest known versions can be stored
            // in the shared settings and written to their XML file.
            var serializable = new DocumentCaptureCore.SerializableDictionary<string, string>();
            try
            {
                Mivolix.DocumentCaptureCore.DCPLog.Info("Cache Date:" + DateTime.Today.ToString());
                foreach (var info in SoftwareInfos)
                {
                    serializable.Add(info.SoftwareName, info.NewVer);
                    Mivolix.DocumentCaptureCore.DCPLog.Info("Cache Software:" + info.SoftwareName + "," + info.NewVer);
                }
            }
            catch
            {
            }
            // Settings are replaced and saved only when at least one entry was added. If an
            // exception stops the loop partway, the entries added before it are still kept.
            if (serializable?.Count > 0)
            {
                DocumentCaptureCore.AppGlobalSettings.Instance.ConnectorLatestVersionInfo = serializable;

                DocumentCaptureCore.AppGlobalSettings.SaveToXmlFile();
            }
        }

        /// <summary>
        /// Must run before any wrapper operation, so the status line and progress bar follow the
        /// wrapper; the window calls it once, in its constructor.
        /// </summary>
        public void SetCallback(CentralizationWrapper wrapper)
        {
            // 処理開始時
            wrapper.ProcessStarted += (obj, arg) =>
            {
                this.StatusString = Properties.Resources.StartProcess_NavigationText;
            };

            // ダウンロードの開始時
            wrapper.DownloadStarted += (obj, arg) =>
            {
                // arg.Value is used as an index into SoftwareInfos, which during a download holds
                // only the checked entries. An index at or beyond Count keeps the previous name,
                // so the message repeats the last known connector.
                if(this.SoftwareInfos.Count > arg.Value)
                {
                    this.currentSoftwareName = this.SoftwareInfos[arg.Value].SoftwareName;
                }
                this.StatusString = string.Format(Properties.Resources.StartDownload_NavigationText, this.currentSoftwareName);
                // The same event value that picked the connector is also written to the progress
                // bar.
                this.Progress = arg.Value;
            };

            // ダウンロードの進捗値更新時
            wrapper.DownloadProgress += (obj, arg) =>
            {
                this.StatusString = string.Format(Properties.Resources.NowDownload_NavigationText, this.currentSoftwareName);
                this.Progress = arg.Value;
            };

            // 解凍開始時
            wrapper.ExpandStarted += (obj, arg) =>
            {
                // Same index guard as at download start: an out-of-range value keeps the previous
                // name.
                if(this.SoftwareInfos.Count > arg.Value)
                {
                    this.currentSoftwareName = this.SoftwareInfos[arg.Value].SoftwareName;
                }
                this.StatusString = string.Format(Properties.Resources.Unzipping_NavigationText, this.currentSoftwareName);
            };

            // 解凍終了時
            wrapper.ExpandFinished += (obj, arg) =>
            {
                if (this.SoftwareInfos.Count > arg.Value)
                {
                    this.currentSoftwareName = this.SoftwareInfos[arg.Value].SoftwareName;
                }
                this.StatusString = string.Format(Properties.Resources.FinishedUnzip_NavigationText, this.currentSoftwareName);
            };

            // 全ての処理が終了したら
            wrapper.ProcessFinished += (obj, arg) =>
            {
                this.StatusString = Properties.Resources.FinishedProcess_NavigationText;
                // Sets the bar to full once the wrapper reports that all processing has finished.
                this.Progress = 100;
            };
        }

        /// <summary>  
        /// 製品接続モジュールの情報の取得 
        /// </summary>
        public async Task<List<PrdSoftInfo>> GetConnectors(CentralizationWrapper wrapper)
        {
            // Starts as an empty list, so a DownloadLibException returns empty rather than null.
            // Other exception types propagate to the caller.
            var prdSoftInfos = new List<PrdSoftInfo>();
            try
            {
                // 製品(DCP)のインストール状態をチェック
                this.SoftwareInfos = new List<SoftwareInfo>();
                // Progress moves in fixed steps: 30 for the list lookup here and 60 for the
                // version check.
                this.Progress = 30;
                this.StatusString = Properties.Resources.GettingConnectorList_NavigationText;
                this.IsBusy = true;
                IsShowProgressAreaButton = false;
                this.IsDownloading = false;
                prdSoftInfos = await wrapper.GetProductInfo("DCP", "PR=SW&PR=AIO");
            }
            catch (DownloadLibException dle)
            {
                // 失敗時の処理
                Mivolix.DocumentCaptureCore.DCPLog.Info("Error:" + dle.Reason.ToString());
            }
            finally
            {
                // Cleared in finally, so an exception of another type still releases the busy
                // state before it propagates.
                this.IsBusy = false;
            }
            IsShowProgressAreaButton = false;
            this.IsDownloading = false;
            return prdSoftInfos;
        }

        /// <summary> 
        /// インストールされている製品の、バージョンチェック 
        /// <param name="prdSoftInfos"></param>
        /// </summary>
        public async Task<bool> CheckVersion(CentralizationWrapper wrapper, List<PrdSoftInfo> prdSoftInfos)
        {
            bool result = false;
            try
            {
                this.Progress = 60;
                this.StatusString = Properties.Resources.CheckingVersion_NavigatonText;
                this.IsBusy = true;
                this.IsShowProgressAreaButton = false;
                this.IsDownloading = false;
                var list = await wrapper.CheckVersions(prdSoftInfos);
                // Drops every entry whose Status is Installed and keeps the rest, such as entries
                // with Update status. Assigning the list raises all dependent notifications.
                this.SoftwareInfos = list.Where(info => info.Status != SoftwareInfo.enumStatus.Installed).ToList();
                // Set only after the wrapper returned and the list was assigned. After
                // GetConnectors, a DownloadLibException leaves the result false and SoftwareInfos
                // as the empty list GetConnectors set.
                result = true;
            }
            catch (DownloadLibException dle)
            {
                Mivolix.DocumentCaptureCore.DCPLog.Info("Error:" + dle.Reason.ToString());
            }
            finally
            {
                this.IsBusy = false;
            }
            this.IsShowProgressAreaButton = false;
            this.IsDownloading = false;
            return result;
        }

        /// <summary> 
        /// 選択された製品を、ダウンロード 
        /// <param name="wrapper"></param>
        /// </summary>
        public async Task<List<DownloadedAppInfo>> DownloadProduct(CentralizationWrapper wrapper)
        {
            List<DownloadedAppInfo> appInfoList = new List<DownloadedAppInfo>();
            // ダウンロード対象の物だけに絞る
            this.SoftwareInfos = this.SoftwareInfos.Where(info => info.IsNeedDownload == true).ToList();
            try
            {
                this.IsBusy = true;
                this.IsShowProgressAreaButton = true;
                this.IsDownloading = true;
                appInfoList = await wrapper.DownloadApp(this.SoftwareInfos); ;
                // 流れによってはダウンロードキャンセルをして、再ダウンロードするのを防ぐため
                for (int index = 0; index < this.SoftwareInfos.Count; index++)
                {
                    // Results are paired with SoftwareInfos by position, and each pair whose
                    // source has Update status is marked IsUpdate.
                    if (this.SoftwareInfos[index].Status == SoftwareInfo.enumStatus.Update)
                    {
                        appInfoList[index].IsUpdate = true;
                    }
                }
            }
            catch (DownloadLibException dle)
            {
                Mivolix.DocumentCaptureCore.DCPLog.Info("Error:" + dle.Reason.ToString());
                // The wrapper is told to stop. If DownloadApp threw, appInfoList is still the
                // empty list, so the caller shows the download error.
                wrapper.CancelDownload();
                this.IsDownloading = false;
            }
            catch (Exception e)
            {
                Mivolix.DocumentCaptureCore.DCPLog.Info("Error:" + e.Message);
                this.IsDownloading = false;
                // Any other exception is treated as a cancel: the caller sees IsCanceled and shows
                // the cancel text.
                this.IsCanceled = true;
            }
            finally
            {
                // Busy state and progress-area buttons are cleared only for a non-empty,
                // uncanceled result. Otherwise the OK and Cancel buttons stay shown, and the OK
                // button reloads the list.
                if (appInfoList.Count != 0 && !this.IsCanceled)
                {
                    this.IsBusy = false;
                    this.IsShowProgressAreaButton = false;
                }
            }
            this.IsDownloading = false;
            return appInfoList;
        }
        #endregion
    }
}
