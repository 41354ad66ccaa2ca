/*
 * Shows one of four bitmaps in an Image inside a toggle button so the picture follows the enabled,
 * hover and checked states, with the checked state shown by the pressed bitmap. Setting
 * ImagesBasePath finds the nearest ToggleButton ancestor, loads the base bitmap and its suffixed
 * siblings, and picks the starting picture. It then subscribes to enabled changes, mouse
 * enter/leave and the Checked, Unchecked and Indeterminate events. Each handler reads IsEnabled
 * and IsChecked from the sender to choose Source. Nothing here is detached on unload.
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
    public sealed class CheckButtonStateTransitionImage : Image
    {
        /// <summary>
        /// The change callback runs only when the stored string differs from the previous one.
        /// </summary>
        public static readonly DependencyProperty ImagesBasePathProperty =
			DependencyProperty.Register("ImagesBasePath", typeof(string), typeof(CheckButtonStateTransitionImage),
				new UIPropertyMetadata("",
					(d, e) =>
					{
						(d as CheckButtonStateTransitionImage).OnImagesBasePathChanged(e);
					}
				)
			);
        /// <summary>
        /// For check.png these give check_dis.png, check_hov.png and check_psh.png in the same
        /// directory.
        /// </summary>
        private const string disable_additional_path = "_dis";
        private const string hover_additional_path = "_hov";
        private const string pushed_additional_path = "_psh";


        public string ImagesBasePath
        {
            get { return (string)GetValue(ImagesBasePathProperty); }
            set { SetValue(ImagesBasePathProperty, value); }
        }


        private BitmapImage EnableImage { get; set; }

        private BitmapImage DisableImage { get; set; }

        private BitmapImage HoverImage { get; set; }

        private BitmapImage PressedImage { get; set; }


        /// <summary>
        /// Same upward search as the plain button image: visual parent first, logical Parent as
        /// fallback, and the first ancestor of type T or null.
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
                return this.FindParent<T>(parent);
            }
        }


        private void OnImagesBasePathChanged(
			DependencyPropertyChangedEventArgs e
		)
        {
            // With no ToggleButton ancestor when the path changes, nothing is loaded or
            // subscribed.
            ToggleButton parentButton = this.FindParent<ToggleButton>(this);
            if (parentButton == null)
            {
                return;
            }

            string oldPath = e.OldValue as string;

            // Unsubscribing only after a non-empty old path mirrors the condition under which the
            // handlers were added.
            if (oldPath != null && !string.IsNullOrEmpty(oldPath))
            {
                parentButton.IsEnabledChanged -= ParentButton_IsEnabledChanged;
                parentButton.MouseEnter -= ParentButton_MouseEnter;
                parentButton.MouseLeave -= ParentButton_MouseLeave;
                parentButton.Checked -= IsCheckedChanged;
                parentButton.Unchecked -= IsCheckedChanged;
                parentButton.Indeterminate -= IsCheckedChanged;
            }

            string newPath = e.NewValue as string;
            if (newPath != null && !string.IsNullOrEmpty(newPath))
            {
                EnableImage = new BitmapImage(new Uri(newPath, UriKind.Relative));
                // Example: Icons/check.png splits into Icons, check and .png, so the hover picture
                // is Icons\check_hov.png.
                string pathWithoutExtension = Path.Combine(
                    Path.GetDirectoryName(newPath),
                    Path.GetFileNameWithoutExtension(newPath)
                );
                string extension = Path.GetExtension(newPath);
                DisableImage = new BitmapImage(new Uri(pathWithoutExtension + disable_additional_path + extension, UriKind.Relative));
                 HoverImage = new BitmapImage(new Uri(pathWithoutExtension + hover_additional_path + extension, UriKind.Relative));
                PressedImage = new BitmapImage(new Uri(pathWithoutExtension + pushed_additional_path + extension, UriKind.Relative));
                // Disabled wins first. Otherwise a checked button shows the pressed bitmap, and
                // unchecked and indeterminate buttons both show the normal one.
                Source = !parentButton.IsEnabled ? DisableImage : (parentButton.IsChecked == true ? PressedImage : EnableImage);

                parentButton.IsEnabledChanged += ParentButton_IsEnabledChanged;
                parentButton.MouseEnter += ParentButton_MouseEnter;
                parentButton.MouseLeave += ParentButton_MouseLeave;
                // All three check events share one handler, which reads IsChecked itself rather
                // than relying on which event fired.
                parentButton.Checked += IsCheckedChanged;
                parentButton.Unchecked += IsCheckedChanged;
                parentButton.Indeterminate += IsCheckedChanged;
            }
            else
            {
                // Clearing the path blanks the image. If the earlier path was non-empty, its
                // handlers were already removed above.
                EnableImage = null;
                DisableImage = null;
                HoverImage = null;
                PressedImage = null;
                Source = null;
            }
        }


		private void IsCheckedChanged(
			object sender, 
			EventArgs e
		)
		{
			ToggleButton senderButton = sender as ToggleButton;
			if (senderButton == null)
			{
				return;
			}

			// Indeterminate (null) is handled like unchecked. The normal picture returns only when
			// the button no longer holds mouse capture.
			if (senderButton.IsChecked == true)
			{
				Source = PressedImage;
			}
			else if (!senderButton.IsMouseCaptured)
			{
				Source = EnableImage;
			}
		}


		private void ParentButton_IsEnabledChanged(
			object sender, 
			DependencyPropertyChangedEventArgs e
		)
        {
            ToggleButton senderButton = sender as ToggleButton;
            if (senderButton == null)
            {
                return;
            }

            // Re-enabling shows the checked picture for a checked button and the normal picture
            // otherwise.
            if (senderButton.IsEnabled)
            {
                Source = senderButton.IsChecked == true ? PressedImage : EnableImage;
            }
            else
            {
                Source = DisableImage;
            }
        }


        private void ParentButton_MouseLeave(
			object sender, 
			MouseEventArgs e
		)
        {
            ToggleButton senderButton = sender as ToggleButton;
            if (senderButton == null)
            {
                return;
            }

            // A checked button keeps its pressed picture when the pointer leaves, and a disabled
            // one keeps the disabled picture.
            if (senderButton.IsEnabled)
            {
                if (senderButton.IsChecked != true)
                {
                    Source = EnableImage;
                }
            }
        }


		private void ParentButton_MouseEnter(
			object sender, 
			MouseEventArgs e
		)
		{
			ToggleButton senderButton = sender as ToggleButton;
			if (senderButton == null)
			{
				return;
			}

            // Hover is shown only for an enabled button that is not checked, which includes the
            // indeterminate state. IsPressed is not consulted.
            if (senderButton.IsEnabled)
            {
                if (senderButton.IsChecked != true)
                {
                    Source = HoverImage;
                }
            }
		}
	}
}
