namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    /// <summary>
    /// A point in pixels.
    /// </summary>
    public struct DcPoint
    {
        public DcPoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }
}
