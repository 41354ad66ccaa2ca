/*
 * Wraps three TransformFilter operations behind IImageTransform so callers can apply them all
 * through DoCommand: automatic deskew, deskew by a given angle, and automatic rotation. Each call
 * builds a fresh filter and freezes the bitmap it returns.
 */
using System;
using System.Windows;
using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.Imaging.Filter;

namespace DocumentCapture {
    class AutoDeskewTransform : IImageTransform {
        public AutoDeskewTransform() {
        }

        public IBitmapImage DoCommand(IBitmapImage img) {
            var tfilter = new TransformFilter();
            IBitmapImage rdImg = tfilter.AutoDeskewImage(img);

            // A null result from the filter is returned as null. Otherwise the bitmap is frozen
            // before it is handed back.
            rdImg?.Freeze();
            return rdImg;
        }

        public event EventHandler RequestMemory;
    }

    class ManualDeskewTransform : IImageTransform {
        int angle;
        public ManualDeskewTransform(int angle) {
            this.angle = angle;
        }

        public IBitmapImage DoCommand(IBitmapImage img) {
            var tfilter = new TransformFilter();
            // The stored angle is negated before the call, so a value of 3 asks the filter to
            // deskew by -3.
            IBitmapImage rdImg = tfilter.DeSkewImage(img, -angle);
            rdImg.Freeze();

            return rdImg;
        }

        public event EventHandler RequestMemory;
    }

    class AutoRotateTransform : IImageTransform {
        public AutoRotateTransform() {
        }

        public IBitmapImage DoCommand(IBitmapImage img) {
            var tfilter = new TransformFilter();
            IBitmapImage rdImg = tfilter.AutoRotateImage(img);

            rdImg?.Freeze();
            return rdImg;
        }

        public event EventHandler RequestMemory;
    }
}
