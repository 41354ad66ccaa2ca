// Stand-in for the native OCR engine Ocrsys.dll ("MIVOLIX Scan OCR") that YdOcrEngine calls:
// only the engine open, recognise and close calls. Recognition is InkReader's: the inked area of
// the page and the text tesseract reads in it.
using System;
using System.Text;
using OcrStandIn;

namespace Ocrsys
{
    public static class OcrSys
    {
        private static int openEngines;

        public static int OCRSYS_Init(out IntPtr hEngine)
        {
            hEngine = new IntPtr(System.Threading.Interlocked.Increment(ref openEngines));
            return 0;
        }

        /// <summary>
        /// dib is a packed 1- or 8-bit DIB; prm the parameter block (language mode first), which
        /// this stand-in does not need. Returns 0 with the text and its rectangle, 1 when the
        /// image holds no ink.
        /// </summary>
        public static int OCRSYS_Recognize(IntPtr hEngine, IntPtr dib, IntPtr prm, StringBuilder text, out int left, out int top, out int right, out int bottom)
        {
            int width, height;
            byte[] gray = InkReader.DibToGray(dib, out width, out height);
            if (!InkReader.FindInk(gray, width, height, width, out left, out top, out right, out bottom))
                return 1;
            text.Append(InkReader.ReadText(gray, width, height, width, null));
            return 0;
        }

        public static int OCRSYS_Exit(IntPtr hEngine)
        {
            System.Threading.Interlocked.Decrement(ref openEngines);
            return 0;
        }
    }
}
