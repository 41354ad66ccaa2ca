/*
 * Disposable image with a frame count and index-based active-frame selection, exposing size,
 * horizontal and vertical resolution, pixel format and bitmap.
 */
using System;

namespace DocumentCapture {
	interface IDbImage : IDisposable {
		int FrameCount { get; }
		int SelectActiveFrame(int index);
		Mivolix.DocumentCaptureCore.ImagingCore.DcSize Size { get; }
		float HorizontalResolution { get; }
		float VerticalResolution { get; }
		Mivolix.DocumentCaptureCore.ImagingCore.DcPixelFormats PixelFormat { get; }
		Mivolix.DocumentCaptureCore.ImagingCore.IBitmapImage Image { get; }
	}
}
