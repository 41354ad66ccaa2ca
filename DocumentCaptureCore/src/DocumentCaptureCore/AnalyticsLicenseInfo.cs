namespace DocumentCaptureCore
{
    using System.Collections.Generic;

    /// <summary>
    /// AnalyticsLicenseInfo class.
    /// </summary>
    public class AnalyticsLicenseInfo
    {
        /// <summary>
        /// "model" key.
        /// </summary>
        public static string CustomParamKey_Model = "model";

        /// <summary>
        /// "license_type" key.
        /// </summary>
        public static string CustomParamKey_LicenseType = "license_type";

        /// <summary>
        /// "license_count" key.
        /// </summary>
        public static string CustomParamKey_LicenseCount = "license_count";

        /// <summary>
        /// "trial_dates" key.
        /// </summary>
        public static string CustomParamKey_TrialDates = "trial_dates";

        /// <summary>
        /// Model.
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// LicenseType.
        /// </summary>
        public string LicenseType { get; set; }

        /// <summary>
        /// LicenseCount.
        /// </summary>
        public int LicenseCount { get; set; } = 1;

        /// <summary>
        /// TrialDates.
        /// </summary>
        public int TrialDates { get; set; }

        /// <summary>
        /// 送信用のデータを取得する.
        /// </summary>
        /// <returns>送信用のデータ</returns>
        public Dictionary<string, object> sendParams()
        {
            // Both counters are ints turned into strings, so "license_count" and "trial_dates" are
            // always present; only a null Model or LicenseType is left out.
            var customDictionary = new CustomDictionary<string, object>();
            customDictionary.AddIfNotNull(AnalyticsLicenseInfo.CustomParamKey_Model, this.Model);
            customDictionary.AddIfNotNull(AnalyticsLicenseInfo.CustomParamKey_LicenseType, this.LicenseType);
            customDictionary.AddIfNotNull(AnalyticsLicenseInfo.CustomParamKey_LicenseCount, this.LicenseCount.ToString());
            // TrialDates has no initializer, so it is sent as "0" unless set, while LicenseCount
            // starts at 1.
            customDictionary.AddIfNotNull(AnalyticsLicenseInfo.CustomParamKey_TrialDates, this.TrialDates.ToString());
            return customDictionary;
        }
    }
}
