using Mivolix.DocumentCaptureCore;
using System;

namespace DocumentCaptureCore
{
  /// <summary>
  /// ドキュメントキャプチャ接続情報
  /// </summary>
  public class DeviceConnection
  {
    #region Member definition

    /// <summary>
    /// タイムアウト猶予
    /// </summary>
    private const int TimeOutMargin = 5;

    /// <summary>
    /// 待機モード（TRUE：指定されたタイムアウトまで待機する/FALSE：已に受信済みの要求を待たせず、他所が即時応答）
    /// </summary>
    private volatile bool _isWaitMode = false;

    /// <summary>
    /// PushScan処理は要求の種類
    /// </summary>
    private volatile PushScanRequestType request;

    /// <summary>
    /// PushScan処理は要求は受信したど？
    /// </summary>
    private volatile bool hasRequest = false;

    /// <summary>
    /// 待機開始日時
    /// </summary>
    private DateTime _timeStarted = DateTime.MinValue;

    /// <summary>
    /// 待機モードタイムアウト
    /// </summary>
    private volatile int _timeOutSec = 300;

    /// <summary>
    /// 最大タイムアウト(600s)
    /// </summary>
    public const int MaxTimeOut = 600;

    #endregion

    #region Public propert

    /// <summary>
    /// PushScan処理之要求の処理哪種類
    /// </summary>
    public PushScanRequestType PushScanRequestType
    {
      get => request;
      set => request = value;
    }

    /// <summary>
    /// PushScan処理之要求は受信したど？
    /// </summary>
    public bool HasRequest
    {
      get => hasRequest;
      private set => hasRequest = value;
    }

    /// <summary>
    /// タイムアウト済み判断
    /// </summary>
    public bool IsTimedOut
    {
      get
      {
        // MinValue means neither SetWaitTimeout nor BeginWaiting has run yet, so the wait cannot
        // have timed out.
        if (_timeStarted == DateTime.MinValue)
        {
          // 待機開始前
          return false;
        }

        // The timeout counts only once the configured seconds plus the 5-second margin have
        // passed; with 300 s it trips at 305 s after the wait started.
        return ((DateTime.Now - _timeStarted).TotalSeconds >= (_timeOutSec + TimeOutMargin));
      }
    }
            
    /// <summary>
    /// PUSH SCANを待機する接続対象は保存するとPUSH SCANの機能を行える
    /// </summary>
    public bool CanOperationWaitable
    {
      get => _isWaitMode;
    }
    #endregion

    #region Public method

    /// <summary>
    /// コンストラクター
    /// </summary>
    /// <param name="isPushScanPanelOperationMode">
    /// true：PUSH SCANを待機する接続対象を作成する
    /// false：待機する接続対象を作成しない</param>
    public DeviceConnection(bool isPushScanPanelOperationMode)
    {
      // Whether this connection waits for panel requests is fixed at construction and cannot be
      // changed later.
      DCPLog.Info("DeviceConnection.DeviceConnection({0})", isPushScanPanelOperationMode);

      // 待機モード設定
      this._isWaitMode = isPushScanPanelOperationMode;
    }

    /// <summary>
    /// タイムアウトを設定する。
    /// </summary>
    /// <param name="timeOutSec">タイムアウト時間(単位：秒)</param>
    public void SetWaitTimeout(int timeOutSec)
    {
      // 待機開始日時を設定
      _timeStarted = DateTime.Now;
      DCPLog.Info("DeviceConnection.SetWaitTimeout({0} s)", timeOutSec);

      // Zero selects the 600-second maximum; any other value is clamped to 1..600, so -5 becomes 1
      // and 900 becomes 600.
      if (timeOutSec != 0)
      {
        // 指定のタイムアウト時間を設定する
        _timeOutSec = Math.Min(MaxTimeOut, Math.Max(1, timeOutSec));
      }
      else
      {
        // 0が指定された場合は最大タイムアウト時間を使用する
        _timeOutSec = MaxTimeOut;
      }
    }

    /// <summary>
    /// タイムアウトの計測を開始する。
    /// </summary>
    internal void BeginWaiting()
    {
      // 待機開始日時を設定
      _timeStarted = DateTime.Now;
    }

    /// <summary>
    /// 要求を設定されます
    /// </summary>
    /// <param name="pushScanRequestType">PUSH SCAN動作之請求</param>
    public void SendRequest(PushScanRequestType pushScanRequestType)
    {
      // The request type is stored before the flag is raised, so a reader that sees HasRequest
      // true also sees the new type.
      this.PushScanRequestType = pushScanRequestType;
      this.HasRequest = true;
    }

    /// <summary>
    /// 要求をリセットする
    /// </summary>
    internal void ResetRequest()
    {
      // Only the flag is cleared; PushScanRequestType keeps its last value until the next
      // SendRequest.
      this.HasRequest = false;
    }
    #endregion
  }

}
