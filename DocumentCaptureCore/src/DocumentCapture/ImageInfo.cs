/*
 * Holds an image's size, horizontal and vertical resolution, and pixel format, all fixed by the
 * constructors.
 */
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace DocumentCapture
{
    /// <summary>
    /// 画像情報.
    /// </summary>
    public class ImageInfo
    {
        /// <summary>
        /// The resolutions are assigned only in the constructors and have no setter, so they cannot
        /// change afterwards.
        /// </summary>
        private float dpiX;

        private float dpiY;

        /// <summary>
        /// DpiXを取得する
        /// </summary>
        public float DpiX
        {
            get
            {
                return dpiX;
            }
        }

        /// <summary>
        /// DpiYを取得する
        /// </summary>
        public float DpiY
        {
            get
            {
                return dpiY;
            }
        }

        /// <summary>
        /// Sizeを取得する
        /// </summary>
        public DcSize Size
        {
            // Size and PixelFormat can be reassigned only by derived classes.
            get;
            protected set;
        }

        /// <summary>
        /// PixelFormatを取得する
        /// </summary>
        public DcPixelFormats PixelFormat
        {
            get;
            protected set;
        }

        /// <summary>
        /// ImageInfoのコンストラクタ
        /// </summary>
        /// <param name="imageSize">画像サイズ</param>
        /// <param name="dpiX">解像度(X)</param>
        /// <param name="dpiY">解像度(Y)</param>
        public ImageInfo(DcSize imageSize, float dpiX, float dpiY)
        {
            this.Size = imageSize;
            this.dpiX = dpiX;
            this.dpiY = dpiY;
            // Without an explicit format, the image is described as Format24bppRgb.
            this.PixelFormat = DcPixelFormats.Format24bppRgb;
        }

        /// <summary>
        /// Same as the three-argument constructor, but the caller supplies the pixel format.
        /// </summary>
        public ImageInfo(DcSize imageSize, float dpiX, float dpiY, DcPixelFormats pixelFormat)
        {
            this.Size = imageSize;
            this.dpiX = dpiX;
            this.dpiY = dpiY;
            this.PixelFormat = pixelFormat;
        }
    }
}
