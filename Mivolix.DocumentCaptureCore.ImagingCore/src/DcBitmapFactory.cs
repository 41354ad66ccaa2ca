using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    /// <summary>
    /// Makes IBitmapImage objects from image files, streams, WPF bitmaps or a blank page.
    /// </summary>
    public static class DcBitmapFactory
    {
        /// <summary>
        /// Reads every frame of the file. The file is read into memory first, so it is not held
        /// open afterwards.
        /// </summary>
        public static IBitmapImage CreateBitmap(string fileName)
        {
            using (var stream = new MemoryStream(File.ReadAllBytes(fileName)))
            {
                return CreateBitmap(stream);
            }
        }

        public static IBitmapImage CreateBitmap(Stream stream)
        {
            BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            return new DcBitmapImage(decoder.Frames.Cast<BitmapSource>().ToArray());
        }

        /// <summary>
        /// Decodes the first frame straight to the given pixel size; the decoder scales while it
        /// reads, which is how thumbnails are made cheaply.
        /// </summary>
        public static IBitmapImage CreateBitmap(string fileName, int pixelWidth, int pixelHeight)
        {
            var image = new BitmapImage();
            using (var stream = new MemoryStream(File.ReadAllBytes(fileName)))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.DecodePixelWidth = pixelWidth;
                image.DecodePixelHeight = pixelHeight;
                image.EndInit();
            }
            return new DcBitmapImage(image);
        }

        /// <summary>
        /// A blank page: all bytes zero, so black for the colour and grey formats and transparent
        /// for the alpha ones.
        /// </summary>
        public static IBitmapImage CreateBitmap(int pixelWidth, int pixelHeight, double dpiX, double dpiY, DcPixelFormats pixelFormat)
        {
            PixelFormat format = DcBitmapImage.ToWpfFormat(pixelFormat);
            return new DcBitmapImage(new WriteableBitmap(pixelWidth, pixelHeight, dpiX, dpiY, format, DcBitmapImage.GetPalette(format)));
        }

        public static IBitmapImage CreateFromWindowsBitmap(ImageSource source)
        {
            return new DcBitmapImage((BitmapSource)source);
        }

        /// <summary>
        /// A 32-bit System.Drawing copy of the image with its resolution, which WinForms screens
        /// and the print code draw; null for null.
        /// </summary>
        public static System.Drawing.Bitmap ToDrawingBitmap(IBitmapImage image)
        {
            if (image == null)
            {
                return null;
            }
            var bmp = new System.Drawing.Bitmap(image.PixelWidth, image.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            bmp.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            var data = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, bmp.PixelFormat);
            try
            {
                image.CopyPixels(new DcRectangle(0, 0, bmp.Width, bmp.Height), data.Scan0, data.Stride, data.Stride * data.Height, DcPixelFormats.Format32bppArgb);
            }
            finally
            {
                bmp.UnlockBits(data);
            }
            return bmp;
        }
    }
}
