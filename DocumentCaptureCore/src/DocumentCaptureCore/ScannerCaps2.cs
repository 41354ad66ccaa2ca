namespace DocumentCaptureCore
{
    using System;
    using System.IO;
    using System.Management;
    using System.Runtime.Serialization;
    using System.Security;
    using System.Xml.Serialization;
    using DocumentCapture;
    using Mivolix.DocumentCaptureCore;
    using Mivolix.DocumentCaptureCore.ImagingCore;

    /// <summary>
    /// Scanner capability
    /// </summary>
    [Serializable]
    public class ScannerCaps2
    {
        /// <summary>
        /// Holds the device the settings path is built from; every deserialized object gets it set
        /// again in CreateFromXmlFile.
        /// </summary>
        [XmlIgnore]
        private DeviceInfo _devInfo;

        /// <summary>
        /// Supports content deskew
        /// </summary>
        public bool SupportContentDeskew { get; set; }

        /// <summary>
        /// Supports paper deskew
        /// </summary>
        public bool SupportPaperDeskew { get; set; }

        /// <summary>
        /// Supports double feed detection ultrasonic
        /// </summary>
        public bool SupportDoubleFeedDetectionUltrasonic { get; set; }

        /// <summary>
        /// Supports double feed detection length
        /// </summary>
        public bool SupportDoubleFeedDetectionLength { get; set; }

        /// <summary>
        /// Supports double feed detection image
        /// </summary>
        public bool SupportDoubleFeedDetectionImage { get; set; }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="devinfo">Information of the Device for this driver</param>
        public ScannerCaps2(DeviceInfo devinfo)
        {
            this._devInfo = devinfo;
        }

        /// <summary>
        /// Class perameter-less constructor
        /// </summary>
        public ScannerCaps2()
        {
        }

        /// <summary>
        /// Create the scanner capability file from the XML file created
        /// </summary>
        /// <param name="devInfo">Device Information</param>
        /// <returns>Scanner Capability</returns>
        public static ScannerCaps2 CreateFromXmlFile(DeviceInfo devInfo)
        {
            // One XML file per device, the path coming from SpecialPath.
            string path = GetSettingPath(devInfo);
            try
            {
                // A missing file gives null, the same result as a read or parse failure, so
                // callers cannot tell the two apart.
                if (!File.Exists(path))
                {
                    return null;
                }

                using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    var ser = new XmlSerializer(typeof(ScannerCaps2));
                    ScannerCaps2 caps = (ScannerCaps2)ser.Deserialize(fileStream);
                    caps._devInfo = devInfo;
                    return caps;
                }
            }
            catch (IOException)
            {
            }
            catch (SerializationException)
            {
            }
            catch (SecurityException)
            {
            }
            catch
            {
            }

            // Every exception, not only the listed types, ends here with null.
            return null;
        }

        /// <summary>
        /// Save the Scanner Capability to XML 
        /// </summary>
        public void SaveToXmlFile()
        {
            try
            {
                // XML Serialization List
                using (var fileStream = new FileStream(GetSettingPath(this._devInfo), FileMode.Create, FileAccess.Write))
                {
                    var ser = new XmlSerializer(typeof(ScannerCaps2));
                    ser.Serialize(fileStream, this);
                }
            }
            catch (IOException)
            {
            }
            catch (SerializationException)
            {
            }
            catch (SecurityException)
            {
            }
        }

        /// <summary>
        /// File existence check
        /// </summary>
        /// <param name="devInfo">Information of the device</param>
        /// <returns>File existence</returns>
        public static bool IsSettingExists(DeviceInfo devInfo)
        {
            return File.Exists(GetSettingPath(devInfo));
        }

        /// <summary>
        /// Create the full file path of the Xml
        /// </summary>
        /// <param name="devInfo">Information of hte device</param>
        /// <returns>File Path</returns>
        private static string GetSettingPath(DeviceInfo devInfo)
        {
            return SpecialPath.ScannerCapabilityXML(devInfo);
        }
    }
}
