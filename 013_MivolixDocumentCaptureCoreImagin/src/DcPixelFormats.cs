namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    /// <summary>
    /// Pixel layouts an image may hold or be converted to.
    /// </summary>
    public enum DcPixelFormats
    {
        BlackWhite, Monochrome = BlackWhite, BlackWhite1Bit = BlackWhite, BlackWhiteBitmap1 = BlackWhite, OneBpp = BlackWhite,
        Bpp4Indexed,
        Bpp8Indexed, Indexed8 = Bpp8Indexed,
        Bpp24BGR, Bgr24 = Bpp24BGR, RGB24Bit = Bpp24BGR, Rgb888 = Bpp24BGR, PixelFormat24bppRGB = Bpp24BGR,
        Bpp32BGR,
        Bpp32ARGB, Bgra32 = Bpp32ARGB, Bpp32BppArgb = Bpp32ARGB,
        Bpp32PARGB,
        Bpp48BGR,
        Bpp64ARGB,
        Bpp64PARGB,
        Bpp16Gray,
        Gray8, RGB16, Bpp48ARGB,
        Undefined = -2, Unknown = Undefined,
        /// <summary>
        /// -1 lies outside the sequential values, so it never collides with a real format.
        /// </summary>
        DontCare = -1
    }
}
