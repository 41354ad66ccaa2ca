using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DocumentCapture.V3.CommonControl
{
    /// <summary>
    /// An image button with three states: on (true: framed with BoundaryThickness), off (false:
    /// dimmed) and mixed (null: the plain MixedImageSource picture).
    /// </summary>
    public sealed class MultiStateImageButton : Button
    {
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(bool?), typeof(MultiStateImageButton),
                new FrameworkPropertyMetadata(null, (d, e) => ((MultiStateImageButton)d).UpdateLook()));

        public static readonly DependencyProperty MixedImageSourceProperty =
            DependencyProperty.Register("MixedImageSource", typeof(ImageSource), typeof(MultiStateImageButton),
                new FrameworkPropertyMetadata(null, (d, e) => ((MultiStateImageButton)d).image.Source = (ImageSource)e.NewValue));

        public static readonly DependencyProperty BoundaryThicknessProperty =
            DependencyProperty.Register("BoundaryThickness", typeof(Thickness), typeof(MultiStateImageButton),
                new FrameworkPropertyMetadata(new Thickness(1), (d, e) => ((MultiStateImageButton)d).UpdateLook()));

        private readonly Image image = new Image { Stretch = Stretch.Uniform };

        public MultiStateImageButton()
        {
            Content = image;
            UpdateLook();
        }

        public bool? State
        {
            get { return (bool?)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        public ImageSource MixedImageSource
        {
            get { return (ImageSource)GetValue(MixedImageSourceProperty); }
            set { SetValue(MixedImageSourceProperty, value); }
        }

        public Thickness BoundaryThickness
        {
            get { return (Thickness)GetValue(BoundaryThicknessProperty); }
            set { SetValue(BoundaryThicknessProperty, value); }
        }

        private void UpdateLook()
        {
            BorderThickness = State == true ? BoundaryThickness : new Thickness(0);
            image.Opacity = State == false ? 0.4 : 1.0;
        }
    }
}
