using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    /// <summary>
    /// IBitmapImage on a WPF WriteableBitmap. Holds every frame of the decoded file and a writable
    /// copy of the active one.
    /// </summary>
    internal sealed class DcBitmapImage : IBitmapImage
    {
        /// <summary>
        /// Each DcPixelFormats value and the WPF format that holds it. The first match wins both
        /// ways, so the other formats read as a value (Rgb24 as Format24bppRgb) come after its own.
        /// </summary>
        private static readonly KeyValuePair<DcPixelFormats, PixelFormat>[] FormatTable =
        {
            new KeyValuePair<DcPixelFormats, PixelFormat>(DcPixelFormats.Format1bppIndexed, PixelFormats.BlackWhite),
            new KeyValuePair<DcPixelFormats, PixelFormat>(DcPixelFormats.Format1bppIndexed, PixelFormats.Indexed1),
            new KeyValuePair<DcPixelFormats, PixelFormat>(DcPixelFormats.Format4bppIndexed, PixelFormats.Indexed4),
            new KeyValuePair<DcPixelFormats, PixelFormat>(DcPixelFormats.Format8bppIndexed, PixelFormats.Indexed8),
            new KeyValuePair<DcPixelFormats, PixelFormat>(DcPixelFormats.Format8bppGrayScale, PixelFormats.Gray8),
            new KeyValuePair<DcPixelFormats, PixelFormat>(DcPixelFormats.Format16bppGrayScale, PixelFormats.Gray16),
            new KeyValuePair<DcPixelFormats, PixelFormat>(DcPixelFormats.Format16bppRgb, PixelFormats.Bgr565),
            new KeyValuePair<DcPixelFormats, PixelFormat>(DcPixelFormats.Format16bppRgb, PixelFormats.Bgr555),
            new KeyValuePair<DcPixelFormats, PixelFormat>(DcPixelFormats.Format24bppRgb, PixelFormats.Bgr24),
            new KeyValuePair<DcPixelFormats, PixelFormat>(DcPixelFormats.Format24bppRgb, PixelFormats.Rgb24),
            new KeyValuePair<DcPixelFormats, PixelFormat>(DcPixelFormats.Format32bppRgb, PixelFormats.Bgr32),
            new KeyValuePair<DcPixelFormats, PixelFormat>(DcPixelFormats.Format32bppArgb, PixelFormats.Bgra32),
            new KeyValuePair<DcPixelFormats, PixelFormat>(DcPixelFormats.Format32bppPArgb, PixelFormats.Pbgra32),
            new KeyValuePair<DcPixelFormats, PixelFormat>(DcPixelFormats.Format48bppRgb, PixelFormats.Rgb48),
            new KeyValuePair<DcPixelFormats, PixelFormat>(DcPixelFormats.Format64bppArgb, PixelFormats.Rgba64),
            new KeyValuePair<DcPixelFormats, PixelFormat>(DcPixelFormats.Format64bppPArgb, PixelFormats.Prgba64),
        };

        private BitmapSource[] frames;
        private WriteableBitmap bitmap;
        private BitmapSource converted;

        internal DcBitmapImage(params BitmapSource[] frames)
        {
            this.frames = frames;
            SelectActiveFrame(0);
        }

        internal static DcPixelFormats ToDcFormat(PixelFormat format)
        {
            foreach (var pair in FormatTable)
            {
                if (pair.Value == format)
                    return pair.Key;
            }
            return DcPixelFormats.DontCare;
        }

        internal static PixelFormat ToWpfFormat(DcPixelFormats format)
        {
            foreach (var pair in FormatTable)
            {
                if (pair.Key == format)
                    return pair.Value;
            }
            return PixelFormats.Bgra32;
        }

        /// <summary>
        /// Indexed formats get a grey palette of their size; the others need none.
        /// </summary>
        internal static BitmapPalette GetPalette(PixelFormat format)
        {
            if (format == PixelFormats.Indexed8) return BitmapPalettes.Gray256;
            if (format == PixelFormats.Indexed4) return BitmapPalettes.Gray16;
            if (format == PixelFormats.Indexed1) return BitmapPalettes.BlackAndWhite;
            return null;
        }

        /// <summary>
        /// A page is held in the canonical format of its DcPixelFormats value, so the bytes are
        /// laid out as the value says (an RGB page becomes BGR, a 1-bit indexed one black and
        /// white); a format with no value (CMYK, float …) is read as 32-bit BGRA.
        /// </summary>
        private static BitmapSource ToKnownFormat(BitmapSource source)
        {
            PixelFormat canonical = ToWpfFormat(ToDcFormat(source.Format));
            if (canonical != source.Format)
                return new FormatConvertedBitmap(source, canonical, GetPalette(canonical), 0);
            return source;
        }

        private static BitmapSource Convert(BitmapSource source, DcPixelFormats format)
        {
            if (format == DcPixelFormats.DontCare || ToDcFormat(source.Format) == format)
                return source;
            PixelFormat target = ToWpfFormat(format);
            return new FormatConvertedBitmap(source, target, GetPalette(target), 0);
        }

        private static Int32Rect ToInt32Rect(DcRectangle rect)
        {
            return new Int32Rect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// The source converted to the format a caller reads in, kept until the pixels change.
        /// </summary>
        private BitmapSource GetSource(DcPixelFormats format)
        {
            if (format == DcPixelFormats.DontCare || format == PixelFormat)
                return bitmap;
            if (converted == null || ToDcFormat(converted.Format) != format)
                converted = Convert(bitmap, format);
            return converted;
        }

        public IDisposable CreateBitmapLock()
        {
            // A frozen bitmap can no longer change, so it needs no lock.
            if (bitmap.IsFrozen)
                return new BitmapLock(null);
            bitmap.Lock();
            return new BitmapLock(bitmap);
        }

        public int FrameCount => frames.Length;

        public DcPixelFormats PixelFormat => ToDcFormat(bitmap.Format);

        public BitmapSource Bitmap => bitmap;

        public float HorizontalResolution => (float)bitmap.DpiX;

        public float VerticalResolution => (float)bitmap.DpiY;

        public int PixelWidth => bitmap.PixelWidth;

        public int PixelHeight => bitmap.PixelHeight;

        public DcSize Size => new DcSize(bitmap.PixelWidth, bitmap.PixelHeight);

        public int BackBufferStride => bitmap.BackBufferStride;

        public IntPtr BackBuffer => bitmap.BackBuffer;

        public void WritePixels(DcRectangle targetRect, byte[] buffer, int bufferStride)
        {
            converted = null;
            bitmap.WritePixels(ToInt32Rect(targetRect), buffer, bufferStride, 0);
        }

        public void CopyPixels(DcRectangle sourceRect, byte[] pixels, int stride, int offset, DcPixelFormats pixelFormat)
        {
            GetSource(pixelFormat).CopyPixels(ToInt32Rect(sourceRect), pixels, stride, offset);
        }

        public void WritePixels(DcRectangle targetRect, IntPtr buffer, int bufferSize, int bufferStride)
        {
            converted = null;
            bitmap.WritePixels(ToInt32Rect(targetRect), buffer, bufferSize, bufferStride);
        }

        public void CopyPixels(DcRectangle sourceRect, IntPtr pixels, int stride, int bufferSize, DcPixelFormats pixelFormat)
        {
            GetSource(pixelFormat).CopyPixels(ToInt32Rect(sourceRect), pixels, bufferSize, stride);
        }

        /// <summary>
        /// Returns 0 when the frame is selected and -1 when the index is out of range, leaving the
        /// active frame as it was.
        /// </summary>
        public int SelectActiveFrame(int frameIndex)
        {
            if (frameIndex < 0 || frameIndex >= frames.Length)
                return -1;
            bitmap = new WriteableBitmap(ToKnownFormat(frames[frameIndex]));
            converted = null;
            return 0;
        }

        public IBitmapImage Clone(DcPixelFormats pixelFormat)
        {
            return new DcBitmapImage(Convert(bitmap, pixelFormat));
        }

        public object Clone()
        {
            var clone = new DcBitmapImage(frames);
            clone.bitmap = new WriteableBitmap(bitmap);
            return clone;
        }

        public void Freeze()
        {
            bitmap.Freeze();
        }

        /// <summary>
        /// Draws the page at the new size with the chosen sampling. The resolution follows the
        /// size, so the page keeps its size in inches, and the pixel format stays the same.
        /// </summary>
        public IBitmapImage ResizeImage(int pixelWidth, int pixelHeight, DcBitmapScalingMode scalingMode)
        {
            var visual = new DrawingVisual();
            RenderOptions.SetBitmapScalingMode(visual, ToWpfScalingMode(scalingMode));
            using (DrawingContext context = visual.RenderOpen())
            {
                context.DrawImage(bitmap, new Rect(0, 0, pixelWidth, pixelHeight));
            }
            var target = new RenderTargetBitmap(pixelWidth, pixelHeight, 96, 96, PixelFormats.Pbgra32);
            target.Render(visual);

            double dpiX = bitmap.DpiX * pixelWidth / bitmap.PixelWidth;
            double dpiY = bitmap.DpiY * pixelHeight / bitmap.PixelHeight;
            var pixels = new FormatConvertedBitmap(target, bitmap.Format, bitmap.Palette ?? GetPalette(bitmap.Format), 0);
            int stride = (pixelWidth * bitmap.Format.BitsPerPixel + 7) / 8;
            var buffer = new byte[stride * pixelHeight];
            pixels.CopyPixels(buffer, stride, 0);
            return new DcBitmapImage(BitmapSource.Create(pixelWidth, pixelHeight, dpiX, dpiY, pixels.Format, pixels.Palette, buffer, stride));
        }

        private static BitmapScalingMode ToWpfScalingMode(DcBitmapScalingMode mode)
        {
            switch (mode)
            {
                case DcBitmapScalingMode.NearestNeighbor:
                    return BitmapScalingMode.NearestNeighbor;
                case DcBitmapScalingMode.Linear:
                    return BitmapScalingMode.Linear;
                case DcBitmapScalingMode.Fant:
                case DcBitmapScalingMode.HighQualityBicubic:
                    return BitmapScalingMode.Fant;
            }
            return BitmapScalingMode.Unspecified;
        }

        /// <summary>
        /// Copies the src area of image into the target area of this bitmap, scaled to fit it and
        /// converted to this bitmap's format.
        /// </summary>
        public void Render(IBitmapImage image, DcRectangle target, DcRectangle src)
        {
            BitmapSource source = new CroppedBitmap(image.Bitmap, ToInt32Rect(src));
            if (src.Width != target.Width || src.Height != target.Height)
                source = new TransformedBitmap(source, new ScaleTransform((double)target.Width / src.Width, (double)target.Height / src.Height));
            if (source.Format != bitmap.Format)
                source = new FormatConvertedBitmap(source, bitmap.Format, bitmap.Palette, 0);

            int width = Math.Min(target.Width, source.PixelWidth);
            int height = Math.Min(target.Height, source.PixelHeight);
            int stride = (width * bitmap.Format.BitsPerPixel + 7) / 8;
            var buffer = new byte[stride * height];
            source.CopyPixels(new Int32Rect(0, 0, width, height), buffer, stride, 0);
            WritePixels(new DcRectangle(target.X, target.Y, width, height), buffer, stride);
        }

        public void Dispose()
        {
            frames = new BitmapSource[0];
            converted = null;
        }

        private sealed class BitmapLock : IDisposable
        {
            private WriteableBitmap locked;

            public BitmapLock(WriteableBitmap locked)
            {
                this.locked = locked;
            }

            public void Dispose()
            {
                locked?.Unlock();
                locked = null;
            }
        }
    }
}
