using DocumentCapture;

namespace DocumentCaptureCore
{
	/// <summary>
	/// Produces the FilesDatabase for a save from its setting and the image store.
	/// </summary>
	public delegate FilesDatabase EncodeFileDelegate(
		SaveSetting saveSetting, IImageDatabase database);
	/// <summary>
	/// Returns an untyped result; callers must know its concrete type.
	/// </summary>
	public delegate object VirtualSaveDelegate(
		SaveSetting saveSetting, IImageDatabase database);
	/// <summary>
	/// dirInfo is untyped; it comes in the same shape a VirtualSaveDelegate returns.
	/// </summary>
	public delegate FilesDatabase SaveWithVirtualDirDelegate(
		SaveSetting saveSetting, IImageDatabase database, object dirInfo);

	#region ファイル名生成モード

	/// <summary>
	/// ファイル名生成モード
	/// </summary>
	public enum FileNameCreationMode
	{
		/// <summary>
		/// None and ShowConfirmDialog are both 0, so the two cannot be told apart by value.
		/// </summary>
		None = 0,
		/// <summary>
		/// カウンタ付き（xxx_1.jpg, xxx_2.jpg...)
		/// </summary>
		Counter,
		/// <summary>
		/// 上書き保存
		/// </summary>
		Overwrite,
		/// <summary>
		/// 保存しない
		/// </summary>
		DontSave,
		/// <summary>
		/// 上書き保存確認ダイアログ
		/// </summary>
		ShowConfirmDialog = 0
	}
	#endregion

	/// <summary>
	/// ジョブパイプラインの中断確認で登録可能なステージ名
	/// </summary>
	public static class JobPipelineStageConstants
	{
		/// <summary>
		/// スキャン前確認
		/// </summary>
		public const string BeforeScanConfirmation = "BeforeScanConfirmation";
		/// <summary>
		/// スキャン画像確認
		/// </summary>
		public const string ScanConfirmation = "ScanConfirmation";
		/// <summary>
		/// 認識結果確認
		/// </summary>
		public const string RecognitionResultConfirmation = "RecognitionResultConfirmation";
		/// <summary>
		/// ファイル保存前の確認
		/// </summary>
		public const string SaveFileConfirmaion = "SaveFileConfirmaion";
		/// <summary>
		/// 2ストリーム目の表示リセット
		/// </summary>
		public const string ResetViewForSecondStream = "ResetViewForSecondStream";
	}

	/// <summary>
	/// プロジェクト実行の戻り値
	/// </summary>
	public enum ProjectResultCode
	{
		/// <summary>
		/// 成功
		/// </summary>
		Success = 1,

		/// <summary>
		/// エラー
		/// その他の理由
		/// </summary>
		ErrorNoDocument = 0,

		/// <summary>
		/// スキャナ動作中
		/// </summary>
		ErrorScannerBusy = -1,

    /// <summary>
    /// 確認メッセージを無視
    /// </summary>
    ErrorIgnoreConfirmation = -2,

    /// <summary>
    /// メニュー系機能のライセンスなし
    /// </summary>
    ErrorNoActiveLicnse = -3,
  }

	/// <summary>
	/// スキャン実行結果
	/// </summary>
	public enum ScanResult
	{
		/// <summary>
		/// 成功
		/// </summary>
		Success = 0,
		/// <summary>
		/// 中止
		/// </summary>
		Cancelled = 1,
		/// <summary>
		/// 失敗
		/// </summary>
		Failure = -1,
		/// <summary>
		/// 指定したスキャナがビジー
		/// </summary>
		Busy = -2,
		/// <summary>
		/// Values -3 and -4 are not defined here.
		/// </summary>
		DeviceNotOnline = -5,
	}

  /// <summary>
  /// プッシュスキャン要求内容
  /// </summary>
  public enum PushScanRequestType
  {
    /// <summary>
    /// スキャン開始
    /// </summary>
    NewScan = 0,
    /// <summary>
    /// コンテニュースキャン開始
    /// </summary>
    Continue,
    /// <summary>
    /// Complete
    /// </summary>
    Complete,
    /// <summary>
    /// スキャン中断
    /// </summary>
    Cancel,
    /// <summary>
    /// スキャン完了画面表示後セッション継続したい時の要求
    /// </summary>
    KeepAlive,
    /// <summary>
    /// スキャン完了画面表示後セッション終了したい時の要求
    /// </summary>
    EndScan,
    OneSidePush,
    FileUpload,
    SetSuccessOperationCount,
    SetFailureOperationCount,
    SetOperationTimeOutExecute,
    Start,
    Wait,
    Preview,
    History,
  }

  /// <summary>
  /// WaitOperationEvent is 0 and ScanningEvent 1.
  /// </summary>
  public enum ScanOperationPanelEventType
  {
    WaitOperationEvent = 0,
    ScanningEvent,
  }
  /// <summary>
  /// Standard sender and event-args shape.
  /// </summary>
  public delegate void ScanOperationPanelEventDelegate(object sender, ScanOperationPanelEventArgs e);

  /// <summary>
  /// Builds the image store from a scan result, either merged with the current one or new.
  /// </summary>
  public interface IImageDatabaseFactory
  {
    /// <summary>
    /// Combines the scan result into a database.
    /// </summary>
    DocumentCapture.IImageDatabase MergeImageDatabase(ScanImageResult scanImageResult);
    DocumentCapture.IImageDatabase CreateNewImageDatabase(ScanImageResult scanImageResult);
    /// <summary>
    /// Clears the current database state.
    /// </summary>
    void ResetImageDatabase();
  }
}
