/*
 * Writes an IBitmapImage to a file or stream as TIFF, PNG or JPEG through the WPF bitmap encoders.
 * The file overload opens the file and hands its stream to the stream overload, which picks a
 * helper by file type. Each helper only names an encoder type for one shared generic routine. That
 * routine copies the image's Bitmap into a WriteableBitmap and saves it as a single frame.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    public class DcBitmapEncoder
    {
        public static void Save(IBitmapImage image, string fileName, ImageFileType fileType, Dictionary<string, string> encoderOptions)
        {
            // FileMode.Create overwrites an existing file, and the using block closes the file
            // even when encoding throws.
            using (var stream = new FileStream(fileName, FileMode.Create))
            {
                Save(image, stream, fileType, encoderOptions);
            }
        }

        public static void Save(IBitmapImage image, Stream stream, ImageFileType fileType, Dictionary<string, string> encoderOptions)
        {
            // A value that matches no case, such as an integer cast to the enum, writes nothing
            // and raises no error.
            switch (fileType)
            {
                case ImageFileType.Tiff:
                    SaveAsTiff(image, stream, encoderOptions);
                    break;
                case ImageFileType.Png:
                    SaveAsPng(image, stream, encoderOptions);
                    break;
                case ImageFileType.Jpeg:
                    SaveAsJpeg(image, stream, encoderOptions);
                    break;
            }
        }

        private static void SaveAsTiff(IBitmapImage image, Stream stream, Dictionary<string, string> encoderOptions)
        {
            SaveAsEncoder<TiffBitmapEncoder>(image, stream, encoderOptions);
        }

        private static void SaveAsPng(IBitmapImage image, Stream stream, Dictionary<string, string> encoderOptions)
        {
            SaveAsEncoder<PngBitmapEncoder>(image, stream, encoderOptions);
        }

        private static void SaveAsJpeg(IBitmapImage image, Stream stream, Dictionary<string, string> encoderOptions)
        {
            SaveAsEncoder<JpegBitmapEncoder>(image, stream, encoderOptions);
        }

        private static void SaveAsEncoder<EncoderType>(IBitmapImage image, Stream stream, Dictionary<string, string> encoderOptions) where EncoderType : BitmapEncoder
        {
            // A new encoder is created on every call, so frames from earlier saves never build up.
            if (Activator.CreateInstance(typeof(EncoderType)) is BitmapEncoder encoder)
            {
                var frame = new WriteableBitmap(image.Bitmap);
                if (frame != null)
                {
                    // Only one frame is added, so a TIFF gets one page however many frames the
                    // image has.
                    encoder.Frames.Add(BitmapFrame.Create(frame));
                    // The stream is left open here, and the caller who supplied it closes it.
                    encoder.Save(stream);
                    frame.Freeze();
                    return;
                }
            }
            throw new NotSupportedException();
        }
    }
}
