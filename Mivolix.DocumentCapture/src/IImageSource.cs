using System.Drawing;

namespace Mivolix.DocumentCapture
{
    /// <summary>
    /// Something that gives a page as a GDI+ bitmap.
    /// </summary>
    interface IImageSource
    {
        Bitmap GetBitmap();
    }
}
