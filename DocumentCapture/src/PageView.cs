/*
 * Sizes and draws page images. Three IPageZoom strategies fit an image to a whole cell, to the
 * screen height or to the screen width, taking off 32 pixels of margin and leaving 6 between cells
 * in multi-page styles; each derives a zoom ratio from the fitted width. ImageRenderer paints a
 * bitmap into a target rectangle with GDI+. For images over 25 million pixels, or when GDI+
 * throws, it switches to a row-by-row nearest-neighbour scaler. SinglePageLayout and
 * SinglePageContinuasPageLayout place one image per row, for the paged and continuous single-page
 * views, and draw through ImageRenderer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace DocumentCapture
{
    /// <summary>
    /// Fits the whole image inside one view cell while keeping its aspect ratio.
    /// </summary>
    internal class PageFitZoom : IPageZoom
    {
        /// <summary>
        /// <para>ズーム率を求める。</para>
        /// </summary>
        /// <param name="screenInfo"><para>スクリーン(画面)サイズ</para></param>
        /// <param name="imageInfo"><para>フィットさせる画像サイズ</para></param>
        /// <returns><para>倍率</para></returns>
        public double GetZoomRatio(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            if (screenInfo == null || imageInfo == null)
            {
                return 1;
            }
            // Converts the image width to screen pixels at natural size; the ratio is the fitted
            // width over that. Example: 2480 pixels at 300 dpi on a 96 dpi screen is 793.6, and a
            // fitted width of 600 gives about 0.756.
            double baseSourceImageWidth = screenInfo.DpiX * imageInfo.Size.Width / imageInfo.DpiX;
            Size dest = CalcDrawSize(screenInfo, imageInfo, pageViewStyle);
            return dest.Width / baseSourceImageWidth;
        }
        public Size CalcDrawSize(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            if (screenInfo == null || imageInfo == null)
            {
                return new Size(0, 0);
            }
            Size screenSize = new Size(screenInfo.Size.Width, screenInfo.Size.Height);
            Size imageSize = new Size(imageInfo.Size.Width, imageInfo.Size.Height);
            // Takes off 32 of margin, clamped to at least 1, so the aspect ratios below never
            // divide by a zero screen size.
            screenSize.Width = Math.Max(1, screenSize.Width - 32);
            screenSize.Height = Math.Max(1, screenSize.Height - 32);
            switch (pageViewStyle)
            {
                case PageViewStyle.TwoUpContinuous:
                case PageViewStyle.TwoUp:
                case PageViewStyle.FourUp:
                    // Side-by-side styles split the width into two cells with 6 between them;
                    // vertical two-up and four-up split the height the same way, so four-up halves
                    // both.
                    screenSize.Width = (screenSize.Width - 6) / 2;
                    break;
            }

            if (pageViewStyle == PageViewStyle.VerticalTwoUp || pageViewStyle == PageViewStyle.FourUp)
            {
                screenSize.Height = (screenSize.Height - 6) / 2;
            }

            double screenRatio = (double)(screenSize.Height) / (double)(screenSize.Width);
            double imageRatio = (double)(imageSize.Height) / (double)(imageSize.Width);
            // A screen aspect taller than the image's means width is the limit. Example: a
            // 1000x800 screen in TwoUp gives a 481x768 cell (ratio about 1.60), so a 2480x3508
            // image (about 1.41) becomes 481 wide and 3508 * 481 / 2480 = 680 high.
            if (screenRatio > imageRatio)
            {
                // 上下に余白が出来るくらいワイド
                int newHeight = imageSize.Height * screenSize.Width / imageSize.Width;
                return new Size(screenSize.Width, newHeight);
            }
            else
            {
                // Otherwise height is the limit, and width scales by the same factor in integer
                // arithmetic.
                int newWidth = imageSize.Width * screenSize.Height / imageSize.Height;
                return new Size(newWidth, screenSize.Height);
            }
        }
    }
    /// <summary>
    /// Fits the image to the screen height alone, so the result can be wider than the screen.
    /// </summary>
    internal class HeightFitZoom : IPageZoom
    {
        public double GetZoomRatio(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            if (screenInfo == null || imageInfo == null)
            {
                return 1;
            }
            double baseSourceImageWidth = screenInfo.DpiX * imageInfo.Size.Width / imageInfo.DpiX;
            Size dest = CalcDrawSize(screenInfo, imageInfo, pageViewStyle);
            return dest.Width / baseSourceImageWidth;
        }
        public Size CalcDrawSize(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            if (screenInfo == null || imageInfo == null)
            {
                return new Size(0, 0);
            }
            Size screenSize = new Size(screenInfo.Size.Width, screenInfo.Size.Height);
            Size imageSize = new Size(imageInfo.Size.Width, imageInfo.Size.Height);

            // Vertically stacked styles fit two cells into the height minus 38. Example: a screen
            // 800 high gives cells 381 high.
            if (pageViewStyle == PageViewStyle.VerticalTwoUp || pageViewStyle == PageViewStyle.FourUp)
            {
                return new Size(imageSize.Width * ((screenSize.Height - 32 - 6) / 2) / imageSize.Height, (screenSize.Height - 32 - 6) / 2);
            }
            else
            {
                // Example: a screen 800 high and a 2480x3508 image give 768 high and 2480 * 768 /
                // 3508 = 542 wide.
                return new Size(imageSize.Width * (screenSize.Height - 32) / imageSize.Height, screenSize.Height - 32);
            }
        }
    }
    internal class WidthFitZoom : IPageZoom
    {
        public double GetZoomRatio(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            if (screenInfo == null || imageInfo == null)
            {
                return 1;
            }
            double baseSourceImageWidth = screenInfo.DpiX * imageInfo.Size.Width / imageInfo.DpiX;
            Size dest = CalcDrawSize(screenInfo, imageInfo, pageViewStyle);
            return dest.Width / baseSourceImageWidth;
        }


        /// <summary>
        /// There is no null check here; GetZoomRatio checks before calling. Styles not listed
        /// return Size.Empty, which makes the ratio 0.
        /// </summary>
        public Size CalcDrawSize(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            Size screenSize = new Size(screenInfo.Size.Width, screenInfo.Size.Height);
            Size imageSize = new Size(imageInfo.Size.Width, imageInfo.Size.Height);

            switch (pageViewStyle)
            {
                case PageViewStyle.SinglePageContinuous:
                case PageViewStyle.SinglePage:
                case PageViewStyle.VerticalTwoUp:
                    // Single-column styles take the screen width minus 38 as the width and scale
                    // the height from the width minus 22. Example: a 1000-wide screen and a
                    // 2480x3508 image give 962 wide and 3508 * 978 / 2480 = 1383 high.
                    int width2 = imageSize.Height * (screenSize.Width - 16 - 6) / imageSize.Width;
                    return new Size(screenSize.Width - 6 - 32, width2);
                case PageViewStyle.TwoUpContinuous:
                case PageViewStyle.TwoUp:
                case PageViewStyle.FourUp:
                    // Two-column styles give each cell (width - 38) / 2, with the height evaluated
                    // left to right in integers. Example: 1000 wide gives 481, and 3508 * 962 / 2
                    // / 2480 = 680 high.
                    int width = imageSize.Height * (screenSize.Width - 6 - 32) / 2 / imageSize.Width;
                    return new Size((screenSize.Width - 6 - 32) / 2, width);
            }

            return Size.Empty;
        }
    }
    /// <summary>
    /// Draws a bitmap into a destination rectangle. If GDI+ cannot draw it, or it is too large, the
    /// image is scaled manually one destination row at a time through a one-row scratch bitmap, so
    /// only one scaled row is held at once.
    /// </summary>
    internal static class ImageRenderer
    {
        /// <summary>
        /// Pixel-count threshold (width times height) above which supported formats skip GDI+
        /// scaling of the whole image. Example: 5000x5001 pixels is over it.
        /// </summary>
        private const int LargeImageSizeInPixels = 25000000;

        /// <summary>
        /// These formats go straight to their matching per-row renderer; any other format is read
        /// as 24bpp in FallbackRender.
        /// </summary>
        private static bool CanRender(Bitmap bmp)
        {
            return bmp.PixelFormat == PixelFormat.Format24bppRgb ||
                bmp.PixelFormat == PixelFormat.Format32bppRgb ||
                bmp.PixelFormat == PixelFormat.Format32bppArgb ||
                bmp.PixelFormat == PixelFormat.Format8bppIndexed;
        }

        public static void DrawImage(Graphics g, Bitmap bmp, Rectangle rcImage)
        {
            if (bmp == null)
            {
                return;
            }
            // Large images in a supported format bypass g.DrawImage entirely.
            if ((bmp.Width * bmp.Height) > LargeImageSizeInPixels && CanRender(bmp))
            {
                rcImage = DrawWithCustomRender(g, bmp, rcImage);
                return;
            }
            // Any GDI+ exception is swallowed and leaves ret false, which sends the image to the
            // fallback. A failure inside the fallback is swallowed too, leaving the area undrawn.
            bool ret = false;
            try
            {
                g.DrawImage(bmp, rcImage);
                ret = true;
            }
            catch (OutOfMemoryException)
            { }
            catch
            { }

            try
            {
                if (ret == false)
                {
                    rcImage = FallbackRender(g, bmp, rcImage);
                }
            }
            catch (Exception)
            {
            }
        }

        private static Rectangle FallbackRender(Graphics g, Bitmap bmp, Rectangle rcImage)
        {
            // Supported formats use their own per-row renderer; other formats are converted to
            // 24bpp as each row is read.
            if (CanRender(bmp))
            {
                rcImage = DrawWithCustomRender(g, bmp, rcImage);
            }
            else
            {
                rcImage = DrawWithCustomRenderAs24bpp(g, bmp, rcImage);
            }

            return rcImage;
        }
        private static Rectangle DrawWithCustomRenderAs24bpp(Graphics g, Bitmap bmp, Rectangle rcImage)
        {
            {
                // Smoothing and the text hint are switched off for the row blits and restored
                // afterwards. The scratch row is 24bpp to match the bytes Render24bppBigImage
                // reads.
                var smoothingMode = g.SmoothingMode;
                var textRenderingMode = g.TextRenderingHint;
                g.SmoothingMode = SmoothingMode.None;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;
                using (Bitmap destLineBmp = new Bitmap(rcImage.Width, 1, PixelFormat.Format24bppRgb))
                {
                    rcImage = Render24bppBigImage(g, bmp, rcImage, destLineBmp);
                }
                g.SmoothingMode = smoothingMode;
                g.TextRenderingHint = textRenderingMode;
                return rcImage;
            }
        }
        private static Rectangle DrawWithCustomRender(Graphics g, Bitmap bmp, Rectangle rcImage)
        {
            // Same as the 24bpp path, except the scratch row takes the source's own pixel format
            // so bytes can be copied unchanged.
            var smoothingMode = g.SmoothingMode;
            var textRenderingMode = g.TextRenderingHint;
            g.SmoothingMode = SmoothingMode.None;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;
            using (Bitmap destLineBmp = new Bitmap(rcImage.Width, 1, bmp.PixelFormat))
            {
                rcImage = RenderBigImage(g, bmp, rcImage, destLineBmp);
            }
            g.SmoothingMode = smoothingMode;
            g.TextRenderingHint = textRenderingMode;
            return rcImage;
        }

        private static Rectangle RenderBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp)
        {
            // Formats missing from this switch draw nothing and return rcImage unchanged.
            switch (bmp.PixelFormat)
            {
                case PixelFormat.Format24bppRgb:
                    rcImage = Render24bppBigImage(g, bmp, rcImage, destLineBmp);
                    break;
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format32bppArgb:
                    rcImage = Render32bppBigImage(g, bmp, rcImage, destLineBmp);
                    break;
                case PixelFormat.Format8bppIndexed:
                    rcImage = Render8bppBigImage(g, bmp, rcImage, destLineBmp);
                    break;
            }

            return rcImage;
        }

        /// <summary>
        /// Nearest-neighbour scaling: destination row y reads source row y * height / dh, and pixel
        /// x reads source column x * (width - 1) / dw. Example: a 10000x5000 source drawn at
        /// 1000x500 fills row 3 from source row 30, and column 7 from source column 69.
        /// </summary>
        private static Rectangle Render8bppBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp)
        {
            int dw = rcImage.Width;
            int dh = rcImage.Height;
            // Each buffer holds one row. The extra 4 bytes cover stride padding, because a stride
            // is rounded up to a multiple of 4 and the copies below move whole strides.
            byte[] sl = new byte[bmp.Width + 4];
            byte[] dl = new byte[dw + 4];
            var palette = bmp.Palette;
            // The scratch row shares the source palette, so the copied index bytes show the same
            // colours.
            destLineBmp.Palette = palette;
            for (int y = 0; y < dh; y++)
            {
                BitmapData sbd = null;
                // An exception on one row skips only that row, and the loop carries on with the
                // next.
                try
                {
                    // Locks only the needed source row and unlocks it right after copying, so the
                    // source is never locked for more than one row.
                    sbd = bmp.LockBits(new Rectangle(0, (y * bmp.Height / dh), bmp.Width, 1), ImageLockMode.ReadOnly, bmp.PixelFormat);
                    if (sbd != null)
                    {
                        Marshal.Copy(sbd.Scan0, sl, 0, sbd.Stride);
                        bmp.UnlockBits(sbd);
                    }
                    for (int x = 0; x < dw; x++)
                    {
                        int sx = (x * (bmp.Width - 1) / dw);
                        dl[x] = sl[sx];
                    }
                    BitmapData dbd = destLineBmp.LockBits(new Rectangle(0, 0, rcImage.Width, 1), ImageLockMode.WriteOnly, destLineBmp.PixelFormat);
                    if (dbd != null)
                    {
                        Marshal.Copy(dl, 0, dbd.Scan0, dbd.Stride);
                        destLineBmp.UnlockBits(dbd);
                    }
                    // Blits the scaled row 1 pixel high at rcImage.Y + y; the 1:1 source rectangle
                    // means GDI+ does no further scaling.
                    g.DrawImage(destLineBmp, new Rectangle(rcImage.X, rcImage.Y + y, rcImage.Width, 1), new Rectangle(0, 0, rcImage.Width, 1), GraphicsUnit.Pixel);
                }
                catch (Exception)
                {
                }
            }
            return rcImage;
        }

        private static Rectangle Render32bppBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp)
        {
            int dw = rcImage.Width;
            int dh = rcImage.Height;
            // Four bytes per pixel, copied whole including the fourth byte, so 32bpp layouts pass
            // through unchanged.
            byte[] sl = new byte[bmp.Width * 4 + 4];
            byte[] dl = new byte[dw * 4 + 4];
            for (int y = 0; y < dh; y++)
            {
                BitmapData sbd = null;
                try
                {
                    sbd = bmp.LockBits(new Rectangle(0, (y * bmp.Height / dh), bmp.Width, 1), ImageLockMode.ReadOnly, bmp.PixelFormat);
                    Marshal.Copy(sbd.Scan0, sl, 0, sbd.Stride);
                    if (sbd != null)
                    {
                        bmp.UnlockBits(sbd);
                    }
                    for (int x = 0; x < dw; x++)
                    {
                        // Byte offset of the chosen source pixel, four bytes per column.
                        int sx = (x * (bmp.Width - 1) / dw) * 4;
                        dl[x * 4] = sl[sx];
                        dl[x * 4 + 1] = sl[sx + 1];
                        dl[x * 4 + 2] = sl[sx + 2];
                        dl[x * 4 + 3] = sl[sx + 3];
                    }
                    BitmapData dbd = destLineBmp.LockBits(new Rectangle(0, 0, rcImage.Width, 1), ImageLockMode.WriteOnly, destLineBmp.PixelFormat);
                    if (dbd != null)
                    {
                        Marshal.Copy(dl, 0, dbd.Scan0, dbd.Stride);
                        destLineBmp.UnlockBits(dbd);
                    }
                    g.DrawImage(destLineBmp, new Rectangle(rcImage.X, rcImage.Y + y, rcImage.Width, 1), new Rectangle(0, 0, rcImage.Width, 1), GraphicsUnit.Pixel);
                }
                catch (Exception)
                {
                }
            }

            return rcImage;
        }

        private static Rectangle Render24bppBigImage(Graphics g, Bitmap bmp, Rectangle rcImage, Bitmap destLineBmp)
        {
            int dw = rcImage.Width;
            int dh = rcImage.Height;
            // Three bytes per pixel; the stride, rounded up to a multiple of 4, fits in the 4-byte
            // headroom. Example: width 1001 gives 3003 data bytes and a stride of 3004.
            byte[] sl = new byte[bmp.Width * 3 + 4];
            byte[] dl = new byte[dw * 3 + 4];
            int bmpWidthMinusOne = bmp.Width - 1;
            for (int y = 0; y < dh; y++)
            {
                BitmapData sbd = null;
                try
                {
                    // Locking as Format24bppRgb, whatever the source format, makes GDI+ hand over
                    // converted 24bpp bytes; this is what lets the fallback draw formats it does
                    // not handle directly.
                    sbd = bmp.LockBits(new Rectangle(0, (y * bmp.Height / dh), bmp.Width, 1), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                    if (sbd != null)
                    {
                        Marshal.Copy(sbd.Scan0, sl, 0, sbd.Stride);
                        bmp.UnlockBits(sbd);
                    }
                    for (int x = 0; x < dw; x++)
                    {
                        // Byte offset of the chosen source pixel, three bytes per column.
                        int sx = (x * bmpWidthMinusOne / dw) * 3;
                        dl[x * 3] = sl[sx];
                        dl[x * 3 + 1] = sl[sx + 1];
                        dl[x * 3 + 2] = sl[sx + 2];
                    }
                    BitmapData dbd = destLineBmp.LockBits(new Rectangle(0, 0, rcImage.Width, 1), ImageLockMode.WriteOnly, destLineBmp.PixelFormat);
                    if (dbd != null)
                    {
                        Marshal.Copy(dl, 0, dbd.Scan0, dbd.Stride);
                        destLineBmp.UnlockBits(dbd);
                    }
                    g.DrawImage(destLineBmp, new Rectangle(rcImage.X, rcImage.Y + y, rcImage.Width, 1), new Rectangle(0, 0, rcImage.Width, 1), GraphicsUnit.Pixel);
                }
                catch (Exception)
                {
                }
            }

            return rcImage;
        }

    }

    /// <summary>
    /// Paged single-page layout: item i is page i, and each page owns a range of vertical scroll
    /// positions.
    /// </summary>
    internal class SinglePageLayout : IPageLayout
    {
        public SinglePageLayout(ICanvasInfo scrollInfo)
        {
            this.canvasInfo = scrollInfo;
            // Seeds a 16-pixel top margin before the first page.
            totalSize.Height = 16;
        }

        public int FindPage(int position)
        {
            return Range.FindIndex(position, this.pageRanges);
        }

        public Rectangle GetItemRectangle(int index)
        {
            if (index >= 0 && index < itemRectangles.Count)
            {
                return itemRectangles[index];
            }
            else
            {
                return Rectangle.Empty;
            }
        }

        public Range GetPageRange(int page)
        {
            if (pageRanges.Count > page && page >= 0)
            {
                return this.pageRanges[page];
            }
            return new Range(0, 1);
        }

        #region フィールド
        private Size totalSize = Size.Empty;
        private List<Rectangle> itemRectangles = new List<Rectangle>();
        private List<Range> pageRanges = new List<Range>();
        private ICanvasInfo canvasInfo;
        #endregion

        #region IPageLayout メンバ

        public void AddPageItem(Size drawSize, bool isLastImage)
        {
            // Width tracks the widest item plus 16. Left centres the item on the canvas with at
            // least 16 of margin, and each item gets 16 above and 16 below, adding its height plus
            // 32.
            totalSize.Width = Math.Max(drawSize.Width + 16, totalSize.Width);
            int left = Math.Max(16, ((canvasInfo.CanvasSize.Width - drawSize.Width) / 2));
            itemRectangles.Add(new Rectangle(left, totalSize.Height + 16, drawSize.Width, drawSize.Height));
            totalSize.Height += (drawSize.Height + 32);
            int tt = drawSize.Height + 32;
            int startPos = 0;
            if (pageRanges.Count > 0)
            {
                startPos = pageRanges[pageRanges.Count - 1].Bottom;
            }
            // Same rule as the two-across pages: an item that fits owns one scroll position.
            // Example: an item 1100 high on an 800-high canvas gives 1132 and a range of 333
            // positions.
            if (tt <= canvasInfo.CanvasSize.Height)
            {
                pageRanges.Add(new Range(startPos, startPos + 1));
            }
            else
            {
                pageRanges.Add(new Range(startPos, startPos + tt - canvasInfo.CanvasSize.Height + 1));
            }
        }

        public Size TotalSize
        {
            get { return totalSize; }
        }

        public int LayoutPageCount
        {
            get { return pageRanges.Count; }
        }

        public int[] GetDisplayItemIndexList()
        {
            // Only the page under the vertical scroll position is reported as displayed.
            int currentIndex = Range.FindIndex(canvasInfo.VerticalScrollPosition, this.pageRanges);
            return new int[] { currentIndex };
        }

        public Rectangle DrawPage(Graphics g, int itemIndex, ImageDatabase imageDatabase)
        {
            Rectangle result = Rectangle.Empty;
            int currentIndex = Range.FindIndex(canvasInfo.VerticalScrollPosition, this.pageRanges);
            // The index must also be a valid page, so a lookup result outside the page list draws
            // nothing and returns Rectangle.Empty.
            if (itemIndex == currentIndex && itemIndex >= 0 && itemIndex < pageRanges.Count)
            {
                Image img = DcBitmapFactory.ToDrawingBitmap(imageDatabase.GetImage(itemIndex));
                int dy = canvasInfo.VerticalScrollPosition - pageRanges[currentIndex].Top;
                int dx = canvasInfo.HorizontalScrollPosition;
                result = itemRectangles[itemIndex];
                // Centres vertically as in the two-across pages. Example: an 800-high canvas and a
                // 600-high item put the top at 100, minus dy.
                int top = Math.Max(16, (canvasInfo.CanvasSize.Height - result.Height) / 2);
                result.Offset(-dx, -result.Top + top - dy);
                ImageRenderer.DrawImage(g, (Bitmap)img, result);
            }

            return result;
        }

        #endregion
    }

    /// <summary>
    /// 縦の単ページを連続で並べる、レイアウトマネージャ。
    /// </summary>
    internal class SinglePageContinuasPageLayout : IPageLayout
    {
        #region コンストラクタ
        public SinglePageContinuasPageLayout(ICanvasInfo canvas)
        {
            // Seeds a 16-pixel top margin before the first item.
            totalSize.Height = 16;
            this.canvasInfo = canvas;
        }
        #endregion

        #region Private フィールド
        private Size totalSize = Size.Empty;
        private List<Rectangle> itemRectangles = new List<Rectangle>();
        private ICanvasInfo canvasInfo;
        #endregion

        #region IPageLayout メンバ

        /// <summary>
        /// This layout has no pages, so the page members return 0, a count of 0 and a fixed
        /// one-position range.
        /// </summary>
        public int FindPage(int position)
        {
            return 0;
        }

        public int LayoutPageCount
        {
            get { return 0; }
        }

        public Size TotalSize
        {
            get { return totalSize; }
        }

        public Range GetPageRange(int page)
        {
            return new Range(0, 1);
        }

        public Rectangle GetItemRectangle(int index)
        {
            if (index >= 0 && index < itemRectangles.Count)
            {
                return itemRectangles[index];
            }
            else
            {
                return Rectangle.Empty;
            }
        }

        public void AddPageItem(Size drawSize, bool isLastImage)
        {
            totalSize.Width = Math.Max(drawSize.Width + 16, totalSize.Width);
            int left = Math.Max(16, ((canvasInfo.CanvasSize.Width - drawSize.Width) / 2));
            // Items stack with 16 between them and no offset beyond the initial 16. Example: a
            // first item 1000 high sits at 16, and the next at 1032.
            itemRectangles.Add(new Rectangle(left, totalSize.Height, drawSize.Width, drawSize.Height));
            totalSize.Height += (drawSize.Height + 16);
        }

        public int[] GetDisplayItemIndexList()
        {
            List<int> lst = new List<int>();
            for (int i = 0; i < itemRectangles.Count; i++)
            {
                Rectangle itemRC = itemRectangles[i];
                int top = -canvasInfo.VerticalScrollPosition;
                // Same visibility test as the continuous two-across layout: the canvas rectangle
                // sits at the negated scroll positions.
                Rectangle canvasRC = new Rectangle(-canvasInfo.HorizontalScrollPosition, top, canvasInfo.CanvasSize.Width, canvasInfo.CanvasSize.Height);
                if (canvasRC.IntersectsWith(itemRC))
                {
                    lst.Add(i);
                }
            }
            return lst.ToArray();
        }

        public Rectangle DrawPage(Graphics g, int itemIndex, ImageDatabase imageDatabase)
        {
            if (itemIndex < 0 || itemIndex >= itemRectangles.Count)
            {
                return Rectangle.Empty;
            }
            Rectangle destRect = itemRectangles[itemIndex];
            int top = -canvasInfo.VerticalScrollPosition;
            Rectangle canvasRC = new Rectangle(-canvasInfo.HorizontalScrollPosition, top, canvasInfo.CanvasSize.Width, canvasInfo.CanvasSize.Height);
            if (canvasRC.IntersectsWith(destRect))
            {
                Image img = DcBitmapFactory.ToDrawingBitmap(imageDatabase.GetImage(itemIndex));
                // Offsetting by the scroll positions reverses the negation used for canvasRC; an
                // item that is not visible returns its stored rectangle.
                destRect.Offset(canvasInfo.HorizontalScrollPosition, -top);
                ImageRenderer.DrawImage(g, (Bitmap)img, destRect);
            }
            return destRect;
        }

        #endregion
    }

}
