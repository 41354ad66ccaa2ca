/*
 * Managed layout of the NETRESOURCE structure for WNetAddConnection2; field order must match the
 * native struct, with strings marshalled as wide pointers.
 */
using System.Runtime.InteropServices;

internal struct NetworkResource
{
    public int Scope;

    public int Type;

    public int DisplayUsage;

    public int Usage;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string LocalName;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string RemoteName;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string Comment;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string Provider;
}
