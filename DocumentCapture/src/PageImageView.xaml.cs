/*
 * Displays one page image, lets the user move and resize rectangular regions (the PageProperty
 * items of the bound PageInfo) drawn over it, and lets the user drag the whole page onto another
 * page. A region moves through its Thumb, whose DragDelta converts on-screen offsets to inches.
 * Corner grips resize the selected region: SetSizeMode chooses which edges follow the mouse, and
 * the Adjust methods flip the rectangle when an edge crosses the opposite one. While a region is
 * pressed or resized, the page's IsDragEnable is switched off, and its earlier value is kept in
 * isDragEnable until mouse capture is lost. Drag-over and drop are passed to the PageInfo's
 * PreviewDropAcceptDescription, and hovering toggles HasHighlight.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using DocumentCapture.V3.Behaviors;
using DocumentCapture.V3.ViewModel;

namespace DocumentCapture
{
	/// <summary>
	/// PageImageView.xaml の相互作用ロジック
	/// </summary>
	public partial class PageImageView : UserControl
	{
		/// <summary>
		/// Raised after a region is selected by pressing its Thumb.
		/// </summary>
		public event EventHandler ImageSelected;
		/// <summary>
		/// Raised from OnMouseMove whenever no resize is in progress, before the check for a page
		/// drag.
		/// </summary>
		public event MouseEventHandler PreviewImageMouseMove;
		#region 公開プロパティ
		/// <summary>
		/// 表示する画像を取得/設定します
		/// </summary>
		public ImageSource Bitmap
		{
			get { return (ImageSource)GetValue(BitmapProperty); }
			set { SetValue(BitmapProperty, value); }
		}
		/// <summary>
		/// Bitmapプロパティに対するDependencyProperty
		/// </summary>
		public static readonly DependencyProperty BitmapProperty =
			DependencyProperty.Register("Bitmap", typeof(ImageSource), typeof(PageImageView),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				BitmapPropertyChanged));
		/// <summary>
		/// BitmapプロパティのPropertyChangedイベントに登録するハンドラ
		/// </summary>
		private static void BitmapPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var item = (PageImageView)d;

			item.Bitmap = (ImageSource)e.NewValue;
		}

		/// <summary>
		/// 表示する画像を取得/設定します
		/// </summary>
		public PageInfo ImageInfo
		{
			get { return (PageInfo)GetValue(ImageInfoProperty); }
			set { SetValue(ImageInfoProperty, value); }
		}
		/// <summary>
		/// ImageInfoプロパティに対するDependencyProperty
		/// </summary>
		public static readonly DependencyProperty ImageInfoProperty =
			DependencyProperty.Register("ImageInfo", typeof(PageInfo), typeof(PageImageView),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				ImageInfoPropertyChanged));
		/// <summary>
		/// ImageInfoプロパティのPropertyChangedイベントに登録するハンドラ
		/// </summary>
		private static void ImageInfoPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var item = (PageImageView)d;

			item.ImageInfo = (PageInfo)e.NewValue;
		}

		/// <summary>
		/// ハイライト状態を取得/設定します
		/// </summary>
		public bool HasHighlight
		{
			get { return (bool)GetValue(HasHighlightProperty); }
			set { SetValue(HasHighlightProperty, value); }
		}
		/// <summary>
		/// HasHighlightプロパティに対するDependencyProperty
		/// </summary>
		public static readonly DependencyProperty HasHighlightProperty =
			DependencyProperty.Register("HasHighlight", typeof(bool), typeof(PageImageView),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				HasHighlightPropertyChanged));
		/// <summary>
		/// HasHighlightプロパティのPropertyChangedイベントに登録するハンドラ
		/// </summary>
		private static void HasHighlightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var item = (PageImageView)d;

			item.HasHighlight = (bool)e.NewValue;
		}
		/// <summary>
		/// 選択枠を表示するかどうかを取得/設定します
		/// </summary>
		public bool ShowSelectionBorder
		{
			get { return (bool)GetValue(ShowSelectionBorderProperty); }
			set { SetValue(ShowSelectionBorderProperty, value); }
		}
		/// <summary>
		/// ShowSelectionBorderプロパティに対するDependencyProperty
		/// </summary>
		public static readonly DependencyProperty ShowSelectionBorderProperty =
			DependencyProperty.Register("ShowSelectionBorder", typeof(bool), typeof(PageImageView),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				ShowSelectionBorderPropertyChanged));
		/// <summary>
		/// ShowSelectionBorderプロパティのPropertyChangedイベントに登録するハンドラ
		/// </summary>
		private static void ShowSelectionBorderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var item = (PageImageView)d;

			item.ShowSelectionBorder = (bool)e.NewValue;
		}

		/// <summary>
		/// 画像の表示高さを取得/設定します
		/// </summary>
		public double ImageHeight
		{
			get { return (double)GetValue(ImageHeightProperty); }
			set { SetValue(ImageHeightProperty, value); }
		}
		/// <summary>
		/// ImageHeightプロパティに対するDependencyProperty
		/// </summary>
		public static readonly DependencyProperty ImageHeightProperty =
			DependencyProperty.Register("ImageHeight", typeof(double), typeof(PageImageView),
				new FrameworkPropertyMetadata(double.NaN));
		#endregion



		public PageImageView()
		{
			InitializeComponent();
		}

		private void TargetAreaThumb_DragDelta(object sender, DragDeltaEventArgs e)
		{
			try
			{
                // The Thumb's Tag holds the region it moves, and Left and Top are in inches, so
                // the screen offsets are converted with the page's pixel size and resolution
                // before they are added.
                PageProperty prop = (PageProperty)((Thumb)sender).Tag;
                prop.Left += ConvertPosition(prop.ParentImage.PixelWidth, e.HorizontalChange, image.ActualWidth, prop.ParentImage.HorizontalResolution);
                prop.Top += ConvertPosition(prop.ParentImage.PixelHeight, e.VerticalChange, image.ActualHeight, prop.ParentImage.VerticalResolution);
			}
			catch { }
		}

		/// <summary>
		/// Converts a distance measured on the rendered image into inches: the fraction of the
		/// displayed size it covers, times the page size in inches (pixels divided by dpi).
		/// Example: 62 units on a display 620 units wide, for a page 2480 pixels wide at 300 dpi,
		/// gives 0.1 × 8.267 ≈ 0.827 inch.
		/// </summary>
		public static double ConvertPosition(int sizeInPixel, double pointInImage, double renderedActualSize, double dpiValue)
		{
			return pointInImage / renderedActualSize * (sizeInPixel / dpiValue);
		}

		/// <summary>
		/// Holds the page's IsDragEnable value from before the first press that turned it off, and
		/// is null when nothing needs restoring; repeated presses therefore keep that first value.
		/// </summary>
		bool? isDragEnable;
		private void TargetAreaThumb_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				Thumb thumb = (Thumb)sender;
				PageProperty prop = (PageProperty)thumb.Tag;

				//他の画像プロパティの重なり順を最前面にする
				foreach (PageProperty each in ImageInfo.Properties)
				{
					each.ZIndex = 0;
				}
				// Every other region is now at 0, so the count is above all of them; with three
				// regions, the pressed one gets ZIndex 3.
				prop.ZIndex = ImageInfo.Properties.Count;

                SelectImageProperty(prop);

				// Page dragging is turned off only when capture succeeds, so a failed capture
				// leaves IsDragEnable as it was, with nothing saved to restore.
				if (thumb.CaptureMouse())
				{
					if (!isDragEnable.HasValue) isDragEnable = ImageInfo.IsDragEnable;
					ImageInfo.IsDragEnable = false;
				}
			}
			catch { }
		}

        /// <summary>
        /// Shows the grip's own cursor across the application while hovering. Once a grip has
        /// captured the mouse and gripDown is set, each move resizes the selected region by the
        /// distance since the previous event.
        /// </summary>
        private void SizeGrip_MouseMove(object sender, MouseEventArgs e)
        {
            var border = sender as Border;
            if (border != null)
            {
                Cursor cursor = border.Cursor;
                if (cursor != null) Mouse.OverrideCursor = cursor;
            }

            if (((IInputElement)sender).IsMouseCaptured && this.gripDown)
            {
                //マウスアップされている場合このTrueにならない
                Point pt = e.GetPosition(this);
                pt.X -= this.downPoint.X;
                pt.Y -= this.downPoint.Y;

                PageInfo imgInfo = this.ImageInfo;
                PageProperty property = imgInfo?.Properties?.FirstOrDefault(p => p.IsSelected);
                if (property != null)
                {
                    Point distance = this.GetMoveDistanceInInch(pt, imgInfo);
                    // Vertical and horizontal edges are adjusted independently, so a corner grip
                    // changes both sizes in one move.
                    this.AdjustVerticalSize(property, distance);
                    this.AdjustHorizontalSize(property, distance);
                }
                // downPoint moves to the current position so the next event applies only the new
                // increment, not the total since the press.
                this.downPoint = e.GetPosition(this);
                e.Handled = true;
            }
        }

        /// <summary>
        /// In Right mode the right edge follows the mouse; otherwise the left edge does and the
        /// right edge stays fixed. If the width would become negative, the rectangle is flipped so
        /// the width stays positive and the mode switches. Example: Left 1, Width 0.5 and dx −0.8
        /// in Right mode give Left 0.7, Width 0.3, and Left mode.
        /// </summary>
        private void AdjustHorizontalSize(PageProperty prop, Point distance)
        {
            if (this.hSizeMode == HSizeMode.Right)
            {
                if (prop.Width + distance.X < 0)
                {
                    prop.Left = prop.Left + prop.Width + distance.X;
                    prop.Width = -prop.Width - distance.X;
                    this.hSizeMode = HSizeMode.Left;
                }
                else
                {
                    prop.Width = prop.Width + distance.X;
                }
            }
            else
            {
                // When the left edge is dragged past the right edge, the region flips: the width
                // becomes the overshoot and the right edge becomes the dragged one.
                if (prop.Left + distance.X > prop.Left + prop.Width)
                {
                    // Example: Left 1, Width 0.5 and dx 0.8 give Left 1.5 and Width 0.3, now sized
                    // from the right edge.
                    prop.Left = prop.Left + prop.Width;
                    prop.Width = distance.X - prop.Width;
                    this.hSizeMode = HSizeMode.Right;
                }
                else
                {
                    prop.Left = prop.Left + distance.X;
                    prop.Width = prop.Width - distance.X;
                }
            }
        }

        /// <summary>
        /// Mirrors AdjustHorizontalSize for Top and Height. In Bottom mode the bottom edge moves;
        /// otherwise the top edge moves. Crossing the opposite edge flips the rectangle and
        /// switches vSizeMode.
        /// </summary>
        private void AdjustVerticalSize(PageProperty prop, Point distance)
        {
            if (this.vSizeMode == VSizeMode.Bottom)
            {
                if (prop.Height + distance.Y < 0)
                {
                    prop.Top = prop.Top + prop.Height + distance.Y;
                    prop.Height = -prop.Height - distance.Y;
                    this.vSizeMode = VSizeMode.Top;
                }
                else
                {
                    prop.Height = prop.Height + distance.Y;
                }
            }
            else
            {
                if (prop.Top + distance.Y > prop.Top + prop.Height)
                {
                    prop.Top = prop.Top + prop.Height;
                    prop.Height = distance.Y - prop.Height;
                    this.vSizeMode = VSizeMode.Bottom;
                }
                else
                {
                    prop.Top = prop.Top + distance.Y;
                    prop.Height = prop.Height - distance.Y;
                }
            }
        }

        /// <summary>
        /// メソッド名: GetMoveDistanceInInch
        /// 処理概要: マウス移動量計算
        /// </summary>
        private Point GetMoveDistanceInInch(Point pt, PageInfo imgInfo)
        {
            // Uses the same conversion as ConvertPosition, but with the PageInfo's own pixel size
            // and resolution.
            double x = pt.X / image.ActualWidth * imgInfo.PixelWidth / imgInfo.HorizontalResolution;
            double y = pt.Y / image.ActualHeight * imgInfo.PixelHeight / imgInfo.VerticalResolution;
            return new Point(x, y);
        }

        /// <summary>
        /// Chosen for each grip press by SetSizeMode and reset to None when capture is lost.
        /// </summary>
        enum VSizeMode
        {
            None,
            Top,
            Bottom
        }
        enum HSizeMode
        {
            None,
            Left,
            Right
        }

        /// <summary>
        /// gripDown is true only between a grip capturing the mouse and mouse-up or lost capture.
        /// downPoint is the last position used for a resize step, in this control's coordinates.
        /// </summary>
        bool gripDown = false;
        Point downPoint;
        VSizeMode vSizeMode = VSizeMode.None;
        HSizeMode hSizeMode = HSizeMode.None;
        /// <summary>
        /// The size mode is set from the grip before any check, and downPoint is recorded even
        /// without the left button, so later moves start from here.
        /// </summary>
        private void SizeGrip_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.SetSizeMode(sender);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (((IInputElement)sender).CaptureMouse())
                {
                    gripDown = true;
                    PageProperty property = ImageInfo?.Properties?.FirstOrDefault(p => p.IsSelected);

                    if (property != null)
                    {
                        if (!isDragEnable.HasValue) isDragEnable = ImageInfo.IsDragEnable;
                        ImageInfo.IsDragEnable = false;
                    }
                }
                e.Handled = true;
            }
            downPoint = e.GetPosition(this);
        }

        private void SizeGrip_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only the grip that holds capture ends the resize here, by clearing gripDown and
            // releasing capture.
            if (((IInputElement)sender).IsMouseCaptured)
            {
                gripDown = false;
                ((IInputElement)sender).ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// The cursor override stays while the grip holds capture, so it remains during a resize
        /// even after the pointer leaves the grip.
        /// </summary>
        private void SizeGrip_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!((IInputElement)sender).IsMouseCaptured)
                Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Both modes are reset first, so a sender that is not one of the four named grips leaves
        /// them at None.
        /// </summary>
        private void SetSizeMode(object sender)
        {
            var border = sender as Border;
            this.hSizeMode = HSizeMode.None;
            this.vSizeMode = VSizeMode.None;
            switch (border?.Name)
            {
                case "bottomRightSizeGrip":
                    this.hSizeMode = HSizeMode.Right;
                    this.vSizeMode = VSizeMode.Bottom;
                    break;
                case "topRightSizeGrip":
                    this.hSizeMode = HSizeMode.Right;
                    this.vSizeMode = VSizeMode.Top;
                    break;
                case "topLeftSizeGrip":
                    this.hSizeMode = HSizeMode.Left;
                    this.vSizeMode = VSizeMode.Top;
                    break;
                case "bottomLeftSizeGrip":
                    this.hSizeMode = HSizeMode.Left;
                    this.vSizeMode = VSizeMode.Bottom;
                    break;
            }
        }

        /// <summary>
        /// Resizes here too when gripDown is set, with the same incremental steps as
        /// SizeGrip_MouseMove; otherwise it checks whether to start a page drag.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (gripDown)
            {
                Point pt = e.GetPosition(this);
                pt.X -= downPoint.X;
                pt.Y -= downPoint.Y;

                PageInfo imgInfo = this.ImageInfo;
                PageProperty property = imgInfo?.Properties?.FirstOrDefault(p => p.IsSelected);
                if (property != null)
                {
                    Point distance = this.GetMoveDistanceInInch(pt, imgInfo);
                    this.AdjustVerticalSize(property, distance);
                    this.AdjustHorizontalSize(property, distance);
                }
                downPoint = e.GetPosition(this);
            }
            else
            {
                PreviewImageMouseMove?.Invoke(this, e);
                // A page is dragged onto another one to move it there (PageInfo's drop).
                Vector move = e.GetPosition(this) - dragStart;
                // A drag starts only when the left button is held, page dragging is enabled, and
                // the mouse has moved from dragStart beyond the system minimum drag distance on
                // either axis. The data is the PageInfo stored under its own type and offered as a
                // move.
                if (e.LeftButton == MouseButtonState.Pressed && ImageInfo?.IsDragEnable == true
                    && (Math.Abs(move.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(move.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    DragDrop.DoDragDrop(this, new DataObject(typeof(PageInfo), ImageInfo), DragDropEffects.Move);
                }
            }
            base.OnMouseMove(e);
        }

        Point dragStart;
        /// <summary>
        /// Handled in the preview (tunnelling) phase so the start point is recorded even when a
        /// child element handles the press.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            dragStart = e.GetPosition(this);
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            // The PageInfo decides whether the drop is accepted; the event is marked handled so it
            // stops here.
            ImageInfo?.PreviewDropAcceptDescription.OnDragOver(new PreviewDragEventArgs { DragEventArgs = e });
            e.Handled = true;
            base.OnDragOver(e);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            // Dropped on the left half of a page, the pages go before it; on the right half, after it.
            var insertPos = e.GetPosition(this).X < ActualWidth / 2 ? InsertPos.Front : InsertPos.Back;
            // Example: on a page 200 wide, a drop at X 80 goes to Front and a drop at X 100 goes
            // to Back.
            ImageInfo?.PreviewDropAcceptDescription.OnDrop(new PreviewDragEventArgs { InsertPos = insertPos, DragEventArgs = e });
            e.Handled = true;
            base.OnDrop(e);
        }

        /// <summary>
        /// Ends any resize and releases capture held by this control itself.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            gripDown = false;
            ReleaseMouseCapture();
            base.OnMouseUp(e);
        }

		/// <summary>
		/// Restores the saved IsDragEnable once the Thumb loses capture, then clears the saved
		/// value so the next press saves it again.
		/// </summary>
		private void TargetAreaThumb_LostMouseCapture(object sender, MouseEventArgs e)
		{
			if (isDragEnable.HasValue) ImageInfo.IsDragEnable = isDragEnable.Value;
			isDragEnable = null;
		}

		/// <summary>
		/// Any loss of capture ends the resize and clears both modes, so the next grip press must
		/// choose them again. It also restores page dragging, as the Thumb handler does.
		/// </summary>
		protected override void OnLostMouseCapture(MouseEventArgs e)
		{
            gripDown = false;
            hSizeMode = HSizeMode.None;
            vSizeMode = VSizeMode.None;

			if (isDragEnable.HasValue) ImageInfo.IsDragEnable = isDragEnable.Value;
			isDragEnable = null;
			base.OnLostMouseCapture(e);
		}

			/// <summary>
			/// Marks only the given region as selected among its page's regions, compared by
			/// reference, and then raises ImageSelected.
			/// </summary>
			private void SelectImageProperty(PageProperty prop)
			{
				foreach (DocumentCapture.V3.ViewModel.PageProperty other in prop.ParentImage.Properties)
				{
					other.IsSelected = ReferenceEquals(other, prop);
				}
				this.ImageSelected?.Invoke(this, EventArgs.Empty);
			}

        /// <summary>
        /// Entering and leaving drive HasHighlight, which binds two-way by default.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            this.HasHighlight = true;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            this.HasHighlight = false;
            base.OnMouseLeave(e);
        }
    }
}
