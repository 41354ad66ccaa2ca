/*
 * Rotates a bitmap by a fixed angle with WPF's TransformedBitmap, then wraps the frozen result
 * back into an IBitmapImage.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace DocumentCapture {
    class RotateCommandImpl : IImageTransform {
        double angle;
        public RotateCommandImpl(double angle) {
            this.angle = angle;
        }

        public IBitmapImage DoCommand(IBitmapImage img) {
            TransformedBitmap transBmp = new TransformedBitmap();
            transBmp.BeginInit();
            transBmp.Source = img.Bitmap;
            RotateTransform transform;
            // TransformedBitmap accepts only rotations in steps of 90 degrees, so an angle such as
            // 45 fails.
            transform = new RotateTransform(angle);
            transBmp.Transform = transform;
            transBmp.EndInit();
            transBmp.Freeze();
            BitmapFrame frame = BitmapFrame.Create(transBmp);
            frame.Freeze();
            return DcBitmapFactory.CreateFromWindowsBitmap(frame);
        }
    }
}
