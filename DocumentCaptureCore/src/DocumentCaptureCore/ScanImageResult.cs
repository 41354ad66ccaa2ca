/*
 * Holds the outcome of a scan: the result code, the ordered list of saved image files and an
 * optional key/value property table per image index. Properties can only be set for indices inside
 * the current file count, so files must be added before their properties. Merge appends another
 * result's files and shifts its ActualPageIndex values so page numbering continues after this
 * result's last page.
 */
using Mivolix.DocumentCaptureCore;
using System.Collections.Generic;

namespace DocumentCaptureCore
{
  /// <summary>
  /// スキャン完了時の結果情報
  /// </summary>
  public sealed class ScanImageResult
  {
    /// <summary>
    /// Created on the first successful SetProperty. It maps each image index to that image's
    /// properties and stays null while none has been set.
    /// </summary>
    private Dictionary<int, Dictionary<string, object>> propDict;

    private List<string> files;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="result">スキャナのAPIの呼び出しに対応する結果を指定します</param>
    /// <param name="files">保存済み画像ファイルパスのコレクション</param>
    public ScanImageResult(ScanResult result, IEnumerable<string> files)
    {
      this.files = new List<string>(files);
      this.Code = result; 
    }

    /// <summary>
    /// このスキャン済み画像に関するプロパティを取得します。
    /// </summary>
    /// <param name="index">画像の添え字</param>
    /// <param name="key">画像プロパティのキー</param>
    /// <returns>キーに対応する値</returns>
    public object GetProperty(int index, string key)
    {
      // An out-of-range index, a missing table, a missing index or a missing key all give null.
      if (index >= 0 && index < ImageCount)
      {
        //キーと値の格納がまだない
        if (propDict == null)
          return null;

        // このページの添え字に対応する値が格納されていない場合は
        if (propDict.ContainsKey(index) == false)
          return null;

        //キーが存在する場合は対応する値を返す。
        if (propDict[index].ContainsKey(key))
          return propDict[index][key];
      }

      return null;
    }

    /// <summary>
    /// 指定された画像に関連付けたキーと値を設定する
    /// </summary>
    /// <param name="index">画像の添え字</param>
    /// <param name="key">キー</param>
    /// <param name="value">値</param>
    public void SetProperty(int index, string key, object value)
    {
      // Indices outside 0..ImageCount-1 are silently ignored.
      if (index >= 0 && index < ImageCount)
      {
        if (propDict == null)
          propDict = new Dictionary<int, Dictionary<string, object>>();

        if (!propDict.ContainsKey(index))
          propDict[index] = new Dictionary<string, object>();

        propDict[index][key] = value;
      }
    }

    /// <summary>
    /// 指定された番号（添え字）の画像に対するプロパティのキー一覧を返す
    /// </summary>
    /// <param name="i">画像の添え字</param>
    /// <returns>キーの一覧</returns>
    public IEnumerable<string> GetPropertyKeys(int i)
    {
      // Unlike GetProperty, this makes no range check. An index with no entry yields an empty
      // sequence.
      if (propDict != null)
      {
        // このページの添え字に対応する値が格納されていない場合は
        if (!propDict.ContainsKey(i))
          yield break;

        foreach (var key in propDict[i].Keys)
          yield return key;
      }
    }

    internal void SetResultCode(ScanResult scanResultCode)
    {
      this.Code = scanResultCode;
    }

    internal void Clear()
    {
      // Only the file list is emptied. Properties already stored stay in the table.
      files.Clear();
    }

    internal void AddFiles(IEnumerable<string> files)
    {
      this.files.AddRange(files);
    }

    internal void Merge(ScanImageResult curScanResult)
    {
      // Both values are taken before the new files are appended. backIndex is the old count and
      // serves as the offset for copied properties, and actualPageIndex is computed from the
      // current last image.
      var backIndex = files.Count;
      var actualPageIndex = GetActualLastPageCount();

      files.AddRange(curScanResult.files);
      try
      {
        // ページ毎の情報も移行
        for (int i = 0; i < curScanResult.ImageCount; i++)
        {
          object obj = curScanResult.GetProperty(i, "ActualPageIndex");
          if (obj != null)
          {
            // Example: with 3 existing files whose last ActualPageIndex is 2 and with no
            // IsActualLastPage, the offset is 3, so incoming indices 0 and 1 land on images 3 and
            // 4 as pages 3 and 4.
            SetProperty(i + backIndex, "ActualPageIndex", actualPageIndex + (int)obj);
          }

          obj = curScanResult.GetProperty(i, "IsActualLastPage");
          if (obj != null)
          {
            SetProperty(i + backIndex, "IsActualLastPage", obj);
          }
        }
      }
      catch
      {
      }
    }

    private int GetActualLastPageCount()
    {
      var cnt = files.Count;

      try
      {
        if (cnt > 0)
        {
          // If the last image has no ActualPageIndex, unboxing null throws and the catch falls
          // back to the file count. A set IsActualLastPage keeps the index as is instead of adding
          // one.
          var isMaxIndex = (int)GetProperty(cnt - 1, "ActualPageIndex");
          if (GetProperty(cnt - 1, "IsActualLastPage") == null)
          {
            isMaxIndex++;
          }
          return isMaxIndex;
        }
      }
      catch
      {
      }

      return cnt;
    }


    /// <summary>
    /// 保存済み画像ファイルのリストを取得するプロパティ
    /// </summary>
    public IEnumerable<string> Files
    {
      get
      {
        // Yields from the internal list lazily, so the sequence reflects the files present when it
        // is enumerated.
        foreach (string fname in this.files) yield return fname;
      }
    }

    /// <summary>
    /// 画像の数を取得するプロパティ
    /// </summary>
    public int ImageCount
    {
      get
      {
        return files != null ? files.Count : 0;
      }
    }
    /// <summary>
    /// スキャナの処理結果を取得するプロパティ
    /// </summary>
    public ScanResult Code { get; private set; }
  }
}
