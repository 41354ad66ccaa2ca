/*
 * Pixel layouts for images and for pixel copies. The members count up from zero, and only DontCare
 * is fixed at -1.
 */
namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    public enum DcPixelFormats
    {
        Format1bppIndexed,
        Format4bppIndexed,
        Format8bppIndexed,
        Format24bppRgb,
        Format32bppRgb,
        Format32bppArgb,
        Format32bppPArgb,
        Format48bppRgb,
        Format64bppArgb,
        Format64bppPArgb,
        Format16bppGrayScale,
        Format8bppGrayScale,
        Format16bppRgb,
        DontCare = -1
    }
}
