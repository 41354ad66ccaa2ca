// Stand-in part shared by the OCR engine stand-ins (Ocrsys, NuOcrSdk, MrzOcr): instead of an OCR
// engine's recognition it finds the inked area of an 8-bit grey image itself and reads the text
// in it with the `tesseract` command of Debian's tesseract-ocr package, when that is installed.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace OcrStandIn
{
    public static class InkReader
    {
        /// <summary>
        /// The bounding box of all pixels darker than mid-grey; false on a page with no ink.
        /// </summary>
        public static bool FindInk(byte[] gray, int width, int height, int stride, out int left, out int top, out int right, out int bottom)
        {
            left = width; top = height; right = -1; bottom = -1;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (gray[y * stride + x] < 128)
                    {
                        left = Math.Min(left, x); right = Math.Max(right, x);
                        top = Math.Min(top, y); bottom = Math.Max(bottom, y);
                    }
                }
            }
            return right >= 0;
        }

        /// <summary>
        /// The text tesseract reads in the image, or an empty string when the command is missing
        /// or fails. whitelist limits the characters it may return; null allows all.
        /// </summary>
        public static string ReadText(byte[] gray, int width, int height, int stride, string whitelist)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pgm");
            try
            {
                // The image goes on a 10-pixel white margin: tesseract reads little or nothing of
                // ink that touches the edge, as in a target area cut to the ink box.
                int margin = 10, paddedWidth = width + 2 * margin, paddedHeight = height + 2 * margin;
                byte[] padded = new byte[paddedWidth * paddedHeight];
                for (int i = 0; i < padded.Length; i++)
                    padded[i] = 255;
                for (int y = 0; y < height; y++)
                    Buffer.BlockCopy(gray, y * stride, padded, (y + margin) * paddedWidth + margin, width);
                using (var stream = new FileStream(file, FileMode.Create))
                {
                    byte[] header = Encoding.ASCII.GetBytes("P5\n" + paddedWidth + " " + paddedHeight + "\n255\n");
                    stream.Write(header, 0, header.Length);
                    stream.Write(padded, 0, padded.Length);
                }
                string args = "\"" + file + "\" stdout --psm 6" + (whitelist == null ? "" : " -c tessedit_char_whitelist=" + whitelist);
                var info = new ProcessStartInfo("tesseract", args)
                {
                    UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true
                };
                using (Process process = Process.Start(info))
                {
                    process.ErrorDataReceived += (s, e) => { };
                    process.BeginErrorReadLine();
                    string text = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return process.ExitCode == 0 ? text.Trim() : string.Empty;
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return string.Empty;
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Reads a packed DIB (BITMAPINFOHEADER, palette, rows padded to 4 bytes, bottom-up unless
        /// the height is negative) of 1 or 8 bits per pixel into 8-bit grey, one byte per pixel.
        /// </summary>
        public static byte[] DibToGray(IntPtr dib, out int width, out int height)
        {
            width = System.Runtime.InteropServices.Marshal.ReadInt32(dib, 4);
            int rawHeight = System.Runtime.InteropServices.Marshal.ReadInt32(dib, 8);
            height = Math.Abs(rawHeight);
            int bitCount = System.Runtime.InteropServices.Marshal.ReadInt16(dib, 14);
            int colors = System.Runtime.InteropServices.Marshal.ReadInt32(dib, 32);
            int headerSize = System.Runtime.InteropServices.Marshal.ReadInt32(dib, 0);
            int srcStride = ((width * bitCount + 31) / 32) * 4;
            var palette = new byte[colors];
            for (int i = 0; i < colors; i++)
            {
                // RGBQUAD is blue, green, red, reserved; grey is their mean.
                IntPtr q = dib + headerSize + i * 4;
                palette[i] = (byte)((System.Runtime.InteropServices.Marshal.ReadByte(q) + System.Runtime.InteropServices.Marshal.ReadByte(q, 1) + System.Runtime.InteropServices.Marshal.ReadByte(q, 2)) / 3);
            }
            IntPtr bits = dib + headerSize + colors * 4;
            var gray = new byte[width * height];
            for (int y = 0; y < height; y++)
            {
                int row = rawHeight < 0 ? y : height - 1 - y;
                for (int x = 0; x < width; x++)
                {
                    int index = bitCount == 1
                        ? (System.Runtime.InteropServices.Marshal.ReadByte(bits, row * srcStride + x / 8) >> (7 - x % 8)) & 1
                        : System.Runtime.InteropServices.Marshal.ReadByte(bits, row * srcStride + x);
                    gray[y * width + x] = index < colors ? palette[index] : (byte)index;
                }
            }
            return gray;
        }
    }
}
