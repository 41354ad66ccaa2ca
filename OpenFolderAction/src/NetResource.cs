using System.Runtime.InteropServices;

/// <summary>
/// Network resource description used to connect to a remote path.
/// </summary>
internal struct NetResource
{
    /// <summary>
    /// Field order and types must match the native NETRESOURCE layout, which C# struct sequential
    /// layout preserves.
    /// </summary>
    public int Scope;
    public int Type;
    public int DisplayType;
    public int Usage;

    /// <summary>
    /// LPWStr matches the CharSet.Unicode entry points in NetworkNative.
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    public string LocalName;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string RemoteName;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string Comment;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string Provider;
}
