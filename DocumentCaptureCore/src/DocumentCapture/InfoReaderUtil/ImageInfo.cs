/*
 * Holds an image's size, horizontal and vertical resolution and pixel format, all set once in the
 * constructor, and exposes them through IDbImage as a single-frame image. Image returns a stored
 * bitmap if one is held, otherwise a placeholder, and Dispose releases only the stored bitmap.
 */
using System;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace DocumentCapture.InfoReaderUtil
{
	/// <summary>
	/// 画像のサイズ、解像度、ピクセルフォーマットを保持するクラス
	/// </summary>
	internal sealed class ImageInfo : IDbImage, IDisposable
	{
		/// <summary>
		/// 画像領域用インスタンスを作成する
		/// </summary>
		/// <param name="size">画像サイズ</param>
		/// <param name="horizontalResoltion">水平解像度</param>
		/// <param name="verticalResolution">垂直解像度</param>
		/// <param name="pixelFormat">ピクセルフォーマット</param>
		public ImageInfo(
			DcSize size,
			float horizontalResoltion,
			float verticalResolution,
			DcPixelFormats pixelFormat)
		{
			this.Size = size;
			this.HorizontalResolution = horizontalResoltion;
			this.VerticalResolution = verticalResolution;
			this.PixelFormat = pixelFormat;
		}

		/// <summary>
		/// Always reports exactly one frame.
		/// </summary>
		public int FrameCount
		{
			get { return 1; }
		}

		/// <summary>
		/// Returns the requested index unchanged; no frame switching takes place.
		/// </summary>
		public int SelectActiveFrame(int index)
		{
			return index;
		}

		/// <summary>
		/// 画像サイズを取得する
		/// </summary>
		public DcSize Size { get; private set; }

		/// <summary>
		/// 水平解像度を取得する
		/// </summary>
		public float HorizontalResolution { get; private set; }

		/// <summary>
		/// 垂直解像度を取得する
		/// </summary>
		public float VerticalResolution { get; private set; }

		/// <summary>
		/// ピクセルフォーマットを取得する
		/// </summary>
		public DcPixelFormats PixelFormat { get; private set; }

		private IBitmapImage bmp;

		/// <summary>
		/// 画像を取得する（未設定の場合は1x1の画像を返す）
		/// </summary>
		public IBitmapImage Image
		{
			get
			{
				if (bmp == null)
				{
					// A new 1x1, 96x96 dpi, 32bpp ARGB bitmap is created on every call while bmp
					// is null; Dispose does not release it.
					return DcBitmapFactory.CreateBitmap(1, 1, 96, 96, DcPixelFormats.Format32bppArgb);
				}
				return bmp;
			}
		}

		public void Dispose()
		{
			if ( bmp != null)
			{
				// Any exception thrown while disposing is swallowed.
				try { ((IDisposable)bmp).Dispose(); } catch { }
			}
		}
	}
}
