using System;
using System.ComponentModel;
using System.Text;
using Mivolix.DocumentCaptureCore.ImagingCore;
using Ocrsys;

namespace Mivolix.DocumentCapture.Engine
{
    /// <summary>
    /// The engine half: opens OCRSYS once per process, hands it the target area of the page as a
    /// 1bpp/8bpp DIB and keeps the text and rectangle it returns.
    /// </summary>
    public partial class YdOCREngine
    {
        private void InitEngine()
        {
            if (m_isInitialized)
                return;
            lock (m_lockObject)
            {
                if (!g_initialized)
                {
                    IntPtr handle;
                    if (OcrSys.OCRSYS_Init(out handle) != 0)
                        throw new NotSupportedException();
                    m_hEngine = handle;
                    g_initialized = true;
                }
                m_refCount++;
                m_isInitialized = true;
            }
        }

        private void DestroyEngine()
        {
            lock (m_lockObject)
            {
                if (!m_isInitialized)
                    return;
                m_isInitialized = false;
                // The last instance closes the engine.
                if (--m_refCount == 0 && g_initialized)
                {
                    OcrSys.OCRSYS_Exit(m_hEngine);
                    g_initialized = false;
                }
            }
        }

        public virtual unsafe void ProcessImage(IBitmapImage bmp)
        {
            InitEngine();
            m_hasText = false;
            m_text = string.Empty;
            m_rcDetect = DcRectangle.Empty;

            // OCRSYS reads 1bpp and 8bpp only; any other page is read as 8bpp grey.
            IBitmapImage bitmap = bmp;
            if (bmp.PixelFormat != DcPixelFormats.Format1bppIndexed && bmp.PixelFormat != DcPixelFormats.Format8bppIndexed)
                bitmap = bmp.Clone(DcPixelFormats.Format8bppGrayScale);

            // The target area is in inches; it is turned into pixels and kept inside the page.
            int x = Math.Max(0, (int)(m_targetRectangle.X * bitmap.HorizontalResolution));
            int y = Math.Max(0, (int)(m_targetRectangle.Y * bitmap.VerticalResolution));
            int w = Math.Min(bitmap.PixelWidth - x, (int)(m_targetRectangle.Width * bitmap.HorizontalResolution));
            int h = Math.Min(bitmap.PixelHeight - y, (int)(m_targetRectangle.Height * bitmap.VerticalResolution));
            if (w <= 0 || h <= 0)
                return;

            int bitCount = bitmap.PixelFormat == DcPixelFormats.Format1bppIndexed ? 1 : 8;
            int stride = ((w * bitCount + 31) / 32) * 4;
            int paletteSize = (bitCount == 1 ? 2 : 256) * sizeof(tagRGBQUAD);
            byte[] dib = new byte[sizeof(tagBITMAPINFOHEADER) + paletteSize + stride * h];
            fixed (byte* p = dib)
            {
                var header = (tagBITMAPINFOHEADER*)p;
                header->biSize = (uint)sizeof(tagBITMAPINFOHEADER);
                header->biWidth = w;
                header->biHeight = -h;
                header->biPlanes = 1;
                header->biBitCount = (ushort)bitCount;
                header->biSizeImage = (uint)(stride * h);
                header->biXPelsPerMeter = (int)(bitmap.HorizontalResolution * 10000 / 254);
                header->biYPelsPerMeter = (int)(bitmap.VerticalResolution * 10000 / 254);
                CreatePalette(bitmap, header, (tagRGBQUAD*)(p + sizeof(tagBITMAPINFOHEADER)));
                bitmap.CopyPixels(new DcRectangle(x, y, w, h), dib, stride, sizeof(tagBITMAPINFOHEADER) + paletteSize, DcPixelFormats.DontCare);

                PRMINFO_t prm = new PRMINFO_t { nLangMode = m_langMode, nMaxLength = m_nMaxLength };
                SetLangMode(&prm);
                var text = new StringBuilder();
                int left, top, right, bottom;
                if (OcrSys.OCRSYS_Recognize(m_hEngine, (IntPtr)p, (IntPtr)(&prm), text, out left, out top, out right, out bottom) == 0)
                {
                    m_text = text.ToString();
                    m_rcDetect = new DcRectangle(x + left, y + top, right - left + 1, bottom - top + 1);
                    m_hasText = true;
                }
            }
            raise_ProgressChanged(this, new ProgressChangedEventArgs(100, null));
        }
    }
}
