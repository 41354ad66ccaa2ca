/*
 * Sets up a cursor user control at construction time. The orientation decides which axis the inner
 * rectangle stretches along and which pair of edges the control aligns to. The offset pads the
 * inner grid on its left and right.
 */
using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture.CommonControl
{
    /// <summary>
    /// InsertionCursor.xaml 的交互逻辑
    /// </summary>
    public partial class InsertionCursor : UserControl
    {
        /// <summary>
        /// bShowRightorBottom picks the far edge (Right or Bottom) when true and the near edge
        /// (Left or Top) when false; the default offset of 0 leaves the grid with no horizontal
        /// margin.
        /// </summary>
        public InsertionCursor(Orientation orientation, bool bShowRightorBottom, int offset = 0)
        {
            // This must run first, because Grid1 and Rect1 are the XAML-named elements it creates
            // and they are not set before this call.
            InitializeComponent();
            if (orientation == Orientation.Horizontal)
            {
                Grid1.Margin = new Thickness(offset, 0, offset, 0);

                Rect1.VerticalAlignment = VerticalAlignment.Stretch;
                if (bShowRightorBottom)
                {
                    HorizontalAlignment = HorizontalAlignment.Right;
                }
                else
                {
                    HorizontalAlignment = HorizontalAlignment.Left;
                }
            }
            else
            {
                Grid1.Margin = new Thickness(offset, 0, offset, 0);
                Rect1.HorizontalAlignment = HorizontalAlignment.Stretch;
                if (bShowRightorBottom)
                {
                    VerticalAlignment = VerticalAlignment.Bottom;
                }
                else
                {
                    VerticalAlignment = VerticalAlignment.Top;
                }
            }
        }
    }
}
