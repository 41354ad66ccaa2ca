/*
 * Packs the model, index type and index count of one index event into the params dictionary that
 * the analytics manager sends under the job-scan index event name.
 */
using System.Collections.Generic;
using System.Management;

namespace DocumentCaptureCore
{
    /// <summary>
    /// 索引信息类
    /// </summary>
    public class AnalyticsIndexInfo
    {
        // Json名
        public static string CustomParamKey_Model = "model";
        public static string CustomParamKey_IndexType = "index_type";
        public static string CustomParamKey_IndexCount = "index_count";

        #region 成员变量

        // 机器名称
        public string Model { get; set; }

        // 索引类型
        public string IndexType { get; set; }

        // 索引数
        public int IndexCount { get; set; } = 1;

        #endregion

        /// <summary>
        /// 发送用数据创建
        /// </summary>
        /// <returns>发送用数据结构</returns>
        public Dictionary<string, object> sendParams()
        {
            var eventParams = new CustomDictionary<string, object>();

            eventParams.AddIfNotNull(CustomParamKey_Model, Model);
            eventParams.AddIfNotNull(CustomParamKey_IndexType, IndexType);
            // IndexCount starts at 1, so an instance whose count is never set reports one index.
            // The number is sent as text.
            eventParams.AddIfNotNull(CustomParamKey_IndexCount, IndexCount.ToString());

            return eventParams;
        }
    }
}
