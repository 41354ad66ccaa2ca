namespace DocumentCapture
{
  /// <summary>
  /// NotSpecified is -1 so 0 can remain Default.
  /// </summary>
  public enum SeparatorAction
  {
    Default = 0,
    CreateFolder = 1,
    NotSpecified = -1,
  }
}

namespace DocumentCaptureCore
{
  /// <summary>
  /// OCR is 0, so an unset value means OCR.
  /// </summary>
  public enum RecognitionMode
  {
    OCR = 0,
    Barcode = 1
  }

  /// <summary>
  /// ユーザ選択の結果
  /// </summary>
  public enum ProcessResult
  {
    /// <summary>
    /// OK is 0, so a zeroed result reads as OK.
    /// </summary>
    OK = 0,
    Cancel,
    Abort,
    Yes,
    No,
  }

  /// <summary>
  /// Value sets grouped under one static class.
  /// </summary>
  public static class GADetail
  {
    //対象項目
    public enum Assort
    {
      /// <summary>
      /// None is 0 and marks no item.
      /// </summary>
      None = 0,		//意味なし
      Pages,			//ページ数
      BlankPage,		//白紙ページ
      OBR,			//OBR
      OCR,			//OCRした
      Form,			//帳票認識
      FileSize,		//ファイルサイズ
      Patch //パッチコード
    }

    public enum Format
    {
      /// <summary>
      /// Numbering differs from SaveFormat, e.g. PDF is 3 here but 2 there; map by name.
      /// </summary>
      Unknown = -1,	//不明
      JPEG,			//JPEG
      JPEG2000,		//JPEG2000
      BMP,			//BMP
      PDF,			//PDF
      TIFF,			//TIFF
      MultiTIFF,		//MultiTIFF
      PNG,			//PNG
      DOCX,				//MS Word
      XLSX,				//MS Excel
      PPTX				//MS Power Point
    }

    public enum Scan
    {
      /// <summary>
      /// Unknown is -1, so JobScan is 0.
      /// </summary>
      Unknown = -1,
      JobScan,
      SimpleScan
    }

    public enum Method
    {
      /// <summary>
      /// Unknown is -1, so Push is 0.
      /// </summary>
      Unknown = -1,	//不明
      Push,			//プッシュ
      Pull,			//プル
      Add,			//追加
      Test,			//テスト
      Setting,        //設定画面
    }

    public enum Destination
    {
      /// <summary>
      /// Values run from 0 up to MicrosoftTeams; Others is fixed at 99 so new entries can go below
      /// it.
      /// </summary>
      None = 0,   //なし
      Folder,     //フォルダー
      Save,       //既定の場所
      Mail,       //メール添付
      FTP,        //ＦＴＰ
      Print,      //印刷
      WebDAV,     //ＷＥＢＤＡＶ
      SharePoint, //ＳｈａｒｅＰｏｉｎｔ
      Evernote,   //Ｅｖｅｒｎｏｔｅ
      GoogleDrive,//GoogleDrive
      SugarSync,  //SugarSync
      Dropbox,    //Dropbox
			DocuWorks,  //DocuWorks
			OneNote,    //OneNote
			OneDrive, //OneDrive
			SharePointOnline, //SharePointOnline
			MicrosoftTeams,   //MicrosoftTeams
			Others = 99,//その他
    }

		public enum Connection
		{
			/// <summary>
			/// Unknown is -1 while USB is set to 0 explicitly.
			/// </summary>
			Unknown = -1,	//不明
			USB = 0,			//USB
			NETWORK,		  //NETWORK
			Virtual,		  //Virtual
		}

		public enum Execute
    {
      /// <summary>
      /// Done is 1.
      /// </summary>
      None = 0,   //無し
      Done,       //完了
    }
  }
}
