using System.Collections.Generic;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// One page handed to an encoder: its image, its properties and, when the host compressed it
    /// ahead, the ready JPEG file.
    /// </summary>
    public interface IImageFile
    {
        string FileName { get; }
        IBitmapImage GetBitmap();
        object GetProperty(string keyword);
        IEnumerable<string> GetPropertyKeys();
        DcSize ImageSize { get; }
        float ResolutionX { get; }
        float ResolutionY { get; }
        DcPixelFormats PixelFormat { get; }
        string CompressedJpegFileName { get; }
        int CompressedJpegQuality { get; }
        bool CompressedJpegIsProgressive { get; }
        bool CompressedJpegHasICCProfile { get; }
    }
}
