using Mivolix.DocumentCaptureCore;
using System;
using System.Diagnostics.CodeAnalysis;

namespace DocumentCaptureCore
{
  /// <summary>
  /// スキャナ操作に渡す情報
  /// </summary>
  public class ScanContext
  {
    #region Member definition
    /// <summary>
    /// 確認ダイアログのインスタンスを生成するメソッド。
    /// </summary>
    public Func<IConfirmationDialog> ConfirmationDialogFactoryMethod { get; set; }
    /// <summary>
    /// ウィンドウハンドル
    /// </summary>
    public IntPtr ParentWndHandle { get; private set; }
    /// <summary>
    /// ドライバ名
    /// </summary>
    public string DriverName { get; private set; }
    /// <summary>
    /// 設定が格納されているフォルダパス
    /// </summary>
    public string ProfilePath { get; private set; }
    /// <summary>
    /// 宛先へのPath
    /// </summary>
    public string Address { get; private set; }
    /// <summary>
    /// パネル操作の通知イベント
    /// </summary>
    public event ScanOperationPanelEventDelegate ScanOperationPanelChanged;
    /// <summary>
    /// DeviceConnection
    /// </summary>
    private DeviceConnection deviceConnection = null;

    /// <summary>
    /// プレビュースキャン？
    /// </summary>
    public bool IsPreviewScan { get; set; }

    /// <summary>
    /// 継続スキャンモード？
    /// </summary>
    public bool IsContinueScanMode { get; set; }

    /// <summary>
    /// AFM継続スキャンモード?
    /// </summary>
    public bool IsAFMContinueScanMode { get; set; }

    /// <summary>
    /// サイレント？
    /// </summary>
    public bool IsSilent { get; set; }
    #endregion

    #region Public propert
    public bool IsTimedOut
    {
      get
      {
        // With no connection attached, the scan was run directly, so it reports as timed out so
        // that nothing waits on it.
        if (deviceConnection == null)
        {
          // 直接の実行の場合はタイムアウト済みとする
          return true;
        }

        return deviceConnection.IsTimedOut;
      }
    }

    /// <summary>
    /// PUSH SCANを待機する接続対象は保存するとPUSH SCANの機能を行える
    /// </summary>
    public bool CanOperationWaitable
    {
      get
      {
        if (deviceConnection == null)
        {
          // 直接の実行の場合は待機する接続ではない
          return false;
        }

        return deviceConnection.CanOperationWaitable;
      }
    }

    /// <summary>
    /// PUSH SCANのリクエストが存在する場合はTrue
    /// </summary>
    public bool HasRequest
    {
      // With no connection attached, there is never a pending request.
      get => deviceConnection != null && deviceConnection.HasRequest;
    }

    /// <summary>
    /// リクエストが存在する場合は、その具体的なリクエストのタイプを格納する。
    /// </summary>
    public PushScanRequestType RequestType
    {
      // With no connection attached, the request type falls back to NewScan, which is also the
      // value seen after ResetRequest clears the flag.
      get => (deviceConnection == null) ? PushScanRequestType.NewScan : deviceConnection.PushScanRequestType; 
    }

        public string PipeServerHandleString { get; set; }

        /// <summary>
        /// サイレント進捗？
        /// </summary>
        public bool IsSilentProgress { get; internal set; }

    /// <summary>
    /// 一括スキャンが有効に設定されているか？
    /// </summary>
    public bool CanFastBatch { get; set; }

    /// <summary>
    /// ジョブモード中か？
    /// </summary>
    public bool IsJobMode { get; internal set; }

    /// <summary>
    /// マルチストリームモード中か？
    /// </summary>
    public bool IsMultiStream { get; set; }

    /// <summary>
    /// .ssfが存在するか？
    /// </summary>
    public bool IsExistsSsfFile { get; set; }
        #endregion

    #region Pubulic method

    /// <summary>
    /// コンストラクター。
    /// </summary>
    /// <param name="parentWndHandle">親ウィンドウハンドル</param>
    /// <param name="driverName">スキャナドライバ名</param>
    /// <param name="profilePath">スキャン設定ファイルの格納先</param>
    public ScanContext(IntPtr parentWndHandle, string driverName, string profilePath, string strAddress)
    {
      this.ParentWndHandle = parentWndHandle;
      this.DriverName = driverName;
      this.ProfilePath = profilePath;
      this.Address = strAddress;
    }

    /// <summary>
    /// パネル操作の通知イベントを発生させます。
    /// </summary>
    /// <param name="scanningEvent">スキャンイベントの種類</param>
    internal void FirePanelEvent(ScanOperationPanelEventType scanningEvent)
    {
      //escanパネルメッセージ
      DCPLog.Info("ScanContext.FirePanelEvent({0})", scanningEvent.ToString());
      // Handlers run synchronously on the caller's thread, in subscription order.
      this.ScanOperationPanelChanged?.Invoke(this, new ScanOperationPanelEventArgs(scanningEvent));
    }

    /// <summary>
    /// 接続呼出し
    /// </summary>
    /// <param name="connection">DeviceConnection</param>
    public void Connnect(DeviceConnection connection)
    {
      // Passing null detaches the connection, and every property then falls back to its direct-run
      // value.
      deviceConnection = connection;
    }

    /// <summary>
    /// 待機開始
    /// </summary>
    public void BeginWaiting()
    {
      // With no connection attached, this does nothing, so IsTimedOut stays true.
      if (deviceConnection != null)
      {
        deviceConnection.BeginWaiting();
      }
    }
        
    /// <summary>
    /// 要求をリセットします。
    /// </summary>
    internal void ResetRequest()
    {
      if (deviceConnection != null)
      {
        deviceConnection.ResetRequest();
      }
    }

    /// <summary>
    /// <see cref="ConfirmationDialogFactoryMethod"/>を使用して
    /// <see cref="IConfirmationDialog"/>のインスタンスを生成する。
    /// 生成することを許可しない場合はnullを返す。
    /// </summary>
    /// <returns>生成することを許可する場合は生成したインスタンス。
    /// 許可しない場合はnull</returns>
    internal IConfirmationDialog CreateConfirmationDialog()
    {
      // Returns null when no factory is set, and callers treat that as not being allowed to show
      // the dialog.
      return ConfirmationDialogFactoryMethod?.Invoke();
    }
    #endregion
  }

  /// <summary>
  /// スキャンパネルのスキャン通知イベントパラメータ
  /// </summary>
  public class ScanOperationPanelEventArgs : EventArgs
  {
    /// <summary>
    /// パネルのスキャン通知操作のイベントタイプ
    /// </summary>
    public ScanOperationPanelEventType EventType { get; private set; }

    /// <summary>
    /// コンストラクタ。
    /// </summary>
    /// <param name="eventType">スキャン操作の種類</param>
    public ScanOperationPanelEventArgs(ScanOperationPanelEventType eventType)
    {
      this.EventType = eventType;
    }
  }
}
