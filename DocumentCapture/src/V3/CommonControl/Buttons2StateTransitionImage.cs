/*
 * Swaps this Image's Source among a normal, a hover and a pressed picture to follow the nearest
 * ButtonBase ancestor. Setting ImagesBasePath starts everything: FindParent locates the button,
 * then the three bitmaps are built from relative URIs. The same step subscribes to the button's
 * MouseEnter, MouseLeave and IsPressed changes. pressedSource records which button carries the
 * IsPressed subscription, so that Loaded and Unloaded can re-add and remove it as the image enters
 * and leaves the tree. The path has to be set while the image already sits under a button.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.ComponentModel;

namespace DocumentCapture.V3.CommonControl
{
    /// <summary>
    /// Works like ButtonsStateTransitionImage but has no disabled picture. Only the "_hov" and
    /// "_psh" variants are derived, and enabled changes are not watched, so a disabled button keeps
    /// whatever picture it last showed.
    /// </summary>
    public sealed class Buttons2StateTransitionImage : Image
    {
        /// <summary>
        /// The change callback forwards each value change to OnImagesBasePathChanged. Because the
        /// default is empty, an image whose path is never set loads nothing.
        /// </summary>
        public static readonly DependencyProperty ImagesBasePathProperty =
			DependencyProperty.Register("ImagesBasePath", typeof(string), typeof(Buttons2StateTransitionImage),
				new UIPropertyMetadata("",
					(d, e) =>
					{
						(d as Buttons2StateTransitionImage).OnImagesBasePathChanged(e);
					}
				)
			);
        /// <summary>
        /// The suffix goes between the file name and the extension, so "Icons/scan.png" gives
        /// "Icons\scan_hov.png" and "Icons\scan_psh.png", because Path.Combine rebuilds the
        /// directory part with a backslash.
        /// </summary>
        private const string hover_additional_path = "_hov";
        private const string pushed_additional_path = "_psh";


        public string ImagesBasePath
        {
            get { return (string)GetValue(ImagesBasePathProperty); }
            set { SetValue(ImagesBasePathProperty, value); }
        }


        private BitmapImage EnableImage { get; set; }

        private BitmapImage HoverImage { get; set; }

        private BitmapImage PressedImage { get; set; }

        /// <summary>
        /// This is the button whose IsPressed notifications are attached. It is set when a
        /// non-empty path is applied and cleared when the old path's handlers are removed. OnLoaded
        /// and OnUnloaded act only on this button.
        /// </summary>
        private ButtonBase pressedSource;


        /// <summary>
        /// Searches upward from the parent, falling back to the logical Parent when there is no
        /// visual one. Returns null at the root.
        /// </summary>
        public T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);

            if (parent == null)
            {
                var contentElement = child as FrameworkElement;

                if (contentElement != null)
                {
                    parent = contentElement.Parent;
                }

                if (parent == null)
                {
                    return null;
                }
            }

            if (parent is T)
            {
                return parent as T;
            }
            else
            {
                // Each call climbs one level, so the recursion depth equals the distance to the
                // first match or to the root.
                return this.FindParent<T>(parent);
            }
        }


        private void OnImagesBasePathChanged(
			DependencyPropertyChangedEventArgs e
		)
        {
            // The button is looked up only when the path changes. Without an ancestor ButtonBase
            // at that moment, nothing is loaded or subscribed.
            ButtonBase parentButton = this.FindParent<ButtonBase>(this);
            if (parentButton == null)
            {
                return;
            }

            string oldPath = e.OldValue as string;

            // Handlers exist only after a non-empty path, so they are removed only then. This
            // keeps them from being attached twice.
            if (oldPath != null && !string.IsNullOrEmpty(oldPath))
            {
                parentButton.MouseEnter -= ParentButton_MouseEnter;
                parentButton.MouseLeave -= ParentButton_MouseLeave;
                DependencyPropertyDescriptor
                    .FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase))
                    .RemoveValueChanged(parentButton, IsPressedChanged);
                pressedSource = null;
            }

            string newPath = e.NewValue as string;
            if (newPath != null && !string.IsNullOrEmpty(newPath))
            {
                EnableImage = new BitmapImage(new Uri(newPath, UriKind.Relative));
                string pathWithoutExtension = Path.Combine(
                    Path.GetDirectoryName(newPath),
                    Path.GetFileNameWithoutExtension(newPath)
                );
                string extension = Path.GetExtension(newPath);
                HoverImage = new BitmapImage(new Uri(pathWithoutExtension + hover_additional_path + extension, UriKind.Relative));
                PressedImage = new BitmapImage(new Uri(pathWithoutExtension + pushed_additional_path + extension, UriKind.Relative));
                // The image always starts on the normal picture, whatever the button's current
                // hover or pressed state.
                Source = EnableImage;

                parentButton.MouseEnter += ParentButton_MouseEnter;
                parentButton.MouseLeave += ParentButton_MouseLeave;
                DependencyPropertyDescriptor
                    .FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase))
                    .AddValueChanged(parentButton, IsPressedChanged);
                pressedSource = parentButton;
                // Removing before adding keeps exactly one Loaded and one Unloaded handler,
                // however many times the path changes.
                Unloaded -= OnUnloaded;
                Unloaded += OnUnloaded;
                Loaded -= OnLoaded;
                Loaded += OnLoaded;
            }
            else
            {
                // A null or empty path blanks the image, and any handlers from the old path stay
                // removed.
                EnableImage = null;
                HoverImage = null;
                PressedImage = null;
                Source = null;
            }
        }


        /// <summary>
        /// Only the IsPressed notification is dropped here, and the mouse handlers stay on the
        /// button. OnLoaded restores the notification if the image returns to the tree.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (pressedSource != null)
            {
                DependencyPropertyDescriptor
                    .FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase))
                    .RemoveValueChanged(pressedSource, IsPressedChanged);
            }
        }


        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (pressedSource != null)
            {
                DependencyPropertyDescriptor descriptor =
                    DependencyPropertyDescriptor.FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase));
                // Removing first makes the add idempotent, so the Loaded that follows the first
                // subscription does not attach IsPressedChanged a second time.
                descriptor.RemoveValueChanged(pressedSource, IsPressedChanged);
                descriptor.AddValueChanged(pressedSource, IsPressedChanged);
            }
        }


		private void IsPressedChanged(
			object sender, 
			EventArgs e
		)
		{
			ButtonBase senderButton = sender as ButtonBase;
			if (senderButton == null)
			{
				return;
			}

			// A press shows the pressed picture. On release, the normal picture returns only when
			// the button no longer holds mouse capture. Otherwise the pressed picture stays until
			// a later mouse or press event replaces it.
			if (senderButton.IsPressed)
			{
				Source = PressedImage;
			}
			else if (!senderButton.IsMouseCaptured)
			{
				Source = EnableImage;
			}
		}


		private void ParentButton_MouseLeave(
			object sender, 
			MouseEventArgs e
		)
        {
            ButtonBase senderButton = sender as ButtonBase;
            if (senderButton == null)
            {
                return;
            }

            // Hover and leave are ignored while the button is disabled or pressed, so the pressed
            // picture survives the pointer moving.
            if (senderButton.IsEnabled && !senderButton.IsPressed)
            {
                Source = EnableImage;
            }
        }


		private void ParentButton_MouseEnter(
			object sender, 
			MouseEventArgs e
		)
		{
			ButtonBase senderButton = sender as ButtonBase;
			if (senderButton == null)
			{
				return;
			}

            // This is the same guard as in ParentButton_MouseLeave, but it switches to the hover
            // picture, so entering during a press keeps the pressed picture.
            if (senderButton.IsEnabled && !senderButton.IsPressed)
            {
                Source = HoverImage;
            }
		}
	}
}
