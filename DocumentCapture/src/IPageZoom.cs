using System.Drawing;

namespace DocumentCapture
{
    /// <summary>
    /// How a page is scaled to the screen (actual size, page, height or width fit).
    /// </summary>
    internal interface IPageZoom
    {
        double GetZoomRatio(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle);
        Size CalcDrawSize(ImageInfo screenInfo, ImageInfo imageInfo, PageViewStyle pageViewStyle);
    }
}
