/*
 * Reads a PNG file's dimensions, pixel format and resolution by walking its chunks rather than
 * decoding image data. Read checks the eight-byte signature and reads the first chunk's width,
 * height, bit depth and color type. It then steps through later chunks by their big-endian length
 * until it finds the pHYs chunk, whose result becomes Read's result. Width, Height and PixelFormat
 * are set as soon as the first chunk is read, even when Read later returns false, and GetImage
 * packages whatever the properties hold.
 */
using System;
using System.IO;
using DocumentCapture.InfoReaderUtil;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace DocumentCapture
{
    class PngInfoReader
    {
        public PngInfoReader()
        {
            // 96 is kept as the resolution unless a pHYs chunk is read.
            HorizontalResolution = VerticalResolution = 96;
        }

        public IDbImage GetImage()
        {
            return new InfoReaderUtil.ImageInfo(new DcSize((int)Width, (int)Height), 
                    HorizontalResolution,
                    VerticalResolution,
                    PixelFormat);

        }
        /// <summary>
        /// Returns true only when a pHYs chunk of valid size with a nonzero unit is found. Reaching
        /// the end of the file, finding a zero-length chunk, or any exception returns false.
        /// </summary>
        public bool Read(string fileName)
        {
            try
            {

                byte[] chunkName = new byte[4];


                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Png Head
                    if (!ValidateHeader(fs))
                    {
                        return false;
                    }


                    // First Chunk must be IHDR Chunk
                    if (!ReadIHDRChunk(fs))
                    {
                        return false;
                    }

                    do
                    {

                        // Each chunk starts with a four-byte length that covers only its data. A
                        // chunk with no data ends the search with false, so chunks after it are
                        // not examined.
                        var chunkSize = (long)ReadULong(fs);
                        if (chunkSize <= 0)
                        {
                            return false;
                        }


                        // The name follows the length. If it does not match, skipping the data
                        // plus the four CRC bytes lands on the next chunk's length; for a 21-byte
                        // chunk that is 25 bytes.
                        fs.Read(chunkName, 0, 4);

                        // pHYsチャンク
                        if (Is_pHYsChunk(chunkName))
                        {
                            // The stream is now at the chunk data, which ReadpHYsChunk reads
                            // directly.
                            return ReadpHYsChunk(fs, (long)chunkSize);
                        }

                        // チャンクサイズ＋チャンクCRC(4byte)分進める
                        fs.Seek((long)(chunkSize + 4), System.IO.SeekOrigin.Current);

                    } while (fs.Position < fs.Length - 1);


                    return false;
                }
            }
            catch
            {
            }

            return false;
        }

        static private bool IsPngFile(string fileName)
        {
            string ext = Path.GetExtension(fileName);
            bool isJpeg = (string.Compare(ext, ".PNG", StringComparison.OrdinalIgnoreCase) == 0);
            return isJpeg;
        }


        private bool ReadpHYsChunk(FileStream fs, Int64 chunkSize)
        {
            // The chunk must hold exactly two four-byte values and one unit byte, nine bytes in
            // all.
            if (chunkSize != 9)
            {
                return false;
            }

            // Values are taken as pixels per metre: dividing by 100 gives pixels per centimetre
            // and multiplying by 2.54 gives pixels per inch, so 11811 becomes 299.9994 and rounds
            // to 300.
            HorizontalResolution = (int)Math.Round(ReadULong(fs) / 100.0 * 2.54);
            VerticalResolution = (int)Math.Round(ReadULong(fs) / 100.0 * 2.54);

            int unitSpecifier = fs.ReadByte();
            // Unit 0 gives the values no known unit; the properties have already been overwritten,
            // but Read reports false.
            if (unitSpecifier == 0)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Called with the stream at the first chunk's length field. After reading the fields, it
        /// seeks back there and then forward by 8 + length + 4, passing the length and name fields,
        /// the data and the CRC. With the usual 13-byte data that is 25 bytes, leaving the stream
        /// at the next chunk.
        /// </summary>
        private bool ReadIHDRChunk(FileStream fs)
        {
            Int64 chunkSize;
            Int64 currentPos = 0;
            currentPos = fs.Position;


            chunkSize = (Int64)ReadULong(fs);

            // The name field is compared as one big-endian four-byte value against the constant; a
            // mismatch means the first chunk is not the expected header chunk.
            if (ReadULong(fs) != 0x49484452)
            {
                return false;
            }

            Width = (int)ReadULong(fs);
            Height = (int)ReadULong(fs);
            int bitDepth = fs.ReadByte();
            int colorType = fs.ReadByte();

            // Width and Height are already set when this rejects the color settings.
            if (!ReadPixelFormat(bitDepth, colorType))
            {
                return false;
            }


            fs.Seek(currentPos, SeekOrigin.Begin);
            fs.Seek((long)(8 + chunkSize + 4), System.IO.SeekOrigin.Current);

            return true;
        }

        static private bool Is_pHYsChunk(byte[] chunkName)
        {
            return ((chunkName[0] == 0x70)
                && (chunkName[1] == 0x48)
                && (chunkName[2] == 0x59)
                && (chunkName[3] == 0x73));
        }


        /// <summary>
        /// Maps only these combinations: color type 0, 2 or 3 at depth 1 to 1bpp indexed; type 0 or
        /// 3 at depth 8 to 8bpp grayscale; type 2 at depth 8 to 24bpp RGB; and type 6 at depth 8 to
        /// 32bpp ARGB. Every other combination, including any 16-bit depth and color type 4,
        /// returns false.
        /// </summary>
        private bool ReadPixelFormat(int bitDepth, int colorType)
        {

            /*  Color  Allowed    Interpretation
                Type   Bit Depths
               
                0       1,2,4,8,16  Each pixel is a grayscale sample.
               
                2       8,16        Each pixel is an R,G,B triple.
                3       1,2,4,8     Each pixel is a palette index;
                                       a PLTE chunk must appear.
                4       8,16        Each pixel is a grayscale sample,
                                       followed by an alpha sample.
                6       8,16        Each pixel is an R,G,B triple,
                                       followed by an alpha sample.
            */


            if (colorType == 0)
            {
                if (bitDepth == 1)
                {
                    PixelFormat = DcPixelFormats.Format1bppIndexed;
                    return true;
                }
                if (bitDepth == 8)
                {
                    PixelFormat = DcPixelFormats.Format8bppGrayScale;
                    return true;
                }
            }
            else if (colorType == 2)
            {
                if (bitDepth == 1)
                {
                    PixelFormat = DcPixelFormats.Format1bppIndexed;
                    return true;
                }
                if (bitDepth == 8)
                {
                    PixelFormat = DcPixelFormats.Format24bppRgb;
                    return true;
                }
            }
            else if (colorType == 3)
            {
                if (bitDepth == 1)
                {
                    PixelFormat = DcPixelFormats.Format1bppIndexed;
                    return true;
                }
                if (bitDepth == 8)
                {
                    PixelFormat = DcPixelFormats.Format8bppGrayScale;
                    return true;
                }
            }
            else if (colorType == 6)
            {
                if (bitDepth == 8)
                {
                    PixelFormat = DcPixelFormats.Format32bppArgb;
                    return true;
                }
            }


            return false;
        }

        /// <summary>
        /// Reads the first eight bytes and requires them to match the fixed PNG signature; a file
        /// shorter than eight bytes leaves zeros in the buffer and fails.
        /// </summary>
        static private bool ValidateHeader(FileStream fs)
        {
            byte[] header = new byte[8];

            fs.Read(header, 0, 8);

            if ((header[0] == 0x89)
                && (header[1] == 0x50)
                && (header[2] == 0x4E)
                && (header[3] == 0x47)
                && (header[4] == 0x0D)
                && (header[5] == 0x0A)
                && (header[6] == 0x1A)
                && (header[7] == 0x0A))
            {
                return true;
            }

            return false;
        }

        public Mivolix.DocumentCaptureCore.ImagingCore.DcPixelFormats PixelFormat
        {
            get;
            set;
        }

        public int VerticalResolution
        {
            get;
            set;
        }
        public int HorizontalResolution
        {
            get;
            set;
        }

        public int Width
        {
            get;
            set;
        }
        public int Height
        {
            get;
            set;
        }

        private ushort ReadUShort(FileStream fs)
        {
            return (ushort)((fs.ReadByte() << 8) | fs.ReadByte());
        }

        private ulong ReadULong(FileStream fs)
        {
            // Big-endian: the bytes 0x00 0x00 0x2E 0x23 give 11811.
            return (ulong)((fs.ReadByte() << 24) | (fs.ReadByte() << 16) | (fs.ReadByte() << 8) | fs.ReadByte());
        }

    }
}
