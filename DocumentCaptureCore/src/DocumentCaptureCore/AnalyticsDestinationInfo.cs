/*
 * Holds the model, destination type, file type and destination count of one save-destination event
 * and builds the params dictionary. The analytics manager sends this dictionary for both job-scan
 * and simple-scan destination events.
 */
using System.Collections.Generic;

namespace DocumentCaptureCore
{
    /// <summary>
    /// 保存目标信息类
    /// </summary>
    public class AnalyticsDestinationInfo
    {
        // Json名
        public static string CustomParamKey_Model = "model";
        public static string CustomParamKey_DestinationType = "destination_type";
        public static string CustomParamKey_FileType = "file_type";
        public static string CustomParamKey_DestinationCount = "destination_count";

        #region 成员变量

        // 机器名称
        public string Model { get; set; }

        // 目标类型
        public string DestinationType { get; set; }

        // 打开的文件类型
        public string FileType { get; set; }

        // 扫描文件数
        public int DestinationCount { get; set; }

        #endregion

        /// <summary>
        /// 发送用数据创建
        /// </summary>
        /// <returns>发送用数据结构</returns>
        public Dictionary<string, object> sendParams()
        {
            var eventParams = new CustomDictionary<string, object>();

            eventParams.AddIfNotNull(CustomParamKey_Model, Model);
            eventParams.AddIfNotNull(CustomParamKey_DestinationType, DestinationType);
            eventParams.AddIfNotNull(CustomParamKey_FileType, FileType);
            // DestinationCount has no initializer, so an unset count goes out as the text "0". It
            // is converted with ToString like the counts in the other info classes.
            eventParams.AddIfNotNull(CustomParamKey_DestinationCount, DestinationCount.ToString());

            return eventParams;
        }
    }
}
