/*
 * Displays a magnified preview image and records the size of its grid in screen coordinates,
 * recomputed on load and on each resize. Callers can read that size to prepare the image they then
 * pass to SetPreview.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DocumentCapture
{
    /// <summary>
    /// Magnifierコントロールの詳細画面。拡大画像を表示する。
    /// </summary>
    public partial class MagnifierWindow : Window
    {
        /// <summary>
        /// Null until the grid has loaded, so GetPreviewAreaSize can return null.
        /// </summary>
        private System.Windows.Size? mySize;

        public MagnifierWindow()
        {
            InitializeComponent();
        }

        private void MyGrid_Loaded(object sender, RoutedEventArgs e)
        {
            SetGridSize();
        }

        private void SetGridSize()
        {
            var tl = myGrid.PointToScreen(new System.Windows.Point(0, 0));
            var br = myGrid.PointToScreen(new System.Windows.Point(myGrid.ActualWidth, myGrid.ActualHeight));
            // PointToScreen works in device pixels, so under display scaling this size can differ
            // from ActualWidth and ActualHeight.
            mySize = new System.Windows.Size(br.X - tl.X, br.Y - tl.Y);
        }

        private void MyGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetGridSize();
        }
        public System.Windows.Size? GetPreviewAreaSize()
        {
            return mySize;
        }

        public void SetPreview(BitmapSource img)
        {
            previewImage.Source = img;
        }
    }
}
