/*
 * Helpers that link WPF windows and visuals to monitors and device pixels, reading scale factors
 * from a visual's presentation source. Also includes a visual tree search that finds the Image
 * tagged with a given page object.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DocumentCapture.V3.ViewModel
{
    public static class ExtensionsForWPF
    {
        public static System.Windows.Forms.Screen GetScreen(this Window window)
        {
            // The handle comes from WindowInteropHelper, so the window's native handle must
            // already exist for a meaningful lookup.
            return System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(window).Handle);
        }

        /// <summary>
        /// M11 and M22 are the horizontal and vertical device scales: 1.0 at 96 DPI and 1.5 at 144
        /// DPI. A visual not connected to a presentation source reports (1, 1).
        /// </summary>
        public static Point GetDpiScaleFactor(this Visual visual)
        {
            PresentationSource PSource =  PresentationSource.FromVisual(visual);
            if (PSource != null && PSource.CompositionTarget != null) 
            {
                return new Point(PSource.CompositionTarget.TransformToDevice.M11, PSource.CompositionTarget.TransformToDevice.M22);
            }
            return new Point(1, 1);
		}

        public static Size GetElementPixelSize(this Visual visual, Size size)
        {
            Matrix transformToDevice;
            PresentationSource source = PresentationSource.FromVisual(visual);

            if (source != null)
            {
                transformToDevice = source.CompositionTarget.TransformToDevice;
            }
            else
            {
                // A visual outside any presentation source uses the device transform of a
                // temporary window source, created with default parameters and disposed right
                // after reading it.
                using (var src = new System.Windows.Interop.HwndSource(new System.Windows.Interop.HwndSourceParameters()))
                {
                    transformToDevice = src.CompositionTarget.TransformToDevice;
                }
            }
            // Transforming a Vector applies scale but no translation, so 200×100 at scale 1.5
            // becomes 300×150.
            return (Size) transformToDevice.Transform((Vector) size);
        }


        /// <summary>
        /// Depth-first search for the first child of type T that is an Image whose Tag is the same
        /// object as image (reference comparison). Children that are already a T are not searched
        /// below. A null parent or no match gives null.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, PageInfo image) where T : DependencyObject
        {
            if (parent == null)
                return null;

            T childImage = null;
            var numChildren = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < numChildren; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child as T == null)
                {
                    childImage = FindChild<T>(child, image);
                    if (childImage != null) break;
                    continue;
                }

                var img = child as Image;
                if (img != null && img.Tag == (object)image)
                {
                    childImage = (T)child;
                    break;
                }
            }
            return childImage;
        }
    }
}
