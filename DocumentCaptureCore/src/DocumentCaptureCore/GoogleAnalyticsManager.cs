/*
 * Forwards scan, job and settings usage events to a GoogleAnalytics object, but only when the
 * stored consent flag allows it. One shared manager is obtained through GetInstance, and its
 * constructor builds the GoogleAnalytics object once from the current culture, the OS version text
 * and the executing assembly's file version. Each public Send method checks that this object
 * exists and then calls GetPermissionGA before forwarding its arguments. Consent lives in
 * AppGlobalSettings.Instance.IsAcceptedGA, where -1 means unknown. The first check in that state
 * reads a registry value and caches the result, and SetPermissionGA overwrites it directly.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using Microsoft.Win32;


namespace DocumentCaptureCore
{
    /// <summary>
    /// Google Analytics管理クラス
    /// </summary>
    public class GoogleAnalyticsManager
    {
        #region Singleton

        /// <summary>
        /// Shared instance handed out by GetInstance; it is null until the first call.
        /// </summary>
        private static GoogleAnalyticsManager _instance;
        /// <summary>
        /// Created once in Initialize; every Send method does nothing while it is null.
        /// </summary>
        private GoogleAnalytics _googleAnalytics;
        
        /// <summary>
        /// Singletonのインスタンスを取得する
        /// </summary>
        public static GoogleAnalyticsManager GetInstance()
        {
            // Lazily creates the instance on the first call, and later calls return the same
            // object, so the culture, OS and version captured in its constructor stay fixed from
            // then on.
            if (_instance == null)
            {
                _instance = new GoogleAnalyticsManager();
            }
            return _instance;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GoogleAnalyticsManager()
        {
            // Runs before any Send method can be reached, so the analytics object already exists
            // when one is invoked.
            Initialize();
        }

        #endregion

        #region Initialize

        /// <summary>
        /// 初期化
        /// </summary>
        private void Initialize()
        {
            // Keeps a repeated Initialize from replacing an existing object.
            if (_googleAnalytics == null)
            {
                String region = string.Empty;
                // RegionInfo needs a specific culture name, so for a neutral culture such as "ja"
                // the region stays empty instead of being looked up.
                if (!CultureInfo.CurrentCulture.IsNeutralCulture)
                {
                    // For a current culture of "ja-JP" this gives "JP".
                    region = new RegionInfo(CultureInfo.CurrentCulture.Name).TwoLetterISORegionName;
                }

                // Full culture name such as "ja-JP", sent as the language even when the region is
                // empty.
                String language = CultureInfo.CurrentCulture.Name;

                String osVersion = GetOSVersionString();

                const string APP_NAME = "DocumentCapturePro";
                // The version comes from the file version resource of the assembly containing this
                // class, not from the entry executable.
                String appVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                // Arguments go in the order region, language, OS version, app name, app version.
                _googleAnalytics = new GoogleAnalytics(region, language, osVersion, APP_NAME, appVersion);
            }
        }

        /// <summary>
        /// OSのバージョンを返す
        /// </summary>
        /// <returns>
        /// OSのバージョン
        /// </returns>
        private string GetOSVersionString()
        {
            // Platform name followed by the version numbers, as formatted by
            // Environment.OSVersion.
            return Environment.OSVersion.ToString();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// スキャン情報の送信(ジョブスキャン用)
        /// </summary>
        /// <param name="scannerId">スキャナ名</param>
        /// <param name="connection">Network／USB別</param>
        /// <param name="method">速度優先／画質優先別</param>
        /// <param name="pages">ページ数</param>
        public void SendJobScanData(String scannerId, String connection, String method, int pages)
        {
            if (_googleAnalytics != null)
            {
                // Consent is checked on every call rather than once at startup, so a later
                // SetPermissionGA affects the next event immediately.
                if (GetPermissionGA() == true)
                {
                    // Arguments are passed through unchecked, so a null id or a zero page count
                    // reaches the GoogleAnalytics object as given.
                    _googleAnalytics.SendJobScanData(scannerId, connection, method, pages);
                }
            }
        }

        /// <summary>
        /// スキャン情報の送信(ジョブスキャン用)
        /// </summary>
        /// <param name="scannerId">スキャナ名</param>
        /// <param name="destination">出力先</param>
        /// <param name="pages">ページ数</param>
        public void SendJobScanDestinationData(String scannerId, String destination, int pages)
        {
            if (_googleAnalytics != null)
            {
                if (GetPermissionGA() == true)
                {
                    _googleAnalytics.SendJobScanDestinationData(scannerId, destination, pages);
                }
            }
        }

        /// <summary>
        /// 各種設定の送信(ジョブスキャン用)
        /// </summary>
        /// <param name="scannerId">スキャナID</param>
        /// <param name="assort">振り分け</param>
        public void SendJobScanAssortData(String scannerId, String assort)
        {
            if (_googleAnalytics != null)
            {
                if (GetPermissionGA() == true)
                {
                    // Assort and sub-assort events share the same parameter shape but call
                    // separate methods on the GoogleAnalytics object.
                    _googleAnalytics.SendJobScanAssortData(scannerId, assort);
                }
            }
        }

        /// <summary>
        /// 各種設定の送信(ジョブスキャン用)
        /// </summary>
        /// <param name="scannerId">スキャナID</param>
        /// <param name="assort">振り分け</param>
        public void SendJobScanSubAssortData(String scannerId, String assort)
        {
            if (_googleAnalytics != null)
            {
                if (GetPermissionGA() == true)
                {
                    _googleAnalytics.SendJobScanSubAssortData(scannerId, assort);
                }
            }
        }

        /// <summary>
        /// インデックスの送信(ジョブスキャン用)
        /// </summary>
        /// <param name="scannerId">スキャナID</param>
        /// <param name="index">インデックス</param>
        public void SendJobScanIndexData(String scannerId, String index)
        {
            if (_googleAnalytics != null)
            {
                if (GetPermissionGA() == true)
                {
                    _googleAnalytics.SendJobScanIndexData(scannerId, index);
                }
            }
        }

        /// <summary>
        /// ビュワーの送信(ジョブスキャン用)
        /// </summary>
        /// <param name="scannerId">スキャナID</param>
        /// <param name="viewer">ビュワー</param>
        public void SendJobScanViewerData(String scannerId, String viewer)
        {
            if (_googleAnalytics != null)
            {
                if (GetPermissionGA() == true)
                {
                    _googleAnalytics.SendJobScanViewerData(scannerId, viewer);
                }
            }
        }

        /// <summary>
        /// スキャン情報の送信(簡単スキャン用)
        /// </summary>
        /// <param name="scannerId">スキャナ名</param>
        /// <param name="connection">Network／USB別</param>
        /// <param name="method">速度優先／画質優先別</param>
        /// <param name="pages">ページ数</param>
        public void SendSimpleScanData(String scannerId, String connection, String method, int pages)
        {
            if (_googleAnalytics != null)
            {
                if (GetPermissionGA() == true)
                {
                    _googleAnalytics.SendSimpleScanData(scannerId, connection, method, pages);
                }
            }
        }

        /// <summary>
        /// スキャン情報の送信(簡単スキャン用)
        /// </summary>
        /// <param name="scannerId">スキャナ名</param>
        /// <param name="destination">出力先</param>
        /// <param name="pages">ページ数</param>
        public void SendSimpleScanDestinationData(String scannerId, String destination, int pages)
        {
            if (_googleAnalytics != null)
            {
                if (GetPermissionGA() == true)
                {
                    _googleAnalytics.SendSimpleScanDestinationData(scannerId, destination, pages);
                }
            }
        }

        /// <summary>
        /// ファイル出力時のジョブ成功／エラー情報の送信
        /// </summary>
        /// <param name="scannerId">スキャナ名</param>
        /// <param name="status">ステータス</param>
        public void SendJobData(String scannerId, string status)
        {
            if (_googleAnalytics != null)
            {
                if (GetPermissionGA() == true)
                {
                    _googleAnalytics.SendJobData(scannerId, status);
                }
            }
        }

        /// <summary>
        /// 詳細設定画面の場合、各種処理時に呼ばれる処理。
        /// </summary>
        /// <param name="scannerId">スキャナ名</param>
        /// <param name="function">機能名</param>
        public void SendAdvancedScanData(String scannerId, String function)
        {
            if (_googleAnalytics != null)
            {
                if (GetPermissionGA() == true)
                {
                    _googleAnalytics.SendAdvancedScanData(scannerId, function);
                }
            }
        }

        /// <summary>
        /// 詳細設定画面の場合、アプリ閉じる際などに呼ばれる処理
        /// </summary>
        /// <param name="scannerId">スキャナ名</param>
        public void SendDetailData(String scannerId)
        {
            if (_googleAnalytics != null)
            {
                if (GetPermissionGA() == true)
                {
                    // SendDetailData runs before InitializeDetailData, so the data is reported
                    // before it is reinitialized; with consent off, neither call runs.
                    _googleAnalytics.SendDetailData(scannerId);
                    _googleAnalytics.InitializeDetailData();
                }
            }
        }

        /// <summary>
        /// Google Analyticsの許諾情報を設定する
        /// </summary>
        /// <param name="accept">同意する(true)、同意しない(false)</param>
        /// <returns>設定成功(true)</returns>
        public Boolean SetPermissionGA(Boolean accept)
        {
            // Stores 1 or 0, which also replaces -1, so afterwards GetPermissionGA answers from
            // this setting and skips the registry.
            AppGlobalSettings.Instance.IsAcceptedGA = (accept == true) ? 1: 0;

            // Always returns true.
            return true;
        }

        /// <summary>
        /// Google Analyticsの許諾情報を取得する
        /// </summary>
        /// <returns>同意する、同意しない</returns>
        public Boolean GetPermissionGA()
        {
            // -1 marks consent as not yet known; any other value is a cached answer in which only
            // positive values mean consent.
            if (AppGlobalSettings.Instance.IsAcceptedGA != -1)
            {
                return (AppGlobalSettings.Instance.IsAcceptedGA > 0) ? true : false;
            }
            else
            {
                try
                {
                    int isAccepted = 0;
                    // Opens the 32-bit registry view, so on 64-bit Windows the value is read from
                    // the redirected WOW6432Node location.
                    using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    {
                        using (RegistryKey cxRootKey = key.OpenSubKey(RegPath))
                        {
                            // A missing key leaves isAccepted at 0, so an absent key counts as no
                            // consent.
                            if (cxRootKey != null)
                            {
                                // If the value name is missing, GetValue returns null and unboxing
                                // throws NullReferenceException. A value of another type, such as
                                // a string, throws InvalidCastException, which the general catch
                                // handles.
                                isAccepted = (int)cxRootKey.GetValue(RegValueKey);
                                cxRootKey.Close();
                            }
                        }
                        key.Close();
                    }

                    // Caches the registry answer so later calls use the setting instead of the
                    // registry.
                    AppGlobalSettings.Instance.IsAcceptedGA = isAccepted;
                    // A DWORD of 1 gives true, and 0 gives false.
                    return (isAccepted != 0) ? true : false;
                }
                catch (NullReferenceException)
                {
                    // A missing value is cached as 0, so it counts as refusal and the registry is
                    // not read again.
                    AppGlobalSettings.Instance.IsAcceptedGA = 0;
                }
                catch (Exception)
                {
                    // Any other failure, such as denied access or a non-integer value, is also
                    // cached as refusal.
                    AppGlobalSettings.Instance.IsAcceptedGA = 0;
                }
            }
            // Reached only after an exception, once the cache has been set to 0.
            return false;
        }

        /// <summary>
        /// Subkey path under HKEY_LOCAL_MACHINE, opened in the 32-bit view.
        /// </summary>
        private string RegPath
        {
            get { return @"SOFTWARE\MIVOLIX\CXGA"; }
        }
        /// <summary>
        /// Name of the integer value read by GetPermissionGA.
        /// </summary>
        private string RegValueKey
        {
            get { return @"Accepted"; }
        }
        #endregion
    }
}
