namespace DocumentCaptureCore
{
    using System.Collections.Generic;

    /// <summary>
    /// AnalyticsDetailInfo class.
    /// </summary>
    public class AnalyticsDetailInfo
    {
        /// <summary>
        /// "model" key.
        /// </summary>
        public static string CustomParamKey_Model = "model";

        /// <summary>
        /// "table" key.
        /// </summary>
        public static string CustomParamKey_Table = "table";

        /// <summary>
        /// "scan_count" key.
        /// </summary>
        public static string CustomParamKey_ScanCount = "scan_count";

        /// <summary>
        /// Model.
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Table.
        /// </summary>
        public string Table { get; set; }

        /// <summary>
        /// ScanCount.
        /// </summary>
        public int ScanCount { get; set; }

        /// <summary>
        /// 送信用のデータを取得する.
        /// </summary>
        /// <returns>送信用のデータ</returns>
        public Dictionary<string, object> sendParams()
        {
            // ScanCount has no initializer, so an unset count is sent as "scan_count" = "0"; a
            // null Model or Table is left out.
            var customDictionary = new CustomDictionary<string, object>();
            customDictionary.AddIfNotNull(AnalyticsDetailInfo.CustomParamKey_Model, this.Model);
            customDictionary.AddIfNotNull(AnalyticsDetailInfo.CustomParamKey_Table, this.Table);
            customDictionary.AddIfNotNull(AnalyticsDetailInfo.CustomParamKey_ScanCount, this.ScanCount.ToString());
            return customDictionary;
        }
    }
}
