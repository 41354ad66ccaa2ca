/*
 * Contract for a command that takes a bitmap and returns a bitmap.
 */
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace DocumentCapture
{
	/// <summary>
	/// イメージ変換インターフェイス
	/// </summary>
	public interface IImageTransform
	{
		IBitmapImage DoCommand(IBitmapImage img);

	}
}
