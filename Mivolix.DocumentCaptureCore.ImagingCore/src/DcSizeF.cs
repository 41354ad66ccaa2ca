namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    /// <summary>
    /// A size in inches, such as a paper or scan area.
    /// </summary>
    public struct DcSizeF
    {
        public static readonly DcSizeF Empty = new DcSizeF();

        public DcSizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; set; }
        public float Height { get; set; }
    }
}
