namespace DocumentCaptureCore
{
    using System.Collections.Generic;

    /// <summary>
    /// AnalyticsViewInfo class.
    /// </summary>
    public class AnalyticsViewInfo
    {
        /// <summary>
        /// "model" key.
        /// </summary>
        public static string CustomParamKey_Model = "model";

        /// <summary>
        /// "view_type" key.
        /// </summary>
        public static string CustomParamKey_ViewType = "view_type";

        /// <summary>
        /// "view_count" key.
        /// </summary>
        public static string CustomParamKey_ViewCount = "view_count";

        /// <summary>
        /// Model.
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// ViewType.
        /// </summary>
        public string ViewType { get; set; }

        /// <summary>
        /// 送信用のデータを取得する.
        /// </summary>
        /// <returns>送信用のデータ</returns>
        public Dictionary<string, object> sendParams()
        {
            // ToString always yields a non-null string, so the count key is always sent; only a
            // null Model or ViewType is left out of the payload.
            var customDictionary = new CustomDictionary<string, object>();
            customDictionary.AddIfNotNull(AnalyticsViewInfo.CustomParamKey_Model, this.Model);
            customDictionary.AddIfNotNull(AnalyticsViewInfo.CustomParamKey_ViewType, this.ViewType);
            // ViewCount defaults to 1, so a view sends "view_count" = "1" unless the caller sets
            // another value.
            customDictionary.AddIfNotNull(AnalyticsViewInfo.CustomParamKey_ViewCount, this.ViewCount.ToString());
            return customDictionary;
        }

        /// <summary>
        /// ViewCount.
        /// </summary>
        public int ViewCount { get; set; } = 1;
    }
}
