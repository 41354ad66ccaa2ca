using System.Collections.Generic;
using System.Linq;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// A format's settings in a fixed order, each with a default whose type (int, bool, string)
    /// is the type of its value.
    /// </summary>
    internal class EncoderSettings : IFileEncoderSettings
    {
        private readonly List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();

        public static EncoderSettings CreateDefault(EncoderFormat format)
        {
            var settings = new EncoderSettings();
            switch (format)
            {
                case EncoderFormat.Jpeg:
                    settings.SetValue("Quality", 85);
                    settings.SetValue("IsProgressive", false);
                    settings.SetValue("HasEmbedICCProfile", false);
                    break;
                case EncoderFormat.Pdf:
                    settings.SetValue("JpegQuality", 85);
                    settings.SetValue("OpenEncryptPassword", string.Empty);
                    settings.SetValue("PrivilegesEncryptPassword", string.Empty);
                    break;
            }
            return settings;
        }

        public int Count => values.Count;

        public string GetKey(int index)
        {
            return values[index].Key;
        }

        public object GetValue(string key)
        {
            return values.FirstOrDefault(v => v.Key == key).Value;
        }

        public void SetValue(string key, object value)
        {
            int index = values.FindIndex(v => v.Key == key);
            if (index >= 0)
                values[index] = new KeyValuePair<string, object>(key, value);
            else
                values.Add(new KeyValuePair<string, object>(key, value));
        }

        /// <summary>
        /// The value as the type of the default; the settings handed to an encoder may hold text
        /// ("85", "True"), and a missing or unreadable value gives the default.
        /// </summary>
        public static T Read<T>(IFileEncoderSettings settings, string key, T defaultValue)
        {
            object value = settings?.GetValue(key);
            if (value is T typed)
                return typed;
            try
            {
                return value == null ? defaultValue : (T)System.Convert.ChangeType(value.ToString(), typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (System.FormatException)
            {
                return defaultValue;
            }
        }
    }
}
