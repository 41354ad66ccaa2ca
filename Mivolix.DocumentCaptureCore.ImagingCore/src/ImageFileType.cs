/*
 * Output formats for saved images. JPEG and PNG have the same values as Jpeg and Png.
 */
namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    public enum ImageFileType
    {
        Jpeg,
        Png,
        Tiff,
        JPEG = Jpeg, PNG = Png
    }
}
