namespace DocumentCaptureCore
{
    using System.Collections.Generic;

    /// <summary>
    /// CustomDictionary class.
    /// </summary>
    public class CustomDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        /// <summary>
        /// 引数がnull以外か判定して、nullでなければ登録する
        /// ※バージョン2.0の.Net4.0未対応のため独自拡張する。
        /// </summary>
        /// <param name="key">追加したいキー</param>
        /// <param name="value">追加したい値</param>
        public void AddIfNotNull(TKey key, TValue value)
        {
            // A null key or value is skipped silently; a duplicate key still throws, because Add
            // is used rather than the indexer.
            if (key != null && value != null)
            {
                this.Add(key, value);
            }
        }
    }
}
