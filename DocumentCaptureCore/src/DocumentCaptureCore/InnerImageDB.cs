/*
 * Presents a list of image files on disk as an image database. An image is decoded only when asked
 * for, and at most one decoded bitmap is held at a time. Size, resolution and pixel format are
 * cached per index from the first successful load. Free-form per-image properties live in a
 * separate dictionary keyed by index, filled from a scan result or through SetImageProperty.
 * InternalFile handles from GetImageFile forward their queries back to this database by index.
 * Dispose releases the bitmap and, unless told otherwise, deletes the files.
 */
namespace DocumentCaptureCore
{
    using System;
    using DocumentCapture;
    using Mivolix.DocumentCaptureCore;
    using Mivolix.DocumentCaptureCore.ImagingCore;
    using Mivolix.Imaging.IO;

    /// <summary>
    /// 内部画像データベース実装
    /// </summary>
    public sealed class InnerImageDB : IImageDatabase, System.IDisposable
    {
        /// <summary>
        /// ビットマップイメージを生成を外部化する
        /// </summary>
        /// <param name="file">ファイル</param>
        /// <returns>ビットマップイメージ</returns>
        private static IBitmapImage CreateBitmap(string file)
        {
            // Every bitmap this class decodes is created through this one call, from a file path.
            return DcBitmapFactory.CreateBitmap(file);
        }

        /// <summary>
        /// 1枚分のイメージデータを取得する
        /// </summary>
        /// <param name="i">イメージデータのインデックス</param>
        /// <returns>イメージデータ</returns>
        public IBitmapImage GetBitmap(int i)
        {
            // Any exception while loading, such as an unreadable file, makes the method return
            // null instead of throwing. The same null comes back for an index outside 0..Count-1.
            try
            {
                if (i >= 0 && i < this._files.Count)
                {
                    // Only one bitmap is cached. Asking again for the same index returns the same
                    // object, while asking for another index disposes the previous bitmap first. A
                    // caller that kept a bitmap from an earlier call therefore holds a disposed
                    // object once a different index is requested.
                    if (i != this.lastRequestedImageIndex || this.bmp == null)
                    {
                        // The index is recorded before loading. If CreateBitmap throws, bmp stays
                        // null, so the next call for this index tries to load again instead of
                        // returning a stale image.
                        this.lastRequestedImageIndex = i;
                        if (this.bmp != null)
                        {
                            this.bmp.Dispose();
                            this.bmp = null;
                        }

                        this.bmp = CreateBitmap(this._files[i]);
                    }

                    // The list given to the first two constructors is kept by reference, so its
                    // count can outgrow this array; the length check covers that case. Metadata is
                    // captured once per index, from the first successful load, and never
                    // refreshed.
                    if (i < this._imageProperties.Length && this._imageProperties[i] == null && this.bmp != null)
                    {
                        this._imageProperties[i] = new ImageProperty()
                        {
                            ImageSize = this.bmp.Size,
                            ResolutionX = this.bmp.HorizontalResolution,
                            ResolutionY = this.bmp.VerticalResolution,
                            PixelFormat = this.bmp.PixelFormat,
                        };
                    }

                    return this.bmp;
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// 1枚分のイメージファイルの情報を取得する
        /// </summary>
        /// <param name="i">イメージデータのインデックス</param>
        /// <returns>イメージ情報</returns>
        public IImageFile GetImageFile(int i)
        {
            // Returns a lightweight handle for an in-range index and null otherwise. No image is
            // loaded here.
            if (i >= 0 && i < this._files.Count)
            {
                InternalFile ifile = new InternalFile(i, this);
                try
                {
                    // FileName is copied at this moment. The other InternalFile members look up
                    // their index each time, so after ApplyOrderModifier they describe the image
                    // now at that position while FileName still names the old file.
                    ifile.FileName = this._files[i];
                }
                catch
                {
                }

                return ifile;
            }

            return null;
        }

        /// <summary>イメージプロパティ格納DIC</summary>
        private System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<string, object>> propertiesDict = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<string, object>>();

        /// <summary>前回リクエストされた画像のインデックス</summary>
        private int lastRequestedImageIndex = -1;

        /// <summary>ビットマップファイル</summary>
        private IBitmapImage bmp;

        /// <summary>
        /// イメージのプロパティを格納するクラス
        /// </summary>
        private class ImageProperty
        {
            /// <summary>
            /// 画像のピクセルサイズ( 72dpi 等価サイズを含む)
            /// </summary>
            public DcSize ImageSize { get; set; }

            /// <summary>
            /// 画像の解像度
            /// </summary>
            public float ImageResolution { get; set; }

            /// <summary>
            /// ピクセルフォーマット
            /// </summary>
            public DcPixelFormats PixelFormat { get; set; }

            /// <summary>
            ///　水平方向の解像度
            /// </summary>
            public float ResolutionX { get; set; }

            /// <summary>
            /// 垂直方向の解像度
            /// </summary>
            public float ResolutionY { get; set; }
        }

        /// <summary>
        /// スキャンイメージデータベースの内部ファイル参照用のクラス
        /// </summary>
        internal class InternalFile : IImageFile
        {
            /// <summary>
            /// スキャンイメージデータベース
            /// </summary>
            private InnerImageDB db;

            /// <summary>
            /// スキャンイメージデータベースの内部インデックス
            /// </summary>
            private int index;

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="i">インデックス</param>
            /// <param name="db">スキャンイメージデータベース</param>
            public InternalFile(int i, InnerImageDB db)
            {
                this.index = i;
                this.db = db;
            }

            /// <summary>
            /// スキャンイメージ名
            /// </summary>
            public string FileName { get; set; }

            /// <summary>
            /// 画像サイズ
            /// </summary>
            public DcSize ImageSize
            {
                get
                {
                    // When this index's metadata is not cached yet, reading size, resolution or
                    // pixel format loads the image through GetImage. That replaces the database's
                    // current bitmap.
                    return this.db.GetImageSize(this.index);
                }
            }

            /// <summary>
            /// 水平解像度
            /// </summary>
            public float ResolutionX
            {
                get
                {
                    return this.db.GetResolutionX(this.index);
                }
            }

            /// <summary>
            /// 垂直解像度
            /// </summary>
            public float ResolutionY
            {
                get
                {
                    return this.db.GetResolutionY(this.index);
                }
            }

            /// <summary>
            /// JPEGに圧縮されたファイル名。(もし利用可能なら)
            /// </summary>
            public string CompressedJpegFileName
            {
                get
                {
                    // These files carry no pre-compressed JPEG. The JPEG members therefore report
                    // an empty name, quality 0 and false for both flags.
                    return string.Empty;
                }
            }

            /// <summary>
            /// JPEGの品質
            /// </summary>
            public int CompressedJpegQuality
            {
                get
                {
                    return 0;
                }
            }

            /// <summary>
            /// 画像のピクセルフォーマット
            /// </summary>
            public DcPixelFormats PixelFormat
            {
                get
                {
                    return this.db.GetPixelFormat(this.index);
                }
            }

            /// <summary>
            /// プログレッシブJPEGかどうか
            /// </summary>
            public bool CompressedJpegIsProgressive
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// ICCプロファイルが利用可能かどうか
            /// </summary>
            public bool CompressedJpegHasICCProfile
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// 画像を取得する
            /// </summary>
            /// <returns>画像データ</returns>
            public IBitmapImage GetBitmap()
            {
                // The result comes from the database's single-bitmap cache. It stays valid only
                // until a different index is loaded or the database is disposed.
                return this.db.GetBitmap(this.index);
            }

            /// <summary>
            /// プロパティの取得
            /// </summary>
            /// <param name="keyword">プロパティを取得するキーワード</param>
            /// <returns>プロパティ</returns>
            public object GetProperty(string keyword)
            {
                // This reads the free-form property dictionary, not the cached size and
                // resolution. A missing index or keyword gives null.
                return this.db.GetImageProperty(this.index, keyword);
            }

            /// <summary>
            /// プロパティキーのリスト
            /// </summary>
            /// <returns>プロパティキーのリスト</returns>
            public System.Collections.Generic.IEnumerable<string> GetPropertyKeys()
            {
                return this.db.GetImagePropertyKeys(this.index);
            }
        }

        /// <summary>
        /// ロック待ちを行わない実装
        /// </summary>
        private class EmptyLock : IImageDatabaseLock
        {
            /// <summary>
            /// ロック
            /// </summary>
            public void Lock()
            {
            }

            /// <summary>
            /// アンロック
            /// </summary>
            public void Unlock()
            {
            }

            /// <summary>
            /// ロックデータを破棄する
            /// </summary>
            public void Dispose()
            {
            }
        }

        /// <summary>
        /// イメージデータ
        /// </summary>
        private ImageProperty[] _imageProperties;

        /// <summary>
        /// ファイル群
        /// </summary>
        private System.Collections.Generic.List<string> _files;

        /// <summary>
        /// ファイルを削除するかどうか
        /// </summary>
        private bool _shouldDeleteFile;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="files">ファイル群（物的にスキャンされたイメージファイル）</param>
        public InnerImageDB(System.Collections.Generic.List<string> files)
        {
            // The list is kept by reference, not copied, and its files are deleted on Dispose.
            // ApplyOrderModifier clears and refills this same list, so the caller's list is
            // reordered too.
            this._files = files;
            this._imageProperties = new ImageProperty[files.Count];
            this._shouldDeleteFile = true;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="files">ファイル群（物的にスキャンされたイメージファイル）</param>
        /// <param name="shouldDeleteFile">ファイルを削除するかどうか</param>
        public InnerImageDB(System.Collections.Generic.List<string> files, bool shouldDeleteFile)
        {
            this._files = files;
            this._imageProperties = new ImageProperty[files.Count];
            this._shouldDeleteFile = shouldDeleteFile;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="scanImages">スキャン結果</param>
        public InnerImageDB(ScanImageResult scanImages)
        {
            // The file names are copied into a new list, so later reordering does not change the
            // scan result's own collection.
            this._files = new System.Collections.Generic.List<string>(scanImages.Files);
            this._imageProperties = new ImageProperty[this._files.Count];
            this._shouldDeleteFile = true;

            // Every property key of each scanned image is copied into propertiesDict under the
            // same index.
            for (int imageIndex = 0; imageIndex < this._files.Count; imageIndex++)
            {
                foreach (string keyword in scanImages.GetPropertyKeys(imageIndex))
                {
                    this.SetImageProperty(imageIndex, keyword, scanImages.GetProperty(imageIndex, keyword));
                }
            }
        }

        /// <summary>
        /// Prejpeg関連の終了処理
        /// </summary>
        /// <returns>処理結果</returns>
        public async System.Threading.Tasks.Task<bool> FinalizePreJpegCompression()
        {
            // Files here are never pre-compressed, so there is nothing to wait for and the result
            // is always true.
            return true; // Nothing to do
        }

        /// <summary>
        /// リソースを解放し、必要に応じて画像ファイルを削除する。
        /// </summary>
        public void Dispose()
        {
            // The cached bitmap is released first. Files are deleted only when _shouldDeleteFile
            // is true, which the one-argument and scan-result constructors always set.
            if (this.bmp != null)
            {
                this.bmp.Dispose();
                this.bmp = null;
            }

            if (this._shouldDeleteFile)
            {
                foreach (string s in this._files)
                {
                    // A file that cannot be deleted is skipped without error, so deletion is still
                    // attempted for the remaining files.
                    try
                    {
                        if (System.IO.File.Exists(s))
                        {
                            System.IO.File.Delete(s);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// プロパティを取得
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <param name="keyword">プロパティを取得するキーワード</param>
        /// <returns>プロパティ</returns>
        public object GetImageProperty(int index, string keyword)
        {
            // The lookup runs in two levels, index first and then keyword. If either is absent the
            // result is null, which callers cannot tell apart from a stored null value.
            if (!this.propertiesDict.ContainsKey(index))
            {
                return null;
            }

            if (this.propertiesDict[index].ContainsKey(keyword))
            {
                return this.propertiesDict[index][keyword];
            }

            return null;
        }

        /// <summary>
        /// プロパティを設定する
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <param name="keyword">プロパティを設定するキーワード</param>
        /// <param name="value">設定するプロパティ</param>
        public void SetImageProperty(int index, string keyword, object value)
        {
            // The inner dictionary is created on first use for an index, and any int index is
            // accepted, in range or not. An existing keyword is overwritten rather than added
            // twice.
            if (!this.propertiesDict.ContainsKey(index))
            {
                this.propertiesDict[index] = new System.Collections.Generic.Dictionary<string, object>();
            }

            this.propertiesDict[index][keyword] = value;
        }

        /// <summary>
        /// 全プロパティクリア
        /// </summary>
        public void ClearAllImageProperties()
        {
            // Only the free-form properties are cleared. The cached size, resolution and format,
            // and the current bitmap, are kept.
            this.propertiesDict.Clear();
        }

        /// <summary>
        /// 画像枚数
        /// </summary>
        public int ItemCount
        {
            get { return this._files.Count; }
        }

        /// <summary>
        /// 画像を取得する
        /// </summary>
        /// <param name="imageIndex">インデックス</param>
        /// <returns>画像</returns>
        public IBitmapImage GetImage(int imageIndex)
        {
            return this.GetBitmap(imageIndex);
        }

        /// <summary>
        /// 画像サイズを取得する
        /// </summary>
        /// <param name="imageIndex">インデックス</param>
        /// <returns>画像サイズ</returns>
        public DcSize GetImageSize(int imageIndex)
        {
            // Cached metadata is used first. Otherwise the image is loaded, which also fills the
            // cache and replaces the current bitmap. If the load fails or the index is out of
            // range, the result is DcSize.Empty.
            if (this._imageProperties.Length > imageIndex && imageIndex >= 0
                && this._imageProperties[imageIndex] != null)
            {
                return this._imageProperties[imageIndex].ImageSize;
            }

            var bitmap = this.GetImage(imageIndex);
            if (bitmap != null)
            {
                return bitmap.Size;
            }

            return DcSize.Empty;
        }

        /// <summary>
        /// ピクセルフォーマットを取得する
        /// </summary>
        /// <param name="imageIndex">インデックス</param>
        /// <returns>ピクセルフォーマット</returns>
        public DcPixelFormats GetPixelFormat(int imageIndex)
        {
            // Uses the same cache-then-load order as GetImageSize.
            if (this._imageProperties.Length > imageIndex && imageIndex >= 0
                && this._imageProperties[imageIndex] != null)
            {
                return this._imageProperties[imageIndex].PixelFormat;
            }

            var bitmap = this.GetImage(imageIndex);
            if (bitmap != null)
            {
                return bitmap.PixelFormat;
            }

            // Format16bppRgb is the value returned when the image cannot be loaded.
            return DcPixelFormats.Format16bppRgb;
        }

        /// <summary>
        /// 水平解像度を取得する
        /// </summary>
        /// <param name="imageIndex">インデックス</param>
        /// <returns>水平解像度</returns>
        public float GetResolutionX(int imageIndex)
        {
            // Uses the same cache-then-load order. The result is 0.0f both when loading fails and
            // when the index is out of range.
            if (this._imageProperties.Length > imageIndex && imageIndex >= 0
                && this._imageProperties[imageIndex] != null)
            {
                return this._imageProperties[imageIndex].ResolutionX;
            }

            var bitmap = this.GetImage(imageIndex);
            if (bitmap != null)
            {
                return bitmap.HorizontalResolution;
            }

            return 0.0f;
        }

        /// <summary>
        /// 垂直解像度を取得する
        /// </summary>
        /// <param name="imageIndex">インデックス</param>
        /// <returns>垂直解像度</returns>
        public float GetResolutionY(int imageIndex)
        {
            // Mirrors GetResolutionX for the vertical value, including the 0.0f fallback.
            if (this._imageProperties.Length > imageIndex && imageIndex >= 0 && this._imageProperties[imageIndex] != null)
            {
                return this._imageProperties[imageIndex].ResolutionY;
            }

            var bitmap = this.GetImage(imageIndex);
            if (bitmap != null)
            {
                return bitmap.VerticalResolution;
            }

            return 0.0f;
        }

        /// <summary>
        /// FileLockを作成する
        /// </summary>
        /// <returns>ロック</returns>
        public IImageDatabaseLock CreateCacheLock()
        {
            // Each call returns a new lock whose Lock and Unlock return at once. Callers get no
            // mutual exclusion from it.
            return new EmptyLock();
        }

        /// <summary>
        /// イメージのプロパティキーリストを返す
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <returns>キー</returns>
        public System.Collections.Generic.IEnumerable<string> GetImagePropertyKeys(int index)
        {
            // An index with no properties yields an empty sequence. The lookup only
            // runs once enumeration starts, not when the method is called.
            System.Collections.Generic.Dictionary<string, object> props;
            if (!this.propertiesDict.TryGetValue(index, out props))
            {
                yield break;
            }

            var keys = props.Keys;

            // The keys are enumerated live from the inner dictionary. Adding a new keyword for
            // this index through SetImageProperty during the enumeration makes the enumeration
            // throw.
            foreach (string o in keys)
            {
                yield return o;
            }
        }

        /// <summary>
        /// FileManagerからの並べ替え開始処理
        /// </summary>
        /// <param name="order">並び順のリスト</param>
        /// <returns>正常終了したか否か</returns>
        public bool ApplyOrderModifier(System.Collections.Generic.List<int> order)
        {
            try
            {
                // Each entry of order gives the old index to move to that new position: order [2,
                // 0, 1] over files a, b, c gives c, a, b. If order is shorter than ItemCount, the
                // images past its length are dropped; extra order entries are ignored. An index
                // repeated in order duplicates that file and shares one property dictionary
                // between both positions.
                int count = System.Math.Min(this.ItemCount, order.Count);
                var dic = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<string, object>>();
                var prop = new ImageProperty[count];
                var file = new System.Collections.Generic.List<string>();

                for (int i = 0; i < count; i++)
                {
                    int srcIndex = order[i];
                    // A source index without a propertiesDict entry gets no entry in the new order.
                    // The state is only replaced after the loop, so a failure leaves the old order
                    // intact.
                    System.Collections.Generic.Dictionary<string, object> srcProps;
                    if (this.propertiesDict.TryGetValue(srcIndex, out srcProps))
                    {
                        dic[i] = srcProps;
                    }

                    prop[i] = this._imageProperties[srcIndex];
                    file.Add(this._files[srcIndex]);
                }

                this.propertiesDict = dic;
                this._imageProperties = prop;
                // This forces the next GetBitmap to reload, because the cached bitmap may now
                // belong to a different position.
                this.lastRequestedImageIndex = -1;

                // _files is refilled in place rather than replaced, so a list passed to the first
                // two constructors also sees the new order.
                this._files.Clear();
                this._files.AddRange(file);
                return true;
            }
            catch (System.Exception e)
            {
                // Failures such as an out-of-range index in order are logged and reported as
                // false.
                DCPLog.Info(e.ToString());
            }

            return false;
        }

        /// <summary>
        /// FileManagerからProperty変更開始処理
        /// </summary>
        /// <param name="order">並び順のリスト</param>
        /// <returns>正常終了したか否か</returns>
        public bool ApplyPropteryModifier(System.Collections.Generic.List<ModifierType> order)
        {
            try
            {
                // order holds one modifier per position, and only Minus1SeparatorCount has any
                // effect. Entries past ItemCount are ignored.
                int count = System.Math.Min(this.ItemCount, order.Count);
                for (int i = 0; i < count; i++)
                {
                    ModifierType type = order[i];
                    if (type == ModifierType.Minus1SeparatorCount)
                    {
                        // A missing or non-int SeparatorCount counts as 0, and 0 is left
                        // unchanged, so the count never goes below zero. For example, 2 becomes 1
                        // and IsSeparator is not touched, while 1 becomes 0 and IsSeparator is set
                        // to false.
                        int separatorCount = this.GetImageProperty(i, "SeparatorCount") as int? ?? 0;

                        if (separatorCount >= 1)
                        {
                            separatorCount--;
                            // The count is stored as a boxed int, so the "as int?" read above
                            // recognizes it on the next call.
                            this.SetImageProperty(i, "SeparatorCount", separatorCount);

                            // 分離情報0の場合分離線を解除する。
                            if (separatorCount == 0)
                            {
                                this.SetImageProperty(i, "IsSeparator", false);
                            }
                        }
                    }
                }

                return true;
            }
            catch (System.Exception e)
            {
                DCPLog.Info(e.ToString());
            }

            return false;
        }
    }
}
