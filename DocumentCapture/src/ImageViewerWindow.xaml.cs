/*
 * Window that shows one page image; the write-only Image property sets the pageImage source
 * directly.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace DocumentCapture
{
	/// <summary>
	/// ImageViewerWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class ImageViewerWindow
	{
		public BitmapSource Image
		{
			set { pageImage.Source = value; }
		}

		public ImageViewerWindow()
		{
			InitializeComponent();

			ApplicationUtility.SetLayout(this);
		}
	}
}
