// Stand-in for the MRZ OCR library that the MRZ filter (OcrAbFilter) calls: one call that finds
// the machine readable zone in a grey image and returns its lines. It reads the text with
// InkReader (linked from stubs/Ocrsys) limited to the MRZ characters, and keeps the lines of the
// document type's length: 44 characters (passport, TD3) or 30 (ID card, TD1).
using System;
using System.Collections.Generic;
using OcrStandIn;

namespace MrzOcr
{
    public static class MrzReader
    {
        /// <summary>
        /// mrzType 0 is a passport, 1 an ID card. The lines are returned joined without breaks,
        /// with the rectangle of the inked area; false when no MRZ line is found.
        /// </summary>
        public static bool Read(byte[] gray, int width, int height, int stride, int mrzType, out string text, out int left, out int top, out int right, out int bottom)
        {
            text = string.Empty;
            if (!InkReader.FindInk(gray, width, height, stride, out left, out top, out right, out bottom))
                return false;
            int lineLength = mrzType == 1 ? 30 : 44;
            var lines = new List<string>();
            foreach (string line in InkReader.ReadText(gray, width, height, stride, "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789<").Split('\n'))
            {
                string compact = line.Replace(" ", string.Empty).Trim();
                if (compact.Length == lineLength)
                    lines.Add(compact);
            }
            text = string.Concat(lines);
            return lines.Count > 0;
        }
    }
}
