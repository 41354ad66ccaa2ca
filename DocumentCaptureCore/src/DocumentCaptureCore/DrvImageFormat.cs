namespace DocumentCaptureCore
{
	/// <summary>
	/// Values are implicit from 0 and do not match SaveFormat numbering, e.g. PDF is 3 here but 2
	/// in SaveFormat.
	/// </summary>
	public enum DrvImageFormat
	{
		/// <summary>
		/// 生データ
		/// </summary>
		DrvImageFormatRaw,

		/// <summary>
		/// JPEG
		/// </summary>
		DrvImageFormatJPEG,

		/// <summary>
		/// TIFF
		/// </summary>
		DrvImageFormatTIFF,

		/// <summary>
		/// PDF
		/// </summary>
		DrvImageFormatPDF,

		/// <summary>
		/// BMP
		/// </summary>
		DrvImageFormatBMP,

		/// <summary>
		/// PNG
		/// </summary>
		DrvImageFormatPNG,
	}
}
