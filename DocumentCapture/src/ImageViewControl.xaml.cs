/*
 * Sizes an image view to its item and reports whether it is on screen. When IsZoomed is true,
 * changes to IsZoomed, ZoomRatio or ImageItem set Width and Height to the item's size times
 * ZoomRatio. Otherwise MeasureOverride keeps the item's aspect ratio along whichever axis is
 * unconstrained. The visibility command compares the control's screen rectangle with the shared
 * static ParentRect and passes the result to the item through SetVisible.
 */
using System.Windows;
namespace DocumentCapture
{
	/// <summary>
	/// ImageViewControl.xaml の相互作用ロジック
	/// </summary>
	public partial class ImageViewControl
	{
		public System.Windows.Input.ICommand IsVisibleCommand
		{
			get { return (System.Windows.Input.ICommand)GetValue(IsVisibleCommandProperty); }
			set { SetValue(IsVisibleCommandProperty, value); }
		}
		/// <summary>
		/// Stays null until OnApplyTemplate assigns the command, so bindings that read it earlier
		/// get null.
		/// </summary>
		public static readonly DependencyProperty IsVisibleCommandProperty
			= DependencyProperty.Register("IsVisibleCommand", typeof(System.Windows.Input.ICommand), typeof(ImageViewControl));

		public bool IsZoomed
		{
			get { return (bool)GetValue(IsZoomedProperty); }
			set { SetValue(IsZoomedProperty, value); }
		}
		public static readonly DependencyProperty IsZoomedProperty
			= DependencyProperty.Register("IsZoomed", typeof(bool), typeof(ImageViewControl),
				new PropertyMetadata(new PropertyChangedCallback(OnZoomedChanged)));

		public double ZoomRatio
		{
			get { return (double)GetValue(ZoomRatioProperty); }
			set { SetValue(ZoomRatioProperty, value); }
		}
		public static readonly DependencyProperty ZoomRatioProperty
			= DependencyProperty.Register("ZoomRatio", typeof(double), typeof(ImageViewControl),
				new PropertyMetadata(new PropertyChangedCallback(OnZoomedChanged)));

		public IImageDbItem ImageItem
		{
			get { return (IImageDbItem)GetValue(ImageItemProperty); }
			set { SetValue(ImageItemProperty, value); }
		}
		public static readonly DependencyProperty ImageItemProperty
			= DependencyProperty.Register("ImageItem", typeof(IImageDbItem), typeof(ImageViewControl),
				new PropertyMetadata(null, new PropertyChangedCallback(OnImageItemChanged)));

		/// <summary>
		/// Shared by every instance and compared with PointToScreen results, so it must hold screen
		/// coordinates.
		/// </summary>
		public static System.Windows.Rect ParentRect { get; internal set; }

		public ImageViewControl()
		{
			InitializeComponent();
		}

		public override void OnApplyTemplate()
		{
			IsVisibleCommand = new DelegateCommand(IsVisibleCommandExecute, () => true);
			base.OnApplyTemplate();
		}

		/// <summary>
		/// A hidden or non-hit-testable control, or one whose screen rectangle does not meet
		/// ParentRect, marks the item not visible. A parameter that is not an IImageDbItem is
		/// ignored.
		/// </summary>
		void IsVisibleCommandExecute(object param)
		{
			var item = param as IImageDbItem;
			if (this.IsHitTestVisible && this.IsVisible)
			{
				var origin = PointToScreen(new System.Windows.Point(0.0, 0.0));
				var end = PointToScreen(new System.Windows.Point(this.ActualWidth, this.ActualHeight));
				System.Windows.Rect r = new System.Windows.Rect(origin, end);
				if (ParentRect.IntersectsWith(r))
				{
					if (item != null)
						item.SetVisible(true);
				}
				else
				{
					if (item != null)
						item.SetVisible(false);
				}
			}
			else
			{
				if (item != null)
					item.SetVisible(false);
			}
		}

		static void OnImageItemChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var ivc = (ImageViewControl)d;
			if (ivc.IsZoomed)
			{
				ivc.UpdateZoom();
			}
		}

		/// <summary>
		/// For an 800×600 item at ZoomRatio 0.5, this sets Width to 400 and Height to 300.
		/// </summary>
		void UpdateZoom()
		{
			if (IsZoomed && ImageItem != null)
			{
				var size = ImageItem.Size;
				Width = ImageItem.Size.Width * ZoomRatio;
				Height = ImageItem.Size.Height * ZoomRatio;
			}
		}

		/// <summary>
		/// Registered for both IsZoomed and ZoomRatio, so changing either one recomputes the size
		/// while zoom is on.
		/// </summary>
		static void OnZoomedChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var ivc = (ImageViewControl)d;
			if (ivc.IsZoomed)
			{
				ivc.UpdateZoom();
			}
		}

		/// <summary>
		/// With exactly one axis unbounded, derives that axis from the bounded one and the item's
		/// aspect ratio. An 800×600 item with unbounded width and height 300 measures 400×300, and
		/// with width 200 and unbounded height it measures 200×150. If both axes are unbounded it
		/// returns the item's own size, and if both are bounded it defers to the base.
		/// </summary>
		protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
		{
			if (ImageItem != null)
			{
				var size = ImageItem.Size;
				if (double.IsInfinity(constraint.Width))
				{
					if (double.IsInfinity(constraint.Height))
					{
						return size;
					}
					else
					{
						return new System.Windows.Size(constraint.Height * size.Width / size.Height, constraint.Height);
					}
				}
				else if (double.IsInfinity(constraint.Height))
				{
					if (double.IsInfinity(constraint.Width))
					{
						return size;
					}
					else
					{
						return new System.Windows.Size(constraint.Width, constraint.Width * size.Height / size.Width);
					}
				}
			}
			return base.MeasureOverride(constraint);
		}

		protected override System.Windows.Size ArrangeOverride(System.Windows.Size arrangeBounds)
		{
			return base.ArrangeOverride(arrangeBounds);
		}
	}
}
