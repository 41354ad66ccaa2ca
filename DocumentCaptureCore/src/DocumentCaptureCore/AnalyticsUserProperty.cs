/*
 * Gathers the user properties attached to every analytics payload: country, language, OS caption
 * and application version. All four are read once in the constructor and reused afterwards.
 * sendParams wraps each value as a nested dictionary under the "value" key, and the analytics
 * manager places the result under user_properties. The values come from the current culture, a WMI
 * query and the executing assembly's file version, so constructing an instance queries WMI and
 * reads a file's version resource.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Management;
using System.Reflection;

namespace DocumentCaptureCore
{
    /// <summary>
    /// 用户属性
    /// </summary>
    public class AnalyticsUserProperty
    {
        // 用户属性值的Json关键词名
        private static string Paramkey_Value = "value";

        // 客户属性名（断言的GA侧约定事项）
        private static string CustomParamKey_Country = "country";
        private static string CustomParamKey_Language = "language";
        private static string CustomParamKey_OSVersion = "os_version";
        private static string CustomParamKey_AppVersion = "app_version";

        /// <summary>
        /// Filled once by the constructor and never changed afterwards, so every payload from one
        /// instance carries the same values.
        /// </summary>
        private string Country { get; set; }
        private string Language { get; set; }
        private string OSVersion { get; set; }
        private string ApplicationVersion { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        public AnalyticsUserProperty()
        {
            // 国家
            this.Country = this.GetCountryString();
            // 语言
            this.Language = CultureInfo.CurrentCulture.Name;
            // OS release版本
            this.OSVersion = GetOSVersionString();
            // 应用程序版本
            this.ApplicationVersion = this.GetAppVersionString();
        }

        /// <summary>
        /// 发送用数据创建
        /// </summary>
        /// <returns>发送用数据结构</returns>
        public Dictionary<string, object> sendParams()
        {
            // Wraps a value as { "value": value }. A null value returns null rather than an empty
            // wrapper.
            Dictionary<string, object> PropertyValue(string value)
            {
                Dictionary<string, object> userProp = null;
                if (value != null)
                {
                    userProp = new Dictionary<string, object>
                    {
                        { Paramkey_Value, value }
                    };
                }

                return userProp;
            }

            // 属性不会改变，所以不派发事件。
            var sendDataDic = new CustomDictionary<string, object>();
            // Country and language both come from CurrentCulture as it was at construction time.
            // Changing the culture later does not change what this instance sends.
            sendDataDic.AddIfNotNull(CustomParamKey_Country, PropertyValue(this.Country));
            sendDataDic.AddIfNotNull(CustomParamKey_Language, PropertyValue(this.Language));
            sendDataDic.AddIfNotNull(CustomParamKey_OSVersion, PropertyValue(this.OSVersion));
            sendDataDic.AddIfNotNull(CustomParamKey_AppVersion, PropertyValue(this.ApplicationVersion));

            return sendDataDic;
        }

        /// <summary>
        /// 返回显示设备的地区（CultureInfo.CurrentUICulture.Nameでは実際に設定されている地域と異なる値が取得される）
        /// 例 文化名（RegionInfo.Name）
        ///       美国环境 英文(美国)（en-US）
        ///       日本-Windows安裝ＬＡＮＧは南アフリカ（af-ZA）
        /// CultureInfo.CurrentUICulture.Name 例
        ///       美国-英文（英文名小文字/文化名大文字）（en-US）
        ///       日本－日本語（ja-JP）
        /// </summary>
        /// <returns>地区</returns>
        private string GetCountryString()
        {
            // Stays empty when building RegionInfo throws, because the catch below swallows every
            // exception type.
            var region = string.Empty;
            try
            {
                // The region comes from the culture's name; if it cannot be resolved, an empty
                // string is sent instead of throwing.
                region = (new RegionInfo(CultureInfo.CurrentCulture.Name)).TwoLetterISORegionName;
            }
            catch
            {
            }

            return region;
        }

        /// <summary>
        /// 返回OS release版本
        /// </summary>
        /// <returns>OS release版本</returns>
        private string GetOSVersionString()
        {
            string caption = "";
            // Queries the WMI class Win32_OperatingSystem and keeps only the Caption of the first
            // instance returned. If the query yields no instance, the empty string is returned.
            using (var mcOS = new ManagementClass("Win32_OperatingSystem"))
            using (var mocObjs = mcOS.GetInstances())
            {
                foreach (var objOS in mocObjs)
                {
                    caption = ((ManagementObject)objOS)["Caption"].ToString();
                    break;
                }
            }
            return caption;
        }

        /// <summary>
        /// 返回应用程序版本
        /// </summary>
        /// <returns>返回应用程序版本</returns>
        private string GetAppVersionString()
        {
            // GetExecutingAssembly is the assembly containing this class, so the version reported
            // is this library's file version, not necessarily the host program's.
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }
    }
}
