using System.Windows;
using System.Windows.Controls;
using DocumentCapture.CommonControl;

namespace DocumentCapture.Utility
{
    /// <summary>
    /// This adorner is used to identify the drop position while dragging an item.
    /// </summary>
    public class InsertionAdorner : ControlHostAdornerBase
    {
        private readonly InsertionCursor _insertionCursor;

        public InsertionAdorner(UIElement adornedElement, bool showInRightSide = false, Orientation orientation = Orientation.Horizontal, int offset = 0)
            : base(adornedElement)
        {
            // With the defaults the cursor is horizontal, not on the right side, with zero offset.
            // The values are passed unchanged to InsertionCursor.
            _insertionCursor = new InsertionCursor(orientation, showInRightSide, offset);
            Host.Children.Add(_insertionCursor);
        }
    }
}
