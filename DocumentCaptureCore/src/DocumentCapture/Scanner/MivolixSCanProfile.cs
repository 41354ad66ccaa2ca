/*
 * Turns raw profile text into an IScanProfile and maps resolutions to coarse tiers. Create asks
 * IsSSF whether the text has a [Header] section whose Type value contains ESUSF; if so it builds
 * an SsfProfile, otherwise it hands the text to the JSON-based Sf2Profile. Exceptions thrown by
 * either constructor are swallowed, so empty, unparsable or rejected data yields null.
 * Sf2Profile.CreateSetting uses GetResolutionIndex.
 */
using System;
using System.IO;

namespace DocumentCapture.Scanner
{
    /// <summary>
    /// Profile for mivolix scanner
    /// </summary>
    public static class MivolixScanProfile
    {
        /// <summary>
        /// 从配置文件创建配置
        /// </summary>
        /// <param name="profileData">配置文件内容</param>
        /// <param name="scannerCapability">扫描仪性能</param>
        /// <returns>如果不能创建就返回null。</returns>
        public static IScanProfile Create(string profileData, ScannerCapability scannerCapability)
        {
            // Constructors report bad data by throwing; for example Sf2Profile throws on malformed
            // JSON or an out-of-range gamma. The catch turns every such failure into the null
            // returned below.
            try
            {
                if (string.IsNullOrEmpty(profileData))
                {
                    return null;
                }
                // Anything not recognised as SSF, including text that is not JSON at all, falls
                // through to the JSON parser and ends as null if that fails.
                if (IsSSF(profileData))
                {
                    return new SsfProfile(profileData, scannerCapability);
                }
                return new Sf2Profile(profileData, scannerCapability);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// 检查是否是 SSF 配置文件
        /// </summary>
        /// <param name="profileData"></param>
        /// <returns></returns>
        public static bool IsSSF(string profileData)
        {
            try
            {
                if (string.IsNullOrEmpty(profileData))
                {
                    return false;
                }

                bool isSSF = false;
                using (StringReader reader = new StringReader(profileData))
                {
                    string line = reader.ReadLine();
                    while (line != null)
                    {
                        // Only the first [Header] line is used: once its section has been scanned
                        // the outer loop exits, so a later header is ignored.
                        if (line.Contains("[Header]"))
                        {
                            line = reader.ReadLine();
                            while (line != null)
                            {
                                string[] attribute = line.Split('=');
                                if (attribute != null && attribute.Length > 1 &&
                                    string.Compare(attribute[0], "Type", StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    // The key must equal Type apart from case, with no trimming,
                                    // so "Type = X" does not match. The value check is
                                    // case-sensitive, and the last Type line in the section wins.
                                    isSSF = attribute[1].Trim().Contains("ESUSF");
                                }
                                if (line.StartsWith("[", StringComparison.OrdinalIgnoreCase))
                                {
                                    break;
                                }
                                line = reader.ReadLine();
                            }
                            break;
                        }
                        line = reader.ReadLine();
                    }
                }
                return isSSF;
            }
            catch
            {
            }
            return false;
        }


        /// <summary>
        /// 根据扫描分辨率获取扫描仪的ResolutionIndex
        /// </summary>
        /// <param name="resolution"></param>
        /// <returns></returns>
        internal static ResolutionIndex GetResolutionIndex(int resolution)
        {
            // Only the exact values 600, 300 and 200 get a named tier; for example 400 maps to
            // Custom.
            switch (resolution)
            {
                case 600:
                    return ResolutionIndex.High;
                case 300:
                    return ResolutionIndex.Middle;
                case 200:
                    return ResolutionIndex.Low;
                default:
                    return ResolutionIndex.Custom;
            }
        }
    }
}
