using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture.Utility
{
    /// <summary>
    /// ItemControls Utility Class
    /// </summary>
    public static class ExtentionMethods
    {
        /// <summary>
        /// Get ContainerFromElement.
        /// For security, if there is no specified UI element in the list box, return null value.
        /// </summary>
        /// <param name="itemsControl"></param>
        /// <param name="item"></param>
        /// <returns>FrameworkElement</returns>
        public static FrameworkElement GetItemContainer(this ItemsControl itemsControl, DependencyObject item)
        {
            // A null control or item yields null instead of throwing.
            if (itemsControl == null)
                return null;
            if (item == null)
                return null;
            // Null when the item is not inside any container of this control, or when the
            // container is not a FrameworkElement.
            return itemsControl.ContainerFromElement(item) as FrameworkElement;
        }

        /// <summary>
        /// Get last ContainerFromElement.
        /// </summary>
        /// <param name="itemsControl"></param>
        /// <returns></returns>
        public static FrameworkElement GetLastContainer(this ItemsControl itemsControl)
        {
            // ContainerFromIndex gives null when the last item's container has not been generated,
            // for example under virtualization.
            return itemsControl.ItemContainerGenerator.ContainerFromIndex(itemsControl.Items.Count - 1) as FrameworkElement;
        }

        /// <summary>
        /// Convert Screen Pointer(System.Point) to UI Element Pointer.
        /// </summary>
        /// <param name="itemsControl"></param>
        /// <param name="item"></param>
        /// <param name="screenPos"></param>
        /// <returns>Point</returns>
        public static Point PointToItem
            (this ItemsControl itemsControl, DependencyObject item, Point screenPos)
        {
            var element = GetItemContainer(itemsControl, item);

            // PointFromScreen requires the element to be connected to a PresentationSource.
            if (element != null)
                return element.PointFromScreen(screenPos);

            // Returns (0,0) when no container is found, which looks the same as a real top-left
            // hit.
            return new Point();
        }
    }
}
