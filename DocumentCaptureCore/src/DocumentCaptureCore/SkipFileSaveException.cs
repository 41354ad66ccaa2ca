using System;
using System.Runtime.Serialization;

namespace DocumentCaptureCore
{
  /// <summary>
  /// ファイル出力の例外
  /// </summary>
  [Serializable]
  public class SkipFileSaveException : Exception
  {
    /// <summary>
    /// 初期化
    /// </summary>
    public SkipFileSaveException() : base()
    {
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public SkipFileSaveException(string message) : base(message)
    {
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public SkipFileSaveException(string message, Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// シリアル化データから初期化
    /// </summary>
    protected SkipFileSaveException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
  }
}
