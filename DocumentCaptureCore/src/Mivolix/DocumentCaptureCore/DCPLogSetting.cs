/*
 * Keeps the sequence log switch in a per-user registry value named EnableLog. The instance reads
 * it once, when Instance is first read. Setting IsEnableLog changes the flag, writes 1 or 0 back
 * (creating the key if absent), then passes the flag to DCPLog.EnableLog.
 */
using Microsoft.Win32;

namespace Mivolix.DocumentCaptureCore
{
    /// <summary>
    /// シーケンスログの有効無効の切り替えをレジストリで行うクラス
    /// </summary>
    public class DCPLogSetting
    {
        /// <summary>
        /// Relative to HKEY_CURRENT_USER, so each Windows user has a separate setting.
        /// </summary>
        private const string DCPRegKey = @"Software\MIVOLIX\Document Capture";
        private bool isEnable;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        private DCPLogSetting()
        {
            using (var prefDB = Registry.CurrentUser.OpenSubKey(DCPRegKey, false))
            {
                if (prefDB != null)
                {
                    // A missing value reads as 0, and only exactly 1 enables logging, so a stored
                    // 2 reads as false.
                    isEnable = ((int)prefDB.GetValue("EnableLog", 0) == 1);
                }
            }
        }

        /// <summary>
        /// シーケンスログの有効無効
        /// </summary>
        public bool IsEnableLog
        {
            get
            {
                return isEnable;
            }
            set
            {
                try
                {
                    // Set before the registry write, so if the write throws, the getter returns
                    // the new value while DCPLog.EnableLog is skipped.
                    isEnable = value;
                    using (var prefDB = Registry.CurrentUser.OpenSubKey(DCPRegKey, true))
                    {
                        if (prefDB != null)
                        {
                            prefDB.SetValue("EnableLog", isEnable ? 1 : 0);
                        }
                        else
                        {
                            using (var prefDBnew = Registry.CurrentUser.CreateSubKey(DCPRegKey))
                            {
                                prefDBnew.SetValue("EnableLog", isEnable ? 1 : 0);
                            }
                        }
                    }
                    DCPLog.EnableLog(isEnable);
                }
                catch
                {
                    // レジストリ書く。
                    // 失敗しても、ログ出力を有効にしないだけ。
                }
            }
        }
        /// <summary>
        /// シングルトンインスタンス
        /// </summary>
        public static DCPLogSetting Instance
        {
            get
            {
                // Built on first read; assigning null through the setter makes the next read load
                // the registry again.
                if (_instance == null)
                {
                    _instance = new DCPLogSetting();
                }
                return _instance;
            }
            set { _instance = value; }
        }
        private static DCPLogSetting _instance = null;
    }
}
