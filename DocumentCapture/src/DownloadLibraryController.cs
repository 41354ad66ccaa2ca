/*
 * Wraps a native download DLL so that version checks and software downloads can be awaited. Each
 * native call runs on a pool thread through Task.Run, and a negative return becomes a
 * DownloadLibException. CheckVersions sends a SOFTWARE_INFO array built from PrdSoftInfo entries;
 * the DLL fills it in place and it comes back as a list. DownloadSoftware passes that kind of list
 * back to the DLL. Progress reaches subscribers of ProgressEvent through a static callback that
 * gets this instance back from a GCHandle pointer. DownloadCancel calls straight into the DLL's
 * cancel entry point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace DocumentCapture
{
    internal class DownloadLibraryController
    {
        // コールバックメッセージの定義
        public const int CALLBACKMESSAGE_ALLSTART = 0x00;// アプリケーション全体の進捗START。ダウンロード合計数（32bit変数）が設定される。ダウンロードを実行しない時も、1度は通知する。
        public const int CALLBACKMESSAGE_PROGRESS = 0x01;// アプリケーション全体の進捗。進捗（合計数）が設定される。（左記Thru合計数=>色を変える）
        public const int CALLBACKMESSAGE_EXPAND_S = 0x02;// 個別の解凍進捗START。解凍サイズが設定される。
        public const int CALLBACKMESSAGE_EXPAND_E = 0x03;// 個別の解凍進捗END。
        public const int CALLBACKMESSAGE_ALLEND = 0x04;// アプリケーション全体の進捗END。本値を設定した場合該当のアプリケーションが持つVersionSize）のTHERMOMETERを消す。
        public const int CALLBACKMESSAGE_DOWNERROR = 0x05;// ダウンロード失敗時に呼ばれる。

        public const int CALLBACKMESSAGE_DOWN_BASE = 10;// この値に総サイズを%で割り、進捗を表す値を加えて通知される。ダウンロードが完了しても値は採られる。
        public const int CALLBACKMESSAGE_DOWNSTART = 11;// ダウンロード開始。
        public const int CALLBACKMESSAGE_DOWNFINISH = 12;// ダウンロード終了。

        // ダウンロード候補のソフト有りの時に使う。
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SOFTWARE_INFO
        {
            /// <summary>
            /// The layout below is marshalled as Unicode in declared order, so field order and
            /// types must match the native structure.
            /// </summary>
            public string SoftwareName;
            public string VersionFilePath;
            public int iCategory;
            public int bDownload;
            public int bInstalled;
            public int dwSoftwareFileSize;
            /// <summary>
            /// ShareFilePath is marshalled as an inline fixed buffer of 512 characters, not as a
            /// pointer, so longer values are cut off.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string ShareFilePath;
        }

        // DLLのインポート定義
        [DllImport("DLLibWrap.dll", CharSet = CharSet.Unicode)]
        private static extern int GetProductSoftwareInfo(string lpName, string lpProduct, StringBuilder lpResult,
                                           ref int lpdwLenInWords);

        /// <summary>
        /// The array is [In, Out], so the DLL's writes to each element are copied back into the
        /// managed array after the call.
        /// </summary>
        [DllImport("DLLibWrap.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int Download8(int dwInfoNum, [In, Out] SOFTWARE_INFO[] pstSoftwareInfo);

        [DllImport("DLLibWrap.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int Download9(int dwInfoNum, [In, Out] SOFTWARE_INFO[] softwareInfo, string pwsDownloadDir,
                                    ProgressCallback callbackFunc, IntPtr pCntext);

        [DllImport("DLLibWrap.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int DL_Cancel();

        // コールバック関数定義
        private delegate void ProgressCallback(IntPtr pContext, int iFunc, int iValue);

        /// <summary>
        /// The public wrapper differs from the private extern of the same name only in its
        /// parameters. It passes a 255-character buffer, and its length by ref so the DLL can
        /// report a length back. Any return of zero or more counts as success, and the buffer text
        /// is returned.
        /// </summary>
        public async Task<string> GetProductSoftwareInfo(string product, string productCategory)
        {
            StringBuilder resultString = new StringBuilder(255);
            int nLen = 255;
            string result = string.Empty;

            await Task.Run(() =>
            {
                try
                {
                    var nRet = GetProductSoftwareInfo(product, productCategory, resultString, ref nLen);

                    if (nRet >= 0)
                    {
                        result = resultString.ToString();
                    }
                    else
                    {
                        throw new DownloadLibException(nRet);
                    }
                }
                catch (Exception ex) when (!(ex is DownloadLibException))
                {
                    // ダウンロードライブラリ内部でアプリの予期せぬ例外が発生したとき
                    throw new DownloadLibException((int)DownloadLibException.DOWNLOADLIB_RESULT.EPU_ERROR_OTHER);
                }

            });

            return result;
        }

        /// <summary>
        /// Only the category and download key are filled in before the call; the remaining fields
        /// are left for Download8 to set. A null list gives an empty array and still calls the DLL
        /// with a count of zero.
        /// </summary>
        public async Task<List<SOFTWARE_INFO>> CheckVersions(List<PrdSoftInfo> prdInfos)
        {
            List<SOFTWARE_INFO> infos = new List<SOFTWARE_INFO>();

            if (prdInfos != null)
            {
                foreach (var prdInfo in prdInfos)
                {
                    SOFTWARE_INFO v = new SOFTWARE_INFO();
                    v.iCategory = prdInfo.CategoryNum;
                    v.SoftwareName = prdInfo.DownloadKeyName;
                    infos.Add(v);
                }
            }

            SOFTWARE_INFO[] arr = infos.ToArray();

            await Task.Run(() =>
            {
                var nRet = Download8(arr.Length, arr);
                if (nRet < 0)
                {
                    throw new DownloadLibException(nRet);
                }
            });

            // Returns the same array the DLL wrote into, so the results are the native updates in
            // input order.
            return arr.ToList();
        }

        /// <summary>
        /// The callback is static and finds its controller through the context pointer, a GCHandle
        /// made by DownloadSoftware. If the handle's target is not a DownloadLibraryController, the
        /// notification is dropped.
        /// </summary>
        private static void Progress(IntPtr pContext, int iFunc, int iValue)
        {
            GCHandle h = (GCHandle)pContext;
            DownloadLibraryController ctrl = h.Target as DownloadLibraryController;
            if (ctrl != null)
            {
                // iFunc is one of the CALLBACKMESSAGE_* codes above and is passed on as
                // ProgressType, with iValue as Value.
                ctrl.ProgressEvent(ctrl, new ProgressEventArgs(iFunc, iValue));
            }
        }

        public async Task<List<SOFTWARE_INFO>> DownloadSoftware(List<SOFTWARE_INFO> swInfos)
        {
            SOFTWARE_INFO[] arr = swInfos.ToArray();

            // Downloads go to DCP\DL under the user's temp folder, for example %TEMP%\DCP\DL.
            string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), @"DCP\DL");

            await Task.Run(() =>
            {
                // The handle keeps this controller reachable and gives it an IntPtr form for the
                // native context argument. It is freed when Download9 returns, so callbacks are
                // only valid during the call.
                using (var handle = new GCHandleProvider(this))
                {
                    var downloadResult = Download9(arr.Length, arr, tempPath, Progress, handle.Pointer);
                    if (downloadResult < 0)
                    {
                        throw new DownloadLibException(downloadResult);
                    }
                }
            });

            return arr.ToList();
        }

        public event EventHandler<ProgressEventArgs> ProgressEvent;

        /// <summary>
        /// Returns the DLL's cancel result unchanged, with no mapping to an exception.
        /// </summary>
        public int DownloadCancel()
        {
            return DL_Cancel();
        }
    }
}
