using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// ShellのWinAPIのインターフェースを定義する。
/// </summary>
internal static class ShellInterop
{
    /// <summary>メモリ管理用のインターフェース</summary>
    [ComImport, Guid("00000002-0000-0000-C000-000000000046"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellMalloc
    {
        /// <summary>メモリ確保関数</summary>
        /// <param name="cb"></param>
        /// <returns></returns>
        [PreserveSig]
        IntPtr Alloc([In] Int32 cb);

        /// <summary>再アロケーション用関数</summary>
        /// <param name="pv"></param>
        /// <param name="cb"></param>
        /// <returns></returns>
        [PreserveSig]
        IntPtr Realloc([In] IntPtr pv, [In] Int32 cb);
     
        /// <summary>開放用関数</summary>
        /// <param name="pv"></param>
        [PreserveSig]
        void Free([In] IntPtr pv);

        /// <summary>メモリ量取得用関数</summary>
        /// <param name="pv"></param>
        /// <returns></returns>
        [PreserveSig]
        Int32 GetSize([In] IntPtr pv);

        /// <summary>確保済みメモリかどうかの判定用関数</summary>
        /// <param name="p0"></param>
        /// <returns></returns>
        [PreserveSig]
        Int32 DidAlloc(IntPtr p0);

        /// <summary>ヒープ最小化用関数</summary>
        [PreserveSig]
        void HeapMinimize();
    }

    /// <summary>
    /// ShellのAPI関数を定義する。
    /// </summary>
    public static class ShellNativeMethods
    {
        /// <summary>
        /// OLEを使ってIMallocを取得する
        /// </summary>
        /// <param name="iMalloc"></param>
        /// <returns></returns>
        [DllImport("Shell32.DLL")]
        public static extern int SHGetMalloc(out IShellMalloc iMalloc);

        /// <summary>特殊フォルダの ITEMIDLIST を取得します。</summary>
        /// <param name="hwndOwner"></param>
        /// <param name="nFolder"></param>
        /// <param name="pIdl"></param>
        /// <returns></returns>
        [DllImport("Shell32.DLL")]
        public static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder,
            out IntPtr pIdl);

        /// <summary>ITEMIDLIST のパス名を得ます。</summary>
        /// <param name="pIdl"></param>
        /// <param name="builder"></param>
        /// <returns></returns>
        [DllImport("Shell32.DLL", CharSet = CharSet.Unicode)]
        public static extern int SHGetPathFromIDList(IntPtr pIdl, StringBuilder builder);

        /// <summary>ディレクトリの参照</summary>
        /// <param name="browseInfo"></param>
        /// <returns></returns>
        [DllImport("Shell32.DLL", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHBrowseForFolder(ref BrowseInfo browseInfo);

        /// <summary>
        /// コールバックルーチンを定義
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="uMsg"></param>
        /// <param name="lParam"></param>
        /// <param name="lpData"></param>
        /// <returns></returns>
        public delegate int BrowseCallbackProc(IntPtr hwnd, uint uMsg, IntPtr lParam, IntPtr lpData);

        /// <summary>Parameters for the folder browse dialog.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct BrowseInfo
        {
            /// <summary>Window handle to the owner of the dialog box. </summary>
            public IntPtr OwnerHandle;

            /// <summary>Address of an ITEMIDLIST structure that specifies the location
            /// of the dialog box's root folder. </summary>
            public IntPtr RootItemId;

            /// <summary>Address of a buffer that receives the display name of the
            /// folder selected by the user. </summary>
            public IntPtr DisplayNameBuffer;

            /// <summary>Address of a null-terminated string that is displayed above the
            /// tree view control in the dialog box. This string can be used to specify
            /// instructions to the user.</summary>
            [MarshalAs(UnmanagedType.LPTStr)]
            public string Title;

            /// <summary>Combination of the following values that indicate the types of
            /// folders to be displayed in the dialog box.</summary>
            public int Flags;

            /// <summary>Address of an application-defined function that the
            /// dialog box calls when an event occurs. </summary>
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public BrowseCallbackProc Callback;

            /// <summary>Application-defined value that the dialog box passes to the
            ///  application's callback function, if one is specified. </summary>
            public IntPtr LParam;

            /// <summary>Receives the image associated with the selected folder.</summary>
            public int ImageIndex;
        }
    }
}
