/*
 * Wraps a native license library behind a shared, lazily created instance. Its constructor checks
 * the publisher signatures on License.dll and SSRegist.exe, then creates and initializes a native
 * license handle. Initialize runs the setup once and turns any failure into IsInitialized staying
 * false instead of an exception, so a failed setup leaves _licenseHandle at IntPtr.Zero. Terminate
 * finalizes and deletes the handle in the reverse order of setup, and it also runs from the
 * finalizer. LicenseDll declares the native entry points, the marshalled structures and the
 * integer result codes, where zero means success.
 */
using System;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;



using System.Data.SqlTypes;
using System.Windows;

using System.Security.Cryptography.X509Certificates;
using System.Windows.Controls.Primitives;

namespace SetupCofigurationTool
{
    /// <summary>
    /// License management class.
    /// </summary>
    public class LicenseManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Set on the first read of Instance, or replaced through its setter.
        /// </summary>
        private static LicenseManager _instance = null;

        public event PropertyChangedEventHandler PropertyChanged;

        private string RunnerPath
        {
            get
            {
                // Resolved from the folder of the running assembly, so ".." points at its parent
                // folder. Path.Combine leaves the ".." in the string unresolved.
                return System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                     @"..\SSRegist.exe");
            }
        }

        /// <summary>
        /// DLLのフルパスを取得
        /// </summary>
        private string DllPath
        {
            get
            {
                // Uses the same parent-folder rule as RunnerPath, matching the relative location
                // named in the LicenseDll imports.
                return System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    @"..\License.dll");
            }
        }

        /// <summary>
        /// 初期化完了フラグ
        /// </summary>
        private bool IsInitialized { get; set; } = false;

        /// <summary>
        /// LicenseManagerのインスタンスを取得する
        /// </summary>
        public static LicenseManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The first read runs the constructor, and with it the signature checks and
                    // the native setup.
                    _instance = new LicenseManager();
                }
                return _instance;
            }
            // Replacing the instance does not call Terminate on the old one; its handle is
            // released only when that object's finalizer runs.
            set { _instance = value; }
        }

        /// <summary>EPOSL_xxxx関数用のライセンスハンドル</summary>
        public IntPtr _licenseHandle = IntPtr.Zero;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LicenseManager()
        {
            // Initialize does not throw, so construction succeeds even when the license library
            // cannot be set up.
            Initialize();
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~LicenseManager()
        {
            // Runs on the finalizer thread; after an explicit Terminate it does nothing, because
            // IsInitialized is already false.
            Terminate();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            // Once setup has succeeded, later calls return at once, while a failed setup can be
            // retried by calling again.
            if (!IsInitialized)
            {
                try
                {
                    InitializeImpl();
                    IsInitialized = true;

                }
                catch (Exception)
                {
                    // Every exception lands here, including the NotSupportedException from a
                    // failed signature check.
                    IsInitialized = false;
                }
            }
        }
        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="bVerify">整合性チェックをするかどうか</param>
        public void InitializeImpl(bool bVerify = true)
        {

            // Passing false skips the signature check; the parameterless Initialize always runs
            // it.
            if (bVerify && !VerifyComponents())
            {
                throw new NotSupportedException();
            }

            // ライセンスDLLのインスタンスを作成
            _licenseHandle = IntPtr.Zero;
            // The handle is passed by reference for the library to fill; any nonzero return counts
            // as failure and clears it.
            if (LicenseDll.EPOSLCreateInstance(ref _licenseHandle, LicenseDll.EPOSL_PROJECT_TYPE_DCP) != 0)
            {
                _licenseHandle = IntPtr.Zero;
                throw new Exception("Failer : EPOSLCreateInstance");
            }

            // ライセンス用DLL初期化
            if (LicenseDll.EPOSLInitialize(_licenseHandle) != 0)
            {
                // NG
                LicenseDll.EPOSLDeleteInstance(_licenseHandle);
                // When initialization fails, the newly created instance is deleted before the
                // throw, so the handle is never left half set up.
                _licenseHandle = IntPtr.Zero;
                throw new Exception("Failer : EPOSLInitialize");
            }


        }

        /// <summary>
        /// 終了処理
        /// </summary>
        public void Terminate()
        {
            // Only a handle from a completed Initialize is released. EPOSLFinalize runs before
            // EPOSLDeleteInstance, the reverse of the setup order.
            if (IsInitialized && _licenseHandle != IntPtr.Zero)
            {
                try
                {
                    // ライセンスDLLを終了
                    LicenseDll.EPOSLFinalize(_licenseHandle);
                    // ライセンスのインスタンスを削除
                    LicenseDll.EPOSLDeleteInstance(_licenseHandle);

                }
                catch (Exception) { }

                // The handle is cleared even if a native call threw, so a second Terminate skips
                // the native calls.
                _licenseHandle = IntPtr.Zero;

            }
            IsInitialized = false;

        }
        /// <summary>
        /// デジタル署名検証
        /// </summary>
        /// <param name="filename">チェック対象ファイルのフルパス</param>
        /// <param name="check">本来のパブリッシャー</param>
        /// <returns></returns>
        private bool VerifyDigitalSignature(string filename, string check)
        {
            try
            {
                // ファイル上にある証明書を読みとる
                var cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(filename));

                // The comparison is a case-insensitive substring test on the whole subject, so the
                // expected name may appear anywhere in it.
                if (cert.Subject.ToLower().Contains(check.ToLower()))
                    return true;
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 整合性チェック
        /// </summary>
        private bool VerifyComponents()
        {
            bool bRet = true;

            // Expected publisher text, matched against each certificate subject.
            string check = "IXVOMEX MIVOLIX CORPORATION";

            // The non-short-circuit & runs both checks even when the first fails; the result is
            // true only when both files carry the expected subject.
            return bRet &
                    VerifyDigitalSignature(DllPath, check) &
                    VerifyDigitalSignature(RunnerPath, check);

        }

    }

}


namespace SetupCofigurationTool
{
    /// <summary>
    /// Declares the native exports and the values they use; each import uses stdcall and the same
    /// relative library path.
    /// </summary>
    public class LicenseDll
    {
        // プロジェクトタイプ
        /// <summary>DCP</summary>
        public const int EPOSL_PROJECT_TYPE_DCP = 1;

        /// <summary>
        /// Pack = 1 removes padding, and under the default ANSI charset each string takes 24 bytes
        /// inline, holding at most 23 characters plus a terminator, followed by a 4-byte int.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SEPCWMaintenanceInfo
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = EPOSL_DATETIME_SIZE)]
            public string from;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = EPOSL_DATETIME_SIZE)]
            public string to;

            public int type;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EPOSLicenseInfo
        {
            /// <summary>
            /// Under the default ANSI charset each char marshals as one byte, so the layout is 23 +
            /// 4 + 1 + 4 = 32 bytes with no padding.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = EPOSL_SERIAL_NUMBER_SIZE)]
            public char[] serialNumber;
            public int licenseType;
            /// <summary>
            /// U1 marshals the bool as a single byte instead of the default 4-byte Win32 BOOL.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public bool isLimitted;
            public int remainDays;
        }
        public enum LicenseType
        {
            /// <summary> 正規ライセンス </summary>
            EPOSL_SK_LT_PRODUCTION = 0x0000,
            /// <summary> 体験ライセンス </summary>
            EPOSL_SK_LT_TRIAL = 0x0001,
            /// <summary> ＮＦＲライセンス </summary>
            EPOSL_SK_LT_NFR = 0x0002
        };

        // シリアルナンバーの長さ
        /// <summary>シリアルナンバーサイズ</summary>
        public const int EPOSL_SERIAL_NUMBER_SIZE = 23;

        //時間文字サイズ
        /// <summary>時間用文字サイズ</summary>
        public const int EPOSL_DATETIME_SIZE = 24;

        // メンテナンス種別
        public const int EPOSL_MAINTENANCE_TYPE_UNKNOWN = 0;
        public const int EPOSL_MAINTENANCE_TYPE_SCHEDULED = 1;
        public const int EPOSL_MAINTENANCE_TYPE_SYSTEM_FAILURE = 2;

        #region エラーコード
        //--------------- エラーコード -------------------------------
        public const int EPOSL_ERR_NOERROR = 0x00000000;

        public const int EPOSL_ERR_API = 0x00000001;
        public const int EPOSL_ERR_PARAM = 0x00000002;
        public const int EPOSL_ERR_MEMORY = 0x00000004;
        public const int EPOSL_ERR_UNIMPLEMENTED = 0x00000008;

        public const int EPOSL_ERR_NOTFOUND = 0x00000010;

        public const int EPOSL_ERR_UNKNOWN = 0x00000100;

        public const int EPOSL_ERR_FATAL = 0x40000000; //主に あってはいけないこと系　

        /// <summary>
        /// Codes combine a category in the high bits with a detail in the low bits; INCORRECT is
        /// 0x01000000 | 0x1 = 0x01000001, and (code &amp; EPOSL_ERR_SERIAL_NUMBER) != 0 finds the
        /// category.
        /// </summary>
        public const int EPOSL_ERR_SERIAL_NUMBER = 0x01000000;
        public const int EPOSL_ERR_SERIAL_NUMBER_INCORRECT = (EPOSL_ERR_SERIAL_NUMBER | 0x00000001);
        public const int EPOSL_ERR_SERIAL_NUMBER_VERSION = (EPOSL_ERR_SERIAL_NUMBER | 0x00000002);
        public const int EPOSL_ERR_SERIAL_NUMBER_EXPIRATION_DATE = (EPOSL_ERR_SERIAL_NUMBER | 0x00000004);
        public const int EPOSL_ERR_SERIAL_NUMBER_DISABLED = (EPOSL_ERR_SERIAL_NUMBER | 0x00000008);

        // 数字オンリー
        public const int EPOSL_ERR_HARDWARE_KEY = 0x02000000;
        public const int EPOSL_ERR_HARDWARE_KEY_INCORRECT = (EPOSL_ERR_HARDWARE_KEY | 0x00000001);
        public const int EPOSL_ERR_HARDWARE_KEY_VERSION = (EPOSL_ERR_HARDWARE_KEY | 0x00000002);

        public const int EPOSL_ERR_ACTIVATE_SERVER = 0x04000000;

        public const int EPOSL_ERR_ACTIVATE_SERVER_1XX_INFORMATIONAL = (EPOSL_ERR_ACTIVATE_SERVER | 0x00010000);
        public const int EPOSL_ERR_ACTIVATE_SERVER_2XX_SUCCESS = (EPOSL_ERR_ACTIVATE_SERVER | 0x00020000);
        public const int EPOSL_ERR_ACTIVATE_SERVER_3XX_REDIRECTION = (EPOSL_ERR_ACTIVATE_SERVER | 0x00040000);

        public const int EPOSL_ERR_ACTIVATE_SERVER_4XX = (EPOSL_ERR_ACTIVATE_SERVER | 0x00080000);
        public const int EPOSL_ERR_ACTIVATE_SERVER_4XX_ACTIVATE = (EPOSL_ERR_ACTIVATE_SERVER_4XX | 0x00000100);
        public const int EPOSL_ERR_ACTIVATE_SERVER_4XX_ACTIVATE_VALIDATION = (EPOSL_ERR_ACTIVATE_SERVER_4XX_ACTIVATE | 0x00000001);
        /// <summary>
        /// Server codes nest three levels: 0x04000000 | 0x00080000 | 0x00000100 | 0x00000002 =
        /// 0x04080102.
        /// </summary>
        public const int EPOSL_ERR_ACTIVATE_SERVER_4XX_ACTIVATE_FAILED = (EPOSL_ERR_ACTIVATE_SERVER_4XX_ACTIVATE | 0x00000002);
        public const int EPOSL_ERR_ACTIVATE_SERVER_4XX_ACTIVATE_ACTIVATED = (EPOSL_ERR_ACTIVATE_SERVER_4XX_ACTIVATE | 0x00000004);
        public const int EPOSL_ERR_ACTIVATE_SERVER_4XX_DEACTIVATE = (EPOSL_ERR_ACTIVATE_SERVER_4XX | 0x00000200);
        public const int EPOSL_ERR_ACTIVATE_SERVER_4XX_DEACTIVATE_VALIDATION = (EPOSL_ERR_ACTIVATE_SERVER_4XX_DEACTIVATE | 0x00000001);
        public const int EPOSL_ERR_ACTIVATE_SERVER_4XX_DEACTIVATE_FAILED = (EPOSL_ERR_ACTIVATE_SERVER_4XX_DEACTIVATE | 0x00000002);

        public const int EPOSL_ERR_ACTIVATE_SERVER_5XX = (EPOSL_ERR_ACTIVATE_SERVER | 0x00100000);
        public const int EPOSL_ERR_ACTIVATE_SERVER_5XX_SERVICE_UNAVAILABLE = (EPOSL_ERR_ACTIVATE_SERVER_5XX | 0x00000001);
        public const int EPOSL_ERR_ACTIVATE_SERVER_5XX_GATEWAY_TIME_OUT = (EPOSL_ERR_ACTIVATE_SERVER_5XX | 0x00000002);

        // ローカル評価
        public const int EPOSL_ERR_LOCAL_LICENSE = 0x08000000;
        public const int EPOSL_ERR_LOCAL_LICENSE_PERMISSION_DENIED = (EPOSL_ERR_LOCAL_LICENSE | 0x00000001);

        public const int EPOSL_ERR_LOCAL_LICENSE_TRIAL = (EPOSL_ERR_LOCAL_LICENSE | 0x00010000);
        public const int EPOSL_ERR_LOCAL_LICENSE_TRIAL_ENABLED = (EPOSL_ERR_LOCAL_LICENSE_TRIAL | 0x00000001);
        public const int EPOSL_ERR_LOCAL_LICENSE_TRIAL_DISABLED = (EPOSL_ERR_LOCAL_LICENSE_TRIAL | 0x00000001);

        public const int EPOSL_ERR_LOCAL_LICENSE_ACTIVATE = (EPOSL_ERR_LOCAL_LICENSE | 0x00020000);
        public const int EPOSL_ERR_LOCAL_LICENSE_ACTIVATE_ACTIVATED = (EPOSL_ERR_LOCAL_LICENSE_ACTIVATE | 0x00000001);
        /// <summary>
        /// 0x08020000 | 0x11 = 0x08020011 shares bit 0x1 with ACTIVATED, so these codes must be
        /// compared with == rather than tested by bit masks.
        /// </summary>
        public const int EPOSL_ERR_LOCAL_LICENSE_ACTIVATE_UNNECESSARY_MODEL = (EPOSL_ERR_LOCAL_LICENSE_ACTIVATE | 0x00000011);

        public const int EPOSL_ERR_LOCAL_LICENSE_DEACTIVATE = (EPOSL_ERR_LOCAL_LICENSE | 0x00040000);
        public const int EPOSL_ERR_LOCAL_LICENSE_DEACTIVATE_NOT_ACTIVATED = (EPOSL_ERR_LOCAL_LICENSE_DEACTIVATE | 0x00000001);

        // 認証キー
        public const int EPOSL_ERR_ACTIVATION_KEY = 0x10000000;
        public const int EPOSL_ERR_ACTIVATION_KEY_INCORRECT = (EPOSL_ERR_ACTIVATION_KEY | 0x00000001);
        public const int EPOSL_ERR_ACTIVATION_KEY_VERSION = (EPOSL_ERR_ACTIVATION_KEY | 0x00000002);
        #endregion

        #region 追加コード
        // ライセンスDLL初期化
        [DllImport("..\\License.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern System.Int32 EPOSLCreateInstance(ref System.IntPtr pHdl, System.Int32 type);

        /// <summary>
        /// LicenseManager calls this after EPOSLFinalize, or on its own when EPOSLInitialize fails.
        /// </summary>
        [DllImport("..\\License.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern System.Int32 EPOSLDeleteInstance(System.IntPtr hdl);

        [DllImport("..\\License.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern System.Int32 EPOSLInitialize(IntPtr hdl);

        [DllImport("..\\License.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern System.Int32 EPOSLFinalize(IntPtr hdl);

        /// <summary>
        /// The string is marshalled as a null-terminated ANSI buffer under the default DllImport
        /// charset, with its length also passed in snLength.
        /// </summary>
        [DllImport("..\\License.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern System.Int32 EPOSLVerifySerialNumber(IntPtr hdl, string in_pSn, System.Int32 snLength);

        #endregion
    }
}
