/*
 * Layout helpers for page display. Range is a vertical span, and its FindIndex locates which span
 * in a sorted list contains a position. ActualSizeZoom is an IPageZoom that keeps a fixed zoom
 * factor and converts an image's pixel size to screen pixels through the ratio of screen DPI to
 * image DPI.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Drawing;

namespace DocumentCapture
{
    /// <summary>
    /// ƒŒƒCƒAƒEƒg‚ÌŠÇ—‚ğs‚¤ƒNƒ‰ƒX
    /// </summary>
    internal class PagePresentationManager
    {
        /// <summary>
        /// ‘¶İ‚µ‚Ä‚¢‚é‚·‚×‚Ä‚Ìƒy[ƒW‚Ì‚¤‚¿Aˆê”Ô‰º‚É‚ ‚éƒy[ƒW‚Ìƒ}[ƒWƒ“
        /// </summary>
        public const int PageItemMargin = 16;

        /// <summary>
        /// ˜AŒ‹‚·‚éƒy[ƒW‚ÌŠÔ‚Ì•”•ª‚ÌƒŒƒCƒAƒEƒg‚Ìƒ}[ƒWƒ“
        /// </summary>
        public const int PageCenterMargin = 6;

        /// <summary>
        /// ƒRƒ“ƒXƒgƒ‰ƒNƒ^
        /// </summary>
        public PagePresentationManager()
        {
        }
    }
    /// <summary>
    /// ”ÍˆÍ‚ğƒJƒEƒ“ƒg‚·‚é
    /// </summary>
    public class Range
    {
        /// <summary>
        /// ƒRƒ“ƒXƒgƒ‰ƒNƒ^ A
        /// </summary>
        /// <param name="top">”ÍˆÍ</param>
        /// <param name="bottom">”ÍˆÍ</param>
        public Range(int top, int bottom)
        {
            // Nothing checks that top ≤ bottom. FindIndex treats the span as half-open, including
            // Top and excluding Bottom.
            Top = top;
            Bottom = bottom;
        }

        /// <summary>
        /// ”ÍˆÍŠJnˆÊ’u
        /// </summary>
        public int Top
        {
            get;
            protected set;
        }

        /// <summary>
        /// ”ÍˆÍI—¹ˆÊ’u
        /// </summary>
        public int Bottom
        {
            get;
            protected set;
        }

        /// <summary>
        /// Expects ranges sorted by position and not overlapping. A bounded binary search runs at
        /// most Count steps with indices clamped into the list; if it misses, a linear scan
        /// follows. If that also misses, the last index is returned, or −1 for an empty list. With
        /// spans [0,100), [100,200), [200,300), position 150 is found at the first probe (index 1),
        /// while 350 and −5 match nothing and both return 2.
        /// </summary>
        static public int FindIndex(int rangePosition, List<Range> pageRange)
        {
            int i, k;
            int s = 0;                              // C³‘ÎÛ‚Ì‰ºŒÀ
            int e = pageRange.Count - 1;            // C³‘ÎÛ‚ÌãŒÀ

            for (k = 0; k < pageRange.Count; ++k)
            {
                i = (s + e) / 2;
                if (pageRange[i].Top <= rangePosition && pageRange[i].Bottom > rangePosition)
                {
                    return i;
                }
                else if (pageRange[i].Bottom > rangePosition)
                {
                    // Clamping keeps e at 0 or more, so the next midpoint never falls before the
                    // list.
                    e = Math.Max(0, i - 1);
                }
                else
                {
                    // s is clamped to the last index, so the midpoint never runs past the list.
                    s = Math.Min(pageRange.Count - 1, i + 1);
                }
            }

            for (i = 0; i < pageRange.Count; ++i)
            {
                if (pageRange[i].Top <= rangePosition && pageRange[i].Bottom > rangePosition)
                {
                    return i;
                }
            }
            return pageRange.Count - 1;

        }
    }
    internal class ActualSizeZoom : IPageZoom
    {
        /// <summary>
        /// •„“®¬”“_ˆ——p‚ÌƒCƒvƒ~ƒŒ[ƒVƒ‡ƒ“
        /// </summary>
        public const double ZoomEpsilon = 0.0001;

        /// <summary>
        /// ”{—¦‚Ìİ’èEæ“¾
        /// </summary>
        public double PageZoom
        {
            get
            {
                return pageZoom;
            }
            set
            {
                // Clamps to 0.001–32: 0 or a negative value becomes 0.001, and 50 becomes 32.
                pageZoom = Math.Max(0.001, Math.Min(32, value));
            }
        }
        double pageZoom = 1.0;

        /// <summary>
        /// ƒRƒ“ƒXƒgƒ‰ƒNƒ^
        /// </summary>
        /// <param name="pageZoomRate">”{—¦</param>
        public ActualSizeZoom(double pageZoomRate)
        {
            PageZoom = pageZoomRate;
        }

        /// <summary>
        /// ƒRƒ“ƒXƒgƒ‰ƒNƒ^
        /// </summary>
        public ActualSizeZoom()
        {
            PageZoom = 1.0;
        }

        /// <summary>
        /// •\¦‰æ‘œ‚Æx’connc¹—¦‚ğŒvZ‚·‚é
        /// </summary>
        /// <param name="screenInfo">•\¦‰æ‘œ‚ÌDPI‚Æ‰æ‘œƒTƒCƒYî•ñ</param>
        /// <param name="imageInfo">“Ç‚İ‚Ü‚ê‚½‰æ‘œ‚ÌDPI‚Æ‰æ‘œƒTƒCƒYî•ñ</param>
        /// <param name="pageViewStyle">•\¦Œü‚«</param>
        /// <returns></returns>
        public double GetZoomRatio(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            // Ignores its arguments: the ratio is always the fixed PageZoom.
            return PageZoom;
        }

        /// <summary>
        /// •`‰æƒTƒCƒY‚ğŒvZ‚·‚é
        /// </summary>
        /// <param name="screenInfo">•\¦‰æ‘œ‚ÌDPI‚Æ‰æ‘œƒTƒCƒYî•ñ</param>
        /// <param name="imageInfo">“Ç‚İ‚Ü‚ê‚½‰æ‘œ‚ÌDPI‚Æ‰æ‘œƒTƒCƒYî•ñ</param>
        /// <param name="pageViewStyle">•\¦Œü‚«</param>
        /// <returns></returns>
        public Size CalcDrawSize(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle)
        {
            // Missing info yields an empty 0×0 size.
            if (screenInfo == null || imageInfo == null)
            {
                return new Size();
            }

            // ‰æ‘œ‚Ì•`‰æ”ÍˆÍæ“¾ˆ—
            float width;
            float height;
            // Without a positive DPI on both axes, the raw pixel size is returned and PageZoom is
            // not applied.
            if (imageInfo.DpiX <= 0.0f || imageInfo.DpiY <= 0.0f)
            {
                return new Size(imageInfo.Size.Width, imageInfo.Size.Height);
            }
            else
            {
                // Pixels scale by screen DPI over image DPI, times zoom. A 2480-pixel-wide,
                // 300-DPI image on a 96-DPI screen at zoom 1 gives 96 × 2480 / 300 = 793.6.
                width = (float)((screenInfo.DpiX * imageInfo.Size.Width * this.PageZoom) / imageInfo.DpiX);
                height = (float)((screenInfo.DpiY * imageInfo.Size.Height * this.PageZoom) / imageInfo.DpiY);
            }

            // Casting truncates toward zero, so 793.6 becomes 793.
            return new Size((int)width, (int)height);
        }

    }
}
