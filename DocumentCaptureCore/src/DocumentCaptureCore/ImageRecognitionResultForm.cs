namespace DocumentCaptureCore
{
  /// <summary>
  /// 画像認識結果IF表示フォーム
  /// </summary>
  class ImageRecognitionResultForm
  {
  }
}
