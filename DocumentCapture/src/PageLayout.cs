/*
 * Lays out page images two across, in two ways. The paged way shows one side-by-side spread at a
 * time; the continuous way stacks the spreads down one scrolling surface. The caller passes each
 * image's draw size to AddPageItem in item order and flags the final one. From these calls the
 * layout builds the item rectangles and the total surface size; in the paged way it also records
 * the range of scroll positions that each spread answers to. At paint time,
 * GetDisplayItemIndexList picks the visible items, and DrawPage maps each stored rectangle to
 * canvas coordinates from the scroll positions and renders it through ImageRenderer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace DocumentCapture
{
    /// <summary>
    /// Items are paired 0-1, 2-3 and so on. Each pair forms one spread, so spread i owns item
    /// indices 2i and 2i+1.
    /// </summary>
    internal class TwoUpPageLayout : IPageLayout
    {
        #region コンストラクタ
        public TwoUpPageLayout(ICanvasInfo canvasInfo)
        {
            this.canvasInfo = canvasInfo;
            // Seeds the stacked height with a 16-pixel top margin before the first spread.
            totalSize.Height = 16;
        }

        #endregion

        #region フィールド
        private ICanvasInfo canvasInfo;
        /// <summary>
        /// Holds one Range of vertical scroll positions per spread, each starting at the previous
        /// one's Bottom, so Range.FindIndex on the scroll position gives the spread on screen.
        /// </summary>
        private List<Range> pageRanges = new List<Range>();
        private Size totalSize = Size.Empty;
        private List<Rectangle> itemRectangles = new List<Rectangle>();
        /// <summary>
        /// Counts the AddPageItem calls so far; its parity tells whether the incoming item
        /// completes a pair.
        /// </summary>
        private int addCount = 0;
        /// <summary>
        /// Holds the draw size from the previous call, which becomes the left half of the spread
        /// when the next call completes the pair.
        /// </summary>
        private Size prevSize = Size.Empty;
        #endregion

        #region IPageLayout メンバ

        public int FindPage(int position)
        {
            return Range.FindIndex(position, this.pageRanges);
        }
        public int LayoutPageCount
        {
            get { return pageRanges.Count; }
        }

        public Size TotalSize
        {
            get { return totalSize; }
        }

        public Range GetPageRange(int page)
        {
            // A page number out of range falls back to a one-position range at 0 instead of
            // throwing.
            if (pageRanges.Count > page && page >= 0)
            {
                return this.pageRanges[page];
            }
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
            // This is tested before the increment: an odd count means this call completes a pair,
            // and isLastImage forces layout of a final item that has no partner.
            bool doAdd = ((addCount % 2 == 1) | isLastImage);
            addCount++;
            if (doAdd)
            {
                // An odd count after the increment means the final item starts a pair alone, so
                // prevSize becomes an empty placeholder slot. Example: canvas width 1000 and item
                // width 400 give min(500, 600) - 32 = 468 wide and 0 tall.
                if (addCount % 2 == 1)
                {
                    prevSize.Width = Math.Max(Math.Min(canvasInfo.CanvasSize.Width / 2, canvasInfo.CanvasSize.Width - drawSize.Width) - 32, 0);
                    prevSize.Height = 0;
                }

                // Spread height is the taller item plus 32. Spread width is both items plus 32,
                // but never less than the canvas width, and left centres the pair with 6 between
                // the items. Example: widths 468 and 400 on a 1000-wide canvas give tw 1000 and
                // left (1000 - 868) / 2 - 6 = 60.
                int th = Math.Max(prevSize.Height, drawSize.Height) + 32;
                int tw = Math.Max(prevSize.Width + drawSize.Width + 32, canvasInfo.CanvasSize.Width);
                int left = Math.Max(16, ((tw - prevSize.Width - drawSize.Width) / 2) - 6);


                int top = totalSize.Height;
                // A lone final item gets a single rectangle, 32 below the spread top, at the left
                // where the placeholder slot would begin.
                if (isLastImage && addCount % 2 == 1)
                {
                    itemRectangles.Add(new Rectangle(left, top + 32, drawSize.Width, drawSize.Height));
                }
                else
                {
                    itemRectangles.Add(new Rectangle(left, top, prevSize.Width, prevSize.Height));
                    itemRectangles.Add(new Rectangle(left + prevSize.Width + 6, top, drawSize.Width, drawSize.Height));
                }
                // The surface keeps the widest spread's width, and grows taller by each spread's
                // height so the next spread starts below this one.
                totalSize.Width = Math.Max(totalSize.Width, tw);
                totalSize.Height += th;
                int t = th;
                int startPos = 0;
                if (pageRanges.Count > 0)
                {
                    startPos = pageRanges[pageRanges.Count - 1].Bottom;
                }
                // A spread that fits the canvas owns one scroll position. A taller one owns one
                // position per pixel of overflow plus one, so scrolling can reach its bottom.
                // Example: a 1000-high spread on an 800-high canvas owns 201 positions.
                if (t <= canvasInfo.CanvasSize.Height)
                {
                    pageRanges.Add(new Range(startPos, startPos + 1));
                }
                else
                {
                    pageRanges.Add(new Range(startPos, startPos + t - canvasInfo.CanvasSize.Height + 1));
                }
            }
            // This is stored on every call, but the next call reads only the value left by a
            // pair's first item.
            prevSize = drawSize;
        }

        public int[] GetDisplayItemIndexList()
        {
            // Returns both items of the spread under the vertical scroll position, or only 2i when
            // that spread holds a lone final item.
            int currentIndex = Range.FindIndex(canvasInfo.VerticalScrollPosition, this.pageRanges);
            if (currentIndex * 2 + 2 <= itemRectangles.Count)
            {
                return new int[] { currentIndex * 2, currentIndex * 2 + 1 };
            }
            else
            {
                return new int[] { currentIndex * 2 };
            }
        }

        public Rectangle DrawPage(Graphics g, int itemIndex, ImageDatabase imageDatabase)
        {
            Rectangle result = Rectangle.Empty;
            int currentIndex = Range.FindIndex(canvasInfo.VerticalScrollPosition, this.pageRanges);
            // Draws only when itemIndex belongs to the spread under the vertical scroll position;
            // any other index returns Rectangle.Empty.
            if ((itemIndex == currentIndex * 2) || (itemIndex == currentIndex * 2 + 1))
            {
                Image img = DcBitmapFactory.ToDrawingBitmap(imageDatabase.GetImage(itemIndex));
                if (img != null)
                {
                    result = itemRectangles[itemIndex];
                    // dy is how far the vertical scroll position lies past the start of the
                    // current spread's range.
                    int dy = canvasInfo.VerticalScrollPosition - pageRanges[currentIndex].Top;
                    int dx = canvasInfo.HorizontalScrollPosition;
                    // Centres the item vertically with at least 16 of margin and replaces the
                    // stored top with that value minus dy. Example: on an 800-high canvas a
                    // 600-high item sits at 100; a 1000-high item starts at 16 and rises by dy as
                    // scrolling passes through its range.
                    int top = Math.Max(16, (canvasInfo.CanvasSize.Height - result.Height) / 2);
                    result.Offset(-dx, -result.Top + top - dy);
                    ImageRenderer.DrawImage(g, (Bitmap)img, result);
                }
            }
            return result;
        }

        #endregion
    }


    /// <summary>
    /// 横に２ページ縦に無限に続くページレイアウト
    /// </summary>
    internal class TwoUpPageContinuasPageLayout : IPageLayout
    {
        #region コンストラクタ
        public TwoUpPageContinuasPageLayout(ICanvasInfo canvas)
        {
            this.canvasInfo = canvas;
            // No seeded top margin here; spacing comes from centring each row inside its extra 32
            // pixels.
            totalSize.Height = 0;
        }
        #endregion

        #region Private フィールド
        private ICanvasInfo canvasInfo;
        private Size totalSize = Size.Empty;
        private List<Rectangle> itemRectangles = new List<Rectangle>();
        private int addCount = 0;
        private Size prevSize = Size.Empty;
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

        public Range GetPageRange(int page)
        {
            return new Range(0, 1);
        }

        public Size TotalSize
        {
            get { return totalSize; }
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

        public int LayoutPageCount
        {
            get { return 0; }
        }

        public void AddPageItem(Size drawSize, bool isLastImage)
        {
            // Pairing, placeholder slot and row sizing follow the same rules as the paged
            // two-across AddPageItem, but no page ranges are recorded.
            bool doAdd = ((addCount % 2 == 1) | isLastImage);
            addCount++;
            if (doAdd)
            {
                if (addCount % 2 == 1)
                {
                    prevSize.Width = Math.Max(Math.Min(canvasInfo.CanvasSize.Width / 2, canvasInfo.CanvasSize.Width - drawSize.Width) - 32, 0);
                    prevSize.Height = 0;
                }

                int th = Math.Max(prevSize.Height, drawSize.Height) + 32;
                int tw = Math.Max(prevSize.Width + drawSize.Width + 32, canvasInfo.CanvasSize.Width);
                int left = Math.Max(16, ((tw - prevSize.Width - drawSize.Width) / 2) - 6);

                int top = totalSize.Height;
                if (isLastImage && addCount % 2 == 1)
                {
                    // A lone final item sits 16 below the row top.
                    itemRectangles.Add(new Rectangle(left, top + 16, drawSize.Width, drawSize.Height));
                }
                else
                {
                    // Each item is centred vertically in the row. Example: a row 832 high (tallest
                    // item 800, plus 32) puts a 600-high item 116 below the row top.
                    itemRectangles.Add(new Rectangle(left, top + (th - prevSize.Height) / 2, prevSize.Width, prevSize.Height));
                    itemRectangles.Add(new Rectangle(left + prevSize.Width + 6, top + (th - drawSize.Height) / 2, drawSize.Width, drawSize.Height));
                }
                totalSize.Width = Math.Max(totalSize.Width, tw);
                totalSize.Height += th;
            }
            prevSize = drawSize;
        }

        public int[] GetDisplayItemIndexList()
        {
            List<int> lst = new List<int>();
            for (int i = 0; i < itemRectangles.Count; i++)
            {
                Rectangle itemRC = itemRectangles[i];
                int top = -canvasInfo.VerticalScrollPosition;
                // The canvas rectangle is placed at the negated scroll positions, and an item
                // counts as visible when its stored rectangle intersects it.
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
            // An index outside the laid-out items returns Rectangle.Empty without drawing.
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
                // item that is not visible comes back as its stored, unshifted rectangle.
                destRect.Offset(canvasInfo.HorizontalScrollPosition, -top);
                ImageRenderer.DrawImage(g, (Bitmap)img, destRect);
            }
            return destRect;
        }

        #endregion
    }

}
