using System;
using System.ComponentModel;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace Mivolix.Imaging.Filter
{
    /// <summary>
    /// A recognition step run on one page at a time (OCR, barcode, form, MRZ, blank page …). The
    /// host sets its properties, runs ProcessImage and reads the results through GetProperty.
    /// </summary>
    public interface IImageFilter
    {
        Guid Id { get; }
        event ProgressChangedEventHandler ProgressChanged;
        void Cancel();
        void ProcessImage(IBitmapImage bmp);
        void SetFilterProperty(string key, object value);
        int PropertyCount { get; }
        IImageProperty GetProperty(int index);
    }
}
