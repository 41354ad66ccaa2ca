/*
 * Carries the model, assort type and assort count of one assort event and turns them into the
 * params dictionary that the analytics manager wraps as an event. The keys are the public static
 * names declared here.
 */
using System.Collections.Generic;
using System.Management;

namespace DocumentCaptureCore
{
    /// <summary>
    /// 分项信息类
    /// </summary>
    public class AnalyticsAssortInfo
    {
        // Json名
        public static string CustomParamKey_Model = "model";
        public static string CustomParamKey_AssortType = "assort_type";
        public static string CustomParamKey_AssortCount = "assort_count";

        #region 成员变量

        // 机器名称
        public string Model { get; set; }

        // 分项类型
        public string AssortType { get; set; }

        // 分项数
        public int AssortCount { get; set; } = 1;

        #endregion

        /// <summary>
        /// 发送用数据创建
        /// </summary>
        /// <returns>发送用数据结构</returns>
        public Dictionary<string, object> sendParams()
        {
            var eventParams = new CustomDictionary<string, object>();

            eventParams.AddIfNotNull(CustomParamKey_Model, Model);
            eventParams.AddIfNotNull(CustomParamKey_AssortType, AssortType);
            // The count is sent as text, so this entry never has a null value. It defaults to 1
            // when the count is never set.
            eventParams.AddIfNotNull(CustomParamKey_AssortCount, AssortCount.ToString());

            return eventParams;
        }
    }
}
