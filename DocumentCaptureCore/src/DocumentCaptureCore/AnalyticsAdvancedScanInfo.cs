/*
 * Packs one advanced-scan analytics record into a string-keyed parameter map. Model and ActionType
 * are set by the caller and ActionCount defaults to 1. sendParams copies the three values into a
 * new CustomDictionary under the "model", "action_type" and "action_count" keys.
 */
namespace DocumentCaptureCore
{
    using System.Collections.Generic;

    /// <summary>
    /// AnalyticsAdvancedScanInfo class.
    /// </summary>
    public class AnalyticsAdvancedScanInfo
    {
        /// <summary>
        /// "model" key.
        /// </summary>
        public static string CustomParamKey_Model = "model";

        /// <summary>
        /// "action_type" key.
        /// </summary>
        public static string CustomParamKey_ActionType = "action_type";

        /// <summary>
        /// "action_count" key.
        /// </summary>
        public static string CustomParamKey_ActionCount = "action_count";

        /// <summary>
        /// Model.
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// ActionType.
        /// </summary>
        public string ActionType { get; set; }

        /// <summary>
        /// 送信用のデータを取得する.
        /// </summary>
        /// <returns>送信用のデータ</returns>
        public Dictionary<string, object> sendParams()
        {
            var customDictionary = new CustomDictionary<string, object>();
            // A null Model or ActionType is left out of the map rather than stored as null. The
            // count entry is always present, so the result holds one to three entries.
            customDictionary.AddIfNotNull(AnalyticsAdvancedScanInfo.CustomParamKey_Model, this.Model);
            customDictionary.AddIfNotNull(AnalyticsAdvancedScanInfo.CustomParamKey_ActionType, this.ActionType);
            // ActionCount is stored as its decimal text, not as an int. For example, the default 1
            // becomes "1".
            customDictionary.AddIfNotNull(AnalyticsAdvancedScanInfo.CustomParamKey_ActionCount, this.ActionCount.ToString());
            return customDictionary;
        }

        /// <summary>
        /// ActionCount.
        /// </summary>
        public int ActionCount { get; set; } = 1;
    }
}
