/*
 * Wraps a native licensing library behind a lazily created singleton that caches the activated
 * licenses and the trial state and exposes them as bindable properties. Construction first checks
 * the Authenticode signer of the library and of the registration helper beside this assembly, then
 * creates and initializes a native handle. If any of these steps fails, the manager stays
 * uninitialized: the Do methods return an error code and the refresh methods do nothing.
 * Activation, deactivation and trial start run the helper elevated and, on exit code 0, refresh
 * the cache on a worker thread, whose setters raise PropertyChanged for every derived property.
 */
using Mivolix.OfficeSolution.License;
using static Mivolix.OfficeSolution.License.LicenseDll;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Management;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Threading.Tasks;
using System.Security.Principal;
using System.Windows;

namespace DocumentCaptureCore
{
    public class LicenseManager : INotifyPropertyChanged
    {
        private static LicenseManager _instance;

        /// <summary>
        /// Created on first read; assigning null makes the next read create a fresh instance.
        /// </summary>
        public static LicenseManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LicenseManager();
                }
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }

        /// <summary>
        /// Native handle from EPOSLCreateInstance; IntPtr.Zero whenever creation or initialization
        /// failed or Terminate has run.
        /// </summary>
        private IntPtr _licenseHandle = IntPtr.Zero;

        /// <summary>
        /// Filled by the last successful UpdateLicenseStatus; null both before the first refresh
        /// and when no license is activated.
        /// </summary>
        private List<EPOSLicenseInfo> _activatedLicenses = null;
        /// <summary>
        /// Starts at -2, the state the trial properties below treat as an error; -1 means an
        /// expired trial and 0 or more the remaining days.
        /// </summary>
        private int _trialLicenseInfo = -2;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initialization failures are swallowed inside Initialize, so construction itself does not
        /// throw for them.
        /// </summary>
        LicenseManager()
        {
            Initialize();
        }

        /// <summary>
        /// Releases the native handle when the object is finalized.
        /// </summary>
        ~LicenseManager()
        {
            Terminate();
        }

        /// <summary>
        /// Registration helper expected in the same folder as the executing assembly; it carries
        /// out the elevated license operations.
        /// </summary>
        private string RunnerPath
        {
            get
            {
                return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "SSRegist.exe");
            }
        }

        private string DllPath
        {
            get
            {
                return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "License.dll");
            }
        }

        private bool IsInitialized { get; set; } = false;

        /// <summary>
        /// Initializes at most once successfully; any exception, including the
        /// NotSupportedException from a failed signature check, leaves IsInitialized false.
        /// </summary>
        private void Initialize()
        {
            if (!IsInitialized)
            {
                try
                {
                    InitializeImpl();
                    IsInitialized = true;
                }
                catch (Exception)
                {
                    IsInitialized = false;
                }
            }
        }

        /// <summary>
        /// The signature checks come first, so no native call is made here unless both binaries
        /// pass; passing false for bVerify skips them.
        /// </summary>
        private void InitializeImpl(bool bVerify = true)
        {
            if (bVerify)
            {
                if (!VerifyComponents())
                {
                    throw new NotSupportedException();
                }
            }

            int rc = 0;

            _licenseHandle = IntPtr.Zero;
            rc = LicenseDll.EPOSLCreateInstance(ref _licenseHandle, 1);
            if (rc != 0)
            {
                _licenseHandle = IntPtr.Zero;
                throw new Exception("Failer : EPOSLCreateInstance");
            }

            rc = LicenseDll.EPOSLInitialize(_licenseHandle);
            if (rc != 0)
            {
                // Creation succeeded but initialization did not, so the instance is deleted here
                // and no handle is left behind.
                LicenseDll.EPOSLDeleteInstance(_licenseHandle);
                _licenseHandle = IntPtr.Zero;
                throw new Exception("Failer : EPOSLInitialize");
            }
        }

        /// <summary>
        /// Finalize runs before delete. Native exceptions are ignored and the handle is cleared
        /// regardless, so a second call does nothing.
        /// </summary>
        private void Terminate()
        {
            if (IsInitialized)
            {
                if (_licenseHandle != IntPtr.Zero)
                {
                    try
                    {
                        LicenseDll.EPOSLFinalize(_licenseHandle);
                        LicenseDll.EPOSLDeleteInstance(_licenseHandle);
                    }
                    catch (Exception)
                    {
                    }
                    _licenseHandle = IntPtr.Zero;
                }
            }

            IsInitialized = false;
        }

        /// <summary>
        /// Takes the signer certificate from the file's Authenticode signature and requires a chain
        /// that builds. The file is accepted when the certificate subject contains check, ignoring
        /// case. An unsigned or unreadable file throws inside the try and yields false.
        /// </summary>
        private bool VerifyDigitalSignature(string filename, string check)
        {
            try
            {
                var cert = X509Certificate.CreateFromSignedFile(filename);
                var c = new X509Certificate2(cert);
                using (var chain = new X509Chain())
                {
                    // Revocation is not checked and expired certificates are allowed, so the
                    // result does not depend on network access or on the current date.
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;
                    if (!chain.Build(c))
                    {
                        return false;
                    }
                }
                // This is a substring match, so a subject that also lists other attributes besides
                // the expected text still passes.
                if (c.Subject.ToLower().Contains(check.ToLower()))
                {
                    return true;
                }
                return false;
            }
            catch(Exception)
            {
                return false;
            }
        }

        private bool VerifyComponents()
        {
            bool bRet = true;
            string BastionSubject = "IXVOMEX MIVOLIX CORPORATION";

            // The non-short-circuit &= runs both checks even when the first fails; the result is
            // true only if both files pass.
            bRet &= VerifyDigitalSignature(DllPath, BastionSubject);
            bRet &= VerifyDigitalSignature(RunnerPath, BastionSubject);

            return bRet;
        }

        private enum LicenseProcessType
        {
            StartTrial,
            ActivateOnline,
            ActivateOffline,
            DeactivateOnline,
            DeactivateOffline
        }

        /// <summary>
        /// Turns a license operation into command-line switches for the helper and starts it with
        /// the RunAs verb, so Windows asks for elevation. It then blocks until the helper exits and
        /// returns its exit code, where 0 means success. Validation failures return a RegistErrInfo
        /// code without starting anything.
        /// </summary>
        private int StartLicenseProcess(LicenseProcessType type, string serialNumber, string activateKey)
        {
            // Example: " ab-cd-\"12\" " becomes "ABCD12" after trimming, upper-casing and removing
            // hyphens and double quotes; null or empty input is returned unchanged.
            string NormalizeString(string value)
            {
                if (string.IsNullOrEmpty(value))
                {
                    return value;
                }
                value = value.Trim();
                value = value.ToUpper();
                value = value.Replace("-", "");
                value = value.Replace("\"", "");

                return value;
            }
            if (!File.Exists(RunnerPath))
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_NO_PERMISSION;
            }
            // Only the trial needs no serial number; a missing one for any other operation returns
            // REGISTER_INVALID_DLL.
            if (type != LicenseProcessType.StartTrial && string.IsNullOrEmpty(serialNumber))
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_INVALID_DLL;
            }

            serialNumber = NormalizeString(serialNumber);

            string arg = string.Empty;
            switch (type)
            {
                case LicenseProcessType.StartTrial:
                    arg = string.Format("/TRIAL");
                    break;
                case LicenseProcessType.ActivateOnline:
                    // Example: serial "ABCD12" gives the switches /ACTIVATE /SN: "ABCD12".
                    arg = string.Format("/ACTIVATE /SN: \"{0}\"", serialNumber);
                    break;
                case LicenseProcessType.ActivateOffline:
                    // Only offline activation requires a key, and the key is normalized the same
                    // way as the serial number.
                    if (string.IsNullOrEmpty(activateKey))
                    {
                        return (int)LicenseDll.RegistErrInfo.REGISTER_INVALID_PARAM;
                    }
                    activateKey = NormalizeString(activateKey);
                    arg = string.Format("/ACTIVATE /OFFLINE /SN: \"{0}\" /AK: \"{1}\"", serialNumber, activateKey);
                    break;
                case LicenseProcessType.DeactivateOnline:
                    arg = string.Format("/DEACTIVATE /SN: \"{0}\"", serialNumber);
                    break;
                case LicenseProcessType.DeactivateOffline:
                    arg = string.Format("/DEACTIVATE /OFFLINE /SN: \"{0}\"", serialNumber);
                    break;
                default:
                    return (int)LicenseDll.RegistErrInfo.REGISTER_INVALID_PARAM;
            }

            ProcessStartInfo psi = new ProcessStartInfo(RunnerPath, arg);
            psi.CreateNoWindow = true;
            // RunAs triggers the elevation prompt, and the hidden window style keeps the helper
            // from showing a console.
            psi.Verb = "RunAs";
            psi.WindowStyle = ProcessWindowStyle.Hidden;

            int rc = 0;
            try
            {
                using (var ps = Process.Start(psi))
                {
                    // This wait blocks the calling thread. In the async Do methods it happens
                    // before their first await, so it runs on the caller's own thread.
                    ps.WaitForExit();
                    rc = ps.ExitCode;
                }
            }
            catch (Win32Exception)
            {
                // Process.Start throws Win32Exception when the elevated start is refused or fails,
                // and that case is reported as REGISTER_NO_PERMISSION.
                rc = (int)LicenseDll.RegistErrInfo.REGISTER_NO_PERMISSION;
            }

            return rc;
        }

        /// <summary>
        /// [Use this method]Execute activation process (online)
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public async Task<int> DoActivateOnline(string serialNumber)
        {
            // An uninitialized manager gives REGISTER_INVALID_METHOD. An active, unexpired license
            // (CanActivate false) gives REGISTER_NOT_AVAILABLE. Otherwise the helper runs, and a 0
            // result refreshes ActivatedLicenses before returning.
            if (!IsInitialized)
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_INVALID_METHOD;
            }
            if (!Instance.CanActivate)
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_NOT_AVAILABLE;
            }

            var rc = StartLicenseProcess(LicenseProcessType.ActivateOnline, serialNumber, string.Empty);
            if(rc == 0)
            {
                await UpdateLicenseStatus();
            }

            return rc;
        }

        /// <summary>
        /// [Use this method]Execute activation process (offline)
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="activateKey"></param>
        /// <returns></returns>
        public async Task<int> DoActivateOffline(string serialNumber, string activateKey)
        {
            // Same gates as online activation; a missing activation key is rejected inside
            // StartLicenseProcess with REGISTER_INVALID_PARAM.
            if (!IsInitialized)
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_INVALID_METHOD;
            }
            if (!Instance.CanActivate)
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_NOT_AVAILABLE;
            }

            var rc = StartLicenseProcess(LicenseProcessType.ActivateOffline, serialNumber, activateKey);
            if (rc == 0)
            {
                await UpdateLicenseStatus();
            }

            return rc;
        }


        /// <summary>
        /// [Use this method]Execute deactivation process (online)
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public async Task<int> DoDeactivateOnline(string serialNumber)
        {
            // Deactivation requires at least one cached activated license, so a cache not yet
            // filled by UpdateLicenseStatus returns REGISTER_NOT_AVAILABLE.
            if (!IsInitialized)
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_INVALID_METHOD;
            }
            if (!Instance.IsLicenseActivated)
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_NOT_AVAILABLE;
            }

            var rc = StartLicenseProcess(LicenseProcessType.DeactivateOnline, serialNumber, string.Empty);
            if (rc == 0)
            {
                await UpdateLicenseStatus();
            }

            return rc;
        }

        /// <summary>
        /// [Use this method]Execute deactivation process (offline)
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public async Task<int> DoDeactivateOffline(string serialNumber)
        {
            // Same flow as online deactivation, but the helper receives the /OFFLINE switch.
            if (!IsInitialized)
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_INVALID_METHOD;
            }
            if (!Instance.IsLicenseActivated)
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_NOT_AVAILABLE;
            }

            var rc = StartLicenseProcess(LicenseProcessType.DeactivateOffline, serialNumber, string.Empty);
            if (rc == 0)
            {
                await UpdateLicenseStatus();
            }

            return rc;
        }

        /// <summary>
        /// [Use this method]Execute trial process
        /// </summary>
        /// <returns></returns>
        public async Task<int> DoStartTrial()
        {
            // Allowed only while the cached trial value is still -2, because CanTrialStart turns
            // false once a value of -1 or more has been read. Success refreshes the trial value,
            // not the license list.
            if (!IsInitialized)
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_INVALID_METHOD;
            }
            if (!Instance.CanTrialStart)
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_NOT_AVAILABLE;
            }

            var rc = StartLicenseProcess(LicenseProcessType.StartTrial, string.Empty, string.Empty);
            if (rc == 0)
            {
                await UpdateTrialLicenseStatus();
            }

            return rc;
        }

        /// <summary>
        /// Checks the current process token for the built-in Administrators role; under UAC, a
        /// non-elevated token of an admin user does not count.
        /// </summary>
        private bool IsAdministrator()
        {
            var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// [Do not use this method unless Administrator]Execute activation process (online)
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public int DoActivateOnlineOnAdmin(string serialNumber)
        {
            // The OnAdmin variants call the native library in this process instead of the helper.
            // They require the Administrators role and pass the serial number unnormalized,
            // together with its own length. They do not refresh ActivatedLicenses, so
            // UpdateLicenseStatus must follow for the properties to change.
            if (!IsInitialized)
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_INVALID_METHOD;
            }
            if (!IsAdministrator())
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_NOT_AVAILABLE;
            }
            return LicenseDll.EPOSLActivateOnline(_licenseHandle, serialNumber, serialNumber.Length);
        }

        /// <summary>
        /// [Do not use this method unless Administrator]Execute activation process (offline)
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="activateKey"></param>
        /// <returns></returns>
        public int DoActivateOfflineOnAdmin(string serialNumber, string activateKey)
        {
            // Both strings go to the native call unnormalized, each with its own length.
            if (!IsInitialized)
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_INVALID_METHOD;
            }
            if (!IsAdministrator())
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_NOT_AVAILABLE;
            }
            return LicenseDll.EPOSLActivateOffline(_licenseHandle, serialNumber, serialNumber.Length, activateKey, activateKey.Length);
        }

        /// <summary>
        /// [Do not use this method unless Administrator]Execute deactivation process (online)
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public int DoDeactivateOnlineOnAdmin(string serialNumber)
        {
            // Unlike DoDeactivateOnline, this requires only the role check and no cached activated
            // license.
            if (!IsInitialized)
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_INVALID_METHOD;
            }
            if (!IsAdministrator())
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_NOT_AVAILABLE;
            }
            return LicenseDll.EPOSLDeactivateOnline(_licenseHandle, serialNumber, serialNumber.Length);
        }

        /// <summary>
        /// [Do not use this method unless Administrator]Execute deactivation process (offline)
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public int DoDeactivateOfflineOnAdmin(string serialNumber)
        {
            if (!IsInitialized)
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_INVALID_METHOD;
            }
            if (!IsAdministrator())
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_NOT_AVAILABLE;
            }
            return LicenseDll.EPOSLDeactivateOffline(_licenseHandle, serialNumber, serialNumber.Length);
        }

        /// <summary>
        /// [Do not use this method unless Administrator]Start trial function
        /// </summary>
        /// <returns></returns>
        public int DoStartTrialOnAdmin()
        {
            // Starts the trial without the helper; TrialLicenseInfo keeps its old value until
            // UpdateTrialLicenseStatus runs.
            if (!IsInitialized)
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_INVALID_METHOD;
            }
            if (!IsAdministrator())
            {
                return (int)LicenseDll.RegistErrInfo.REGISTER_NOT_AVAILABLE;
            }
            return LicenseDll.EPOSLEnableTrialLicense(_licenseHandle);
        }

        /// <summary>
        /// Uses the native two-call pattern on a thread-pool thread: a first call with no buffer
        /// returns the count, and a second fills an array of that size. A count of 0 clears the
        /// cache to null, and a failing call leaves the previous list in place. The setter, and so
        /// PropertyChanged, runs on the worker thread.
        /// </summary>
        public async Task UpdateLicenseStatus()
        {
            if (!IsInitialized)
            {
                return;
            }
            await Task.Run(() =>
            {
                int count = 0;
                if (LicenseDll.EPOSLGetActivatedLicenses(_licenseHandle, null, ref count) == 0)
                {
                    if (count > 0)
                    {
                        // Example: a count of 2 allocates two entries, and the list becomes those
                        // two licenses.
                        var LicenseInfos = new EPOSLicenseInfo[count];
                        if (LicenseDll.EPOSLGetActivatedLicenses(_licenseHandle, LicenseInfos, ref count) == 0)
                        {
                            ActivatedLicenses = LicenseInfos.ToList();
                        }
                    }
                    else
                    {
                        ActivatedLicenses = null;
                    }
                }
            });
        }

        public async Task UpdateTrialLicenseStatus()
        {
            if (!IsInitialized)
            {
                return;
            }
            await Task.Run(() =>
            {

                // The setter drops values below -2 and unchanged values, so PropertyChanged fires
                // only on a real change.
                var status = LicenseDll.EPOSLGetTrialLicenseInfo(_licenseHandle);
                TrialLicenseInfo = status;
            });
        }

        /// <summary>
        /// Uses the same two-call pattern as UpdateLicenseStatus, with a char buffer sized by the
        /// first call. Returns null when uninitialized, when either call fails or when the reported
        /// length is 0.
        /// </summary>
        public async Task<string> GetHardwareKey(string serialNumber)
        {
            if (!IsInitialized)
            {
                return null;
            }
            return await Task.Run(() =>
            {
                int length = 0;
                if (LicenseDll.EPOSLGetHardwareKey(_licenseHandle, serialNumber, serialNumber.Length, null, ref length) == 0)
                {
                    if (length > 0)
                    {
                        char[] hardwareKey = new char[length];
                        if (LicenseDll.EPOSLGetHardwareKey(_licenseHandle, serialNumber, serialNumber.Length, hardwareKey, ref length) == 0)
                        {
                            return new string(hardwareKey);
                        }
                    }
                }
                return null;
            });
        }

        /// <summary>
        /// Every property computed from the list is announced as well, so bindings to the derived
        /// values refresh when the list is replaced.
        /// </summary>
        public List<EPOSLicenseInfo> ActivatedLicenses
        {
            get { return _activatedLicenses; }
            private set
            {
                _activatedLicenses = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ActivatedLicenses"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsLicenseFunctionAvailable"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsLicenseActivated"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsLicenseLimitted"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LicenseRemainDays"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanActivate"));
            }
        }

        private int TrialLicenseInfo
        {
            get { return _trialLicenseInfo; }
            set
            {
                // Example: after 12 is stored, another 12 raises nothing, while -1 replaces it and
                // raises the trial notifications.
                if (value != _trialLicenseInfo && value >= -2)
                {
                    _trialLicenseInfo = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TrialLicenseInfo"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsLicenseFunctionAvailable"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsInTrial"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsTrialLimited"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanTrialStart"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanActivate"));
                }
            }
        }

        /// <summary>
        /// OCR function available or not
        /// </summary>
        public bool IsLicenseFunctionAvailable
        {
            // True with a license that is active or unexpired (IsLicenseLimitted false), or with a
            // trial value of 0 or more (IsTrialLimited false). An expired trial, the -2 state and
            // having no license all give false.
            get
            {
                if ((IsLicenseLimitted.HasValue && !IsLicenseLimitted.Value) ||   //License active
                    (IsTrialLimited.HasValue && !IsTrialLimited.Value))   //It's in Trial and available
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// OCR function available or not (license active only)
        /// </summary>
        public bool IsLicenseEnabled
        {
            // Same license test as IsLicenseFunctionAvailable, but the trial is ignored.
            get
            {
                if (IsLicenseLimitted.HasValue)
                {
                    if (!IsLicenseLimitted.Value)   //License active
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsLicenseActivated
        {
            get
            {
                // False both for a null list and for an empty one.
                return (ActivatedLicenses?.Any()).GetValueOrDefault(false);
            }
        }

        /// <summary>
        /// Null without an activated license. False as soon as any license is unlimited or still
        /// has a remainDays of 0 or more. True only when every license is limited with a negative
        /// remainDays. Example: (limited, -3), (limited, 5) gives false, and (limited, -1) gives
        /// true.
        /// </summary>
        public bool? IsLicenseLimitted
        {
            get
            {
                bool? ret = null;
                if(!IsLicenseActivated)
                {
                    return ret;
                }

                foreach (var licInfo in ActivatedLicenses)
                {
                    if (licInfo.isLimitted == false)
                    {
                        ret = false;
                        break;
                    }
                    else if (licInfo.remainDays >= 0)
                    {
                        ret = false;
                        break;
                    }
                    continue;
                }

                // The loop only ever sets false, so a null ret here means every license had
                // expired, and the result is true.
                return (ret == null ? true : (bool?)ret);
            }
        }

        /// <summary>
        /// Null without licenses or when any license is unlimited. Otherwise it is the largest
        /// non-negative remainDays, or -1 when all are negative. Example: (limited, -3), (limited,
        /// 5), (limited, 2) gives 5.
        /// </summary>
        public int? LicenseRemainDays
        {
            get
            {
                if (!IsLicenseActivated)
                {
                    return null;
                }

                int maxRemainDays = -1;
                foreach (var licInfo in ActivatedLicenses)
                {
                    if (licInfo.isLimitted == false)
                    {
                        return null;
                    }
                    if (licInfo.remainDays >= 0)
                    {
                        if(licInfo.remainDays > maxRemainDays)
                        {
                            maxRemainDays = licInfo.remainDays;
                        }
                    }
                    continue;
                }

                return maxRemainDays;
            }
        }

        /// <summary>
        /// True when no license is activated or all are expired; the trial state does not affect
        /// it.
        /// </summary>
        public bool CanActivate
        {
            get
            {
                if (!IsLicenseLimitted.HasValue || (IsLicenseLimitted.HasValue && IsLicenseLimitted.Value))   //License is not activated
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Example: trial value 12 gives IsInTrial true, IsTrialLimited false, TrialRemainDays 12
        /// and CanTrialStart false. A value of -1 gives true, true, -1 and false. A value of -2
        /// gives false, null, null and true.
        /// </summary>
        public bool IsInTrial
        {
            get
            {
                if (TrialLicenseInfo >= -1)   //Start trial function
                {
                    return true;
                }
                return false;
            }
        }

        public bool? IsTrialLimited
        {
            get
            {
                if (TrialLicenseInfo == -1)   //Trial period is expired.
                {
                    return true;
                }
                else if (TrialLicenseInfo == -2)   //Error
                {
                    return null; //Cannot be used as OCR.
                }
                return false;
            }
        }

        public int? TrialRemainDays
        {
            get
            {
                if (TrialLicenseInfo >= -1)
                {
                    return TrialLicenseInfo;
                }
                return null;
            }
        }

        public bool CanTrialStart
        {
            get
            {
                return !IsInTrial;
            }
        }

        /// <summary>
        /// Formats with the current culture's short date and short time patterns.
        /// </summary>
        private string GetTimeString(DateTime dt)
        {
            return $"{dt.ToShortDateString()} {dt.ToShortTimeString()}";
        }

        /// <summary>
        /// Asks the native library for a maintenance schedule; only when that succeeds is a warning
        /// shown and true returned, so callers can fall back to another message. The owner's title
        /// is used, or the application name when there is no owner.
        /// </summary>
        public bool ShowActivateMaintenanceMessage(Window owner)
        {
            SEPCWMaintenanceInfo info = new SEPCWMaintenanceInfo();
            if (LicenseDll.EPOSLGetMaintenanceInfo(_licenseHandle, ref info) == 0)   //Success to get maintenance info.
            {

                string title = owner != null ? owner.Title : Properties.Resources.String_AppName;

                // The resource strings hold literal backslash-n sequences, which are turned into
                // real line breaks here.
                string message = Properties.Resources.MESSAGE_LICENSE_SERVER_MAINTENANCE.Replace("\\n", Environment.NewLine);
                message += Environment.NewLine + Properties.Resources.SERVER_MAINTENANCE_REASON + Environment.NewLine;

                string from = string.Empty;
                string to = string.Empty;
                // Missing or unparseable times are left out rather than shown raw.
                if (DateTime.TryParse(info.from, out DateTime fromTime))
                {
                    from = GetTimeString(fromTime);
                }
                if (DateTime.TryParse(info.to, out DateTime toTime))
                {
                    to = GetTimeString(toTime);
                }

                string period = string.Empty; 
                // Example: with both times the period is the schedule label, then from, " / " and
                // to. With only to it is the label and to. With neither, the period is omitted.
                if (!string.IsNullOrEmpty(from) ||  !string.IsNullOrEmpty(to))
                {
                    period = Properties.Resources.SERVER_MAINTENANCE_SCHEDULE;
                    if (!string.IsNullOrEmpty(from))
                    {
                        period += from;
                        if (!string.IsNullOrEmpty(to))
                        {
                            period += " / " + to;
                        }
                    }
                    else
                    {
                        period += to;
                    }
                }

                if (!string.IsNullOrEmpty(period))
                {
                    message += period;
                }

                MessageBox.Show(owner, message, title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Chooses a warning text for a license-operation error code. For REGISTER_SERVER_BUSY, the
        /// maintenance message takes priority when the library reports a schedule; otherwise the
        /// generic busy text is shown.
        /// </summary>
        public void ShowActivateErrorMessage(Window owner, int errCode)
        {
            if(errCode == (int)LicenseDll.RegistErrInfo.REGISTER_SERVER_BUSY)
            {
                if(ShowActivateMaintenanceMessage(owner))
                {
                    return;
                }
            }

            string message;
            switch (errCode)
            {
                case (int)LicenseDll.RegistErrInfo.REGISTER_SERVER_BUSY:
                    message = Properties.Resources.MESSAGE_LICENSE_SERVER_BUSY.Replace("\\n", Environment.NewLine);
                    break;
                case (int)LicenseDll.RegistErrInfo.REGISTER_ALREADY_ACTIVATED:
                    message = Properties.Resources.MESSAGE_LICENSE_ACTIVATED_OTHER.Replace("\\n", Environment.NewLine);
                    break;
                case (int)LicenseDll.RegistErrInfo.REGISTER_OFFLINE_ACCESS:
                    message = Properties.Resources.MESSAGE_LICENSE_CONNECTION_ERR.Replace("\\n", Environment.NewLine);
                    break;
                // Every other code, including the validation codes from StartLicenseProcess, shows
                // the generic activation-failure text.
                default:
                    message = Properties.Resources.MESSAGE_LICENSE_ACTIVATE_FAILED.Replace("\\n", Environment.NewLine);
                    break;

            }
            string title = owner != null ? owner.Title : Properties.Resources.String_AppName;

            MessageBox.Show(owner, message, title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
