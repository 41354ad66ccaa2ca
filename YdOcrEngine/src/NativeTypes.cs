using System.Runtime.InteropServices;

/// <summary>
/// The Windows BITMAPINFOHEADER that starts a packed DIB, as the OCR engines read it.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct tagBITMAPINFOHEADER
{
    public uint biSize;
    public int biWidth;
    public int biHeight;
    public ushort biPlanes;
    public ushort biBitCount;
    public uint biCompression;
    public uint biSizeImage;
    public int biXPelsPerMeter;
    public int biYPelsPerMeter;
    public uint biClrUsed;
    public uint biClrImportant;
}

/// <summary>
/// One palette entry of a DIB.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct tagRGBQUAD
{
    public byte rgbBlue;
    public byte rgbGreen;
    public byte rgbRed;
    public byte rgbReserved;
}

/// <summary>
/// The recognition parameters handed to the OCR engine with each page.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct PRMINFO_t
{
    public int nLangMode;
    public int nMaxLength;
}
