/*
 * Describes a bitmap that can have several frames, with pixels read and written over rectangles as
 * managed arrays or raw pointers. It can also be converted to another pixel format, resized and
 * drawn into. Its WPF BitmapSource is exposed for encoding, and it can be disposed and cloned.
 */
using System;
using System.Windows.Media.Imaging;

namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    public interface IBitmapImage : IDisposable, ICloneable
    {
        IDisposable CreateBitmapLock();

        int FrameCount { get; }
        DcPixelFormats PixelFormat { get; }
        BitmapSource Bitmap { get; }
        float HorizontalResolution { get; }
        float VerticalResolution { get; }
        int PixelWidth { get; }
        int PixelHeight { get; }

        void WritePixels(DcRectangle targetRect, byte[] buffer, int bufferStride);
        void CopyPixels(DcRectangle sourceRect, byte[] pixels, int stride, int offset, DcPixelFormats pixelFormat);

        /// <summary>
        /// The pointer overloads take an explicit buffer size because raw memory carries no length
        /// of its own.
        /// </summary>
        void WritePixels(DcRectangle targetRect, IntPtr buffer, int bufferSize, int bufferStride);
        void CopyPixels(DcRectangle sourceRect, IntPtr pixels, int stride, int bufferSize, DcPixelFormats pixelFormat);

        int SelectActiveFrame(int frameIndex);
        DcSize Size { get; }
        IBitmapImage Clone(DcPixelFormats pixelFormat);
        void Freeze();
        int BackBufferStride { get; }
        IntPtr BackBuffer { get; }
        IBitmapImage ResizeImage(int pixelWidth, int pixelHeight, DcBitmapScalingMode scalingMode);
        void Render(IBitmapImage image, DcRectangle target, DcRectangle src);
    }
}
