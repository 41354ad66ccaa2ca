using System.Globalization;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DocumentCapture
{
    /// <summary>
    /// Manual deskew: the user turns the page preview with a slider (tenths of a degree, -45 to
    /// 45); OK hands the angle back in Angle.
    /// </summary>
    public partial class AdjustAngleWindow : Window
    {
        public AdjustAngleWindow()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            ShowAngle();
        }

        /// <summary>
        /// The page to turn.
        /// </summary>
        public BitmapSource Image
        {
            get { return previewImage.Source as BitmapSource; }
            set { previewImage.Source = value; }
        }

        /// <summary>
        /// The chosen angle in degrees, clockwise.
        /// </summary>
        public double Angle
        {
            get { return angleSlider.Value; }
            set { angleSlider.Value = value; }
        }

        private void AngleSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ShowAngle();
        }

        private void ShowAngle()
        {
            if (previewRotation == null || angleText == null)
            {
                return;
            }
            previewRotation.Angle = angleSlider.Value;
            angleText.Text = angleSlider.Value.ToString("0.0", CultureInfo.CurrentCulture);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
