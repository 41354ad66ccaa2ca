/*
 * Loads an image file as a GDI+ Bitmap. On Windows 7, 8-bit grayscale files are decoded with WPF's
 * BitmapDecoder and copied into an 8bpp indexed Bitmap with a linear gray palette and the source
 * DPI. Any other file, OS or failure falls back to the Bitmap file constructor.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace Mivolix.DocumentCapture
{
    class BitmapDecoderUtility : IImageSource
    {
        private string _fileName;
        public BitmapDecoderUtility(string fileName)
        {
            _fileName = fileName;
        }

        public static bool IsWindows7()
        {
            Version ver = Environment.OSVersion.Version;
            // Only NT version 6.1 matches, so Windows 7 is detected and 6.0 or 6.2 return false.
            return ver.Major == 6 && ver.Minor == 1;
        }

        public Bitmap LoadBitmap(string fileName)
        {
            try
            {
                if (IsWindows7())
                {
                    using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        // OnLoad reads all pixels during Create, so the frame does not need the
                        // stream afterwards.
                        BitmapDecoder decoder = BitmapDecoder.Create(fs, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                        decoder.Frames[0].Freeze();
                        if (decoder.Frames[0].Format == System.Windows.Media.PixelFormats.Gray8)
                            return LoadByWIC(decoder, PixelFormat.Format8bppIndexed);
                    }
                }
            }
            catch { }
            // Reached when the OS is not Windows 7, the format is not Gray8, or the decoder path
            // threw, whose exception is discarded.
            return new Bitmap(fileName);
        }

        private static Bitmap LoadByWIC(BitmapDecoder decoder, PixelFormat format)
        {
            BitmapFrame bitmapFrame = decoder.Frames[0];
            System.Windows.Int32Rect bitmapRect = new System.Windows.Int32Rect(0, 0, bitmapFrame.PixelWidth, bitmapFrame.PixelHeight);
            BitmapData bmpData = null;
            Bitmap bmp = null;

            try
            {
                // GDI+ pads each row to 4 bytes, e.g. width 10 gives stride 12, so the copy uses
                // the locked stride rather than the width.
                bmp = new Bitmap(bitmapFrame.PixelWidth, bitmapFrame.PixelHeight, format);
                // Get gdi bmp resource.
                bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, format);
                // Copy to gdi bmp mem.
                bitmapFrame.CopyPixels(bitmapRect, bmpData.Scan0, bmpData.Stride * bmpData.Height, bmpData.Stride);
            }
            finally
            {
                // If LockBits throws, bmpData stays null and the exception reaches LoadBitmap's
                // catch.
                if (bmp != null && bmpData != null)
                {
                    // free gdi bmp.
                    bmp.UnlockBits(bmpData);
                }
            }
            SetGrayPalette(bmp);
            bmp.SetResolution((float)bitmapFrame.DpiX, (float)bitmapFrame.DpiY);
            return bmp;
        }

        private static void SetGrayPalette(Bitmap bmp)
        {
            ColorPalette pal = bmp.Palette;
            // Palettes of any other size are left unchanged.
            if (pal != null && pal.Entries.Length == 256)
            {
                for (int i = 0; i < pal.Entries.Length; i++)
                {
                    // Index i maps to RGB(i,i,i), so each Gray8 byte shows as its own gray level.
                    pal.Entries[i] = Color.FromArgb(i, i, i);
                }
                // The Palette getter returns a copy, so the edited palette must be assigned back.
                bmp.Palette = pal;
            }
        }

        public Bitmap GetBitmap()
        {
            return LoadBitmap(_fileName);
        }
    }
}
