using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace DocumentCapture.Utility
{
    /// <summary>
    /// An adorner that hosts controls over the adorned element: it puts itself on the element's
    /// adorner layer when made, lays its Host panel over the element, and leaves the layer on Detach.
    /// </summary>
    public class ControlHostAdornerBase : Adorner
    {
        private readonly AdornerLayer _adornerLayer;

        protected Grid Host { get; } = new Grid();

        public ControlHostAdornerBase(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
            AddVisualChild(Host);
            _adornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
            _adornerLayer?.Add(this);
        }

        public void Detach()
        {
            _adornerLayer?.Remove(this);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => Host;

        protected override Size MeasureOverride(Size constraint)
        {
            Host.Measure(constraint);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Host.Arrange(new Rect(AdornedElement.RenderSize));
            return finalSize;
        }
    }
}
