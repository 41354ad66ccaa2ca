/*
 * Picks the interpolation that IBitmapImage.ResizeImage uses.
 */
namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    public enum DcBitmapScalingMode
    {
        None,
        NearestNeighbor,
        Linear, Fant, HighQualityBicubic
    }
}
