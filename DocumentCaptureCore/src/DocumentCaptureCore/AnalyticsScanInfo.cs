/*
 * Collects the model, connection, scan type and scan count of one scan and converts them into a
 * params dictionary. The analytics manager uses it for both job-scan and simple-scan events.
 */
using System.Collections.Generic;

namespace DocumentCaptureCore
{
    public class AnalyticsScanInfo
    {
        // Json名
        public static string CustomParamKey_Model = "model";
        public static string CustomParamKey_Connection = "connection";
        public static string CustomParamKey_ScanType = "scan_type";
        public static string CustomParamKey_ScanCount = "scan_count";

        #region 成员变量

        // 机器名称
        public string Model { get; set; }

        // 连接目的地
        public string Connection { get; set; }

        // 扫描类型
        public string ScanType { get; set; }

        // 扫描次数
        public int ScanCount { get; set; }

        #endregion

        /// <summary>
        /// 发送用数据创建
        /// </summary>
        /// <returns>发送用数据结构</returns>
        public Dictionary<string, object> sendParams()
        {
            var eventParams = new CustomDictionary<string, object>();

            eventParams.AddIfNotNull(CustomParamKey_Model, Model);
            eventParams.AddIfNotNull(CustomParamKey_Connection, Connection);
            eventParams.AddIfNotNull(CustomParamKey_ScanType, ScanType);
            // ScanCount has no initializer, so it is sent as "0" unless set. Like the other
            // fields, it is stored under the public static key names above.
            eventParams.AddIfNotNull(CustomParamKey_ScanCount, ScanCount.ToString());

            return eventParams;
        }
    }
}
