/*
 * Declares P/Invoke bindings to the Windows networking library for adding a network connection
 * with credentials and cancelling it, with strings marshalled as Unicode.
 */
using System.Runtime.InteropServices;

/// <summary>
/// Native network connection functions.
/// </summary>
internal static class NetworkNative
{
    [DllImport("mpr.dll", EntryPoint = "WNetAddConnection2", CharSet = CharSet.Unicode)]
    public static extern int WNetAddConnection2(ref NetResource netResource, string password, string userName, int flags);

    [DllImport("mpr.dll", EntryPoint = "WNetCancelConnection2", CharSet = CharSet.Unicode)]
    public static extern int WNetCancelConnection2(string name, int flags, [MarshalAs(UnmanagedType.Bool)] bool force);
}
