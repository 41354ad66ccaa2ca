using Mivolix.DocumentCaptureCore.ImagingCore;

namespace Mivolix.DocumentCapture.Engine
{
    /// <summary>
    /// One recognised text and its rectangle; the same result as the MRZ filter's OCRProperty.
    /// </summary>
    public class YdOCRProperty : OCRProperty
    {
        public YdOCRProperty(string text, DcRectangle rcDetect, int nMaxLength)
            : base(text, rcDetect, nMaxLength)
        {
        }
    }
}
