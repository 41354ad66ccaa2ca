using System.Windows;
using System.Windows.Media.Imaging;

namespace DocumentCapture
{
    /// <summary>
    /// Shows the detected area of a page (ScanPreviewWindow's thumbnail double-click) at full size.
    /// </summary>
    public partial class ZoomPreviewDialog : Window
    {
        public ZoomPreviewDialog(BitmapSource bitmap)
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            previewImage.Source = bitmap;
        }
    }
}
