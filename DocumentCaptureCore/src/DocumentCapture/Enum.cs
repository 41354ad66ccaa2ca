namespace DocumentCapture
{
	#region ■■■ enum ■■■

	/// <summary>
	/// イメージ項目
	/// </summary>
	public enum ImageOption
	{
		/// <summary>
		/// イメージ項目なし
		/// </summary>
		Off = 0,

		/// <summary>
		/// 赤を強調
		/// </summary>
		EnhanceRed,

		/// <summary>
		/// 緑を強調
		/// </summary>
		EnhanceGreen,

		/// <summary>
		/// 青を強調
		/// </summary>
		EnhanceBlue,

		/// <summary>
		/// 赤を削除
		/// </summary>
		DropoutRed,

		/// <summary>
		/// 緑を削除
		/// </summary>
		DropoutGreen,

		/// <summary>
		/// 青を削除
		/// </summary>
		DropoutBlue,
	}

	/// <summary>
	/// Choices for reordering the image list; UndoFacingPagesSort reverses FacingPagesSort.
	/// </summary>
	public enum ImageSortType
	{
		/// <summary>
		/// 描画文字列
		/// </summary>
		String,

		/// <summary>
		/// カラー
		/// </summary>
		ImageType,

		/// <summary>
		/// イメージサイズ
		/// </summary>
		ImageSize,

		/// <summary>
		/// 見開きに並び替え
		/// </summary>
		FacingPagesSort,

		/// <summary>
		/// 読込逆順にする
		/// </summary>
		ReverseOrder,

		/// <summary>
		/// 見開きに並び替えをやめる
		/// </summary>
		UndoFacingPagesSort,
	}
	
	#region ImageSettingSheet

	/// <summary>
	/// 用紙サイズ
	/// </summary>
	public enum PaperSize
	{
		// IDD_IMAGE_SETTING_SHEET_A4
		/// <summary>
		/// Ａ４
		/// </summary>
		A4,

		// IDD_IMAGE_SETTING_SHEET_LTR
		/// <summary>
		/// Ｌｅｔｔｅｒ
		/// </summary>
		Letter,

		// IDD_IMAGE_SETTING_SHEET_LEGAL
		/// <summary>
		/// Ｌｅｇａｌ
		/// </summary>
		Legal,

		// IDD_IMAGE_SETTING_SHEET_A5
		/// <summary>
		/// Ａ５
		/// </summary>
		A5,

		// IDD_IMAGE_SETTING_SHEET_B5
		/// <summary>
		/// Ｂ５
		/// </summary>
		B5,

		// IDD_IMAGE_SETTING_SHEET_DOUBLE
		/// <summary>
		/// タブロイド
		/// </summary>
		Tabloid,

		// IDD_IMAGE_SETTING_SHEET_B4
		/// <summary>
		/// Ｂ４
		/// </summary>
		B4,

		// IDD_IMAGE_SETTING_SHEET_A3
		/// <summary>
		/// Ａ３
		/// </summary>
		A3,

		/// <summary>
		/// Ａ６
		/// </summary>
		A6,

		// IDD_IMAGE_SETTING_SHEET_USER_DEFINED
		/// <summary>
		/// ユーザー定義
		/// </summary>
		UserDefined,

		/// <summary>
		/// 用紙自動検知
		/// </summary>
		AutoDetect,
		/// <summary>
		/// A0
		/// </summary>
		A0 = 17,
		/// <summary>
		/// A1
		/// </summary>
		A1,
		/// <summary>
		/// A2
		/// </summary>
		A2,
		/// <summary>
		/// B1-JIS
		/// </summary>
		B1_JIS,
		/// <summary>
		/// B2-JIS
		/// </summary>
		B2_JIS,
		/// <summary>
		/// B3-JIS
		/// </summary>
		B3_JIS,
		// Sizes the scan step offers where the device lists them.
		Folio,
		B6,
		Executive,
		LetterRotate,
		P417,
		P295,
		P240,
		P197,
		//Max
		MaxSize = -1,
	}

	/// <summary>
	/// Values are not in declaration order: BW is 0 and Auto is 3, so compare by name, not by
	/// position.
	/// </summary>
	public enum ImageType
	{
		/// <summary>
		/// 自動 
		/// </summary>
		Auto = 3,

		/// <summary>
		/// カラー
		/// </summary>
		Color = 2,

		/// <summary>
		/// グレー
		/// </summary>
		Gray = 1,

		/// <summary>
		/// 白黒
		/// </summary>
		BW = 0,

		/// <summary>
		/// (保存形式によるカラーグレー白黒以外の場合にこの値)
		/// </summary>
		Other = -1,
		/// <summary>
		/// Negative values mark non-standard colour results; Other_eGray is one above Other_eColor.
		/// </summary>
		Other_eColor = -22,
		Other_eGray = -21,
	}

	public enum NonColorPixelType
	{
		/// <summary>
		/// NotDefine is -1 so 0 can stand for Mono.
		/// </summary>
		NotDefine = -1,
		Mono = 0,
		Gray = 1,
		GrayMono = 2,
		Other = 3,
	}

	/// <summary>
	/// ScanAndAction equals ScanOnly | ActionOnly (1 | 2 = 3).
	/// </summary>
	public enum ProjectType
	{
		/// <summary>
		/// スキャンのみ
		/// </summary>
		ScanOnly = 1,

		/// <summary>
		/// アクションのみ
		/// </summary>
		ActionOnly = 2,

		/// <summary>
		/// スキャンとアクション
		/// </summary>
		ScanAndAction = 3
	}

	/// <summary>
	/// 保存ファイル形式
	/// </summary>
	public enum SaveFormat
	{
		/// <summary>
		/// JPEG
		/// </summary>
		JPEG,

		/// <summary>
		/// PDF
		/// </summary>
		PDF = 2,

		/// <summary>
		/// BMP
		/// </summary>
		BMP = 1,

		/// <summary>
		/// TIFF
		/// </summary>
		TIFF = 3,

		/// <summary>
		/// MULTITIFF
		/// </summary>
		MultiTiff,

		/// <summary>
		/// PNG
		/// </summary>
		PNG = 6,

		/// <summary>
		/// DOCX starts a fresh run at 10, so XLSX is 11, PPTX 12 and JPEG2000 13; MultiTiff is 4 as
		/// it follows TIFF = 3.
		/// </summary>
		DOCX = 10,
		XLSX,
		PPTX,
		JPEG2000
	}

	/// <summary>
	/// スキャン画像の向き
	/// </summary>
	public enum ScanOrientation
	{
		/// <summary>
		/// ポートレート
		/// </summary>
		Portrait = 0,

		/// <summary>
		/// ランドスケープ
		/// </summary>
		Landscape = 1,

		/// <summary>
		/// ０度
		/// </summary>
		Orientation_0 = Portrait,

		/// <summary>
		/// ９０度
		/// </summary>
		Orientation_90 = 3,		// same as IMG_LSHEAR90

		/// <summary>
		/// １８０度
		/// </summary>
		Orientation_180 = 2,

		/// <summary>
		/// ２７０度
		/// </summary>
		Orientation_270 = Landscape,	// same as IMG_LSHEAR270

		/// <summary>
		/// 自動
		/// </summary>
		Auto = 4,
	}

	/// <summary>
	/// スキャナイベントの種類
	/// </summary>
	public enum ScannerEventType
	{
		/// <summary>
		/// HW固定ボタン
		/// </summary>
		HW_FixedButton,
		/// <summary>
		/// ジョブ登録
		/// </summary>
		Job_Registration,
		/// <summary>
		/// MFP固定イベント
		/// </summary>
		MFP_FixedEvent,

		/// <summary>
		/// フォルダ監視
		/// </summary>
		FolderMonitor
	}

	/// <summary>
	/// Values are implicit from 0; inserting a member shifts every later value.
	/// </summary>
	public enum ScanProfileType
	{
		Text = 0,
		Magazine,
		Newspaper,
		Custom,
		MivolixScanProfile,
		Auto,
		Speed,
		MivolixScanCustomData
	}

	/// <summary>
	/// Low, Middle, High and Custom are 0 to 3.
	/// </summary>
	public enum ResolutionIndex
	{
		Low = 0,
		Middle,
		High,
		Custom
	}

	public enum OcrLanguage
	{
		/// <summary>
		/// Bits 4 to 6 hold the double-byte languages; ZHS is JP | ZHT (16 | 32 = 48), so test with
		/// equality, not a flag check.
		/// </summary>
		LNG_2BYTE_JP	= ( 1 << 4 ),
		LNG_2BYTE_ZHT	= ( 1 << 5 ),
		LNG_2BYTE_ZHS	= ( LNG_2BYTE_ZHT | LNG_2BYTE_JP ),
		LNG_2BYTE_KO	= ( 1 << 6 ),
		/// <summary>
		/// Single-byte languages are whole numbers from bit 8 upward, e.g. IT is 3 &lt;&lt; 8 =
		/// 768, which overlaps EN (256) and FR (512) bits; use equality, not masks.
		/// </summary>
		LNG_1BYTE_EN	= ( 1 << 8 ),
		LNG_1BYTE_FR	= ( 1 << 9 ),
		LNG_1BYTE_IT	= ( 3 << 8 ),
		LNG_1BYTE_DE	= ( 1 << 10 ),
		LNG_1BYTE_ES	= ( 5 << 8 ),
		LNG_1BYTE_PT	= ( 3 << 9 ),
		LNG_1BYTE_NL	= ( 7 << 8 ),
		LNG_1BYTE_RU	= ( 1 << 11 ),
		LNG_1BYTE_UK	= ( 9 << 8 ),
		LNG_1BYTE_PL	= ( 5 << 9 ),
		LNG_1BYTE_CS	= ( 11 << 8 ),
		LNG_1BYTE_SK	= ( 3 << 10 ),
		LNG_1BYTE_RO	= ( 13 << 8 ),
		LNG_1BYTE_HU	= ( 7 << 9 ),
		LNG_1BYTE_FI	= ( 15 << 8 ),
		LNG_1BYTE_SV	= ( 1 << 12 ),
		LNG_1BYTE_NO	= ( 17 << 8 ),
		LNG_1BYTE_DA	= ( 9 << 9 ),
		LNG_1BYTE_TR	= ( 19 << 8 ),
		LNG_1BYTE_EL	= ( 5 << 10 ),
		LNG_1BYTE_AR	= ( 21 << 8 ),
		LNG_1BYTE_HE	= ( 11 << 9 ),
		LNG_1BYTE_TH	= ( 23 << 8 ),
		LNG_1BYTE_VI	= ( 3 << 11 ),
		LNG_1BYTE_MS	= ( 25 << 8 ),
		LNG_1BYTE_SRP_C	= ( 13 << 9 ),
		LNG_1BYTE_SRP_L	= ( 27 << 8 ),
		/// <summary>
		/// From here the multiplier rises by one per entry, BUL 28 &lt;&lt; 8 = 7168 to MAC 36
		/// &lt;&lt; 8 = 9216.
		/// </summary>
		LNG_1BYTE_BUL	= ( 28 << 8 ),
		LNG_1BYTE_SLN	= ( 29 << 8 ),
		LNG_1BYTE_CRO	= ( 30 << 8 ),
		LNG_1BYTE_LIT	= ( 31 << 8 ),
		LNG_1BYTE_BOS_L	= ( 32 << 8 ),
		LNG_1BYTE_BOS_C	= ( 33 << 8 ),
		LNG_1BYTE_LAT	= ( 34 << 8 ),
		LNG_1BYTE_EST	= ( 35 << 8 ),
		LNG_1BYTE_MAC	= ( 36 << 8 )
	}

  /// <summary>
  /// OcrAb is 0 and MultiLang 1.
  /// </summary>
  public enum OcrMode
	{
		OcrAb = 0
		, MultiLang
	}

	/// <summary>
	/// S-01775:FB
	/// 文字認識対象文字
	/// </summary>
	[System.Flags]
	public enum OcrTargetCharacter
	{
		/// <summary>
		/// なし
		/// </summary>
		None = 0,
		/// <summary>
		/// 小文字アルフアベット
		/// </summary>
		SmallAlphabet = (1 << 0),
		/// <summary>
		/// 大文字アルフアベット
		/// </summary>
		CapitalAlphabet  = (1 << 1),
		/// <summary>
		/// 数字
		/// </summary>
		Numeric = (1 << 2),
		/// <summary>
		/// 記号
		/// </summary>
		Symbol = (1 << 3),
	}

	/// <summary>
	/// S-01818
	/// OCR対象フォント
	/// </summary>
	public enum OcrFontType
	{
		/// <summary>
		/// OCR-A
		/// </summary>
		OCRA = 0,
		/// <summary>
		/// OCR-B
		/// </summary>
		OCRB = 1,
	}

  /// <summary>
  /// W3CDTFの時分秒表示形式
  /// </summary>
  public enum TimeFormat
  {
    /// <summary>
    /// 表示しない
    /// </summary>
    None,
    /// <summary>
    /// hhmmss 表記
    /// </summary>
    HHMMSS,
    /// <summary>
    /// hh.mm.ss 表記
    /// </summary>
    HHdotMMdotSS,
    /// <summary>
    /// hh-mm-ss 表記
    /// </summary>
    HH_MM_SS
  }

  /// <summary>
  /// W3CDTFの日時/日付表示形式
  /// </summary>
  public enum W3cDtfTimeFormat
  {
    /// <summary>
    /// yyyy
    /// </summary>
    YearOnly,
    /// <summary>
    /// yyyymm
    /// </summary>
    YYYYMM,
    /// <summary>
    /// yyyymmdd
    /// </summary>
    YYYYMMDD,
    /// <summary>
    /// yyyymmddhhmm
    /// </summary>
    YYYYMMDDhhmm,
    /// <summary>
    /// yyyymmddhhmmss
    /// </summary>
    YYYYMMDDhhmmss,
    /// <summary>
    /// yyyymmddhhmmss.s
    /// </summary>
    YYYYMMDDhhmmss_s
  }

	/// <summary>
	/// サブフォルダ選択設定
	/// </summary>
	public enum SubFolderSetting
	{
		/// <summary>
		/// NoCreate is 0, so a zeroed setting creates no subfolder.
		/// </summary>
		NoCreate = 0,
		CreateDateNameFolder,
		CreateJobSeparatorNameFolder,
	};

	/// <summary>
	/// 保存先フォルダ
	/// </summary>
	public enum TargetFolderIndex
	{
		/// <summary>
		/// ドキュメントフォルダ
		/// </summary>
		Documents,
		/// <summary>
		/// マイピクチャ
		/// </summary>
		Pictures,
		/// <summary>
		/// ユーザ指定
		/// </summary>
		Custom
	}

	/// <summary>
	/// 読み込み後に保護中の画像数を補正する
	/// 強制読分離ページに対応
	/// </summary>
	public enum ModifierType
	{
		/// <summary>
		/// 補正なし
		/// </summary>
		None = 0,
		/// <summary>
		/// 強制読分離ページをマイナス１
		/// </summary>
		Minus1SeparatorCount = 1,
	}

	#endregion

	#endregion
}
