// Stand-in for the multi-language OCR SDK that NuOcrEngine calls: only the engine create,
// recognise and destroy calls. Recognition is InkReader's (linked from stubs/Ocrsys): the inked
// area of the page and the text tesseract reads in it.
using System;
using OcrStandIn;

namespace NuOcrSdk
{
    public static class NuOcr
    {
        /// <summary>
        /// Opens an engine on the SDK folder; IntPtr.Zero when the folder is missing.
        /// </summary>
        public static IntPtr CreateEngine(string sdkPath)
        {
            return System.IO.Directory.Exists(sdkPath) ? new IntPtr(1) : IntPtr.Zero;
        }

        /// <summary>
        /// dib is a packed 1- or 8-bit DIB, language the SDK's language number (0-42). False when
        /// the image holds no ink.
        /// </summary>
        public static bool Recognize(IntPtr engine, IntPtr dib, int language, out string text, out int left, out int top, out int right, out int bottom)
        {
            int width, height;
            byte[] gray = InkReader.DibToGray(dib, out width, out height);
            text = string.Empty;
            if (!InkReader.FindInk(gray, width, height, width, out left, out top, out right, out bottom))
                return false;
            text = InkReader.ReadText(gray, width, height, width, null);
            return true;
        }

        public static void DestroyEngine(IntPtr engine)
        {
        }
    }
}
