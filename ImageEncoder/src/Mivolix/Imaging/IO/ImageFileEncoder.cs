using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Media.Imaging;
using ImageMagick;
using Mivolix.DocumentCaptureCore.ImagingCore;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// Writes the added pages in one format: one file per page for BMP, JPEG, JPEG 2000 and TIFF,
    /// one file of all pages for multi-page TIFF and PDF. Names come from the name generator
    /// without an extension; the extension is added here.
    /// </summary>
    internal class ImageFileEncoder : IFileEncoder
    {
        private readonly EncoderFormat format;
        private readonly List<IImageFile> files = new List<IImageFile>();
        private IFileEncoderSettings settings;
        private bool cancelRequested;

        public ImageFileEncoder(EncoderFormat format)
        {
            this.format = format;
            this.settings = EncoderSettings.CreateDefault(format);
        }

        public event ProgressChangedEventHandler ProgressChanged;

        public void AddFile(IImageFile imageFile)
        {
            files.Add(imageFile);
        }

        public void Cancel()
        {
            cancelRequested = true;
        }

        /// <summary>
        /// "FormatSettings" takes the format's settings from its UI; other keys
        /// ("RegistryBase") are not needed here.
        /// </summary>
        public void SetEncoderProperty(string key, object value)
        {
            if (key == "FormatSettings" && value is IFileEncoderSettings formatSettings)
                settings = formatSettings;
        }

        public void Save(IFileNameGenerator nameSource, IFileNameStore nameStore)
        {
            bool multiPage = format == EncoderFormat.MultiTiff || format == EncoderFormat.Pdf;
            int fileCount = multiPage ? Math.Min(1, files.Count) : files.Count;
            for (int index = 0; index < fileCount && !cancelRequested; index++)
            {
                string fileName;
                try
                {
                    fileName = nameSource.CreateFileName(index);
                }
                catch (Exception e) when (e.GetType().Name == "SkipFileSaveException")
                {
                    // The host's name generator skips this file.
                    continue;
                }
                if (string.IsNullOrEmpty(fileName))
                    throw new OperationCanceledException();

                fileName += GetExtension();
                try
                {
                    var pages = multiPage ? files : new List<IImageFile> { files[index] };
                    if (format == EncoderFormat.Pdf)
                        SavePdf(pages, fileName);
                    else
                        SaveBitmaps(pages, fileName);
                }
                catch (Exception e)
                {
                    throw new IOException(format + " Error", e) { Source = format + " Error" };
                }
                nameStore.AddFileName(fileName);
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs((index + 1) * 100 / fileCount, fileName));
            }
        }

        private string GetExtension()
        {
            switch (format)
            {
                case EncoderFormat.Bmp: return ".bmp";
                case EncoderFormat.Jpeg: return ".jpg";
                case EncoderFormat.Jp2: return ".jp2";
                case EncoderFormat.Pdf: return ".pdf";
                default: return ".tif";
            }
        }

        private void SaveBitmaps(List<IImageFile> pages, string fileName)
        {
            // A page the host has already compressed with these JPEG settings is copied as it is.
            IImageFile first = pages[0];
            int quality = EncoderSettings.Read(settings, "Quality", 85);
            if (format == EncoderFormat.Jpeg && File.Exists(first.CompressedJpegFileName) && first.CompressedJpegQuality == quality
                && first.CompressedJpegIsProgressive == EncoderSettings.Read(settings, "IsProgressive", false)
                && first.CompressedJpegHasICCProfile == EncoderSettings.Read(settings, "HasEmbedICCProfile", false))
            {
                File.Copy(first.CompressedJpegFileName, fileName, true);
                return;
            }

            BitmapEncoder encoder = CreateEncoder(pages, quality);
            foreach (IImageFile page in pages)
            {
                IBitmapImage bitmap = page.GetBitmap();
                encoder.Frames.Add(BitmapFrame.Create(bitmap.Bitmap));
            }
            if (format == EncoderFormat.Jp2)
            {
                // WPF has no JPEG 2000 encoder: Magick.NET writes the JP2 from the page as PNG.
                var png = new MemoryStream();
                encoder.Save(png);
                using (var image = new MagickImage(png.ToArray()))
                    image.Write(fileName, MagickFormat.Jp2);
                return;
            }
            using (var stream = new FileStream(fileName, FileMode.Create))
            {
                encoder.Save(stream);
            }
        }

        /// <summary>
        /// TIFF of black-and-white pages only is CCITT G4, any other TIFF LZW. JPEG 2000 starts as PNG.
        /// </summary>
        private BitmapEncoder CreateEncoder(List<IImageFile> pages, int quality)
        {
            switch (format)
            {
                case EncoderFormat.Bmp:
                    return new BmpBitmapEncoder();
                case EncoderFormat.Jpeg:
                    return new JpegBitmapEncoder { QualityLevel = Math.Max(1, Math.Min(100, quality)) };
                case EncoderFormat.Jp2:
                    return new PngBitmapEncoder();
                default:
                    bool blackWhite = pages.TrueForAll(p => p.PixelFormat == DcPixelFormats.Format1bppIndexed);
                    return new TiffBitmapEncoder { Compression = blackWhite ? TiffCompressOption.Ccitt4 : TiffCompressOption.Lzw };
            }
        }

        /// <summary>
        /// One PDF page per image, sized by the image's resolution; black-and-white pages are
        /// embedded losslessly as PNG, the others as JPEG of the JpegQuality setting. The two
        /// passwords, when set, encrypt the file.
        /// </summary>
        private void SavePdf(List<IImageFile> pages, string fileName)
        {
            using (var document = new PdfDocument())
            {
                int quality = EncoderSettings.Read(settings, "JpegQuality", 85);
                foreach (IImageFile file in pages)
                {
                    IBitmapImage bitmap = file.GetBitmap();
                    BitmapEncoder encoder = bitmap.PixelFormat == DcPixelFormats.Format1bppIndexed
                        ? (BitmapEncoder)new PngBitmapEncoder()
                        : new JpegBitmapEncoder { QualityLevel = Math.Max(1, Math.Min(100, quality)) };
                    encoder.Frames.Add(BitmapFrame.Create(bitmap.Bitmap));
                    using (var stream = new MemoryStream())
                    {
                        encoder.Save(stream);
                        stream.Position = 0;
                        PdfPage page = document.AddPage();
                        page.Width = XUnit.FromPoint(bitmap.PixelWidth * 72.0 / bitmap.HorizontalResolution);
                        page.Height = XUnit.FromPoint(bitmap.PixelHeight * 72.0 / bitmap.VerticalResolution);
                        using (XGraphics graphics = XGraphics.FromPdfPage(page))
                        using (XImage image = XImage.FromStream(stream))
                        {
                            graphics.DrawImage(image, 0, 0, page.Width.Point, page.Height.Point);
                        }
                    }
                }
                string openPassword = EncoderSettings.Read(settings, "OpenEncryptPassword", string.Empty);
                string ownerPassword = EncoderSettings.Read(settings, "PrivilegesEncryptPassword", string.Empty);
                if (!string.IsNullOrEmpty(openPassword))
                    document.SecuritySettings.UserPassword = openPassword;
                if (!string.IsNullOrEmpty(ownerPassword))
                    document.SecuritySettings.OwnerPassword = ownerPassword;
                document.Save(fileName);
            }
        }
    }
}
