using System.Drawing;

namespace DocumentCapture
{
    /// <summary>
    /// The drawing area the page layouts place pages on: its size and scroll positions.
    /// </summary>
    internal interface ICanvasInfo
    {
        Size CanvasSize { get; }
        int HorizontalScrollPosition { get; }
        int VerticalScrollPosition { get; }
    }
}
