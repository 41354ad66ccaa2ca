namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    /// <summary>
    /// A rectangle in inches: a target area on a page, independent of resolution.
    /// </summary>
    public struct DcRectangleF
    {
        public static readonly DcRectangleF Empty = new DcRectangleF();

        public DcRectangleF(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Right => X + Width;
        public double Bottom => Y + Height;
        public DcSizeF Size => new DcSizeF((float)Width, (float)Height);
    }
}
