/*
 * Ways to fit a page to the view: width, height, both, or none.
 */
using System.Windows;
namespace DocumentCapture.Utility
{
    public enum PageFitMode
    {
        Width
        , Height
        , WidthAndHeight
        , None
    }
}
