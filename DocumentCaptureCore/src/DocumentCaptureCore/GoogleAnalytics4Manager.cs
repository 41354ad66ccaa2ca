/*
 * Turns the Analytics*Info objects into Google Analytics 4 Measurement Protocol payloads and
 * delivers them through a locally persisted queue. Each public Send method checks consent through
 * GetPermissionGA, wraps the info's params with an event name and hands the result to
 * SendAnalytics. SendAnalytics adds the client id and user properties, serializes everything to
 * JSON, appends it to the GA4_SendData setting and calls SendUnsentData. SendUnsentData drains up
 * to SendData_Max queued payloads and posts them newest first. It re-queues whatever was not sent,
 * and after a fully successful pass it runs again to catch data queued meanwhile. Consent is
 * cached in AppGlobalSettings.IsAcceptedGA.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Web;
using Mivolix.DocumentCaptureCore;
using global::DocumentCaptureCore.Properties;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace DocumentCaptureCore
{
    /// <summary>
    /// GoogleAnalytics4
    /// </summary>
    public class GoogleAnalytics4Manager
    {
        #region 定数

        // SendData参数
        private static string Analytics_URL = "https://www.google-analytics.com/mp/collect";
        /// <summary>
        /// The debug endpoint is chosen only when GetSendURI is asked to verify the server. The
        /// send path shown always uses the normal collect endpoint.
        /// </summary>
        private static string Analytics_URL_Debug = "https://www.google-analytics.com/debug/mp/collect";
        private static string API_Secret = "YOUR_API_SECRET";
        private static string Measurement_ID = "YOUR_MEASUREMENT_ID";
        /// <summary>
        /// Query parameter names under which the secret and measurement id are appended to the
        /// endpoint URL.
        /// </summary>
        private static string ParamKey_Apisecret = "api_secret";
        private static string ParamKey_Measurementid = "measurement_id";

        // SendData的Json键名
        private static string Paramkey_ClientId = "client_id";
        /// <summary>
        /// Top-level JSON keys of each payload, plus the name and params keys of the event object
        /// built by CreateEventData.
        /// </summary>
        private static string Paramkey_UserProperties = "user_properties";
        private static string Paramkey_Events = "events";
        private static string Paramkey_Name = "name";
        private static string Paramkey_Params = "params";

        // 自定义事件名
        private static string CustomEvent_JobScan = "JobScan";
        /// <summary>
        /// Event names sent in the name field. Each public Send method uses exactly one of them.
        /// </summary>
        private static string CustomEvent_JobScanDestination = "JobScanDestination";
        private static string CustomEvent_JobScanAssort = "JobScanAssort";
        private static string CustomEvent_JobScanSubAssort = "JobScanSubAssort";
        private static string CustomEvent_JobScanIndex = "JobScanIndex";
        private static string CustomEvent_JobScanViewer = "JobScanViewer";
        private static string CustomEvent_SimpleScan = "SimpleScan";
        private static string CustomEvent_SimpleScanDestination = "SimpleScanDestination";
        private static string CustomEvent_Job = "Job";
        private static string CustomEvent_AdvancedScan = "AdvancedScan";
        private static string CustomEvent_License = "License";
        private static string CustomEvent_Detail = "Detail";

        // 数据保存上线
        private static int SendData_Max = 50;

        // 机器接受
        private static string RegPath
        {
            // HKLM subkey, read through the 32-bit registry view. Its Accepted value decides
            // consent when no value is cached yet.
            get { return @"SOFTWARE\MIVOLIX\CXGA"; }
        }

        private static string RegValueKey
        {
            get { return "Accepted"; }
        }

        #endregion

        #region 成员变量

        /// <summary>
        /// User properties are gathered once per manager and reused for every payload.
        /// </summary>
        private AnalyticsUserProperty _userProperty;
        private GoogleAnalytics4 _googleAnalytics4;

        // 发送中
        private bool _isSending;

        /// <summary>
        /// Created on the first GetInstance call. The constructor is public too, so other
        /// instances, each with its own _isSending flag, can exist.
        /// </summary>
        private static GoogleAnalytics4Manager _instance = null;
        public static GoogleAnalytics4Manager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new GoogleAnalytics4Manager();
            }
            return _instance;
        }
        #endregion


        #region 公共方法

        /// <summary>
        /// 初始化
        /// </summary>
        public GoogleAnalytics4Manager()
        {
            _userProperty = new AnalyticsUserProperty();
            if (_googleAnalytics4 == null)
            {
                _googleAnalytics4 = new GoogleAnalytics4();
            }
        }

        /// <summary>
        /// 获取Job扫描信息
        /// </summary>
        /// <param name="analyticsScanInfo">扫描信息类</param>
        /// <param name="isAsync">是否异步处理</param>
        public void SendJobScan(AnalyticsScanInfo analyticsScanInfo, bool isAsync = true)
        {
            // Without consent nothing is built or queued, so the event is dropped rather than
            // stored for later.
            if (!GetPermissionGA())
            {
                return;
            }

            // AnalyticsScanInfo.sendParams never returns null, so CreateEventData yields a real
            // event object here.
            var eventData = CreateEventData(CustomEvent_JobScan, analyticsScanInfo.sendParams());
            SendAnalytics(eventData, isAsync);
        }

        /// <summary>
        /// Job扫描保存信息获取
        /// </summary>
        /// <param name="analyticsDestinationInfo">保存信息类</param>
        /// <param name="isAsync">是否异步处理</param>
        public void SendJobScanDestination(AnalyticsDestinationInfo analyticsDestinationInfo, bool isAsync = true)
        {
            if (!GetPermissionGA())
            {
                return;
            }

            var eventData = CreateEventData(CustomEvent_JobScanDestination, analyticsDestinationInfo.sendParams());
            SendAnalytics(eventData, isAsync);
        }

        /// <summary>
        /// Job扫描-分项获取
        /// </summary>
        /// <param name="analyticsAssortInfo">分项信息类</param>
        /// <param name="isAsync">是否异步处理</param>
        public void SendJobScanAssort(AnalyticsAssortInfo analyticsAssortInfo, bool isAsync = true)
        {
            if (!GetPermissionGA())
            {
                return;
            }

            var eventData = CreateEventData(CustomEvent_JobScanAssort, analyticsAssortInfo.sendParams());
            SendAnalytics(eventData, isAsync);
        }

        /// <summary>
        /// Job扫描-子分项获取
        /// </summary>
        /// <param name="analyticsAssortInfo">分项信息类</param>
        /// <param name="isAsync">是否异步处理</param>
        public void SendJobScanSubAssort(AnalyticsAssortInfo analyticsAssortInfo, bool isAsync = true)
        {
            if (!GetPermissionGA())
            {
                return;
            }

            var eventData = CreateEventData(CustomEvent_JobScanSubAssort, analyticsAssortInfo.sendParams());
            SendAnalytics(eventData, isAsync);
        }

        /// <summary>
        /// Job扫描-索引获取
        /// </summary>
        /// <param name="analyticsIndexInfo">索引信息类</param>
        /// <param name="isAsync">是否异步处理</param>
        public void SendJobScanIndex(AnalyticsIndexInfo analyticsIndexInfo, bool isAsync = true)
        {
            if (!GetPermissionGA())
            {
                return;
            }

            var eventData = CreateEventData(CustomEvent_JobScanIndex, analyticsIndexInfo.sendParams());
            SendAnalytics(eventData, isAsync);
        }

        /// <summary>
        /// Job扫描-浏览器起动获取
        /// </summary>
        /// <param name="analyticsViewInfo">浏览器起动类</param>
        /// <param name="isAsync">是否异步处理</param>
        public void SendJobScanViewer(AnalyticsViewInfo analyticsViewInfo, bool isAsync = true)
        {
            if (!GetPermissionGA())
            {
                return;
            }

            var eventData = CreateEventData(CustomEvent_JobScanViewer, analyticsViewInfo.sendParams());
            SendAnalytics(eventData, isAsync);
        }

        /// <summary>
        /// 简单扫描扫描信息获取
        /// </summary>
        /// <param name="analyticsScanInfo">扫描信息类</param>
        /// <param name="isAsync">是否异步处理</param>
        public void SendSimpleScan(AnalyticsScanInfo analyticsScanInfo, bool isAsync = true)
        {
            if (!GetPermissionGA())
            {
                return;
            }

            var eventData = CreateEventData(CustomEvent_SimpleScan, analyticsScanInfo.sendParams());
            SendAnalytics(eventData, isAsync);
        }

        /// <summary>
        /// 简单扫描保存信息获取
        /// </summary>
        /// <param name="analyticsDestinationInfo">保存信息类</param>
        /// <param name="isAsync">是否异步处理</param>
        public void SendSimpleScanDestination(AnalyticsDestinationInfo analyticsDestinationInfo, bool isAsync = true)
        {
            if (!GetPermissionGA())
            {
                return;
            }

            var eventData = CreateEventData(CustomEvent_SimpleScanDestination, analyticsDestinationInfo.sendParams());
            SendAnalytics(eventData, isAsync);
        }

        /// <summary>
        /// Job Button完了获取
        /// </summary>
        /// <param name="analyticsJobInfo">Job Button完了类</param>
        /// <param name="isAsync">是否异步处理</param>
        public void SendJob(AnalyticsJobInfo analyticsJobInfo, bool isAsync = true)
        {
            if (!GetPermissionGA())
            {
                return;
            }

            var eventData = CreateEventData(CustomEvent_Job, analyticsJobInfo.sendParams());
            SendAnalytics(eventData, isAsync);
        }

        /// <summary>
        /// 高级扫描信息获取
        /// </summary>
        /// <param name="analyticsAdvancedScanInfo">高级扫描信息类</param>
        /// <param name="isAsync">是否异步处理</param>
        public void SendAdvancedScan(AnalyticsAdvancedScanInfo analyticsAdvancedScanInfo, bool isAsync = true)
        {
            if (!GetPermissionGA())
            {
                return;
            }
            var eventData = CreateEventData(CustomEvent_AdvancedScan, analyticsAdvancedScanInfo.sendParams());
            SendAnalytics(eventData, isAsync);
        }

        /// <summary>
        /// 授权页面信息获取
        /// </summary>
        /// <param name="analyticsLicenseInfo">授权页面类</param>
        /// <param name="isAsync">是否异步处理</param>
        public void SendLicense(AnalyticsLicenseInfo analyticsLicenseInfo, bool isAsync = true)
        {
            if (!GetPermissionGA())
            {
                return;
            }

            var eventData = CreateEventData(CustomEvent_License, analyticsLicenseInfo.sendParams());
            SendAnalytics(eventData, isAsync);
        }

        /// <summary>
        /// 详细信息获取（发送后初始化详细数据）
        /// </summary>
        /// <param name="analyticsDetailInfo">详细信息类</param>
        /// <param name="isAsync">是否异步处理</param>
        public void SendDetail(AnalyticsDetailInfo analyticsDetailInfo, bool isAsync = true)
        {
            if (!GetPermissionGA())
            {
                return;
            }

            var eventData = CreateEventData(CustomEvent_Detail, analyticsDetailInfo.sendParams());
            SendAnalytics(eventData, isAsync);

            // Runs after the event has been queued (and, for a synchronous call, after the send
            // pass), whether or not the post succeeded. It is skipped only when consent is
            // missing.
            GoogleAnalytics4.GetInstance().InitializeDetailData();
        }

        /// <summary>
        /// 尝试重发GoogleAnalytics数据
        /// </summary>
        /// <param name="didEnd">结束后处理</param>
        /// <param name="isAsync">是否异步处理</param>
        public void SendUnsentData(System.Action didEnd, bool isAsync = true)
        {
            // Each early exit still invokes didEnd, so a caller waiting on the callback is
            // released.
            if (!GetPermissionGA())
            {
                didEnd?.Invoke();
                return;
            }

            // Another pass is already running. The payload just queued stays in the settings store
            // and is picked up by a later pass.
            if (_isSending)
            {
                didEnd?.Invoke();
                return;
            }

            // GetSendData also empties the store, so from here the taken payloads exist only in
            // sendDataList until they are sent or re-queued.
            var sendDataList = GetSendData();
            if (sendDataList.Count == 0)
            {
                didEnd?.Invoke();
                return;
            }

            _isSending = true;

            #region 发送数据的函数

            void proc()
            {
                // 未发送数据的发送
                bool isSendBad = true;
                // Reverse buffers the list first, so removing sent items inside the loop is
                // allowed, and payloads are posted newest first. Example: with [A, B, C], C is
                // posted, then B; if B fails, the loop stops with [A, B] left.
                foreach (string sendData in sendDataList.AsEnumerable().Reverse<string>())
                {
                    if (!SendDataToAnalytics(sendData))
                    {
                        // isSendBad stays true only when every payload in this pass was posted.
                        // The first failure clears it and ends the loop.
                        isSendBad = false;
                        break;
                    }

                    // 发送成功时从移除
                    sendDataList.Remove(sendData);
                }

                // Cleared before the follow-up call so that the recursive SendUnsentData is not
                // turned away by this pass's own flag.
                _isSending = false;

                // 全部发送成功时，再次确认是否有新数据需要发送
                if (isSendBad)
                {
                    // The follow-up run uses the default asynchronous mode even when this pass was
                    // synchronous. It finishes through one of the early exits, which invokes
                    // didEnd.
                    SendUnsentData(didEnd);
                }
                else
                {
                    // 从发送数据中保存数据
                    foreach (string sendData in sendDataList)
                    {
                        // Unsent payloads are appended after anything queued during this pass and
                        // keep their relative order.
                        AddDataToAppConfig(sendData);
                    }
                    didEnd?.Invoke();
                }
            }

            #endregion

            // With isAsync false, proc runs on the caller's thread and blocks on the network
            // requests.
            if (!isAsync)
            {
                // 同步状态
                proc();
            }
            else
            {
                // Analytics发送用 BackgroundWorker
                using (var backWorker = new BackgroundWorker())
                {
                    backWorker.WorkerReportsProgress = false;
                    backWorker.WorkerSupportsCancellation = false;

                    backWorker.DoWork += (s, evt) =>
                    {
                        proc();
                    };

                    // RunWorkerAsync runs proc on a thread-pool thread and returns at once, so the
                    // caller does not wait for the network.
                    backWorker.RunWorkerAsync();
                }
            }
        }
        /// <summary>
        /// 缓存保存的数据
        /// </summary>
        /// <returns>保存的数据</returns>
        private List<string> GetSendData()
        {
            var resultList = new List<string>();

            // GA4_SendData is a StringCollection in the application settings. Null means nothing
            // is queued.
            var strArray = Settings().GA4_SendData;
            if (strArray != null)
            {
                resultList = strArray.Cast<string>().ToList();
                // At most SendData_Max (50) entries, the oldest, are taken per pass. ClearData
                // then empties the whole store, so with 60 queued, only the first 50 come back
                // from here.
                if (resultList.Count > SendData_Max)
                {
                    //只取出前先送数据上限数量
                    resultList = resultList.Take(SendData_Max).ToList();
                }
                // 全数删除
                ClearData();
            }

            // Returns an empty list when nothing was stored, which SendUnsentData treats as
            // nothing to do.
            return resultList;
        }

        /// <summary>
        /// 清空保存的数据
        /// </summary>
        public void ClearData()
        {
            // 全数删除
            Settings().GA4_SendData = null;
            // Save writes the settings out, so the cleared queue stays cleared after a restart.
            Settings().Save();
        }

        /// <summary>
        /// 设置隐私策略接受
        /// </summary>
        /// <param name="accept">设定值</param>
        /// <returns>true：正常完成 false：异常</returns>
        public bool SetPermissionGA(bool accept)
        {
            // Stores 1 or 0, which GetPermissionGA then uses directly without reading the
            // registry. This method always reports true.
            AppGlobalSettings.Instance.IsAcceptedGA = accept == true ? 1 : 0;
            return true;
        }

        /// <summary>
        /// 取得隐私策略接受
        /// </summary>
        /// <returns>true：发送 false：不发送</returns>
        public bool GetPermissionGA()
        {
            // -1 marks consent as not yet determined. Any other cached value is used as is, and
            // values above 0 mean allowed.
            if (AppGlobalSettings.Instance.IsAcceptedGA != -1)
            {
                // 取得设定值
                return AppGlobalSettings.Instance.IsAcceptedGA > 0;
            }

            try
            {
                int ret = 0;
                using (RegistryKey view32 = RegistryKey.OpenBaseKey(
                    RegistryHive.LocalMachine,
                    RegistryView.Registry32))
                {
                    using (var regKey = view32.OpenSubKey(RegPath))
                    {
                        // OpenSubKey returns null for an absent key, which leaves ret at 0,
                        // meaning no consent.
                        if (regKey != null)
                        {
                            // A missing value makes the cast of null throw, and a non-integer
                            // value fails the cast. Both land in the catches below, which cache 0.
                            ret = (int)regKey.GetValue(RegValueKey);
                            regKey.Close();
                        }
                    }
                    view32.Close();
                }

                // The registry result is cached, so later checks skip the registry until
                // IsAcceptedGA is set back to -1.
                AppGlobalSettings.Instance.IsAcceptedGA = ret;
                return ret == 0 ? false : true;
            }
            catch (NullReferenceException)
            {
                AppGlobalSettings.Instance.IsAcceptedGA = 0;
            }
            catch (System.Exception)
            {
                AppGlobalSettings.Instance.IsAcceptedGA = 0;
            }

            return false;
        }
        #endregion


        #region 私有方法

        /// <summary>
        /// 发送函数
        /// </summary>
        /// <param name="events">事件信息（多次事件时需要数组）</param>
        /// <param name="isAsync">是否异步处理</param>
        private void SendAnalytics(Dictionary<string, object> events, bool isAsync = true)
        {
            // The payload shape is client_id, events (the name/params object from CreateEventData)
            // and user_properties.
            var sendDataDic = new CustomDictionary<string, object>();

            // 客户端ID
            sendDataDic.AddIfNotNull(Paramkey_ClientId, GetClientID());

            // 事件信息
            sendDataDic.AddIfNotNull(Paramkey_Events, events);

            // 用户属性
            if (_userProperty != null)
            {
                sendDataDic.AddIfNotNull(
                    Paramkey_UserProperties, _userProperty.sendParams());
            }

            // Json.NET serializes the nested dictionaries, and the payload is persisted before any
            // send attempt, so a failed post leaves it queued for a later pass.
            string sendData = JsonConvert.SerializeObject(sendDataDic);

            // 数据保存到本地设置
            AddDataToAppConfig(sendData);

            // Even a single new event goes out through the same queue as older unsent data.
            SendUnsentData(null, isAsync);
        }

        /// <summary>
        /// 发送数据至GoogleAnalytics
        /// </summary>
        /// <param name="sendData">发送数据</param>
        /// <returns>true：成功 false：失败</returns>
        private bool SendDataToAnalytics(string sendData)
        {
            // Returns false without touching the queue, and the caller then re-queues the payload.
            if (!IsConnected())
            {
                // 网络连接失败
                return false;
            }

            Uri sendUri = GetSendURI();
            if (sendUri == null)
            {
                return false;
            }

            HttpWebRequest directAccess = null;
            HttpWebResponse webResponse = null;

            try
            {
                directAccess = GetSendRequest(sendUri, sendData);
                if (directAccess == null)
                {
                    return false;
                }

                // ContentLength was set to the UTF-8 byte count. StreamWriter's default encoding
                // is UTF-8 without a byte order mark, so the written body has exactly that length.
                using (StreamWriter writer = new StreamWriter(directAccess.GetRequestStream()))
                {
                    writer.Write(sendData);
                    writer.Close();
                }

                webResponse = ((HttpWebRequest)directAccess).GetResponse() as HttpWebResponse;
                // Only 200 or 204 count as delivered. GetResponse throws for error statuses, and
                // the catch turns that into false.
                if (webResponse.StatusCode != HttpStatusCode.NoContent
                    && webResponse.StatusCode != HttpStatusCode.OK)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                // The request is aborted and the response closed on every path, including success,
                // which releases the connection.
                if (directAccess != null)
                {
                    directAccess.Abort();
                }

                if (webResponse != null)
                {
                    webResponse.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// 网络接続状看
        /// </summary>
        /// <returns>true：连接 false：未连接</returns>
        private bool IsConnected()
        {
            // 网络接続有无确认
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return false;
            }

            // 连接可响应google内容确认
            HttpWebRequest webRequest = null;
            HttpWebResponse webResponse = null;
            try
            {
                // Reachability is judged by a HEAD request to the Google home page. Any exception,
                // including a timeout or an error status, reports not connected.
                webRequest = WebRequest.Create("http://www.google.com") as HttpWebRequest;
                webRequest.Method = "HEAD";
                webResponse = webRequest.GetResponse() as HttpWebResponse;

                webRequest.Abort();

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (webRequest != null)
                {
                    webRequest.Abort();
                }

                if (webResponse != null)
                {
                    webResponse.Close();
                }
            }
        }

        /// <summary>
        /// 发送URL取得
        /// </summary>
        /// <param name="isVerifyServer">验证服务是否能发送取得</param>
        /// <returns>发送URL</returns>
        private Uri GetSendURI(bool isVerifyServer = false)
        {
            // ParseQueryString on an empty string gives a collection whose ToString URL-encodes
            // the pairs as api_secret=...&measurement_id=....
            var httpQuery = HttpUtility.ParseQueryString("");

            // 发送参数
            httpQuery.Add(ParamKey_Apisecret, API_Secret);
            httpQuery.Add(ParamKey_Measurementid, Measurement_ID);

            string sendUrl = Analytics_URL;
            if (isVerifyServer)
            {
                sendUrl = Analytics_URL_Debug;
            }

            var uriBuilder = new UriBuilder(sendUrl)
            {
                Query = httpQuery.ToString()
            };

            return uriBuilder.Uri;
        }

        /// <summary>
        /// 创建发送用请求信息
        /// </summary>
        /// <param name="sendUri">发送信息</param>
        /// <param name="httpBody">要发送的数据</param>
        /// <returns>发送用请求</returns>
        private HttpWebRequest GetSendRequest(Uri sendUri, string httpBody)
        {
            var directAccess = WebRequest.Create(GetSendURI()) as HttpWebRequest;
            if (directAccess == null)
            {
                return null;
            }

            directAccess.Method = "POST";
            directAccess.ContentType = "application/json";
            // Only headers are prepared here. SendDataToAnalytics writes the body, which must
            // match this byte count.
            directAccess.ContentLength = Encoding.UTF8.GetByteCount(httpBody);

            return directAccess;
        }

        /// <summary>
        /// 数据保存到App.Config的内容中
        /// </summary>
        /// <param name="sendData">要保存的数据</param>
        private void AddDataToAppConfig(string sendData)
        {
            // Null is ignored. Otherwise the payload is appended and saved at once; the store has
            // no size limit itself, and the cap applies only when GetSendData reads it.
            if (sendData != null)
            {
                // 保存到内置数据
                var strArray = Settings().GA4_SendData;
                if (strArray == null)
                {
                    strArray = new StringCollection();
                }
                strArray.Add(sendData);
                Settings().GA4_SendData = strArray;
                Settings().Save();
            }
        }

        /// <summary>
        /// 设置信息的显示
        /// </summary>
        /// <returns>设置信息读取对象</returns>
        private Settings Settings()
        {
            // Properties.Settings.Default is a shared instance, so every read and write here works
            // on the same settings object.
            return global::DocumentCaptureCore.Properties.Settings.Default;
        }

        /// <summary>
        /// 为Analytics事件发送的检索创建字典
        /// </summary>
        /// <param name="eventName">事件名</param>
        /// <param name="eventParams">事件信息参数</param>
        /// <returns>事件检索字典，使用null返回时也为null</returns>
        private Dictionary<string, object> CreateEventData(
            string eventName, Dictionary<string, object> eventParams)
        {
            // Returns null for a missing name or missing params. The Send methods always pass a
            // non-empty constant name.
            if (eventName == null || eventName.Length == 0)
            {
                return null;
            }

            if (eventParams == null)
            {
                return null;
            }

            var sendEventDic = new Dictionary<string, object>
            {
                { Paramkey_Name, eventName },
                { Paramkey_Params, eventParams }
            };

            return sendEventDic;
        }

        /// <summary>
        /// 返回保存的client_id，如果没有，则生成新的id
        /// </summary>
        /// <returns>client_id</returns>
        private string GetClientID()
        {
            string clientID = AppGlobalSettings.Instance.AnalyticsUserID;
            // An empty stored id is replaced by a new GUID and written back to AppGlobalSettings,
            // so later payloads reuse it.
            if (clientID.Length == 0)
            {
                clientID = Guid.NewGuid().ToString();
                AppGlobalSettings.Instance.AnalyticsUserID = clientID;
            }

            return clientID;
        }

        #endregion
    }
}
