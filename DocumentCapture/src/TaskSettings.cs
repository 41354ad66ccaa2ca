using System.IO;
using System.Security;
using System.Xml.Serialization;

namespace DocumentCapture
{
    /// <summary>
    /// The task settings (whether switching tasks warns), kept in their own file beside
    /// AppGlobalSettings' and loaded and saved the same way.
    /// </summary>
    public class TaskSettings
    {
        private static TaskSettings instance;

        /// <summary>
        /// Reading it before LoadFromXmlFile creates an instance with all defaults.
        /// </summary>
        public static TaskSettings Instance
        {
            get { return instance ?? (instance = new TaskSettings()); }
            set { instance = value; }
        }

        /// <summary>
        /// True once the user has asked not to be warned again when switching tasks.
        /// </summary>
        public bool DisableSwitchWarning { get; set; }

        /// <summary>
        /// With no file or a file that can't be read, Instance is left as it is.
        /// </summary>
        public static void LoadFromXmlFile()
        {
            try
            {
                if (!File.Exists(SettingPath)) return;
                using (var fs = new FileStream(SettingPath, FileMode.Open, FileAccess.Read))
                {
                    Instance = (TaskSettings)new XmlSerializer(typeof(TaskSettings)).Deserialize(fs);
                }
            }
            catch
            {
            }
        }

        public static void SaveToXmlFile()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SettingPath));
                using (var fs = new FileStream(SettingPath, FileMode.Create, FileAccess.Write))
                {
                    new XmlSerializer(typeof(TaskSettings)).Serialize(fs, Instance);
                }
            }
            catch (IOException)
            {
            }
            catch (SecurityException)
            {
            }
        }

        private static string SettingPath => Path.Combine(SpecialPath.DocumentCaptureDataFolder, "Task Settings.config");
    }
}
