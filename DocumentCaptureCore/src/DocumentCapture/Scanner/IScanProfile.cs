/*
 * Contract for a scanner profile: read-write scan parameters, read-only mode flags and preset
 * identity, plus CreateSetting, which yields a ScanSetting.
 */
namespace DocumentCapture.Scanner
{
	/// <summary>
	/// スキャンプロファイルで持つべきインターフェイス
	/// </summary>
	public interface IScanProfile
	{
		ScanSetting CreateSetting();
		void ResetStitching();
		/// <summary>
		/// Stitching has no setter, so within this contract only ResetStitching can change it.
		/// </summary>
		StitchingMode Stitching { get; }
		ScanOrientation Rotation { get; set; }
		int Resolution { get; set; }
		bool SkewCorrection { get; set; }
		bool ContentDeskew { get; set; }
		bool PaperDeskew { get; set; }
		bool DoubleFeedDetection { get; set; }
		bool DoubleFeedDetectionUltrasonic { get; set; }
		bool DoubleFeedDetectionLength { get; set; }
		bool DoubleFeedDetectionImage { get; set; }
    bool BlankPageSkip { get; set; }
		DocumentSource DocumentSource { get; set; }
		PaperSize PaperSize { get; set; }
		/// <summary>
		/// TextEnhancement（テキスト強調）
		/// 白黒はこれが常にOn
		/// カラーやグレーはBatchScanProfile.TextOptimizeに移動
		/// </summary>
		bool TextEnhancement { get; set; }
		ImageType ImageType { get; set; }
		NonColorPixelType NonColorPixelType { get; }
		BlankPageDetectionLevel BlankPageDetectionLevel { get; set; }
		int WhitePageSkipLevel { get; }
		/// <summary>
		/// DocumentPlacement reuses ScanOrientation, so its values can include Auto and the
		/// 0/90/180/270 rotations.
		/// </summary>
		ScanOrientation DocumentPlacement { get; set; }
    bool IsMultiStream { get; }
    bool AutoFeedMode { get; }
    bool ContinueAutoFeedMode { get; }
    bool UsePassportCarrierSheet { get; }
    bool BookScanMode { get; }
    bool IdentificationForPassport { get; }
		void ParameterChanged();
		int PresetNumber { get; }
		string PresetName { get; }
	}

	/// <summary>
	/// The values the Stitching property can report.
	/// </summary>
	public enum StitchingMode
	{
		None,
		FrontOnTop,
		FrontOnLeft
	}
}
