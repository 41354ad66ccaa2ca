using System;
using System.IO;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace Mivolix.IO.Imaging
{
    /// <summary>
    /// PDFの1ページを画像にしたもの
    /// </summary>
    public interface IPdfPage : IDisposable
    {
        /// <summary>ページの画像</summary>
        IBitmapImage Bitmap { get; }

        /// <summary>幅（ピクセル）</summary>
        int PixelWidth { get; }

        /// <summary>高さ（ピクセル）</summary>
        int PixelHeight { get; }

        /// <summary>水平解像度</summary>
        float HorizontalResolution { get; }

        /// <summary>垂直解像度</summary>
        float VerticalResolution { get; }

        /// <summary>ピクセルフォーマット</summary>
        DcPixelFormats PixelFormat { get; }
    }

    /// <summary>
    /// PDFファイルを読み込み、ページを画像にする（描画は PDFium を使う PDFtoImage による）
    /// </summary>
    public class PDFDecoder
    {
        /// <summary>
        /// ページを描画する解像度
        /// </summary>
        public const int RenderDpi = 200;

        private byte[] pdfData;

        /// <summary>
        /// ページ数（読み込み前は0）
        /// </summary>
        public int PageCount { get; private set; }

        /// <summary>
        /// PDFファイルを読み込む
        /// </summary>
        /// <param name="fileName">PDFファイル</param>
        public void ReadFile(string fileName)
        {
            pdfData = File.ReadAllBytes(fileName);
            PageCount = PDFtoImage.Conversion.GetPageCount(pdfData, null);
        }

        /// <summary>
        /// 指定したページを画像にする
        /// </summary>
        /// <param name="index">0から始まるページ番号</param>
        /// <returns>ページの画像</returns>
        public IPdfPage GetImage(int index)
        {
            if (pdfData == null || index < 0 || index >= PageCount)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            using (var png = new MemoryStream())
            {
                PDFtoImage.Conversion.SavePng(png, pdfData, index, null, new PDFtoImage.RenderOptions { Dpi = RenderDpi });
                png.Position = 0;
                return new PdfPage(DcBitmapFactory.CreateBitmap(png));
            }
        }

        private sealed class PdfPage : IPdfPage
        {
            public PdfPage(IBitmapImage bitmap)
            {
                Bitmap = bitmap;
            }

            public IBitmapImage Bitmap { get; private set; }

            public int PixelWidth => Bitmap.PixelWidth;

            public int PixelHeight => Bitmap.PixelHeight;

            public float HorizontalResolution => Bitmap.HorizontalResolution;

            public float VerticalResolution => Bitmap.VerticalResolution;

            public DcPixelFormats PixelFormat => Bitmap.PixelFormat;

            public void Dispose()
            {
                Bitmap?.Dispose();
                Bitmap = null;
            }
        }
    }
}
