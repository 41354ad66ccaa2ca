/*
 * Swaps the picture of an Image inside a button among four bitmaps for the normal, disabled, hover
 * and pressed looks. Setting ImagesBasePath finds the nearest ButtonBase ancestor and loads the
 * base bitmap plus three siblings whose names add a suffix before the extension. It then shows the
 * normal or disabled one and subscribes to the button's enabled, mouse enter/leave and IsPressed
 * changes. Each handler sets Source from the sender's current state. The IsPressed subscription is
 * also dropped on Unloaded and restored on Loaded, using the stored button.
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
    public sealed class ButtonsStateTransitionImage : Image
    {
        /// <summary>
        /// Registered with an empty default. The callback forwards the old and new values to
        /// OnImagesBasePathChanged, so it runs only when the stored string actually changes, not
        /// when the same string is set again.
        /// </summary>
        public static readonly DependencyProperty ImagesBasePathProperty =
			DependencyProperty.Register("ImagesBasePath", typeof(string), typeof(ButtonsStateTransitionImage),
				new UIPropertyMetadata("",
					(d, e) =>
					{
						(d as ButtonsStateTransitionImage).OnImagesBasePathChanged(e);
					}
				)
			);
        /// <summary>
        /// The suffixes go between file name and extension: for ok.png they give ok_dis.png,
        /// ok_hov.png and ok_psh.png.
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
        /// This is the button whose IsPressed notification the Loaded and Unloaded handlers re-add
        /// and remove. It becomes null once the path is cleared, which turns both handlers into
        /// no-ops.
        /// </summary>
        private ButtonBase pressedSourceButton;


        /// <summary>
        /// Walks up the visual tree and falls back to the logical Parent where an element has no
        /// visual parent. Returns the first ancestor of type T, or null when the chain ends. The
        /// child passed in is never tested itself, only its ancestors.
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
            // With no ButtonBase ancestor at the moment the path changes, nothing is loaded or
            // subscribed and Source is left untouched.
            ButtonBase parentButton = this.FindParent<ButtonBase>(this);
            if (parentButton == null)
            {
                return;
            }

            string oldPath = e.OldValue as string;

            // Handlers are removed only after a non-empty previous path, the same condition under
            // which they were added. The removal targets the button found now.
            if (oldPath != null && !string.IsNullOrEmpty(oldPath))
            {
                parentButton.IsEnabledChanged -= ParentButton_IsEnabledChanged;
                parentButton.MouseEnter -= ParentButton_MouseEnter;
                parentButton.MouseLeave -= ParentButton_MouseLeave;
                DependencyPropertyDescriptor
                    .FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase))
                    .RemoveValueChanged(parentButton, IsPressedChanged);
            }

            string newPath = e.NewValue as string;
            if (newPath != null && !string.IsNullOrEmpty(newPath))
            {
                // The new path itself is the normal picture, and all four URIs are built as
                // relative.
                EnableImage = new BitmapImage(new Uri(newPath, UriKind.Relative));
                // Example: Images/ok.png splits into directory Images, name ok and extension .png,
                // so the disabled picture becomes Images\ok_dis.png. A path with no directory
                // gives just ok_dis.png.
                string pathWithoutExtension = Path.Combine(
                    Path.GetDirectoryName(newPath),
                    Path.GetFileNameWithoutExtension(newPath)
                );
                string extension = Path.GetExtension(newPath);
                DisableImage = new BitmapImage(new Uri(pathWithoutExtension + disable_additional_path + extension, UriKind.Relative));
                HoverImage = new BitmapImage(new Uri(pathWithoutExtension + hover_additional_path + extension, UriKind.Relative));
                PressedImage = new BitmapImage(new Uri(pathWithoutExtension + pushed_additional_path + extension, UriKind.Relative));
                // The starting picture depends only on IsEnabled. Any hover or pressed state at
                // this moment shows only after the next event.
                Source = parentButton.IsEnabled ? EnableImage : DisableImage;

                parentButton.IsEnabledChanged += ParentButton_IsEnabledChanged;
                parentButton.MouseEnter += ParentButton_MouseEnter;
                parentButton.MouseLeave += ParentButton_MouseLeave;
                // ButtonBase has no CLR event for IsPressed, so its changes are observed through
                // the property descriptor.
                DependencyPropertyDescriptor
                    .FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase))
                    .AddValueChanged(parentButton, IsPressedChanged);
                pressedSourceButton = parentButton;
                // Removing before adding keeps a single Loaded and a single Unloaded subscription,
                // however many times the path is set.
                Loaded -= OnLoadedAttach;
                Loaded += OnLoadedAttach;
                Unloaded -= OnUnloadedDetach;
                Unloaded += OnUnloadedDetach;
            }
            else
            {
                // Clearing the path blanks the image and nulls the stored button. The Loaded and
                // Unloaded handlers stay attached but then do nothing.
                EnableImage = null;
                DisableImage = null;
                HoverImage = null;
                PressedImage = null;
                Source = null;
                pressedSourceButton = null;
            }
        }


		/// <summary>
		/// Only the IsPressed notification is detached on unload; the enabled and mouse handlers
		/// remain on the button.
		/// </summary>
		private void OnUnloadedDetach(object sender, RoutedEventArgs e)
		{
			if (pressedSourceButton != null)
			{
				DependencyPropertyDescriptor
					.FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase))
					.RemoveValueChanged(pressedSourceButton, IsPressedChanged);
			}
		}


		private void OnLoadedAttach(object sender, RoutedEventArgs e)
		{
			if (pressedSourceButton != null)
			{
				DependencyPropertyDescriptor descriptor =
					DependencyPropertyDescriptor.FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase));
				// Removing first stops the handler from being registered twice when Loaded follows
				// the subscription made in OnImagesBasePathChanged with no Unloaded in between.
				descriptor.RemoveValueChanged(pressedSourceButton, IsPressedChanged);
				descriptor.AddValueChanged(pressedSourceButton, IsPressedChanged);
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

			// On release, the normal picture returns only if the button no longer holds mouse
			// capture. While capture is held, the current picture is kept.
			if (senderButton.IsPressed)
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
            ButtonBase senderButton = sender as ButtonBase;
            if (senderButton == null)
            {
                return;
            }

            // Re-enabling always shows the normal picture, even with the pointer over the button.
            if (senderButton.IsEnabled)
            {
                Source = EnableImage;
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
            ButtonBase senderButton = sender as ButtonBase;
            if (senderButton == null)
            {
                return;
            }

            // A disabled or pressed button keeps its current picture when the pointer leaves.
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

            // Hover is shown only for an enabled button that is not pressed, so re-entering during
            // a press keeps the pressed picture.
            if (senderButton.IsEnabled && !senderButton.IsPressed)
            {
                Source = HoverImage;
            }
		}
	}
}
