using System;
using System.Collections.Generic;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// Makes the encoder and settings UI for a save format's MIME type. BMP, JPEG, TIFF and
    /// multi-page TIFF are written with WPF's encoders, JPEG 2000 with Magick.NET, PDF with
    /// PDFsharp ("/2", the searchable variant, gets the same image-only PDF). The Office formats
    /// have no writer here: CreateEncoder returns null and ValidateEncoder false for them.
    /// </summary>
    public class FileEncoderFactory2 : IFileEncoderFactory2
    {
        private static readonly Dictionary<string, EncoderFormat> Formats = new Dictionary<string, EncoderFormat>
        {
            { "image/bmp", EncoderFormat.Bmp },
            { "image/jpeg", EncoderFormat.Jpeg },
            { "image/jp2", EncoderFormat.Jp2 },
            { "image/tiff", EncoderFormat.Tiff },
            { "application/vnd.dcp.mtiff", EncoderFormat.MultiTiff },
            { "application/pdf", EncoderFormat.Pdf },
            { "application/pdf/2", EncoderFormat.Pdf },
        };

        public IFileEncoder CreateEncoder(string mimeType)
        {
            return Formats.TryGetValue(mimeType ?? string.Empty, out EncoderFormat format) ? new ImageFileEncoder(format) : null;
        }

        /// <summary>
        /// Null for a format that has no settings.
        /// </summary>
        public IFileEncoderUI CreateEncoderUI(string mimeType)
        {
            if (!Formats.TryGetValue(mimeType ?? string.Empty, out EncoderFormat format))
                return null;
            var settings = EncoderSettings.CreateDefault(format);
            return settings.Count > 0 ? new EncoderUI(settings) : null;
        }

        public bool ValidateEncoder(string mimeType, IntPtr owner)
        {
            return Formats.ContainsKey(mimeType ?? string.Empty);
        }
    }

    internal enum EncoderFormat
    {
        Bmp,
        Jpeg,
        Jp2,
        Tiff,
        MultiTiff,
        Pdf,
    }
}
