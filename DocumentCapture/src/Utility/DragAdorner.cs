/*
 * Draws a translucent copy of a dragged element, or of an image with a text caption, in the
 * adorner layer over an owner element and moves it with the pointer. The copy is a Rectangle
 * filled with a VisualBrush and is the adorner's single visual child. Setting LeftOffset or
 * TopOffset stores the pointer position minus the grab point and asks the parent AdornerLayer to
 * update, which applies the shift as a translation in GetDesiredTransform.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace DocumentCapture.Utility
{
    class DragAdorner : Adorner
    {
        protected UIElement _child;
        /// <summary>
        /// Grab point within the dragged element, subtracted from incoming positions so that the
        /// copy keeps the same spot under the pointer.
        /// </summary>
        protected double XCenter;
        protected double YCenter;

        private double _leftOffset;
        private double _topOffset;

        public DragAdorner(UIElement owner) : base(owner)
        {
        }

        /// <summary>
        /// Init just one time
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="adornElement"></param>
        /// <param name="opacity"></param>
        /// <param name="dragPos"></param>
        public DragAdorner(UIElement owner, UIElement adornElement, double opacity, Point dragPos) : base(owner)
        {
            VisualBrush brush = new VisualBrush(adornElement) { Opacity = opacity };
            // The size comes from the bounds of the element's drawn descendants, so the rectangle
            // matches what is rendered rather than the layout slot.
            Rect r = VisualTreeHelper.GetDescendantBounds(adornElement);
            Rectangle rect = new Rectangle { Width = r.Width, Height = r.Height };
            XCenter = dragPos.X;
            YCenter = dragPos.Y;
            rect.Fill = brush;
            _child = rect;
        }

        /// <summary>
        /// Init just one time
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="adornImage"></param>
        /// <param name="adornText"></param>
        /// <param name="opacity"></param>
        /// <param name="dragPos"></param>
        public DragAdorner(UIElement owner, BitmapImage adornImage, string adornText, double opacity, Point dragPos) : base(owner)
        {
            var drawingVisual = new DrawingVisual();
            var drawingContext = drawingVisual.RenderOpen();
            // The image is drawn at the origin at its own Width and Height.
            drawingContext.DrawImage(adornImage, new Rect(0, 0, adornImage.Width, adornImage.Height));

            var formattedText = new FormattedText(adornText,
                System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight,
                new Typeface("Arial"),
                18,
                Brushes.Black);
            // The caption is drawn over the image at (10, 10) in black 18-unit Arial.
            drawingContext.DrawText(formattedText, new Point(10, 10));
            drawingContext.Close();

            VisualBrush brush = new VisualBrush(drawingVisual) { Opacity = opacity };
            Rectangle rect = new Rectangle { Width = adornImage.Width, Height = adornImage.Height };
            XCenter = dragPos.X;
            YCenter = dragPos.Y;
            rect.Fill = brush;
            _child = rect;
        }

        /// <summary>
        /// ドラッグする要素の横位置
        /// </summary>
        public double LeftOffset
        {
            get { return this._leftOffset; }
            set
            {
                // Example: with a grab point X of 30, setting LeftOffset to 200 stores 170, so the
                // getter returns 170 rather than the value that was set.
                _leftOffset = value - XCenter;
                this.UpdatePosition();
            }
        }

        /// <summary>
        /// ドラッグする要素の縦位置操作
        /// </summary>
        public double TopOffset
        {
            get { return this._topOffset; }
            set
            {
                _topOffset = value - YCenter;
                this.UpdatePosition();
            }
        }

        /// <summary>
        /// 位置を更新をします
        /// </summary>
        private void UpdatePosition()
        {
            // Before the adorner is in a layer there is no parent, so the offset is only stored
            // and takes effect at the next layout of the layer.
            if (!(this.Parent is AdornerLayer layer))
                return;
            // Update makes the layer re-query GetDesiredTransform for the adorners on this
            // element.
            layer.Update(this.AdornedElement);
        }

        protected override Visual GetVisualChild(int index)
        {
            // The index is ignored because there is exactly one child.
            return _child;
        }

        // Always return a count of 1 (for the single child)
        protected override int VisualChildrenCount => 1;

        protected override Size MeasureOverride(Size finalSize)
        {
            _child.Measure(finalSize);
            return _child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The child is laid out at the origin at its desired size, and the offset comes only
            // from the transform.
            _child.Arrange(new Rect(_child.DesiredSize));

            // Return the final size.
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // The translation is added after the base transform, so the copy is shifted by the
            // stored offsets from the adorned element's origin.
            result.Children.Add(new TranslateTransform(this._leftOffset, this._topOffset));

            return result;
        }
    }
}
