/*
 * Reads the start of a PNG file to get its pixel size, a GDI+ pixel format and its resolution in
 * dots per inch, without decoding the image. Read checks the file extension and the eight-byte
 * signature, parses the first chunk as IHDR, then walks chunk by chunk until it finds pHYs.
 * Results are stored in public properties, which GetImage packages into an ImageInfo, so GetImage
 * belongs after Read.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace DocumentCapture
{
    class PngInfoReader
    {
        public PngInfoReader()
        {
            // 96 DPI stays as the resolution when Read never reaches a pHYs chunk, for example
            // when the file has none.
            HorizontalResolution = 96;
            VerticalResolution = 96;
        }

        /// <summary>
        /// Builds the result from whatever the properties hold; before Read, Width and Height are
        /// zero and PixelFormat has its default value.
        /// </summary>
        public InfoReaderUtil.ImageInfo GetImage()
        {
            return (new InfoReaderUtil.ImageInfo(new Size(Width, Height),
                                                HorizontalResolution,
                                                VerticalResolution,
                                                PixelFormat));

        }
        /// <summary>
        /// Returns true only when the extension, signature and IHDR checks pass and a nine-byte
        /// pHYs chunk with a non-zero unit byte is found; any exception, such as an unopenable
        /// file, becomes false. Width, Height and PixelFormat may already be set when it returns
        /// false.
        /// </summary>
        public bool Read(string fileName)
        {
            try
            {
                byte[] chunkIdBytes = new byte[4]; //for chunk-names
                // The extension test comes first, so no file is opened for names not ending in
                // .png.
                if (!IsPngFile(fileName))
                {
                    return false;
                }
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    if (!ValidateHeader(fs))
                    {
                        return false;
                    }

                    if (!ReadIHDRChunk(fs))
                    {
                        return false;
                    }

                    long chunkSize;
                    do
                    {
                        // Each chunk starts with a four-byte big-endian length, followed by a
                        // four-byte name, the data and a four-byte CRC.
                        chunkSize = (long)ReadULong(fs);
                        if (chunkSize <= 0)
                        {
                            return false;
                        }
                        fs.Read(chunkIdBytes, 0, 4);
                        if (Is_pHYsChunk(chunkIdBytes))
                        {
                            return ReadpHYsChunk(fs, chunkSize);
                        }
                        // The stream sits just after the name, so skipping the length plus 4
                        // passes the data and CRC; for a 13-byte chunk that is 17 bytes, landing
                        // on the next chunk's length.
                        fs.Seek(chunkSize + 4, SeekOrigin.Current); //Seek to next chunk
                    }
                    while (fs.Position < fs.Length - 1); //Last Chunk is IEND Chunk : IEND Chunk size is 0          
                }
                // Reached when the loop runs out of chunks before finding pHYs.
                return false;
            }
            catch 
            {
                return false;
            }
        }

        private static bool IsPngFile(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            if (string.Compare(extension, ".PNG", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called with the stream just after the pHYs name; its data is two four-byte per-metre
        /// values and one unit byte, hence the required size of 9.
        /// </summary>
        private bool ReadpHYsChunk(FileStream fs, long chunkSize)
        {
            if (chunkSize != 9)
            {
                return false;
            }
            ulong resolutionInMeter = ReadULong(fs);
            // Pixels per metre divided by 100 gives per centimetre, times 2.54 gives per inch:
            // 3780 becomes 37.8, then 96.012, rounded to 96.
            HorizontalResolution = (int)Math.Round(resolutionInMeter / (100.0) * 2.54);
            resolutionInMeter = ReadULong(fs);
            VerticalResolution = (int)Math.Round(resolutionInMeter / (100.0) *2.54);

            // Both resolutions are already stored when a zero unit byte makes this return false.
            if (fs.ReadByte() == 0) //This is unit byte(0 for unknown , 1 for metre)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Expects the stream right after the signature; reads length, name, width, height, bit
        /// depth and colour type, then leaves the stream at the start of the following chunk.
        /// </summary>
        private bool ReadIHDRChunk(FileStream fs)
        {
            long ihdrStartPos = 0;
            long chunkSize = 0;
            const ulong IHDRChunkName = 1229472850;
            //Seek to start of IHDR chunk
            ihdrStartPos = fs.Position;
            chunkSize = (long)ReadULong(fs);
            ulong chunkName = ReadULong(fs);
            if (chunkName != IHDRChunkName)
            {
                return false;
            }
            Width = (int)ReadULong(fs);
            Height = (int)ReadULong(fs);
            int bitDepth = fs.ReadByte();
            int colorType = fs.ReadByte();
        
            // The stream is moved only after a format match: back to the chunk start, then past 8
            // bytes of length and name, the data and 4 bytes of CRC, 25 bytes in all for a 13-byte
            // IHDR.
            if (!ReadPixelFormat(bitDepth, colorType))
            {
                return false;
            }
            //Seek back to first chunk
            fs.Seek(ihdrStartPos, SeekOrigin.Begin);
            //Seek to next chunk = 8 (chunks size and chunkname each 4 bytes) + chunksize + (CRC of Chunk 4bytes)
            fs.Seek(8 + chunkSize + 4, SeekOrigin.Current);
            return true;
        }

        private static bool Is_pHYsChunk(byte[] chunkName)
        {
            if (chunkName[0] == 'p' && chunkName[1] == 'H' && chunkName[2] == 'Y' && chunkName[3] == 's')
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts depth 1 or 8 with colour types 0, 2 and 3, and depth 8 with type 6; any other
        /// pair returns false and leaves PixelFormat unchanged.
        /// </summary>
        private bool ReadPixelFormat(int bitDepth, int colorType)
        {
            if (colorType == 0)
            {
                if (bitDepth == 1)
                {
                    PixelFormat = PixelFormat.Format1bppIndexed;
                    return true;
                }
                if (bitDepth == 8)
                {
                    PixelFormat = PixelFormat.Format8bppIndexed;
                    return true;
                }
            }
            else if (colorType == 2)
            {
                if (bitDepth == 1)
                {
                    PixelFormat = PixelFormat.Format1bppIndexed;
                    return true;
                }
                else if (bitDepth == 8)
                {
                    PixelFormat = PixelFormat.Format24bppRgb;
                    return true;
                }
            }
            else if (colorType == 3)
            {
                if (bitDepth == 1)
                {
                    PixelFormat = PixelFormat.Format1bppIndexed;
                    return true;
                }
                else if (bitDepth == 8)
                {
                    PixelFormat = PixelFormat.Format8bppIndexed;
                    return true;
                }
            }
            else if (colorType == 6)
            {
                if (bitDepth == 8)
                {
                    PixelFormat = PixelFormat.Format32bppArgb;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reading the eight bytes also advances the stream to where ReadIHDRChunk expects the
        /// first chunk.
        /// </summary>
        private static bool ValidateHeader(FileStream fs)
        {
            byte[] pngFirstBytes = new byte[8];
            fs.Read(pngFirstBytes, 0, 8);
            //PNG Specification fixed first bytes to this : 89 50 4E 47 0D 0A 1A 0A
            if (pngFirstBytes[0] == 0x89 && pngFirstBytes[1] == 0x50 && pngFirstBytes[2] == 0x4E
                && pngFirstBytes[3] == 0x47 && pngFirstBytes[4] == 0x0D && pngFirstBytes[5] == 0x0A
                && pngFirstBytes[6] == 0x1A && pngFirstBytes[7] == 0x0A)
            {
                return true;
            }
            return false;
        }

        public PixelFormat PixelFormat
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
        private  ushort ReadUShort(FileStream fs)
        {
            return (ushort)((fs.ReadByte() << 8) | fs.ReadByte());
        }
        private  ulong ReadULong(FileStream fs)
        {
            // Combines four bytes in big-endian order, the byte order PNG uses for chunk lengths
            // and integers.
            return (ulong)((fs.ReadByte() << 24) | (fs.ReadByte() << 16) | (fs.ReadByte() << 8) | fs.ReadByte());
        }
    }
}
