namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    /// <summary>
    /// A rectangle in pixels: an area of an image.
    /// </summary>
    public struct DcRectangle
    {
        public static readonly DcRectangle Empty = new DcRectangle();

        public DcRectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Left => X;
        public int Top => Y;
        public DcPoint Location => new DcPoint(X, Y);
    }
}
