/*
 * Declares P/Invoke entry points of the native License.dll for serial number checks, hardware
 * keys, online and offline activation and deactivation, trial licences, maintenance notices and a
 * permission check, with the status codes and structures they use. EPOSLCreateInstance returns a
 * handle through its ref parameter, and every other function takes that handle as its first
 * argument. Error constants use one high bit per family and lower bits for the detail, and
 * RegistErrInfo mixes locally made codes with some of these.
 */
using System;
using System.Runtime.InteropServices;

namespace Mivolix.OfficeSolution.License
{
    public class LicenseDll
    {
        public const int EPOSL_PROJECT_TYPE_DCP = 1;

        /// <summary>
        /// Element count of EPOSLicenseInfo.serialNumber.
        /// </summary>
        public const int EPOSL_SERIAL_NUMBER_SIZE = 23;
        /// <summary>
        /// Buffer width of the from and to fields of SEPCWMaintenanceInfo; ByValTStr keeps a
        /// terminating null, so at most 23 characters come through.
        /// </summary>
        public const int EPOSL_DATETIME_SIZE = 24;

        /// <summary>
        /// Values found in SEPCWMaintenanceInfo.type.
        /// </summary>
        public const int EPOSL_MAINTENANCE_TYPE_UNKNOWN = 0;
        public const int EPOSL_MAINTENANCE_TYPE_SCHEDULED = 1;
        public const int EPOSL_MAINTENANCE_TYPE_SYSTEM_FAILURE = 2;

        /// <summary>
        /// Generic codes are single bits (0x1 to 0x100, plus 0x40000000), apart from the family
        /// bits below.
        /// </summary>
        public const int EPOSL_ERR_NOERROR = 0x0;
        public const int EPOSL_ERR_API = 0x1;
        public const int EPOSL_ERR_PARAM = 0x2;
        public const int EPOSL_ERR_MEMORY = 0x4;
        public const int EPOSL_ERR_UNIMPLEMENTED = 0x8;
        public const int EPOSL_ERR_NOTFOUND = 0x10;
        public const int EPOSL_ERR_UNKNOWN = 0x100;
        public const int EPOSL_ERR_FATAL = 0x40000000;

        /// <summary>
        /// Each family base sets one bit from 0x01000000 up to 0x10000000, and details add low
        /// bits, so masking finds the family: 0x01000004 &amp; 0x01000000 is nonzero, marking a
        /// serial number error.
        /// </summary>
        public const int EPOSL_ERR_SERIAL_NUMBER = 0x01000000;
        public const int EPOSL_ERR_SERIAL_NUMBER_INCORRECT = 0x01000001;
        public const int EPOSL_ERR_SERIAL_NUMBER_VERSION = 0x01000002;
        public const int EPOSL_ERR_SERIAL_NUMBER_EXPIRATION_DATE = 0x01000004;
        public const int EPOSL_ERR_SERIAL_NUMBER_DISABLED = 0x01000008;

        public const int EPOSL_ERR_HARDWARE_KEY = 0x02000000;
        public const int EPOSL_ERR_HARDWARE_KEY_INCORRECT = 0x02000001;
        public const int EPOSL_ERR_HARDWARE_KEY_VERSION = 0x02000002;

        public const int EPOSL_ERR_ACTIVATE_SERVER = 0x04000000;
        /// <summary>
        /// The second-highest byte holds the HTTP status class (04 for 4xx, 05 for 5xx) and the
        /// next byte the step (01 activate, 02 deactivate), so 0x04040102 reads as server, 4xx,
        /// activate, failed.
        /// </summary>
        public const int EPOSL_ERR_ACTIVATE_SERVER_1XX_INFORMATIONAL = 0x04010000;
        public const int EPOSL_ERR_ACTIVATE_SERVER_2XX_SUCCESS = 0x04020000;
        public const int EPOSL_ERR_ACTIVATE_SERVER_3XX_REDIRECTION = 0x04030000;
        public const int EPOSL_ERR_ACTIVATE_SERVER_4XX = 0x04040000;
        public const int EPOSL_ERR_ACTIVATE_SERVER_4XX_ACTIVATE = 0x04040100;
        public const int EPOSL_ERR_ACTIVATE_SERVER_4XX_ACTIVATE_VALIDATION = 0x04040101;
        public const int EPOSL_ERR_ACTIVATE_SERVER_4XX_ACTIVATE_FAILED = 0x04040102;
        public const int EPOSL_ERR_ACTIVATE_SERVER_4XX_ACTIVATE_ACTIVATED = 0x04040104;
        public const int EPOSL_ERR_ACTIVATE_SERVER_4XX_DEACTIVATE = 0x04040200;
        public const int EPOSL_ERR_ACTIVATE_SERVER_4XX_DEACTIVATE_VALIDATION = 0x04040201;
        public const int EPOSL_ERR_ACTIVATE_SERVER_4XX_DEACTIVATE_FAILED = 0x04040202;
        public const int EPOSL_ERR_ACTIVATE_SERVER_5XX = 0x04050000;
        public const int EPOSL_ERR_ACTIVATE_SERVER_5XX_SERVICE_UNAVAILABLE = 0x04050001;
        public const int EPOSL_ERR_ACTIVATE_SERVER_5XX_GATEWAY_TIME_OUT = 0x04050002;

        public const int EPOSL_ERR_LOCAL_LICENSE = 0x08000000;
        public const int EPOSL_ERR_LOCAL_LICENSE_PERMISSION_DENIED = 0x08000001;
        /// <summary>
        /// Local licence details use the second-highest byte for the area: 01 trial, 02 activation,
        /// 03 deactivation.
        /// </summary>
        public const int EPOSL_ERR_LOCAL_LICENSE_TRIAL = 0x08010000;
        public const int EPOSL_ERR_LOCAL_LICENSE_TRIAL_ENABLED = 0x08010001;
        public const int EPOSL_ERR_LOCAL_LICENSE_TRIAL_DISABLED = 0x08010001;
        public const int EPOSL_ERR_LOCAL_LICENSE_ACTIVATE = 0x08020000;
        public const int EPOSL_ERR_LOCAL_LICENSE_ACTIVATE_ACTIVATED = 0x08020001;
        public const int EPOSL_ERR_LOCAL_LICENSE_ACTIVATE_UNNECESSARY_MODEL = 0x08020011;
        public const int EPOSL_ERR_LOCAL_LICENSE_DEACTIVATE = 0x08030000;
        public const int EPOSL_ERR_LOCAL_LICENSE_DEACTIVATE_NOT_ACTIVATED = 0x08030001;

        public const int EPOSL_ERR_ACTIVATION_KEY = 0x10000000;
        public const int EPOSL_ERR_ACTIVATION_KEY_INCORRECT = 0x10000001;
        public const int EPOSL_ERR_ACTIVATION_KEY_VERSION = 0x10000002;

        /// <summary>
        /// The native side writes the new handle into pHdl, so the variable passed by ref receives
        /// it.
        /// </summary>
        [DllImport("License.dll", EntryPoint = "EPOSLCreateInstance", CallingConvention = CallingConvention.StdCall)]
        public static extern int EPOSLCreateInstance(ref IntPtr pHdl, int type);

        [DllImport("License.dll", EntryPoint = "EPOSLDeleteInstance", CallingConvention = CallingConvention.StdCall)]
        public static extern int EPOSLDeleteInstance(IntPtr hdl);

        [DllImport("License.dll", EntryPoint = "EPOSLInitialize", CallingConvention = CallingConvention.StdCall)]
        public static extern int EPOSLInitialize(IntPtr hdl);

        [DllImport("License.dll", EntryPoint = "EPOSLFinalize", CallingConvention = CallingConvention.StdCall)]
        public static extern int EPOSLFinalize(IntPtr hdl);

        /// <summary>
        /// With no CharSet given, strings marshal as ANSI; the length goes as a separate argument,
        /// for example the serial number's Length.
        /// </summary>
        [DllImport("License.dll", EntryPoint = "EPOSLVerifySerialNumber", CallingConvention = CallingConvention.StdCall)]
        public static extern int EPOSLVerifySerialNumber(IntPtr hdl, string in_pSn, int snLength);

        /// <summary>
        /// The caller supplies a char buffer, which CharSet.Ansi marshals one byte per char and
        /// copies back after the call; io_pHkLength goes by reference so the native side can read
        /// and change it.
        /// </summary>
        [DllImport("License.dll", EntryPoint = "EPOSLGetHardwareKey", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int EPOSLGetHardwareKey(IntPtr hdl, string in_pSn, int snLength,
            [In][Out] char[] out_pHk, ref int io_pHkLength);

        /// <summary>
        /// A bool return marshals as a 4-byte Win32 BOOL by default, unlike the one-byte field in
        /// EPOSLicenseInfo.
        /// </summary>
        [DllImport("License.dll", EntryPoint = "EPOSLCheckRegistratedLocal", CallingConvention = CallingConvention.StdCall)]
        public static extern bool EPOSLCheckRegistratedLocal(IntPtr hdl, string in_pSn, int snLength);

        [DllImport("License.dll", EntryPoint = "EPOSLVerifyActivationKey", CallingConvention = CallingConvention.StdCall)]
        public static extern bool EPOSLVerifyActivationKey(IntPtr hdl, string in_pSn, int snLength, string in_pAk, int akLength);

        [DllImport("License.dll", EntryPoint = "EPOSLActivateOnline", CallingConvention = CallingConvention.StdCall)]
        public static extern int EPOSLActivateOnline(IntPtr hdl, string in_pSn, int snLength);

        [DllImport("License.dll", EntryPoint = "EPOSLActivateOffline", CallingConvention = CallingConvention.StdCall)]
        public static extern int EPOSLActivateOffline(IntPtr hdl, string in_pSn, int snLength, string in_pAk, int akLength);

        [DllImport("License.dll", EntryPoint = "EPOSLDeactivateOnline", CallingConvention = CallingConvention.StdCall)]
        public static extern int EPOSLDeactivateOnline(IntPtr hdl, string in_pSn, int snLength);

        [DllImport("License.dll", EntryPoint = "EPOSLDeactivateOffline", CallingConvention = CallingConvention.StdCall)]
        public static extern int EPOSLDeactivateOffline(IntPtr hdl, string in_pSn, int snLength);

        /// <summary>
        /// Array and count go by reference, so the native side fills caller-made EPOSLicenseInfo
        /// elements and can change the count.
        /// </summary>
        [DllImport("License.dll", EntryPoint = "EPOSLGetActivatedLicenses", CallingConvention = CallingConvention.StdCall)]
        public static extern int EPOSLGetActivatedLicenses(IntPtr hdl,
            [In][Out] EPOSLicenseInfo[] out_pLicenses, ref int io_pLicensesNum);

        /// <summary>
        /// Pack = 1 removes padding: 23 one-byte ANSI chars, a 4-byte int, a 1-byte bool and a
        /// 4-byte int make 32 bytes per element, which has to match the native layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EPOSLicenseInfo
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = EPOSL_SERIAL_NUMBER_SIZE)]
            public char[] serialNumber;
            public int licenseType;

            /// <summary>
            /// U1 marshals the flag as one byte instead of the default 4-byte BOOL.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public bool isLimitted;
            public int remainDays;
        }

        /// <summary>
        /// Implicit numbering gives 0, 1 and 2.
        /// </summary>
        public enum LicenseType
        {
            EPOSL_SK_LT_PRODUCTION = 0,
            EPOSL_SK_LT_TRIAL,
            EPOSL_SK_LT_NFR,
        };

        [DllImport("License.dll", EntryPoint = "EPOSLEnableTrialLicense", CallingConvention = CallingConvention.StdCall)]
        public static extern int EPOSLEnableTrialLicense(IntPtr hdl);

        [DllImport("License.dll", EntryPoint = "EPOSLGetTrialLicenseInfo", CallingConvention = CallingConvention.StdCall)]
        public static extern int EPOSLGetTrialLicenseInfo(IntPtr hdl);

        /// <summary>
        /// Packed layout of 24 + 24 + 4 = 52 bytes; the strings are fixed-size inline buffers, not
        /// pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SEPCWMaintenanceInfo
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = EPOSL_DATETIME_SIZE)]
            public string from;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = EPOSL_DATETIME_SIZE)]
            public string to;

            public int type; // 定期メンテナンス or システム障害
        }

        /// <summary>
        /// Passed by reference so the native side fills the caller's struct.
        /// </summary>
        [DllImport("License.dll", EntryPoint = "EPOSLGetMaintenanceInfo", CallingConvention = CallingConvention.StdCall)]
        public static extern int EPOSLGetMaintenanceInfo(IntPtr hdl, ref SEPCWMaintenanceInfo info);

        [DllImport("License.dll", EntryPoint = "EPOSLCheckPermissionToLm", CallingConvention = CallingConvention.StdCall)]
        public static extern int EPOSLCheckPermissionToLm(IntPtr hdl);

        /// <summary>
        /// Results of the licence processes. The codes made here (library not ready, no
        /// administrator, no runner, missing value) lie apart from the EPOSL_ERR_* codes; the
        /// server answers take the EPOSL_ERR_* code the library returns for them.
        /// </summary>
        public enum RegistErrInfo
        {
            /// <summary>
            /// Local codes 0x20 to 0x24 lie below every family base, so masking them with a family
            /// bit gives zero.
            /// </summary>
            REGISTER_INVALID_METHOD = 0x20,
            REGISTER_NOT_AVAILABLE = 0x21,
            REGISTER_NO_PERMISSION = 0x22,
            REGISTER_INVALID_DLL = 0x23,
            REGISTER_INVALID_PARAM = 0x24,
            /// <summary>
            /// These members equal library codes, so a returned int cast to RegistErrInfo lands on
            /// them directly; for example, 0x04040104 becomes REGISTER_ALREADY_ACTIVATED.
            /// </summary>
            REGISTER_OFFLINE_ACCESS = EPOSL_ERR_ACTIVATE_SERVER,
            REGISTER_ALREADY_ACTIVATED = EPOSL_ERR_ACTIVATE_SERVER_4XX_ACTIVATE_ACTIVATED,
            REGISTER_SERVER_BUSY = EPOSL_ERR_ACTIVATE_SERVER_5XX_SERVICE_UNAVAILABLE,
        }
    }
}
