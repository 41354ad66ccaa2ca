using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace Mivolix.Imaging.Filter
{
    /// <summary>
    /// Page transforms: turning a page by a small angle (deskew), finding and removing the skew
    /// of its text lines, and turning a page scanned sideways. The skew is found from the ink of
    /// a reduced grey copy: the angle at which the rows' ink counts vary most is the one at which
    /// the text lines run straight across.
    /// </summary>
    public class TransformFilter
    {
        /// <summary>Largest skew looked for, in tenths of a degree.</summary>
        private const int MaxSkew = 100;

        /// <summary>Step of the search, in tenths of a degree.</summary>
        private const int SkewStep = 2;

        /// <summary>Longest side of the copy the skew is measured on.</summary>
        private const int MeasureSize = 800;

        /// <summary>
        /// The page turned by angle tenths of a degree (counter-clockwise for a positive angle)
        /// about its centre, on white, in its own size and resolution.
        /// </summary>
        public IBitmapImage DeSkewImage(IBitmapImage image, int angle)
        {
            var source = image.Bitmap;
            int width = image.PixelWidth, height = image.PixelHeight;
            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                context.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
                context.PushTransform(new RotateTransform(-angle / 10.0, width / 2.0, height / 2.0));
                context.DrawImage(source, new Rect(0, 0, width, height));
                context.Pop();
            }
            var target = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            target.Render(visual);
            var converted = new FormatConvertedBitmap(target, PixelFormats.Bgr24, null, 0);
            var pixels = new byte[width * 3 * height];
            converted.CopyPixels(pixels, width * 3, 0);
            var result = BitmapSource.Create(width, height, image.HorizontalResolution, image.VerticalResolution, PixelFormats.Bgr24, null, pixels, width * 3);
            result.Freeze();
            return DcBitmapFactory.CreateFromWindowsBitmap(result);
        }

        /// <summary>
        /// The page with the skew of its text lines removed; the page itself where it shows no
        /// skew (or no ink).
        /// </summary>
        public IBitmapImage AutoDeskewImage(IBitmapImage image)
        {
            var ink = ReadInk(image, out int width, out int height);
            int best = FindSkew(ink, width, height, out _);
            // The lines fall to the right by best: turning the page counter-clockwise by best
            // makes them straight.
            return best == 0 ? image : DeSkewImage(image, best);
        }

        /// <summary>
        /// The page turned a quarter counter-clockwise where its text lines run from top to
        /// bottom (ink varies more across the columns than across the rows, each read at the
        /// skew that suits it best, so that a tilted page is judged by its lines); the page
        /// itself otherwise.
        /// </summary>
        public IBitmapImage AutoRotateImage(IBitmapImage image)
        {
            var ink = ReadInk(image, out int width, out int height);
            var across = new bool[ink.Length];
            for (int i = 0; i < ink.Length; i++)
            {
                across[i % width * height + i / width] = ink[i];
            }
            FindSkew(ink, width, height, out double rows);
            FindSkew(across, height, width, out double columns);
            if (columns <= rows)
            {
                return image;
            }
            var turned = new TransformedBitmap(image.Bitmap, new RotateTransform(-90));
            turned.Freeze();
            var frame = BitmapFrame.Create(turned);
            frame.Freeze();
            return DcBitmapFactory.CreateFromWindowsBitmap(frame);
        }

        /// <summary>
        /// The angle within the skew looked for, in tenths of a degree, at which the ink falls
        /// most sharply into rows (0 where none does better), with its row score.
        /// </summary>
        private static int FindSkew(bool[] ink, int width, int height, out double bestScore)
        {
            int best = 0;
            bestScore = RowScore(ink, width, height, 0);
            for (int angle = -MaxSkew; angle <= MaxSkew; angle += SkewStep)
            {
                double score = RowScore(ink, width, height, angle);
                if (score > bestScore)
                {
                    bestScore = score;
                    best = angle;
                }
            }
            return best;
        }

        /// <summary>
        /// A reduced copy of the page as ink (true: dark pixel).
        /// </summary>
        private static bool[] ReadInk(IBitmapImage image, out int width, out int height)
        {
            double scale = Math.Min(1.0, (double)MeasureSize / Math.Max(image.PixelWidth, image.PixelHeight));
            width = Math.Max(1, (int)(image.PixelWidth * scale));
            height = Math.Max(1, (int)(image.PixelHeight * scale));
            var small = scale < 1.0 ? image.ResizeImage(width, height, DcBitmapScalingMode.Fant) : image;
            width = small.PixelWidth;
            height = small.PixelHeight;
            var gray = new byte[width * height];
            small.CopyPixels(new DcRectangle(0, 0, width, height), gray, width, 0, DcPixelFormats.Format8bppGrayScale);
            var ink = new bool[gray.Length];
            for (int i = 0; i < gray.Length; i++)
            {
                ink[i] = gray[i] < 128;
            }
            return ink;
        }

        /// <summary>
        /// How sharply the ink falls into rows when the page is read along lines tilted by angle
        /// tenths of a degree: the sum of the squared ink counts of the rows.
        /// </summary>
        private static double RowScore(bool[] ink, int width, int height, int angle)
        {
            double tan = Math.Tan(angle / 10.0 * Math.PI / 180.0);
            int offset = (int)Math.Ceiling(Math.Abs(tan) * width);
            var counts = new int[height + 2 * offset + 1];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (ink[y * width + x])
                    {
                        counts[(int)Math.Round(y - x * tan) + offset]++;
                    }
                }
            }
            return SumOfSquares(counts);
        }

        private static double SumOfSquares(int[] counts)
        {
            double score = 0;
            foreach (int count in counts)
            {
                score += (double)count * count;
            }
            return score;
        }
    }
}
