namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    /// <summary>
    /// A size in pixels.
    /// </summary>
    public struct DcSize
    {
        public static readonly DcSize Empty = new DcSize();

        public DcSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; set; }
        public int Height { get; set; }
    }
}
