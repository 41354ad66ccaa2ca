using System;
using System.ComponentModel;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace Mivolix.Imaging.Filter
{
    /// <summary>
    /// Decides whether a page is blank from its pixels: the share of dark pixels inside the page,
    /// less a margin where scanner edges and punch holes show, is compared with a limit that
    /// rises with the detection level. A blank page reports one property with the text
    /// "&lt;Blank Page&gt;"; any other page reports none.
    /// </summary>
    public class BlankPageFilter : IImageFilter
    {
        /// <summary>
        /// Largest share of dark pixels a blank page may hold, by detection level (Off, Low,
        /// Medium, High). Off never finds a blank page.
        /// </summary>
        private static readonly double[] InkLimits = { -1, 0.0005, 0.002, 0.005 };

        /// <summary>
        /// Share of each side left out of the count.
        /// </summary>
        private const double Margin = 0.05;

        private int detectionLevel = 1;
        private BlankPageProperty property;

        public Guid Id => new Guid("1FE376E5-5B85-4C28-BA2A-2636CE21B435");

        public event ProgressChangedEventHandler ProgressChanged;

        public int PropertyCount => property != null ? 1 : 0;

        public void Cancel()
        {
        }

        public IImageProperty GetProperty(int index)
        {
            return property;
        }

        public void SetFilterProperty(string key, object value)
        {
            if (key == "Prop_DetectionLevel" && value is int level)
            {
                detectionLevel = Math.Max(0, Math.Min(InkLimits.Length - 1, level));
            }
        }

        public void ProcessImage(IBitmapImage bmp)
        {
            property = null;
            int width = bmp.PixelWidth;
            int height = bmp.PixelHeight;
            int left = (int)(width * Margin), top = (int)(height * Margin);
            int w = width - 2 * left, h = height - 2 * top;
            if (w > 0 && h > 0)
            {
                var row = new byte[w];
                long dark = 0;
                for (int y = 0; y < h; y++)
                {
                    bmp.CopyPixels(new DcRectangle(left, top + y, w, 1), row, w, 0, DcPixelFormats.Format8bppGrayScale);
                    foreach (byte value in row)
                    {
                        if (value < 128) dark++;
                    }
                }
                if (IsBlank(dark, (long)w * h, detectionLevel))
                {
                    property = new BlankPageProperty();
                }
            }
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, null));
        }

        /// <summary>
        /// True when the dark pixels are no more than the level's share of all counted pixels.
        /// </summary>
        public static bool IsBlank(long darkPixels, long totalPixels, int detectionLevel)
        {
            return darkPixels <= totalPixels * InkLimits[detectionLevel];
        }

        private class BlankPageProperty : IImageProperty
        {
            public object GetData(string keyName)
            {
                return keyName == "Text" ? "<Blank Page>" : null;
            }
        }
    }
}
