using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using DocumentCapture;
using DocumentCaptureCore;

namespace JobRunner
{
    /// <summary>
    /// Reads the JobRunner command line. The first argument is the mode (/J, /Start or /MJ); the
    /// others are switches of the form /name:value (a name compared without case) or the flag
    /// /Silent. A switch that is absent or whose value does not read keeps the caller's default.
    /// </summary>
    static class CommandParser
    {
        #region Private method

        /// <summary>
        /// Returns the value of the first "/name:" argument, or null when there is none.
        /// </summary>
        static private string GetValue(string[] args, string name)
        {
            string prefix = "/" + name + ":";
            foreach (string arg in args)
            {
                if (arg.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return arg.Substring(prefix.Length);
                }
            }
            return null;
        }

        static private string GetString(string[] args, string name)
        {
            return GetValue(args, name) ?? string.Empty;
        }

        /// <summary>
        /// An enum value is given by its name (without case) or its number.
        /// </summary>
        static private T GetEnum<T>(string[] args, string name, T defaultValue) where T : struct
        {
            T value;
            if (Enum.TryParse(GetValue(args, name), true, out value) && Enum.IsDefined(typeof(T), value))
            {
                return value;
            }
            return defaultValue;
        }

        #endregion

        #region Public method

        /// <summary>
        /// Device port, e.g. "ip://192.168.0.10" for a network device.
        /// </summary>
        static public string GetSource(string[] args)
        {
            return GetString(args, "Source");
        }

        /// <summary>
        /// IPC port name for a device port: the port with every character other than a letter or
        /// digit turned into '_', so it fits in an ipc:// address. Empty for an empty port.
        /// </summary>
        static public string GetPortName(string devicePort)
        {
            var portName = new StringBuilder(devicePort ?? string.Empty);
            for (int i = 0; i < portName.Length; i++)
            {
                if (!char.IsLetterOrDigit(portName[i]))
                {
                    portName[i] = '_';
                }
            }
            return portName.ToString();
        }

        static public string GetDeviceName(string[] args)
        {
            return GetString(args, "Device");
        }

        static public string GetJobDescriptor(string[] args)
        {
            return GetString(args, "JobDescriptor");
        }

        /// <summary>
        /// Request sent to a running instance; Continue when none is given.
        /// </summary>
        static public PushScanRequestType GetSubRequestType(string[] args)
        {
            return GetEnum(args, "Request", PushScanRequestType.Continue);
        }

        /// <summary>
        /// Operation timeout in seconds.
        /// </summary>
        static public int GetOperationTimeout(string[] args, int defaultTimeOut)
        {
            int value;
            if (int.TryParse(GetValue(args, "Timeout"), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return defaultTimeOut;
        }

        static public string GetProjectFile(string[] args)
        {
            return GetString(args, "JobFile");
        }

        static public string GetEventUid(string[] args)
        {
            return GetString(args, "EventUid");
        }

        static public string GetJobName(string[] args)
        {
            return GetString(args, "JobName");
        }

        static public bool GetIsSilentProgress(string[] args)
        {
            foreach (string arg in args)
            {
                if (string.Compare(arg, "/Silent", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        static public DocumentSource GetDocumentSource(string[] args, DocumentSource defaultValue)
        {
            return GetEnum(args, "DocumentSource", defaultValue);
        }

        static public ScanOrientation GetScanOrientation(string[] args, ScanOrientation defaultValue)
        {
            return GetEnum(args, "Orientation", defaultValue);
        }

        static public PaperSize GetPaperSize(string[] args, PaperSize defaultValue)
        {
            return GetEnum(args, "PaperSize", defaultValue);
        }

        static public ResolutionIndex GetResolutionIndex(string[] args, ResolutionIndex defaultValue)
        {
            return GetEnum(args, "Resolution", defaultValue);
        }

        static public ImageType GetImageType(string[] args, ImageType defaultValue)
        {
            return GetEnum(args, "ImageType", defaultValue);
        }

        static public SaveFormat GetFileFormat(string[] args, SaveFormat defaultValue)
        {
            return GetEnum(args, "FileFormat", defaultValue);
        }

        static public Guid GetActionUid(string[] args, Guid defaultValue)
        {
            Guid value;
            if (Guid.TryParse(GetValue(args, "Action"), out value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// False when no copy count is given or it is not a whole number.
        /// </summary>
        static public bool GetPrintCopies(string[] args, out int copies)
        {
            return int.TryParse(GetValue(args, "Copies"), NumberStyles.Integer, CultureInfo.InvariantCulture, out copies);
        }

        /// <summary>
        /// Target files of a folder job, one "/File:" switch each, in order.
        /// </summary>
        static public List<string> GetFileList(string[] args)
        {
            var files = new List<string>();
            foreach (string arg in args)
            {
                if (arg.StartsWith("/File:", StringComparison.OrdinalIgnoreCase))
                {
                    files.Add(arg.Substring("/File:".Length));
                }
            }
            return files;
        }

        #endregion
    }
}
