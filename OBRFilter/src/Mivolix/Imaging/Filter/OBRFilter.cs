using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Mivolix.DocumentCaptureCore.ImagingCore;
using ZXing;
using ZXing.Common;
using ZXing.Datamatrix;

namespace Mivolix.Imaging.Filter
{
    /// <summary>
    /// Reads the barcodes of the enabled types on the page, or in its target area, with ZXing.
    /// Each barcode found is one property: "Text", "Rectangle" (pixels), "DetectedArea" (the
    /// four corners, clockwise from the top left) and "SymbolType" (the core's number for its type).
    /// </summary>
    public class OBRFilter : IImageFilter
    {
        /// <summary>
        /// The "…_Enabled" keys and the barcode formats each one turns on.
        /// </summary>
        private static readonly Dictionary<string, BarcodeFormat[]> TypeKeys = new Dictionary<string, BarcodeFormat[]>
        {
            { "CODABAR_Enabled", new[] { BarcodeFormat.CODABAR } },
            { "CODE128_Enabled", new[] { BarcodeFormat.CODE_128 } },
            { "CODE39_Enabled", new[] { BarcodeFormat.CODE_39 } },
            { "ITF_Enabled", new[] { BarcodeFormat.ITF } },
            { "PDF417_Enabled", new[] { BarcodeFormat.PDF_417 } },
            { "QR_Enabled", new[] { BarcodeFormat.QR_CODE } },
            { "UPC_Enabled", new[] { BarcodeFormat.UPC_A, BarcodeFormat.UPC_E, BarcodeFormat.EAN_13, BarcodeFormat.EAN_8 } },
            { "DataMatrix_Enabled", new[] { BarcodeFormat.DATA_MATRIX } },
        };

        /// <summary>
        /// The core's symbol type number of each format (its ESDL_SYMBOLOGY values).
        /// </summary>
        private static readonly Dictionary<BarcodeFormat, int> SymbolTypes = new Dictionary<BarcodeFormat, int>
        {
            { BarcodeFormat.CODABAR, 1 }, { BarcodeFormat.CODE_128, 2 }, { BarcodeFormat.CODE_39, 4 }, { BarcodeFormat.ITF, 16 },
            { BarcodeFormat.PDF_417, 512 }, { BarcodeFormat.QR_CODE, 256 }, { BarcodeFormat.UPC_A, 65544 }, { BarcodeFormat.UPC_E, 131080 },
            { BarcodeFormat.EAN_13, 524296 }, { BarcodeFormat.EAN_8, 262152 }, { BarcodeFormat.DATA_MATRIX, 4096 },
        };

        private readonly HashSet<string> enabledTypes = new HashSet<string>(TypeKeys.Keys);
        private bool allTypes = true;
        private bool detectAllArea = true;
        private DcRectangleF targetArea = DcRectangleF.Empty;
        private readonly List<BarcodeProperty> properties = new List<BarcodeProperty>();

        public Guid Id => new Guid("7D6A5C4E-2F1B-4E8A-9C3D-0B1A2F3E4D5C");

        public event ProgressChangedEventHandler ProgressChanged;

        public int PropertyCount => properties.Count;

        public void Cancel()
        {
        }

        public IImageProperty GetProperty(int index)
        {
            return index >= 0 && index < properties.Count ? properties[index] : null;
        }

        public void SetFilterProperty(string key, object value)
        {
            if (key == "DetectAllArea_Enabled" && value is bool all)
                detectAllArea = all;
            else if (key == "TargetArea" && value is DcRectangleF area)
                targetArea = area;
            else if (key == "AllType_Enabled" && value is bool allTypesEnabled)
                allTypes = allTypesEnabled;
            else if (TypeKeys.ContainsKey(key) && value is bool enabled)
            {
                if (enabled) enabledTypes.Add(key); else enabledTypes.Remove(key);
            }
        }

        /// <summary>
        /// The formats to look for: all known ones, or those of the enabled keys.
        /// </summary>
        public IList<BarcodeFormat> GetFormats()
        {
            return TypeKeys.Where(t => allTypes || enabledTypes.Contains(t.Key)).SelectMany(t => t.Value).ToList();
        }

        public void ProcessImage(IBitmapImage bmp)
        {
            properties.Clear();
            int x = 0, y = 0, w = bmp.PixelWidth, h = bmp.PixelHeight;
            if (!detectAllArea)
            {
                x = Math.Max(0, (int)(targetArea.X * bmp.HorizontalResolution));
                y = Math.Max(0, (int)(targetArea.Y * bmp.VerticalResolution));
                w = Math.Min(bmp.PixelWidth - x, (int)(targetArea.Width * bmp.HorizontalResolution));
                h = Math.Min(bmp.PixelHeight - y, (int)(targetArea.Height * bmp.VerticalResolution));
            }
            if (w > 0 && h > 0)
            {
                byte[] gray = new byte[w * h];
                bmp.CopyPixels(new DcRectangle(x, y, w, h), gray, w, 0, DcPixelFormats.Format8bppGrayScale);
                foreach (Result result in Decode(gray, w, h, GetFormats()))
                {
                    properties.Add(new BarcodeProperty(result, x, y));
                }
            }
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, null));
        }

        /// <summary>
        /// Every barcode of the given formats in an 8-bit grey image, tried in all rotations.
        /// ZXing's Data Matrix detector only looks round the middle of the image it is given, so
        /// each patch of ink is tried again in a piece of the image centred on it. Like ZXing's own
        /// multiple reader, a text found twice is kept once.
        /// </summary>
        public static Result[] Decode(byte[] gray, int width, int height, IList<BarcodeFormat> formats)
        {
            if (formats.Count == 0)
                return new Result[0];
            var reader = new BarcodeReaderGeneric
            {
                AutoRotate = true,
                Options = new DecodingOptions { TryHarder = true, PossibleFormats = formats }
            };
            var source = new RGBLuminanceSource(gray, width, height, RGBLuminanceSource.BitmapFormat.Gray8);
            var results = new List<Result>(reader.DecodeMultiple(source) ?? new Result[0]);
            if (!formats.Contains(BarcodeFormat.DATA_MATRIX))
                return results.ToArray();
            BitMatrix ink = new HybridBinarizer(source).BlackMatrix;
            var stack = new Stack<int>();
            var dataMatrix = new DataMatrixReader();
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    if (!ink[x, y])
                        continue;
                    // The box round the ink joined to this pixel, which is its top; each pixel is
                    // cleared once reached.
                    int left = x, right = x, bottom = y;
                    ink[x, y] = false;
                    stack.Push(y * width + x);
                    while (stack.Count > 0)
                    {
                        int p = stack.Pop(), px = p % width, py = p / width;
                        left = Math.Min(left, px); right = Math.Max(right, px); bottom = Math.Max(bottom, py);
                        for (int ny = Math.Max(0, py - 1); ny <= Math.Min(height - 1, py + 1); ny++)
                            for (int nx = Math.Max(0, px - 1); nx <= Math.Min(width - 1, px + 1); nx++)
                                if (ink[nx, ny]) { ink[nx, ny] = false; stack.Push(ny * width + nx); }
                    }
                    int margin = Math.Max(right - left, bottom - y) / 2;
                    int l = Math.Max(0, left - margin), t = Math.Max(0, y - margin);
                    int w = Math.Min(width, right + margin + 1) - l, h = Math.Min(height, bottom + margin + 1) - t;
                    Result hit = dataMatrix.decode(new BinaryBitmap(new HybridBinarizer(source.crop(l, t, w, h))));
                    if (hit != null && !results.Any(r => r.Text == hit.Text))
                        results.Add(new Result(hit.Text, hit.RawBytes, hit.ResultPoints.Select(q => new ResultPoint(q.X + l, q.Y + t)).ToArray(), hit.BarcodeFormat));
                }
            return results.ToArray();
        }

        public class BarcodeProperty : IImageProperty
        {
            private readonly string text;
            private readonly int symbolType;
            private readonly DcRectangle rectangle;

            public BarcodeProperty(Result result, int offsetX, int offsetY)
            {
                text = result.Text;
                symbolType = SymbolTypes[result.BarcodeFormat];
                // A linear barcode gives the two ends of its scan line, so the box is at least one
                // pixel high.
                var points = result.ResultPoints ?? new ResultPoint[0];
                if (points.Length > 0)
                {
                    int left = (int)points.Min(p => p.X), top = (int)points.Min(p => p.Y);
                    int right = (int)points.Max(p => p.X), bottom = (int)points.Max(p => p.Y);
                    rectangle = new DcRectangle(offsetX + left, offsetY + top, right - left + 1, bottom - top + 1);
                }
            }

            public object GetData(string keyName)
            {
                switch (keyName)
                {
                    case "Text":
                        return text;
                    case "Rectangle":
                        return rectangle;
                    case "SymbolType":
                        return symbolType;
                    case "DetectedArea":
                        return new[]
                        {
                            new DcPoint(rectangle.X, rectangle.Y),
                            new DcPoint(rectangle.X + rectangle.Width, rectangle.Y),
                            new DcPoint(rectangle.X + rectangle.Width, rectangle.Y + rectangle.Height),
                            new DcPoint(rectangle.X, rectangle.Y + rectangle.Height),
                        };
                }
                return null;
            }
        }
    }
}
