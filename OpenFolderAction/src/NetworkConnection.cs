/*
 * P/Invoke bindings to the Windows mpr.dll functions that add and cancel a network resource
 * connection; both return a Win32 error code, zero on success.
 */
using System.Runtime.InteropServices;

internal static class NetworkConnection
{
    [DllImport("mpr.dll", EntryPoint = "WNetAddConnection2", CharSet = CharSet.Unicode)]
    public static extern int AddConnection2(ref NetworkResource resource, string password, string userName, int flags);

    [DllImport("mpr.dll", EntryPoint = "WNetCancelConnection2", CharSet = CharSet.Unicode)]
    public static extern int CancelConnection2(string name, int flags, [MarshalAs(UnmanagedType.Bool)] bool force);
}
