namespace DocumentCaptureCore
{
    using System.Collections.Generic;

    /// <summary>
    /// AnalyticsJobInfo class.
    /// </summary>
    public class AnalyticsJobInfo
    {
        /// <summary>
        /// "model" key.
        /// </summary>
        public static string CustomParamKey_Model = "model";

        /// <summary>
        /// "job_type" key.
        /// </summary>
        public static string CustomParamKey_JobType = "job_type";

        /// <summary>
        /// "job_count" key.
        /// </summary>
        public static string CustomParamKey_JobCount = "job_count";

        /// <summary>
        /// Model.
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// JobType.
        /// </summary>
        public string JobType { get; set; }

         /// <summary>
        /// 送信用のデータを取得する.
        /// </summary>
        /// <returns>送信用のデータ</returns>
        public Dictionary<string, object> sendParams()
        {
            // Model and JobType are left out when null; the count is always present because
            // ToString never returns null.
            var customDictionary = new CustomDictionary<string, object>();
            customDictionary.AddIfNotNull(AnalyticsJobInfo.CustomParamKey_Model, this.Model);
            customDictionary.AddIfNotNull(AnalyticsJobInfo.CustomParamKey_JobType, this.JobType);
            // JobCount defaults to 1, so one job is reported as "job_count" = "1" when not set
            // otherwise.
            customDictionary.AddIfNotNull(AnalyticsJobInfo.CustomParamKey_JobCount, this.JobCount.ToString());
            return customDictionary;
        }

        /// <summary>
        /// JobCount.
        /// </summary>
        public int JobCount { get; set; } = 1;
    }
}
