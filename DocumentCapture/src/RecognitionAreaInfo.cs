using Mivolix.DocumentCaptureCore.ImagingCore;
using System.Windows;

namespace DocumentCapture
{
    /// <summary>
    /// One recognition area of the index settings on the sample page: the index item it belongs
    /// to, its area in page coordinates and, for the preview, the same area on the canvas.
    /// </summary>
    public class RecognitionAreaInfo
    {
        /// <summary>
        /// The position of the index item in the index settings.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// The area on the page, as the index setting stores it.
        /// </summary>
        public DcRectangleF Rectangle { get; set; }

        /// <summary>
        /// The area on the preview canvas (set by PreviewControl for the current zoom).
        /// </summary>
        public Rect PreviewRect { get; set; }

        public bool IsSelected { get; set; }
    }
}
