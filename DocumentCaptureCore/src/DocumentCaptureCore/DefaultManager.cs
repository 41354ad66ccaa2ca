/*
 * Supplies clamped limits for barcode text length, OCR text length and log file size from
 * Defaults.ini beside the executing assembly. Each property first touches Instance, whose first
 * successful read runs the private constructor that loads the file and overwrites the static
 * fields. If construction throws, the exception is swallowed, Instance stays null, the field
 * initializers are returned, and construction is tried again on the next read.
 */
using System;
using DocumentCapture;

namespace DocumentCaptureCore
{
    public class DefaultManager
    {
        public static int BarcodeMaxLength
        {
            get
            {
                var _ = Instance;
                return barcodeMaxLength;
            }
        }

        public static int OcrMaxLength
        {
            get
            {
                var _ = Instance;
                return ocrMaxLength;
            }
        }

        public static int MaxLogFileSize
        {
            get
            {
                var _ = Instance;
                return maxLogFileSizeInKB;
            }
        }

        /// <summary>
        /// Fallbacks returned when Defaults.ini cannot be loaded.
        /// </summary>
        private static int barcodeMaxLength = 30;
        private static int ocrMaxLength = 30;
        private static int maxLogFileSizeInKB = 10240;

        private DefaultManager()
        {
            var defaultIniPath = System.IO.Path.Combine(DocumentCapture.SpecialPath.ExecutingAssemblyDirectory, "Defaults.ini");
            var ini = new IniDocument();
            ini.Load(defaultIniPath);

            // Clamped to 30..1024 characters, e.g. 10 becomes 30 and 5000 becomes 1024.
            barcodeMaxLength = Math.Min(1024, Math.Max(30, ini.GetValueAsInt("NameSettings", "BarcodeMaxLength", 30)));
            ocrMaxLength = Math.Min(1024, Math.Max(30, ini.GetValueAsInt("NameSettings", "OcrMaxLength", 30)));
            // Clamped to 1..102400 KB.
            maxLogFileSizeInKB = Math.Min((1024*100), Math.Max(1, ini.GetValueAsInt("LogSettings", "MaxSize", 10240)));
        }

        private static DefaultManager instance = null;

        public static DefaultManager Instance
        {
            get
            {
                try
                {
                    if (instance == null)
                    {
                        instance = new DefaultManager();
                    }
                }
                catch
                {
                }

                return instance;
            }
        }
    }
}
