using System;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// Makes the encoder and its settings UI for a MIME type ("image/tiff", "application/pdf" …).
    /// </summary>
    public interface IFileEncoderFactory2
    {
        IFileEncoder CreateEncoder(string mimeType);
        IFileEncoderUI CreateEncoderUI(string mimeType);
        bool ValidateEncoder(string mimeType, IntPtr owner);
    }
}
