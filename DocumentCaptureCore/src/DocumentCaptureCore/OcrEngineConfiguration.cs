/*
 * Holds the OCR and Office-export capability flags for the current scanner device in an eagerly
 * created shared instance. Setup or Update copies the plain support bits from the device and
 * derives two flags. The engine flag comes from the license state, or from the model list minus a
 * scan-manager exclusion. The Office flag comes from the engine flag plus either the license or a
 * verified add-on assembly, and a positive add-on result is cached in the user's registry. Static
 * helpers detect separately installed OCR products from machine-wide registry keys.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using log4net;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using DocumentCapture;

namespace DocumentCaptureCore
{
    public sealed class OcrEngineConfiguration
    {
        /// <summary>
        /// Per-user key that caches a passing add-on check as the DWORD value OfficeAddonInstalled.
        /// </summary>
        private const string DCPRegKey = @"Software\MIVOLIX\Document Capture";

        //
        // シングルトン クラスで、メモリ上にインスタンスを作って使い回しをするので、スレッドセーフのシングルトンにする
        //
        private static OcrEngineConfiguration instance = new OcrEngineConfiguration();

        public OcrEngineConfiguration()
        {
        }

        public static OcrEngineConfiguration Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// LicenseManager.Instance
        /// </summary>
        public LicenseManager LicenseManagerInstance
        {
            get
            {
                // Read anew on each access, so a replaced LicenseManager.Instance is picked up.
                return DocumentCaptureCore.LicenseManager.Instance;
            }
        }

        /// <summary>
        /// Read-only information using whether or not we can use Nuance OCR engine.
        /// </summary>
        public bool IsNuanceOcrEnabled
        {
            get
            {
                // Requires both device support and the external OCR product, whose registry key
                // and install folder are checked on every read.
                return this.IsNuanceOcrSupported && IsExternalOCRInstalled();
            }
        }

        /// <summary>
        /// Retrieves whether or not the driver supports Nuance OCR engine.
        /// </summary>
        public bool IsNuanceOcrSupported
        {
            get; private set;
        }

        /// <summary>
        /// Retrieves whether or not the driver supports Nuance Office engine.
        /// </summary>
        public bool IsNuanceOfficeSupported
        {
            get; private set;
        }

        public bool IsSearchablePDFSuppoted
        {
            get; set;
        }

        /// <summary>
        /// Retrieves whether or not the driver supports Office engine.
        /// </summary>
        public bool IsOfficeSupported
        {
            get; private set;
        }

        /// <summary>
        /// Retrieves whether or not the driver supports OCR engine.
        /// </summary>
        public bool IsOCRSupported
        {
            get; private set;
        }

        /// <summary>
        /// Nuance OCRエンジンの使用有無をセットする。DEBUGモード裏技設定。
        /// </summary>
        /// <param name="useNuanceEngine"></param>
        [Conditional("DEBUG")]
        public void SetNuanceEngine(bool useNuanceEngine)
        {
            // Calls to this method are compiled away unless DEBUG is defined in the calling code;
            // the next Setup or Update overwrites the value.
            this.IsNuanceOcrSupported = useNuanceEngine;
        }

        /// <summary>
        /// Initializes OCR-engine configuration.
        /// アプリ始動時に一回だけこのモジュールを通って行くように下位モジュールで制御します
        /// </summary>
        /// <param name="device">DeviceInfo instance</param>
        public void SetupOcrEngineConfiguration(DocumentCapture.DeviceInfo device)
        {
            try
            {
                // The engine flag must be set first because the Office flag on the next line reads
                // it. An exception on any line is swallowed and leaves that flag and all later
                // ones at their previous values; for example, a null device throws here and
                // nothing changes.
                this.IsNuanceOcrSupported = IsNuanceEngineAvailable(device);
                this.IsNuanceOfficeSupported = this.IsNuanceOcrSupported && IsOcrActivationAvailable(device);
                this.IsOfficeSupported = device.OfficeSupported;
                this.IsSearchablePDFSuppoted = device.SearchablePDFSupport;
                this.IsOCRSupported = device.OCRFileNameSupport;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// OCR-engine configuration.
        /// </summary>
        /// <param name="device"></param>
        public void UpdateOcrEngineConfiguration(DocumentCapture.DeviceInfo device)
        {
            try
            {
                // Same order and failure behaviour as SetupOcrEngineConfiguration.
                this.IsNuanceOcrSupported = IsNuanceEngineAvailable(device);
                this.IsNuanceOfficeSupported = this.IsNuanceOcrSupported && IsOcrActivationAvailable(device);
                this.IsOfficeSupported = device.OfficeSupported;
                this.IsSearchablePDFSuppoted = device.SearchablePDFSupport;
                this.IsOCRSupported = device.OCRFileNameSupport;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// DC folder process　IsOcrActivationAvailable
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private bool IsOcrActivationAvailable(DocumentCapture.DeviceInfo device)
        {
            // True outright for a license-sale model with an enabled license or a trial that still
            // has days left; otherwise the add-on is verified. Exceptions give false.
            try
            {
                bool bLicense = false;
                if (device.IsLicenseSaleTargetModel)
                {
                    if (LicenseManagerInstance.IsLicenseEnabled ||   //License enabled
                        (LicenseManagerInstance.IsInTrial && LicenseManagerInstance.IsTrialLimited.HasValue && !LicenseManagerInstance.IsTrialLimited.Value))   //Trial mode enabled
                    {
                        bLicense = true;
                    }
                }

                return (bLicense) ? true : VerifyComponent();
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Compares lengths first, then every byte without stopping early. Example: two equal
        /// eight-byte arrays give true, while arrays of 8 and 0 bytes give false.
        /// </summary>
        private static bool IsMatched(byte[] data2, byte[] pkt)
        {
            bool isMatched = true;

            if (data2.Length == pkt.Length)
            {
                for (int i = 0; i < data2.Length; i++)
                {
                    isMatched &= data2[i] == pkt[i];
                }
            }
            else
            {
                isMatched = false;
            }

            return isMatched;
        }

        /// <summary>
        /// Returns a new eight-byte array on each call, which is compared against the add-on's
        /// public key token.
        /// </summary>
        private static byte[] GetAuthorizedPublicKeyToken()
        {
            //                       PublicKeyToken=(DB C9 AD 7B EC 26 62 15) 
            byte[] pkt = new byte[] { 0xDB, 0xC9, 0xAD, 0x7B, 0xEC, 0x26, 0x62, 0x15 };
            return pkt;
        }

        /// <summary>
        /// The registry cache is consulted first, so once a check has passed the assembly is not
        /// loaded again. Only a passing check is written back, so a failing one is repeated on
        /// every call. A missing or unloadable assembly throws and yields false.
        /// </summary>
        private static bool VerifyComponent()
        {
            try
            {
                if (VerifyOfficeComponentUsingRegistry())
                {
                    return true;
                }

                bool bRet = VerifyOfficeModule();

                UpdateOfficeComponetnRegistry(bRet);

                return bRet;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// OpenSubKey with write access does not create the key, so nothing is stored unless the
        /// key already exists; exceptions are ignored.
        /// </summary>
        private static void UpdateOfficeComponetnRegistry(bool retult)
        {
            try
            {
                if (retult)
                {
                    using (var reg = Registry.CurrentUser.OpenSubKey(DCPRegKey, true))
                    {
                        reg.SetValue("OfficeAddonInstalled", 1);
                    }
                }
            }
            catch
            {
            }
        }

        private static bool VerifyOfficeComponentUsingRegistry()
        {
            try
            {
                using (var reg = Registry.CurrentUser.OpenSubKey(DCPRegKey))
                {
                    // A missing value reads as 0 and gives false. A value that is not a DWORD
                    // fails the int cast and is caught, which also gives false.
                    var value = (int)reg.GetValue("OfficeAddonInstalled", 0);
                    if (value != 0)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        private static bool VerifyOfficeModule()
        {
            var file = Path.Combine(SpecialPath.ExecutingAssemblyDirectory, @"NuOfficeAddon.dll");

            // LoadFile loads the add-on into the current process, where it stays loaded.
            var asm = System.Reflection.Assembly.LoadFile(file);
            var name = asm.GetName();
            byte[] data2 = name.GetPublicKeyToken();

            byte[] pkt = GetAuthorizedPublicKeyToken();

            if (IsMatched(data2, pkt))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A license-sale model with an enabled license or a usable trial is always supported.
        /// Otherwise the model must be in the fixed list or flagged by its ini data. It is excluded
        /// when its driver name starts with the vendor prefix, compared case-insensitively, and the
        /// scan manager is installed. Example: an unlicensed listed model 540 gives true unless
        /// both exclusion conditions hold.
        /// </summary>
        public bool IsNuanceEngineAvailable(DocumentCapture.DeviceInfo device)
        {
            var fLicense = false;

            if (device.IsLicenseSaleTargetModel)
            {
                if (LicenseManagerInstance.IsLicenseEnabled ||   //License enabled
                    (LicenseManagerInstance.IsInTrial && LicenseManagerInstance.IsTrialLimited.HasValue && !LicenseManagerInstance.IsTrialLimited.Value))   //Trial mode enabled
                {
                    fLicense = true;
                }
            }

            // The && chain stops early, so the scan-manager registry check runs only without a
            // license and with a matching driver name.
            var fScanManager =  !fLicense && (device.DriverInfo?.Name?.StartsWith("MIVOLIX ES-", StringComparison.OrdinalIgnoreCase) == true) && IsScanManagerInstalled();

            if (fLicense)
            {
                return true;
            }
            return IsNuanceEngineSupported(device?.ModelId??0) && !fScanManager;
        }

        private bool IsScanManagerInstalled()
        {
            try
            {
                // Reads a path under the 32-bit registry view; a missing key throws inside the
                // try, so the result is false.
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\MIVOLIX\MivolixScanManager"))
                {
                    return File.Exists((string)key.GetValue("InstallPath"));
                }
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// 製品iniファイルにより、OCR対応を保持する
        /// </summary>
        /// <param name="modelId"></param>
        /// <returns></returns>
        private static bool IsNuanceEngineSupported(int modelId)
        {
            var supported = new int[] {
                202, 251, 194, 195, 230, 250, 280, 252, 299, 203,
                204, 314, 315, 316, 318, 319, 320, 295, 296, 297,
                333, 334, 345, 353, 354, 355, 381, 384, 388, 389,
                390, 391, 408, 407, 533, 532, 540, 570, 569, 568,
                567, 566, 564, 563, 562
            };

            // FirstOrDefault returns 0 when no entry matches, and the list contains no 0, so != 0
            // means found. Example: 540 is found directly, while 999 and 0 fall through to the ini
            // lookup.
            var ret = supported.FirstOrDefault(a => modelId == a) != 0;

            if (!ret)
            {
                // Consulted only for models outside the list; its support flag decides the result.
                var man = DCPIniManager.CreateDCPIniManager(modelId);

                ret = man.SupportKofaxOCR;
            }

            return ret;
        }

        public void VerifyOcrAddon()
        {
            try
            {
                // Re-runs the add-on check only while the engine flag is set; otherwise the Office
                // flag keeps its previous value.
                if (this.IsNuanceOcrSupported)
                {
                    var bc = VerifyComponent();

                    this.IsNuanceOfficeSupported = this.IsNuanceOcrSupported & (bool)bc;
                }
            }
            catch (Exception)
            {

            }
        }

        public static bool IsExternalOCRInstalled()
        {
            bool existy = false;
            try
            {
                // Installed means the key exists and its InstallFolder value names an existing
                // directory. A missing value gives false through Directory.Exists, and a
                // non-string value fails the cast and is caught.
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MIVOLIX\Mivolix Scan OCR Pro"))
                {
                    if (key != null)
                    {
                        existy = Directory.Exists((string)key.GetValue("InstallFolder"));
                    }
                }
            }
            catch (Exception)
            {

            }
            return existy;
        }
        public static System.Version GetExternalOCRVrsion()
        {
            if (IsExternalOCRInstalled())
            {
                try
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MIVOLIX\Mivolix Scan OCR Pro"))
                    {
                        if (key != null)
                        {
                            // A missing Version value becomes 0.0, and a string that Version
                            // cannot parse throws, is caught, and also ends as 0.0. Example:
                            // "3.1.2" gives 3.1.2.
                            return new System.Version((string)key.GetValue("Version") ?? "0.0");
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
            return new System.Version("0.0");
        }

        /// <summary>
        /// All three conditions must hold: Ocrsys.dll under the product's InstallPath, a VerNum
        /// with major version 2 or higher, and YdOcrEngine.dll beside this assembly. Example:
        /// VerNum "1.9" gives false, and a missing key throws, is caught, and also gives false.
        /// </summary>
        public static bool IsSEC_OCRCompInstalled()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MIVOLIX\MIVOLIX Scan OCR"))
                {
                    if (System.IO.File.Exists(Path.Combine((string)key.GetValue("InstallPath"), @"Ocrsys.dll")))
                    {
                        System.Version ocrVer = new System.Version((string)key.GetValue("VerNum") ?? "0.0");
                        if (ocrVer.Major >= 2)
                        {
                            if (System.IO.File.Exists(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), @"YdOcrEngine.dll")))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return false;
        }
    }
}
