/*
 * Reads an optional ini file from the application folder when constructed, then answers the
 * culture and silent-job questions from it. If the file is absent the document stays null, so
 * ApplyCultureInfo changes nothing and IsSilentProgress returns false.
 */
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using DocumentCapture;

namespace DocumentCaptureCore.GlobalSettings
{
    /// <summary>
    /// CultureInfoを切り替えるためのオプション
    /// </summary>
    public class DocumentCaptureOption
    {
        private IniDocument iniDocument;

        public DocumentCaptureOption()
        {
            LoadIniFile();
        }

        /// <summary>
        /// iniファイルからの読み込み
        /// </summary>
        private void LoadIniFile()
        {
            var path = Path.Combine(Utility.GetApplicationPath(), "DocumentCapture.Option.ini");
            if (File.Exists(path))
            {
                iniDocument = new IniDocument();
                iniDocument.Load(path);
            }
        }

        public void ApplyCultureInfo()
        {
            // The key is checked first, so the en-US fallback is not reached here. The same string
            // sets both the default culture and the default UI culture for threads that don't set
            // their own.
            if (iniDocument != null && iniDocument.HasKey("OS", "CultureInfo"))
            {
                CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(iniDocument.GetValueAsString("OS", "CultureInfo", "en-US"));
                CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(iniDocument.GetValueAsString("OS", "CultureInfo", "en-US"));
            }
        }

        public bool IsSilentProgress()
        {
            // Any nonzero Job/IsSilent value, such as 1 or -1, counts as silent. A missing key
            // reads as 0, which gives false.
            return iniDocument != null && (iniDocument.GetValueAsInt("Job", "IsSilent", 0) != 0);
        }
    }
}
