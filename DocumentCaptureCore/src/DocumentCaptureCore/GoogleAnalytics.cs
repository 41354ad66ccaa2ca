/*
 * Reports scan usage as analytics event hits sent by HTTP GET. The constructor loads a persistent
 * random client ID and takes the environment strings. It then probes the endpoint once and caches
 * the result in Connected, and every public Send method does nothing when that probe failed. Each
 * Send method builds one query string from the shared prefix of PrepareParamsString plus category,
 * action, label and value fields. It wraps that string in a one-entry list and hands it to
 * RequestSend, which sends it on a background worker. The static SCAN_DETAIL_* values are
 * process-wide state that callers fill during a scan, SendDetailData serializes and
 * InitializeDetailData resets.
 */
using log4net;
using System;
using System.Collections;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;

namespace DocumentCaptureCore
{
    public class GoogleAnalytics
    {
        /// <summary>
        /// Fixed endpoint, protocol version and tracking ID used by every hit; the base URL ends in
        /// '?' so the parameter string can be appended to it directly.
        /// </summary>
        private static string Url = "http://www.google-analytics.com/collect?";
        private static int Version = 1;
        private static string TrackingID = "UA-00000000-0";

        private string UserID { get; set; } //ランダムなユーザID Application Settingに保存（メモリ消費を抑えるため)
        public static string GA_CategoryScan { get; set; } = GALabel.SCAN_UNKNOWN;    //スキャン名称
        public static string GA_LabelScanner { get; set; } = GALabel.SCANNER_UNKNOWN; //接続機種
        public static string GA_LabelConnection { get; set; } = GALabel.CONNECTION_UNKNOWN; //接続方式
        public static string GA_LabelMethod { get; set; } = GALabel.METHOD_UNKNOWN; //スキャン実施方式
        private string Country { get; set; } //ユーザの地理的国コード(VersionInfoより)
        private string Language { get; set; } //ユーザの言語設定
        private string OsVersion { get; set; } //WindowsのOSバージョン情報（例：Windows 6.1 (Windows 7）に)
        private string ApplicationName { get; set; } //アプリケーション名（日本語名からAW6000を推奨）
        private string ApplicationVersion { get; set; } //アプリケーションバージョン

        /// <summary>
        /// Event category names sent as the ec parameter; each Send method uses exactly one of
        /// them.
        /// </summary>
        private static string CategoryJobScan = "JobScan";
        private static string CategoryJobScanDestination = "JobScanDestination";
        private static string CategoryJobScanAssort = "JobScanAssort";
        private static string CategoryJobScanSubAssort = "JobScanSubAssort";
        private static string CategoryJobScanIndex = "JobScanIndex";
        private static string CategoryJobScanViewer = "JobScanViewer";
        private static string CategorySimpleScan = "SimpleScan";
        private static string CategorySimpleScanDestination = "SimpleScanDestination";
        private static string CategoryJob = "Job";
        private static string CategoryAdvancedScan = "AdvancedScan";

        private static string CategoryDetail = "Detail";

        /// <summary>
        /// Process-wide detail values shared by every instance. SendDetailData joins all but
        /// SCAN_DETAIL_PAGES by position into the label and sends SCAN_DETAIL_PAGES as the event
        /// value; these initial values match what InitializeDetailData restores.
        /// </summary>
        public static int SCAN_DETAIL_SCAN { get; set; } = -1;
        public static int SCAN_DETAIL_CONNECTION { get; set; } = -1;
        public static int SCAN_DETAIL_METHOD { get; set; } = -1;
        public static int SCAN_DETAIL_DESTINATION { get; set; } = 0;
        public static int SCAN_DETAIL_FORMAT { get; set; } = -1;
        public static int SCAN_DETAIL_ASSORT { get; set; } = 0;
        public static int SCAN_DETAIL_SUBASSORT { get; set; } = 0;
        public static int SCAN_DETAIL_INDEX_DISPLAY { get; set; } = 0;
        public static int SCAN_DETAIL_INDEX_OUTPUT { get; set; } = 0;
        public static int SCAN_DETAIL_VIEWER_PREVIEW { get; set; } = 0;
        public static int SCAN_DETAIL_VIEWER_RESULT { get; set; } = 0;
        public static int SCAN_DETAIL_ADVANCED_MULTISTREAM { get; set; } = 0;
        public static int SCAN_DETAIL_PAGES { get; set; } = 0;

        /// <summary>
        /// Set only in the constructor and never rechecked, so reachability at construction decides
        /// whether any hit is sent for the object's whole lifetime.
        /// </summary>
        private bool Connected { get; set; } //インターネット接続状況

        /// <summary>
        /// Runs the HEAD probe in IsConnected synchronously, so construction blocks until that
        /// request completes or fails.
        /// </summary>
        public GoogleAnalytics(string country, string language, string osVersion, string applicationName, string applicationVersion)
        {
            UserID = LoadGUID();
            Country = country;
            Language = language;
            OsVersion = osVersion;
            ApplicationName = applicationName;
            ApplicationVersion = applicationVersion;

            Connected = IsConnected();
        }

        //ApplicationSettingからユーザIDを取得する。なければ新規で取得する
        private string LoadGUID()
        {
            // Reusing the stored ID keeps the cid value the same across instances; an empty string
            // means none has been created yet, and the value must be non-null because Length is
            // read directly.
            string userID = AppGlobalSettings.Instance.AnalyticsUserID;
            if (userID.Length == 0)
            {
                // The new random GUID is stored back into the setting so that the next LoadGUID
                // call returns it instead of creating another.
                userID = Guid.NewGuid().ToString();
                AppGlobalSettings.Instance.AnalyticsUserID = userID;
            }
            return userID;
        }

        //パラメータの準備
        private string PrepareParamsString()
        {
            //バージョン情報
            string paramters = "v=" + Version;
            //トラッキングID
            paramters += "&tid=" + TrackingID;
            //ユーザID
            paramters += "&cid=" + UserID;
            //ユーザの地理的国コード(VersionInfoより)
            paramters += "&geoid=" + Country;
            //ユーザの言語設定
            paramters += "&ul=" + Language;
            //アプリケーション名
            paramters += "&an=" + ApplicationName;
            //アプリケーションバージョン
            paramters += "&av=" + ApplicationVersion;
            //WindowsのOSバージョン情報
            if (OsVersion != null && OsVersion.Length > 0)
                paramters += "&ua=Mozilla/5.0 (compatible; " + OsVersion + ";)";
            //Hit Type
            paramters += "&t=event";

            // Common prefix for every hit, ending in t=event so callers can append ec, ea, el and
            // ev; e.g. OsVersion "Windows 6.1" adds "&ua=Mozilla/5.0 (compatible; Windows 6.1;)",
            // while a null or empty OsVersion omits ua. Values are not escaped here; RequestSend
            // escapes the whole URL.
            return paramters;
        }

        //リクエストを送信する
        private void RequestSend(ArrayList list)
        {
            // Sends the list one entry per worker: each worker sends the first string, removes it
            // and starts a new worker for the rest, so entries go out strictly in order and never
            // in parallel.
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = false;
            worker.WorkerSupportsCancellation = false;
            worker.DoWork += (s, evt) =>
            {
                // Also the stop condition of the recursion once every entry has been removed.
                if (list.Count == 0)
                    return;

                string parameters = (string)list[0];
                // EscapeUriString encodes the joined URL as a whole, turning spaces and non-ASCII
                // characters into percent escapes (the spaces in "compatible; Windows 6.1;" become
                // %20) while keeping ?, & and = as separators.
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Uri.EscapeUriString(Url + parameters));
                req.Method = "GET";
                // The response body is never read. GetResponse throws for connection failures and
                // HTTP error statuses; BackgroundWorker then holds the exception for
                // RunWorkerCompleted, which has no handler here, and the remaining entries stay
                // unsent.
                HttpWebResponse _res = (HttpWebResponse)req.GetResponse();
                req.Abort();

                // Removal happens only after a response arrives, so the recursive call sees just
                // the entries still to send.
                list.RemoveAt(0);

                RequestSend(list);
            };
            // Returns at once; the caller neither waits for the send nor learns its outcome.
            worker.RunWorkerAsync();
        }

        //インターネット接続状況を確認する
        private bool IsConnected()
        {
            //ネットワークが使えるかどうか確認
            if (!NetworkInterface.GetIsNetworkAvailable())
                return false;

            // Declared outside the try block so that finally can close it on every path.
            HttpWebResponse response = null;
            try
            {
                // A HEAD request to the analytics host; returning true needs an actual response,
                // since GetResponse throws on connection failures and HTTP error statuses.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://www.google-analytics.com");
                request.Method = "HEAD";
                response = (HttpWebResponse)request.GetResponse();
                return true;
            }
            catch
            {
                // Any exception counts as not connected, which turns off all sending for this
                // instance.
                return false;
            }
            finally
            {
                if (response != null) response.Close();
            }
        }

        //ジョブスキャン時のスキャン方式を送信
        public void SendJobScanData(string scannerId, string connection, string method, int pages)
        {
            //サーバに送信
            if (Connected)
            {
                // When not connected the event is dropped; nothing is queued for later.
                ArrayList list = SendJobScanParamString(scannerId, connection, method, pages);
                RequestSend(list);
            }
        }

        //ジョブスキャン時のスキャン方式を送信するパラメータを作成する
        private ArrayList SendJobScanParamString(string scannerId, string connection, string method, int pages)
        {
            var result = new ArrayList();

            //jobScan
            result.Add(JobScanParamsString(scannerId, connection, method, pages));

            return result;
        }

        //ジョブスキャン実施方式のパラメータを作成する
        private string JobScanParamsString(string scannerID, string connection, string method, int numberOfSheets)
        {
            string paramters = PrepareParamsString();

            // Event fields are ec category, ea action, el label and ev value; e.g. scannerId "S1",
            // connection "USB", method "Button" and 3 sheets append
            // "&ec=JobScan&ea=S1-USB&el=Button&ev=3".
            paramters += "&ec=" + CategoryJobScan;
            // Scanner and connection share the action field, joined by a hyphen, which leaves the
            // label free for the method.
            paramters += "&ea=" + scannerID + "-" + connection;
            paramters += "&el=" + method;
            paramters += "&ev=" + numberOfSheets;

            return paramters;
        }

        //ジョブスキャン時の保存先を送信
        public void SendJobScanDestinationData(string scannerId, string destination, int pages)
        {
            //サーバに送信
            if (Connected)
            {
                ArrayList list = SendJobScanDestinationParamString(scannerId, destination, pages);
                RequestSend(list);
            }
        }

        //ジョブスキャン時の保存先を送信するパラメータを作成する
        private ArrayList SendJobScanDestinationParamString(string scannerId, string destination, int pages)
        {
            var result = new ArrayList();

            //jobScanDestination
            result.Add(JobScanDestinationParamsString(scannerId, destination, pages));

            return result;
        }

        //ジョブスキャン時の保存先のパラメータを作成する
        private string JobScanDestinationParamsString(string scannerID, string destination, int numberOfSheets)
        {
            string paramters = PrepareParamsString();

            paramters += "&ec=" + CategoryJobScanDestination;
            // Unlike the job scan hit, the action carries only the scanner ID; the destination
            // takes the label and the page count the value.
            paramters += "&ea=" + scannerID;
            paramters += "&el=" + destination;
            paramters += "&ev=" + numberOfSheets;

            return paramters;
        }

        //ジョブスキャン時の振り分け設定を送信
        public void SendJobScanAssortData(string scannerId, string assort)
        {
            //サーバに送信
            if (Connected)
            {
                ArrayList list = SendJobScanAssortParamString(scannerId, assort);
                RequestSend(list);
            }
        }

        //ジョブスキャン時の振り分け設定を送信するパラメータを作成する
        private ArrayList SendJobScanAssortParamString(string scannerId, string assort)
        {
            var result = new ArrayList();

            //jobScanAssort
            result.Add(JobScanAssortParamsString(scannerId, assort));

            return result;
        }

        //ジョブスキャン時の振り分け設定のパラメータを作成する
        private string JobScanAssortParamsString(string scannerID, string assort)
        {
            string paramters = PrepareParamsString();

            paramters += "&ec=" + CategoryJobScanAssort;
            paramters += "&ea=" + scannerID;
            paramters += "&el=" + assort;
            // A fixed value of 1 makes each hit count one use of the setting rather than a page
            // total.
            paramters += "&ev=" + 1;

            return paramters;
        }

        //ジョブスキャン時の振り分け設定（内訳）を送信
        public void SendJobScanSubAssortData(string scannerId, string assort)
        {
            //サーバに送信
            if (Connected)
            {
                ArrayList list = SendJobScanSubAssortParamString(scannerId, assort);
                RequestSend(list);
            }
        }

        //ジョブスキャン時の振り分け設定（内訳）を送信するパラメータを作成する
        private ArrayList SendJobScanSubAssortParamString(string scannerId, string assort)
        {
            var result = new ArrayList();

            //jobScanSubAssort
            result.Add(JobScanSubAssortParamsString(scannerId, assort));

            return result;
        }

        //ジョブスキャン時の振り分け設定（内訳）のパラメータを作成する
        private string JobScanSubAssortParamsString(string scannerID, string assort)
        {
            string paramters = PrepareParamsString();

            paramters += "&ec=" + CategoryJobScanSubAssort;
            paramters += "&ea=" + scannerID;
            paramters += "&el=" + assort;
            // Same layout as the assort hit; only the ec category tells the two apart.
            paramters += "&ev=" + 1;

            return paramters;
        }

        //ジョブスキャン時のインデックス設定を送信
        public void SendJobScanIndexData(string scannerId, string index)
        {
            //サーバに送信
            if (Connected)
            {
                ArrayList list = SendJobScanIndexParamString(scannerId, index);
                RequestSend(list);
            }
        }

        //ジョブスキャン時のインデックス設定を送信するパラメータを作成する
        private ArrayList SendJobScanIndexParamString(string scannerId, string index)
        {
            var result = new ArrayList();

            //jobscanIndex
            result.Add(JobScanIndexParamsString(scannerId, index));

            return result;
        }

        //ジョブスキャン時のインデックス設定のパラメータを作成する
        private string JobScanIndexParamsString(string scannerID, string index)
        {
            string paramters = PrepareParamsString();

            paramters += "&ec=" + CategoryJobScanIndex;
            paramters += "&ea=" + scannerID;
            // The index setting goes into the label as given; a null or empty string still sends
            // "&el=" with no value.
            paramters += "&el=" + index;
            paramters += "&ev=" + 1;

            return paramters;
        }

        //ジョブスキャン時のインデックスビュー設定を送信
        public void SendJobScanViewerData(string scannerId, string viewer)
        {
            //サーバに送信
            if (Connected)
            {
                ArrayList list = SendJobScanViewerParamString(scannerId, viewer);
                RequestSend(list);
            }
        }

        //ジョブスキャン時のビュー設定を送信するパラメータを作成する
        private ArrayList SendJobScanViewerParamString(string scannerId, string viewer)
        {
            var result = new ArrayList();

            //jobScanViewer
            result.Add(JobScanViewerParamsString(scannerId, viewer));

            return result;
        }

        //ジョブスキャン時のビュー設定のパラメータを作成する
        private string JobScanViewerParamsString(string scannerID, string viewer)
        {
            string paramters = PrepareParamsString();

            // Follows the assort layout: scanner ID as action, viewer setting as label, value 1.
            paramters += "&ec=" + CategoryJobScanViewer;
            paramters += "&ea=" + scannerID;
            paramters += "&el=" + viewer;
            paramters += "&ev=" + 1;

            return paramters;
        }

        //簡易スキャン時の接続方式を送信
        public void SendSimpleScanData(string scannerId, string connection, string method, int pages)
        {
            //サーバに送信
            if (Connected)
            {
                ArrayList list = SendSimpleScanParamString(scannerId, connection, method, pages);
                RequestSend(list);
            }
        }

        //簡易スキャン時のスキャン方式を送信するパラメータを作成する
        private ArrayList SendSimpleScanParamString(string scannerId, string connection, string method, int pages)
        {
            var result = new ArrayList();

            //simpleScan
            result.Add(SimpleScanParamsString(scannerId, connection, method, pages));

            return result;
        }

        //簡易スキャン時のスキャン方式のパラメータを作成する
        private string SimpleScanParamsString(string scannerID, string connection, string method, int numberOfSheets)
        {
            string paramters = PrepareParamsString();

            paramters += "&ec=" + CategorySimpleScan;
            // Same action layout as the job scan hit, e.g. "S1-USB", differing only in the
            // SimpleScan category.
            paramters += "&ea=" + scannerID + "-" + connection;
            paramters += "&el=" + method;
            paramters += "&ev=" + numberOfSheets;

            return paramters;
        }

        //簡易スキャン時の保存先を送信
        public void SendSimpleScanDestinationData(string scannerId, string destination, int pages)
        {
            //サーバに送信
            if (Connected)
            {
                ArrayList list = SendSimpleScanDestinationParamString(scannerId, destination, pages);
                RequestSend(list);
            }
        }

        //簡易スキャン時の保存先を送信するパラメータを作成する
        private ArrayList SendSimpleScanDestinationParamString(string scannerId, string destination, int pages)
        {
            var result = new ArrayList();

            //simpleScanDestination
            result.Add(SimpleScanDestinationParamsString(scannerId, destination, pages));

            return result;
        }

        //簡易スキャン時の保存先のパラメータを作成する
        private string SimpleScanDestinationParamsString(string scannerID, string destination, int numberOfSheets)
        {
            string paramters = PrepareParamsString();

            paramters += "&ec=" + CategorySimpleScanDestination;
            paramters += "&ea=" + scannerID;
            paramters += "&el=" + destination;
            // The caller's page count becomes the event value as is; 0 is sent as "&ev=0".
            paramters += "&ev=" + numberOfSheets;

            return paramters;
        }

        //ジョブ詳細を送信
        public void SendJobData(string scannerId, string status)
        {
            //サーバに送信
            if (Connected)
            {
                ArrayList list = SendJobParamString(scannerId, status);
                RequestSend(list);
            }
        }

        //ジョブ詳細を送信するパラメータを作成する
        private ArrayList SendJobParamString(string scannerId, string status)
        {
            var result = new ArrayList();

            //job
            result.Add(JobParamsString(scannerId, status));

            return result;
        }

        //ジョブ詳細のパラメータを作成する
        private string JobParamsString(string scannerID, string status)
        {
            string paramters = PrepareParamsString();

            paramters += "&ec=" + CategoryJob;
            // Here the status fills the action and the scanner ID moves to the label, the reverse
            // of the scan hits.
            paramters += "&ea=" + status;
            paramters += "&el=" + scannerID;  //変数フィールドのためジャンルに送信
            paramters += "&ev=" + 1;

            return paramters;
        }

        //高度なスキャン時の各種機能設定を送信
        public void SendAdvancedScanData(string scannerId, string function)
        {
            //サーバに送信
            if (Connected)
            {
                ArrayList list = SendAdvancedScanParamString(scannerId, function);
                RequestSend(list);
            }
        }

        //高度なスキャン時の各種機能設定を送信するパラメータを作成する
        private ArrayList SendAdvancedScanParamString(string scannerId, string function)
        {
            var result = new ArrayList();

            //advancedScan
            result.Add(AdvancedScanParamsString(scannerId, function));

            return result;
        }

        //高度なスキャン時の各種機能設定のパラメータを作成する
        private string AdvancedScanParamsString(string scannerID, string function)
        {
            string paramters = PrepareParamsString();

            paramters += "&ec=" + CategoryAdvancedScan;
            // As in JobParamsString, the function name fills the action and the scanner ID the
            // label.
            paramters += "&ea=" + function;
            paramters += "&el=" + scannerID;  //変数フィールドのためジャンルに送信
            paramters += "&ev=" + 1;

            return paramters;
        }

        //スキャン詳細分析用データを送信
        public void SendDetailData(string scannerId)
        {
            //サーバに送信
            if (Connected)
            {
                // Positional list of twelve values in a fixed order, so inserting or reordering
                // shifts the meaning of every later position; with all defaults it reads
                // "-1,-1,-1,0,-1,0,0,0,0,0,0,0".
                string info = SCAN_DETAIL_SCAN + "," + SCAN_DETAIL_CONNECTION + "," + SCAN_DETAIL_METHOD + "," +
                    SCAN_DETAIL_DESTINATION + "," + SCAN_DETAIL_FORMAT + "," + SCAN_DETAIL_ASSORT + "," + SCAN_DETAIL_SUBASSORT + "," +
                    SCAN_DETAIL_INDEX_DISPLAY + "," + SCAN_DETAIL_INDEX_OUTPUT + "," + 
                    SCAN_DETAIL_VIEWER_PREVIEW + "," + SCAN_DETAIL_VIEWER_RESULT + "," + SCAN_DETAIL_ADVANCED_MULTISTREAM;
                // Pages travel separately as the event value. The statics are read now, before the
                // worker runs, so values changed after this call go only into a later report.
                ArrayList list = SendDetailParamString(scannerId, info, SCAN_DETAIL_PAGES);
                RequestSend(list);
            }
        }

        //スキャン詳細分析用パラメータを作成する
        private ArrayList SendDetailParamString(string scannerId, string info, int pages)
        {
            var result = new ArrayList();

            //detail
            result.Add(DetailParamsString(scannerId, info, pages));

            return result;
        }

        //スキャン詳細分析用のパラメータを作成する
        private string DetailParamsString(string scannerId, string info, int pages)
        {
            string paramters = PrepareParamsString();

            paramters += "&ec=" + CategoryDetail;
            paramters += "&ea=" + scannerId; 
            paramters += "&el=" + info;
            // Receives SCAN_DETAIL_PAGES from SendDetailData, which is 0 unless a caller has set
            // it.
            paramters += "&ev=" + pages;

            return paramters;
        }

        //スキャン詳細分析用データを初期化
        public void InitializeDetailData()
        {
            // Restores the initializer defaults: -1 for scan, connection, method and format and 0
            // for all others, pages included. The values are static, so a reset from any instance
            // clears them for every instance.
            SCAN_DETAIL_SCAN = -1;
            SCAN_DETAIL_CONNECTION = -1;
            SCAN_DETAIL_METHOD = -1;
            SCAN_DETAIL_DESTINATION = 0;
            SCAN_DETAIL_FORMAT = -1;
            SCAN_DETAIL_ASSORT = 0;
            SCAN_DETAIL_SUBASSORT = 0;
            SCAN_DETAIL_INDEX_DISPLAY = 0;
            SCAN_DETAIL_INDEX_OUTPUT = 0;
            SCAN_DETAIL_VIEWER_PREVIEW = 0;
            SCAN_DETAIL_VIEWER_RESULT = 0;
            SCAN_DETAIL_ADVANCED_MULTISTREAM = 0;
            SCAN_DETAIL_PAGES = 0;
        }
    }
}
