/*
 * Reads a JPEG file's dimensions, pixel format and resolution by walking its marker segments
 * rather than decoding image data. Read opens the file and checks for the SOI marker, then loops
 * over markers: a frame (SOF) or APP0 marker is handed to its reader, which fills the properties
 * and puts the stream back at the segment's length field, and each segment is then skipped by its
 * length. Read returns true once both segments have been seen. GetImage packages the stored
 * values, so it belongs after a successful Read.
 */
using System;
using System.IO;
using DocumentCapture.InfoReaderUtil;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace DocumentCapture
{
    class JpegInfoReader
    {
        private static ushort APP0 = 0xffe0;

        private static ushort SOI = 0xffd8;

        private static ushort EOI = 0xffd9;

        public JpegInfoReader()
        {
            // Resolution stays 96 unless the APP0 density unit is inches or centimetres, since
            // ReadResolution leaves it untouched for any other unit.
            HorizontalResolution = VerticalResolution = 96;
        }

        public Mivolix.DocumentCaptureCore.ImagingCore.DcPixelFormats PixelFormat { get; set; }

        public int VerticalResolution { get; set; }

        public int HorizontalResolution { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// isTemporary skips the extension check, so a file with any name is judged on content
        /// alone. Any exception, including InvalidDataException from the segment readers or an I/O
        /// error, is swallowed and reported as false.
        /// </summary>
        public bool Read(string fileName, bool isTemporary = false)
        {
            try
            {
                if (!isTemporary)
                {
                    if (!IsJpegFile(fileName))
                    {
                        return false;
                    }
                }


                ushort chunkSize = 0;

                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    ushort marker = ReadUShort(fs);

                    bool isFoundSOF = false;

                    bool isFoundApp0 = false;

                    if (marker != SOI)
                    {
                        return false;
                    }

                    do
                    {
                        marker = ReadUShort(fs);
                        // Both readers return with the stream at the segment's length field, so
                        // the length read and skip below still apply to these segments.
                        if (IsSOFMarker(marker))
                        {
                            ReadSOF(fs);
                            isFoundSOF = true;
                        }
                        if (marker == APP0)
                        {
                            ReadApp0(fs);
                            isFoundApp0 = true;
                        }

                        // The search continues until both segments are found, so either may come
                        // first in the file.
                        if (isFoundSOF && isFoundApp0)
                        {
                            break;
                        }

                        // Reaching EOI before both segments are found means the file lacks one of
                        // them.
                        if (marker == EOI)
                        {
                            return false;
                        }

                        chunkSize = ReadUShort(fs);
                        // The length counts its own two bytes, so a value of 2 or less is
                        // rejected; a length of 16, for example, skips the 14 bytes that follow.
                        if (chunkSize <= 2)
                        {
                            return false;
                        }

                        fs.Seek(chunkSize - 2, SeekOrigin.Current);

                    } while (fs.Position < fs.Length - 1);

                    if (!(isFoundSOF && isFoundApp0))
                    {
                        return false;
                    }

                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
        private static bool IsSOFMarker(ushort marker)
        {
            // Accepts markers 0xFFC0 to 0xFFCF except 0xFFC4, 0xFFC8 and 0xFFCC, which fall in
            // that range but are not frame headers.
            return marker >= 0xFFC0 &&
                   marker <= 0xffCF &&
                   marker != 0xFFC4 &&
                   marker != 0xffC8 &&
                   marker != 0xFFCC;
        }

        private static bool IsJpegFile(string fileName)
        {
            // The comparison ignores case, so .jpg, .JPEG and .Jfif all pass; a name with no
            // extension yields an empty string and fails.
            string ext = Path.GetExtension(fileName);
            bool isJpeg = (string.Compare(ext, ".JPG", StringComparison.OrdinalIgnoreCase) == 0);
            isJpeg = isJpeg || (string.Compare(ext, ".JPEG", StringComparison.OrdinalIgnoreCase) == 0);
            isJpeg = isJpeg || (string.Compare(ext, ".JFIF", StringComparison.OrdinalIgnoreCase) == 0);
            isJpeg = isJpeg || (string.Compare(ext, ".JPE", StringComparison.OrdinalIgnoreCase) == 0);
            return isJpeg;
        }

        public IDbImage GetImage()
        {
            return new InfoReaderUtil.ImageInfo(new DcSize(Width, Height), HorizontalResolution, VerticalResolution, PixelFormat);
        }

        /// <summary>
        /// Called with the stream just past the APP0 marker. It reads the length, checks the five
        /// identifier bytes, skips two version bytes, reads the density fields, and then seeks back
        /// so that Read's length read sees this segment's length.
        /// </summary>
        private long ReadApp0(FileStream fs)
        {
            byte[] buf = new byte[16];

            long currentPos = fs.Position;

            ushort chunkSize = ReadUShort(fs);

            fs.Read(buf, 0, 5);
            // A non-matching identifier throws, which Read catches and turns into false.
            if (!IsJFIF(buf))
            {
                throw new InvalidDataException();
            }

            ReadUShort(fs);

            ReadResolution(fs);

            fs.Seek(currentPos, SeekOrigin.Begin);

            return currentPos;
        }

        private void ReadResolution(FileStream fs)
        {
            // Unit 1 stores the densities as dots per inch. Unit 2 treats them as dots per
            // centimetre and multiplies by 2.54, so 118 becomes 299.72 and rounds to 300. Any
            // other unit keeps the current values.
            int densityUnit = fs.ReadByte();
            if (densityUnit == 0x01)
            {
                HorizontalResolution = ReadUShort(fs);
                VerticalResolution = ReadUShort(fs);
                return;
            }
            else if (densityUnit == 0x02)
            {
                HorizontalResolution = (int)Math.Round(ReadUShort(fs) * 2.54);
                VerticalResolution = (int)Math.Round(ReadUShort(fs) * 2.54);
            }

            return;
        }

        private static bool IsJFIF(byte[] buf)
        {
            bool result = false;

            if ((buf[0] == 0x4A) &&
                (buf[1] == 0x46) &&
                (buf[2] == 0x49) &&
                (buf[3] == 0x46) &&
                (buf[4] == 0x00))
            {
                result = true;
            }

            return result;
        }


        /// <summary>
        /// Called just past the frame marker. Skipping three bytes passes the two-byte length and
        /// the one-byte precision, leaving height first and then width to be read.
        /// </summary>
        private long ReadSOF(FileStream fs)
        {
            long startOffset = fs.Position;

            //SOF marker + length
            fs.Seek(3, SeekOrigin.Current); //  access precision bit

            Height = ReadUShort(fs);

            Width = ReadUShort(fs);

            int numOfComponents = fs.ReadByte();

            // Only one or three components are mapped; any other count throws and Read returns
            // false.
            switch (numOfComponents)
            {
                case 0x01: // Mono
                    PixelFormat = DcPixelFormats.Format8bppGrayScale;
                    break;
                case 0x03: // RGB or YCC/PhotoYCC
                    PixelFormat = DcPixelFormats.Format24bppRgb;
                    break;
                default:
                    throw new InvalidDataException();
            }

            // Restoring the start position lets Read take the segment length and skip the body, as
            // it does for any other segment.
            fs.Seek(startOffset, SeekOrigin.Begin);

            return startOffset;
        }

        private ushort ReadUShort(FileStream fs)
        {
            // Big-endian: the first byte is the high byte, so 0x01 followed by 0x2C gives 300.
            return (ushort)((fs.ReadByte() << 8) | fs.ReadByte());
        }
    }


}
