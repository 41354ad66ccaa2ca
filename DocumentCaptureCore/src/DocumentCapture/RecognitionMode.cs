using System.Drawing.Imaging;
using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// 認識モード
    /// </summary>
    public enum RecognitionMode
    {
        /// <summary>
        /// Printed-text recognition; the first member, so a default-initialized mode is OCR.
        /// </summary>
        OCR,//OCRモード
        Barcode,//バーコードモード
    }
}
