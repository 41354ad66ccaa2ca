/*
 * Two IPageLayout implementations turn a sequence of item sizes into canvas rectangles, page
 * ranges in scroll units and a total size, then draw the items of the page under the vertical
 * scroll position. Callers feed items one at a time through AddPageItem and pass true for the last
 * one so that an unfinished group is closed. VerticalTwoUpPageLayout groups items in pairs and
 * FourUpPageLayout in groups of four, and each closed group appends one page range. Both read the
 * canvas size and scroll positions from ICanvasInfo at the moment of each call, so the canvas size
 * in effect while items are added shapes the stored layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace DocumentCapture
{
    /// <summary>
    /// Places page items on the canvas for one PageViewStyle and draws those in view.
    /// </summary>
    internal interface IPageLayout
    {
        /// <summary>
        /// Maps a vertical scroll position to a page index through the page ranges built by
        /// AddPageItem.
        /// </summary>
        int FindPage(int position);
        /// <summary>
        /// Implementations return the stored range for a valid page and Range(0, 1) for any index
        /// outside the list.
        /// </summary>
        Range GetPageRange(int page);
        /// <summary>
        /// Returns Rectangle.Empty rather than throwing for an index outside the laid-out items.
        /// </summary>
        Rectangle GetItemRectangle(int index);
        int LayoutPageCount { get; }
        Size TotalSize { get; }
        /// <summary>
        /// Must be called once per item in order; isLastPage closes a group that has fewer items
        /// than the layout's group size.
        /// </summary>
        void AddPageItem(Size drawSize, bool isLastPage);
        /// <summary>
        /// Lists the item indices on the page under the current vertical scroll position.
        /// </summary>
        int[] GetDisplayItemIndexList();
        /// <summary>
        /// Draws the item if it belongs to the current page and returns the rectangle used, in
        /// scrolled canvas coordinates.
        /// </summary>
        Rectangle DrawPage(Graphics g, int itemIndex, ImageDatabase imageDatabase);
    }

    class VerticalTwoUpPageLayout : IPageLayout
    {
        /// <summary>
        /// Supplies canvas size and scroll positions; it is read at call time and not copied.
        /// </summary>
        private ICanvasInfo canvasInfo;
        /// <summary>
        /// One entry per page of two items, in scroll units; each range starts at the previous
        /// range's Bottom.
        /// </summary>
        private List<Range> pageRanges = new List<Range>();
        /// <summary>
        /// Starts with a 16-pixel top margin (set in the constructor) and grows by one cell height
        /// per page.
        /// </summary>
        private Size totalSize = Size.Empty;
        private List<Rectangle> itemRectangles = new List<Rectangle>();
        private Size prevSize = Size.Empty;
        /// <summary>
        /// Counts items added so far; its parity decides whether an item closes a pair.
        /// </summary>
        int addCount;

        public VerticalTwoUpPageLayout(ICanvasInfo canvasInfo)
        {
            this.canvasInfo = canvasInfo;
            totalSize.Height = 16;
        }

        public int FindPage(int position)
        {
            return Range.FindIndex(position, pageRanges);
        }

        public Range GetPageRange(int page)
        {
            if (pageRanges.Count > page &&
                page >= 0)
            {
                return pageRanges[page];
            }
            else
            {
                return new Range(0, 1);
            }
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
            get
            {
                return pageRanges.Count;
            }
        }

        public Size TotalSize
        {
            get
            {
                return totalSize;
            }
        }

        public void AddPageItem(Size drawSize, bool isLastPage)
        {
            // An item closes a page when it is the second of a pair (addCount odd before the
            // increment) or the last item. A first item is only remembered in prevSize.
            bool add = (((addCount % 2) == 1) || (isLastPage));
            addCount++;
            if (add)
            {
                // The cell fits both items plus a 32-pixel margin but is never smaller than the
                // canvas. With a 800x600 canvas and two 300x400 items, cellHeight is max(832, 600)
                // = 832, cellWidth is max(632, 800) = 800 and offsetX is 100.
                int cellHeight = Math.Max(prevSize.Height + drawSize.Height + 32,
                    canvasInfo.CanvasSize.Height);
                int cellWidth = Math.Max(prevSize.Width + drawSize.Width + 32,
                    canvasInfo.CanvasSize.Width);
                int offsetX = Math.Max(16, (cellWidth - prevSize.Width - drawSize.Width) / 2);
                // After the increment, an even count means a full pair and an odd count means a
                // lone last item.
                if (addCount % 2 == 0)
                {
                    // The remembered first item and the new item sit side by side from offsetX and
                    // are centred in the cell height. In the example with totalSize.Height at 16,
                    // they get Y = 229 and Y = 238, from the -3 and +6 nudges.
                    itemRectangles.Add(new Rectangle(offsetX,
                        totalSize.Height - 3 + (cellHeight - prevSize.Height) / 2, 
                        prevSize.Width, prevSize.Height));
                    itemRectangles.Add(new Rectangle(offsetX + prevSize.Width,
                        totalSize.Height + 6 + (cellHeight - drawSize.Height) / 2,
                        drawSize.Width, drawSize.Height));
                }
                else
                {
                    itemRectangles.Add(new Rectangle(offsetX,
                        totalSize.Height + 6 + (cellHeight - drawSize.Height) / 2,
                        drawSize.Width, drawSize.Height));
                }
                // The width grows by the wider single item plus 32, not by the sum of the pair.
                int widestWidth = (addCount % 2 == 0) ? Math.Max(prevSize.Width, drawSize.Width) : drawSize.Width;
                totalSize.Width = Math.Max(totalSize.Width, widestWidth + 32);
                totalSize.Height += cellHeight;
                int cellHeightRest = cellHeight;
                int start = 0;
                if (pageRanges.Count > 0)
                {
                    start = pageRanges[pageRanges.Count - 1].Bottom;
                }
                // A cell that fits the canvas takes one scroll position. A taller one takes one
                // position per pixel of overflow plus one, so the 832-pixel example spans 233
                // positions.
                if (cellHeightRest <= canvasInfo.CanvasSize.Height)
                {
                    pageRanges.Add(new Range(start, start + 1));
                }
                else
                {
                    pageRanges.Add(new Range(start, start + cellHeightRest - canvasInfo.CanvasSize.Height + 1));
                }
            }
            // Stored on every call, so the next call can pair with this item.
            prevSize = drawSize;
        }

        public int[] GetDisplayItemIndexList()
        {
            int page = Range.FindIndex(canvasInfo.VerticalScrollPosition, pageRanges);
            // Page p holds items 2p and 2p+1; only 2p is returned when the second item does not
            // exist.
            if (((page * 2 + 2 <= itemRectangles.Count)))
            {
                return new int[] { page * 2, page * 2 + 1 };
            }
            else
            {
                return new int[] { page * 2 };
            }
        }

        public Rectangle DrawPage(Graphics g, int itemIndex, ImageDatabase imageDatabase)
        {
            // An index outside the laid-out items returns Rectangle.Empty. An item off the current
            // page, or one with no bitmap, returns its stored rectangle undrawn.
            if (itemIndex < 0 || itemIndex >= itemRectangles.Count)
            {
                return Rectangle.Empty;
            }
            Rectangle dr = itemRectangles[itemIndex];
            int page = Range.FindIndex(canvasInfo.VerticalScrollPosition, pageRanges);
            if ((page * 2 == itemIndex || (page * 2 + 1) == itemIndex))
            {
                Image image = DcBitmapFactory.ToDrawingBitmap(imageDatabase.GetImage(itemIndex));
                if (image != null)
                {
                    // Drawing recomputes the position from the canvas rather than using the stored
                    // Left and Top. The item is centred horizontally on its own width, with a
                    // 16-pixel floor.
                    int offsetX = Math.Max(16, (canvasInfo.CanvasSize.Width - dr.Width) / 2);
                    int cellHeight = canvasInfo.CanvasSize.Height;
                    Rectangle rcPrev = itemRectangles[page * 2];
                    Rectangle rcNext = Rectangle.Empty;
                    // The second item's height counts only when the database holds it; otherwise
                    // rcNext stays empty with height 0.
                    if (page * 2 + 1 < imageDatabase.ItemCount)
                    {
                        rcNext = itemRectangles[page * 2 + 1];
                    }
                    // The pair's combined height is centred vertically with a 16-pixel floor. On a
                    // 600-pixel canvas with two 250-pixel items, offsetY is 50, so the first item
                    // draws at Y 47 and the second at Y 306, before scroll.
                    int offsetY = Math.Max((cellHeight - rcNext.Height - rcPrev.Height) / 2, 16);
                    if (page * 2 + 1 >= imageDatabase.ItemCount)
                    {
                        offsetY = 16;
                    }
                    // Subtracts how far the scroll position has moved into the current page's
                    // range, so a page taller than the canvas scrolls within itself.
                    int pageOffsetY = canvasInfo.VerticalScrollPosition - pageRanges[page].Top;
                    int pageOffsetX = canvasInfo.HorizontalScrollPosition;
                    // Even items are drawn on top, raised 3 pixels. Odd items go below the first
                    // item, lowered 6 pixels.
                    if (itemIndex % 2 == 0)
                    {
                        dr.Offset(-dr.Left + offsetX - pageOffsetX,
                            offsetY - dr.Top - pageOffsetY - 3);
                    }
                    else
                    {
                        dr.Offset(-dr.Left + offsetX - pageOffsetX,
                            offsetY - dr.Top + rcPrev.Height - pageOffsetY + 6);
                    }
                    ImageRenderer.DrawImage(g, (Bitmap)image, dr);
                }
            }
            return dr;
        }
    }


    class FourUpPageLayout : IPageLayout
    {
        /// <summary>
        /// Read for canvas size and scroll positions at call time.
        /// </summary>
        private ICanvasInfo canvasInfo;
        /// <summary>
        /// Counts items added; its value before each increment is the item's overall index.
        /// </summary>
        private int addCount;
        private List<Range> pageRanges = new List<Range>();
        private Size totalSize = Size.Empty;
        /// <summary>
        /// Rectangles are relative to the page, not stacked across pages; DrawPage separates pages
        /// through pageRanges.
        /// </summary>
        private List<Rectangle> itemRectangles = new List<Rectangle>();
        private Size prevSize = Size.Empty;

        public FourUpPageLayout(ICanvasInfo scrollInfo)
        {
            this.canvasInfo = scrollInfo;
            this.totalSize.Height = 16;
        }

        public int LayoutPageCount
        {
            get
            {
                return pageRanges.Count;
            }
        }

        public Size TotalSize
        {
            get
            {
                return totalSize;
            }
        }

        public int FindPage(int position)
        {
            return Range.FindIndex(position, pageRanges);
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
            if (pageRanges.Count > page &&
                page >= 0)
            {
                return pageRanges[page];
            }
            else
            {
                return new Range(0, 1);
            }
        }

        public void AddPageItem(Size drawSize, bool isLastImage)
        {
            int itemNo = addCount;
            this.addCount++;
            // Each slot is a quarter of the canvas. A provisional rectangle is placed in its slot
            // now and repositioned when its group of four closes.
            int cellWidth = canvasInfo.CanvasSize.Width / 2;
            int cellHeight = canvasInfo.CanvasSize.Height / 2;
            // The fourth item of each group (overall index 3, 7, …) or the last item closes the
            // group.
            bool newRow = ((itemNo > 0 && (itemNo + 1) % 4 == 0) || isLastImage);
            int row = itemNo / 4;
            // From here itemNo is the slot 0–3: column is slot % 2 and row is slot / 2.
            itemNo %= 4;
            int cellPosX = itemNo % 2 * cellWidth + 16;
            int cellPosY = itemNo / 2 * cellHeight + 16;
            AdjustPagePosition(itemNo, ref cellPosX, ref cellPosY);
            // Centred horizontally in the slot, and centred vertically with at least a 16-pixel
            // gap from the slot top.
            Rectangle rc = new Rectangle(cellPosX +
                (cellWidth - drawSize.Width) / 2,
                cellPosY +
                Math.Max(16, (cellHeight - drawSize.Height) / 2),
                drawSize.Width, drawSize.Height);
            itemRectangles.Add(rc);
            // Keeps the total size covering provisional rectangles even before their group closes.
            totalSize.Width = Math.Max(totalSize.Width, rc.Right);
            totalSize.Height = Math.Max(totalSize.Height, rc.Bottom);
            if (newRow)
            {
                Rectangle rcImage0 = Rectangle.Empty;
                Rectangle rcImage1 = Rectangle.Empty;
                Rectangle rcImage2 = Rectangle.Empty;
                Rectangle rcImage3 = Rectangle.Empty;
                int itemNoInRow = row * 4;
                // Slots missing from a partial group stay Rectangle.Empty, so they add zero width
                // and height below.
                rcImage0 = itemRectangles[itemNoInRow];
                if (itemRectangles.Count > itemNoInRow + 1)
                {
                    rcImage1 = itemRectangles[itemNoInRow + 1];
                }
                if (itemRectangles.Count > itemNoInRow + 2)
                {
                    rcImage2 = itemRectangles[itemNoInRow + 2];
                }
                if (itemRectangles.Count > itemNoInRow + 3)
                {
                    rcImage3 = itemRectangles[itemNoInRow + 3];
                }
                // Group extent: widest of each column and tallest of each row plus 32, never
                // smaller than the canvas.
                int sumWidth = Math.Max(rcImage0.Width, rcImage2.Width) + Math.Max(rcImage1.Width, rcImage3.Width) + 32;
                int sumHeight = Math.Max(rcImage0.Height, rcImage1.Height) + Math.Max(rcImage2.Height, rcImage3.Height) + 32;
                sumWidth = Math.Max(sumWidth, canvasInfo.CanvasSize.Width);
                sumHeight = Math.Max(sumHeight, canvasInfo.CanvasSize.Height);
                int maxWidth0 = Math.Max(rcImage0.Width, rcImage2.Width);
                int maxHeight0 = Math.Max(rcImage0.Height, rcImage1.Height);
                // Reduces to offsetX = max(sumWidth / 2, left column width + 16) and likewise for
                // offsetY. Four 300x200 items on an 800x600 canvas give offsetX = 400 and offsetY
                // = 300.
                int offsetX = Math.Max(sumWidth / 2 - maxWidth0, 16) - (sumWidth / 2 - maxWidth0);
                int offsetY = Math.Max(sumHeight / 2 - maxHeight0, 16) - (sumHeight / 2 - maxHeight0);
                offsetX += sumWidth / 2;
                offsetY += sumHeight / 2;
                // The left column ends at offsetX and the right column starts there. The top row
                // is centred in the band above offsetY and the bottom row in the band below it,
                // with a 16-pixel floor on the left and top edges. In the example the positions
                // are (100,100), (400,100), (100,300) and (400,300).
                rcImage0.X = Math.Max(offsetX - rcImage0.Width, 16);
                rcImage1.X = offsetX;
                rcImage2.X = Math.Max(offsetX - rcImage2.Width, 16);
                rcImage3.X = offsetX;
                rcImage0.Y = Math.Max(offsetY -
                    rcImage0.Height - (Math.Max(rcImage0.Height, rcImage1.Height) - rcImage0.Height) / 2, 16);
                rcImage1.Y = Math.Max(offsetY -
                    rcImage1.Height - (Math.Max(rcImage0.Height, rcImage1.Height) - rcImage1.Height) / 2, 16);
                rcImage2.Y = offsetY + (Math.Max(rcImage2.Height, rcImage3.Height) - rcImage2.Height) / 2;
                rcImage3.Y = offsetY + (Math.Max(rcImage2.Height, rcImage3.Height) - rcImage3.Height) / 2;
                this.itemRectangles[itemNoInRow] = rcImage0;
                // Writes slot 0 here and slots 1–3 inside SetTotalSize, so it must follow the
                // recomputation above.
                SetTotalSize(itemNoInRow, ref rcImage0, ref rcImage1, ref rcImage2, ref rcImage3);
                // The group's height, not the canvas height, sets how many scroll positions the
                // page spans.
                AddPageRange(sumHeight);
            }
        }

        /// <summary>
        /// Besides extending totalSize, this writes the recomputed rectangles for slots 1–3 back
        /// into itemRectangles, but only for slots that exist.
        /// </summary>
        private void SetTotalSize(int itemIndex, ref Rectangle rcImage0, ref Rectangle rcImage1,
            ref Rectangle rcImage2, ref Rectangle rcImage3)
        {
            totalSize.Width = Math.Max(rcImage0.Right, totalSize.Width);
            totalSize.Height = Math.Max(totalSize.Height, rcImage0.Bottom);
            if (itemRectangles.Count > itemIndex + 1)
            {
                itemRectangles[itemIndex + 1] = rcImage1;
                totalSize.Width = Math.Max(rcImage1.Right, totalSize.Width);
                totalSize.Height = Math.Max(totalSize.Height, rcImage1.Bottom);
            }
            if (itemRectangles.Count > itemIndex + 2)
            {
                itemRectangles[itemIndex + 2] = rcImage2;
                totalSize.Width = Math.Max(rcImage2.Right, totalSize.Width);
                totalSize.Height = Math.Max(totalSize.Height, rcImage2.Bottom);
            }
            if (itemRectangles.Count > itemIndex + 3)
            {
                itemRectangles[itemIndex + 3] = rcImage3;
                totalSize.Width = Math.Max(rcImage3.Right, totalSize.Width);
                totalSize.Height = Math.Max(totalSize.Height, rcImage3.Bottom);
            }
        }

        /// <summary>
        /// Appends the next page range after the last one: one scroll position when the page fits
        /// the canvas, otherwise overflow plus one.
        /// </summary>
        private void AddPageRange(int cellHeight)
        {
            int start = 0;
            if (pageRanges.Count > 0)
            {
                start = pageRanges[pageRanges.Count - 1].Bottom;
            }
            if (cellHeight <= (canvasInfo.CanvasSize.Height))
            {
                pageRanges.Add(new Range(start, start + 1));
            }
            else
            {
                pageRanges.Add(new Range(start, start + cellHeight - canvasInfo.CanvasSize.Height + 1));
            }
        }

        /// <summary>
        /// Even slots are nudged 3 pixels left and up and odd slots 6 pixels right and down; both
        /// axes use the slot's parity. Closing the group overwrites these positions.
        /// </summary>
        private static void AdjustPagePosition(int i, ref int x, ref int y)
        {
            if (i % 2 == 0)
            {
                x -= 3;
            }
            else
            {
                x += 6;
            }
            if (i % 2 == 0)
            {
                y -= 3;
            }
            else
            {
                y += 6;
            }
        }

        public int[] GetDisplayItemIndexList()
        {
            int page = Range.FindIndex(canvasInfo.VerticalScrollPosition, pageRanges);
            // Page p covers items 4p to 4p+3; the list is cut short to the rectangles that exist.
            if ((page * 4 + 4 <= itemRectangles.Count))
            {
                return new int[] {page * 4, page * 4 + 1, page * 4 + 2, page * 4 + 3};
            }
            else if ((page * 4 + 3 <= itemRectangles.Count))
            {
                return new int[] {page * 4, page * 4 + 1, page * 4 + 2};
            }
            else if ((page * 4 + 2 <= itemRectangles.Count))
            {
                return new int[] {page * 4, page * 4 + 1};
            }
            else
            {
                return new int[] {page * 4};
            }
        }

        public Rectangle DrawPage(Graphics g, int itemIndex,
            ImageDatabase imageDatabase)
        {
            Rectangle dr = Rectangle.Empty;
            int page = Range.FindIndex(canvasInfo.VerticalScrollPosition, pageRanges);
            // Without a valid page, nothing is drawn and Rectangle.Empty is returned; an item off
            // the page, or one without a bitmap, also returns Empty.
            if (page < 0 || page >= pageRanges.Count)
            {
                return Rectangle.Empty;
            }
            if (itemIndex >= page * 4 && itemIndex < (page + 1) * 4)
            {
                int pageOffsetY = canvasInfo.VerticalScrollPosition - pageRanges[page].Top;
                int pageOffsetX = canvasInfo.HorizontalScrollPosition;
                // Adds the per-slot drawing nudge to the scroll offsets before the stored
                // rectangle is shifted by them.
                AdjustOffset(itemIndex, ref pageOffsetY, ref pageOffsetX);
                Image image = DcBitmapFactory.ToDrawingBitmap(imageDatabase.GetImage(itemIndex));
                if (image != null)
                {
                    dr = itemRectangles[itemIndex];
                    dr.Offset(-pageOffsetX, -pageOffsetY);
                    ImageRenderer.DrawImage(g, (Bitmap)image, dr);
                }
            }
            return dr;
        }

        /// <summary>
        /// Slots 0 and 2 draw 3 pixels left and slots 1 and 3 draw 6 pixels right. Slots 0 and 1
        /// draw 3 pixels up and slots 2 and 3 draw 6 pixels down, widening the gap between columns
        /// and rows by 9 pixels.
        /// </summary>
        private static void AdjustOffset(int itemIndex, ref int pageOffsetY, ref int pageOffsetX)
        {
            if (itemIndex % 4 == 0 || itemIndex % 4 == 2)
            {
                pageOffsetX += 3;
            }
            else
            {
                pageOffsetX -= 6;
            }
            if (itemIndex % 4 == 0 || itemIndex % 4 == 1)
            {
                pageOffsetY += 3;
            }
            else
            {
                pageOffsetY -= 6;
            }
        }
    }
}
