using System;
using System.Text.RegularExpressions;

namespace DocumentCapture
{
    /// <summary>
    /// Formats the enum values of the scan and save settings (document source, paper size, image
    /// type, file format, detection level …) as the text shown in lists and summaries.
    /// </summary>
    public static class PropertyFormatter
    {
        /// <summary>
        /// The value's name in words: "LetterRotate" gives "Letter Rotate", "MULTI_TIFF" gives
        /// "MULTI TIFF", "PDF" stays "PDF".
        /// </summary>
        public static string GetString(this Enum value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            string name = value.ToString().Replace('_', ' ');
            return Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])", " ").Trim();
        }

        /// <summary>
        /// The document source as the device names it; the same words for every device.
        /// </summary>
        internal static string GetString(this Enum value, DeviceInfo device)
        {
            return GetString(value);
        }

        /// <summary>
        /// The image type of a job whose scan settings come from the driver's own data
        /// (customData); the same words as without it.
        /// </summary>
        public static string GetString(Enum value, string customData)
        {
            return GetString(value);
        }
    }
}
