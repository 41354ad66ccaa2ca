namespace Mivolix.DocumentCapture.Engine {
    using System;
    using System.ComponentModel;
    using System.IO;
    using Mivolix.DocumentCaptureCore.ImagingCore;
    using NuOcrSdk;

    /// <summary>
    /// The engine half: opens the SDK once per process, hands it the target area of the page as
    /// an 8bpp DIB and keeps the text and rectangle it returns.
    /// </summary>
    public partial class NuOCREngine {
        /// <summary>
        /// The SDK's folder: "NuOcrSdk" beside this assembly.
        /// </summary>
        private static string GetSDKPath() {
            return Path.Combine(Path.GetDirectoryName(typeof(NuOCREngine).Assembly.Location), "NuOcrSdk");
        }

        private void InitEngine() {
            if (this.m_isInitialized) {
                return;
            }
            lock (m_lockObject) {
                this.m_engineHandle = NuOcr.CreateEngine(GetSDKPath());
                if (this.m_engineHandle == IntPtr.Zero) {
                    throw new NotSupportedException();
                }
                this.m_hEngine = this.m_engineHandle;
                g_initialized = true;
                m_refCount++;
                this.m_isInitialized = true;
            }
        }

        private void DestroyEngine() {
            lock (m_lockObject) {
                if (!this.m_isInitialized) {
                    return;
                }
                NuOcr.DestroyEngine(this.m_engineHandle);
                this.m_engineHandle = IntPtr.Zero;
                this.m_isInitialized = false;
                g_initialized = --m_refCount > 0;
            }
        }

        public virtual unsafe void ProcessImage(IBitmapImage bmp) {
            this.InitEngine();
            this.m_hasText = false;
            this.m_text = string.Empty;
            this.m_rcDetect = DcRectangle.Empty;

            // The SDK is given 8bpp grey, or 1bpp as it stands.
            IBitmapImage bitmap = bmp.PixelFormat == DcPixelFormats.Format1bppIndexed ? bmp : bmp.Clone(DcPixelFormats.Format8bppGrayScale);

            // The target area is in inches; it is turned into pixels and kept inside the page.
            int x = Math.Max(0, (int)(this.m_targetRectangle.X * bitmap.HorizontalResolution));
            int y = Math.Max(0, (int)(this.m_targetRectangle.Y * bitmap.VerticalResolution));
            int w = Math.Min(bitmap.PixelWidth - x, (int)(this.m_targetRectangle.Width * bitmap.HorizontalResolution));
            int h = Math.Min(bitmap.PixelHeight - y, (int)(this.m_targetRectangle.Height * bitmap.VerticalResolution));
            if (w <= 0 || h <= 0) {
                return;
            }

            int bitCount = bitmap.PixelFormat == DcPixelFormats.Format1bppIndexed ? 1 : 8;
            int stride = ((w * bitCount + 31) / 32) * 4;
            int paletteSize = (bitCount == 1 ? 2 : 256) * sizeof(tagRGBQUAD);
            byte[] dib = new byte[sizeof(tagBITMAPINFOHEADER) + paletteSize + stride * h];
            fixed (byte* p = dib) {
                var header = (tagBITMAPINFOHEADER*)p;
                header->biSize = (uint)sizeof(tagBITMAPINFOHEADER);
                header->biWidth = w;
                header->biHeight = -h;
                header->biPlanes = 1;
                header->biBitCount = (ushort)bitCount;
                header->biSizeImage = (uint)(stride * h);
                this.CreatePalette(bitmap, header, (tagRGBQUAD*)(p + sizeof(tagBITMAPINFOHEADER)));
                bitmap.CopyPixels(new DcRectangle(x, y, w, h), dib, stride, sizeof(tagBITMAPINFOHEADER) + paletteSize, DcPixelFormats.DontCare);

                string text;
                int left, top, right, bottom;
                if (NuOcr.Recognize(this.m_engineHandle, (IntPtr)p, this.m_langMode, out text, out left, out top, out right, out bottom)) {
                    this.m_text = text;
                    this.m_rcDetect = new DcRectangle(x + left, y + top, right - left + 1, bottom - top + 1);
                    this.m_hasText = true;
                }
            }
            this.raise_ProgressChanged(this, new ProgressChangedEventArgs(100, null));
        }
    }
}
