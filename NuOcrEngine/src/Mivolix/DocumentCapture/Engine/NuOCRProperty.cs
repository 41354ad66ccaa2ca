namespace Mivolix.DocumentCapture.Engine {
    using Mivolix.DocumentCaptureCore.ImagingCore;

    /// <summary>
    /// One recognised text and its rectangle; the same result as the MRZ filter's OCRProperty.
    /// </summary>
    public class NuOCRProperty : OCRProperty {
        public NuOCRProperty(string text, DcRectangle rcDetect, int nMaxLength)
            : base(text, rcDetect, nMaxLength) {
        }
    }
}
