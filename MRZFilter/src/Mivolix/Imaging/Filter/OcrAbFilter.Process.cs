using System;
using System.ComponentModel;
using Mivolix.DocumentCaptureCore.ImagingCore;
using MrzOcr;

namespace Mivolix.Imaging.Filter
{
    /// <summary>
    /// The recognition half: reads the MRZ of the page, or of the target area, with the MRZ OCR
    /// library.
    /// </summary>
    public partial class OcrAbFilter
    {
        public virtual void ProcessImage(IBitmapImage bmp)
        {
            m_text = string.Empty;
            m_rcDetect = DcRectangle.Empty;
            m_isProcessed = false;

            // The whole page, or the target area given in inches, kept inside the page.
            int x = 0, y = 0, w = bmp.PixelWidth, h = bmp.PixelHeight;
            if (!m_detectAllArea)
            {
                x = Math.Max(0, (int)Math.Round(m_targetRectangle.X * bmp.HorizontalResolution));
                y = Math.Max(0, (int)Math.Round(m_targetRectangle.Y * bmp.VerticalResolution));
                w = Math.Min(bmp.PixelWidth - x, (int)Math.Round(m_targetRectangle.Width * bmp.HorizontalResolution));
                h = Math.Min(bmp.PixelHeight - y, (int)Math.Round(m_targetRectangle.Height * bmp.VerticalResolution));
            }
            if (w > 0 && h > 0)
            {
                byte[] gray = new byte[w * h];
                bmp.CopyPixels(new DcRectangle(x, y, w, h), gray, w, 0, DcPixelFormats.Format8bppGrayScale);
                string text;
                int left, top, right, bottom;
                if (MrzReader.Read(gray, w, h, w, m_mrzType, out text, out left, out top, out right, out bottom))
                {
                    m_text = text;
                    m_rcDetect = new DcRectangle(x + left, y + top, right - left + 1, bottom - top + 1);
                    m_isProcessed = true;
                }
            }
            raise_ProgressChanged(this, new ProgressChangedEventArgs(100, null));
        }
    }
}
