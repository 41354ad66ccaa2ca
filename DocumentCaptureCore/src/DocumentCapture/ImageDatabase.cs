/*
 * Keeps an ordered list of pages, each an item naming an image file, a frame index, size,
 * resolution, pixel format and a property bag, and serves bitmaps, metadata and thumbnails by page
 * index or by Id. Adding a file reads JPEG, PNG, BMP or PDF headers where it can and creates one
 * item per frame. Once pre-JPEG compression has been started, each added, inserted or transformed
 * item also gets a compression task on the queue. Decoded images pass through a small per-file
 * cache, and thumbnails through a separate Id-keyed cache filled on the caller's thread or by a
 * background worker. Temporary files are deleted as items are removed, replaced or cleared.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using DocumentCapture;
using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.Imaging.IO;
using System.Threading;
using System.ComponentModel;
using System.Security;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Text;
using Mivolix.DocumentCaptureCore;
using Mivolix.IO.Imaging;

namespace DocumentCapture
{
    /// <summary>
    /// ドキュメントのデータベース
    /// </summary>
    public sealed class ImageDatabase : IDisposable, IImageDatabase
    {
        /// <summary>
        /// Thumbnails keyed by item Id. Disposing this cache only disposes and drops its entries,
        /// so the same instance keeps serving after Clear; entries are removed one by one when an
        /// item's file is replaced.
        /// </summary>
        private ThumbnailCacheManager thumbanailCache = new ThumbnailCacheManager();
        /// <summary>
        /// The page list. A page's position here is the index used by the public methods, and its
        /// Id stays with it through every reorder. Several methods lock on this list object itself
        /// to keep lookups and edits from interleaving.
        /// </summary>
        private List<ImageDbItem> images = new List<ImageDbItem>();
        /// <summary>
        /// Decoded images keyed by file name, shared by every page of a multi-page file. It holds
        /// only a few entries, so most calls to GetImage decode again unless the same file was read
        /// just before.
        /// </summary>
        private CacheManager cacheMgr = new CacheManager();
        /// <summary>
        /// True between StartPreJpegCompression and the next Finalize or Cancel call. While it is
        /// true, each item added, inserted or given a new file by a transform gets its own
        /// JpegCompressTask.
        /// </summary>
        private bool isEnablePreJpegCompression = false;
        /// <summary>
        /// The task returned by the queue controller when compression starts. Finalize and Cancel
        /// await it, and only a result of 0 is reported as success.
        /// </summary>
        private Task<int> CompressionTask;
        /// <summary>
        /// File names whose deletion failed with an IOException, or any exception in SetImage.
        /// DeletePendingCache tries them once more during Clear and then forgets them.
        /// </summary>
        private List<string> disposedImages = new List<string>();
        /// <summary>
        /// Created on the first cache miss in GetCachedThumbnailAsync, then reused. Clear stops its
        /// thread and Dispose releases its wait handles.
        /// </summary>
        private ThumbnailCacheWorker thumnailWorker;
        /// <summary>
        /// One queue controller for the whole life of the database. Tasks are pushed in the order
        /// items receive them, which is page order only for plain appends.
        /// </summary>
        public DocumentCaptureCore.JpegCompressQueueController JpegCompressQueue { get; } = new DocumentCaptureCore.JpegCompressQueueController();
        /// <summary>
        /// The target length in pixels of a thumbnail's longer side. Thumbnails already cached keep
        /// the size they were built with, because the cache is keyed by Id alone.
        /// </summary>
        public int ThumbnailSize { get; set; } = 112;

        public void StartPreJpegCompression(int quality, bool isProgressive, bool hasICC)
        {
            // The flag is set before the queue starts, and only items added after this call get
            // tasks; pages already in the list are not queued here.
            isEnablePreJpegCompression = true;
            CompressionTask = JpegCompressQueue.StartJpegCompressProcess(quality, isProgressive, hasICC);
        }

        /// <summary>
        /// 画像の編集終了時にプロセスの完了(Jpeg圧縮を行っている時はそれが全て終了するまで待たされる)
        /// </summary>
        /// <returns>成功:true 失敗:false</returns>
        public async Task<bool> FinalizePreJpegCompression()
        {
            DCPLog.Info("");
            // When compression was never started, r stays 0 and the method reports success without
            // waiting.
            int r = 0;
            if (IsEnablePreJpegCompression)
            {
                // Clearing the flag first means pages added while the queue finishes get no new
                // compression task.
                this.isEnablePreJpegCompression = false;
                JpegCompressQueue.NotifyFinishEdit();
                // This waits until every queued page has been compressed. Returns true only when
                // the task's result is 0.
                r = await CompressionTask;
            }
            // A nonzero task result, for example from a failed page, makes the method return
            // false.
            return (r == 0);
        }

        /// <summary>
        /// 画像編集時にJpeg圧縮を行っている時にキャンセルを要求し、終了を待つ
        /// </summary>
        /// <returns>成功:true 失敗:false</returns>
        public async Task<bool> CancelPreJpegCompression()
        {
            int r = 0;
            if (IsEnablePreJpegCompression)
            {
                // As in Finalize, the flag is cleared before the cancel request so that no new
                // tasks are created while the queue winds down.
                this.isEnablePreJpegCompression = false;
                JpegCompressQueue.NotifyCancel();
                // ConfigureAwait(false) lets Clear block on this with Wait without waiting to get
                // back onto the calling context.
                r = await CompressionTask.ConfigureAwait(false);
            }
            return (r == 0);
        }

        /// <summary>
        /// Read-only view of the flag, tested before every place that creates a JpegCompressTask.
        /// </summary>
        public bool IsEnablePreJpegCompression
        {
            get { return isEnablePreJpegCompression; }
        }
        
        /// <summary>
        /// Reads only the file header for size and resolution. isTemporary is passed to the JPEG
        /// reader alone, and the returned ImageInfo carries no pixel format because the
        /// three-argument constructor is used.
        /// </summary>
        public static ImageInfo GetImageInfo(string file, bool isTemporary)
        {
            //JPEGファイル読み込み
            var jinfo = new JpegInfoReader();
            // JPEG is tried first, then PNG. Other formats return null.
            if (jinfo.Read(file, isTemporary))
            {
                // The reader's resolution values are cast to float for ImageInfo.
                return new ImageInfo(new DcSize(jinfo.Width, jinfo.Height), (float)jinfo.HorizontalResolution, (float)jinfo.VerticalResolution);
            }
            //PNGファイル読み込み
            var png = new PngInfoReader();
            if (png.Read(file))
            {
                return new ImageInfo(new DcSize(png.Width, png.Height), (float)png.HorizontalResolution, (float)png.VerticalResolution);
            }
            // A file that is neither JPEG nor PNG gives null here, even when it is a readable
            // bitmap or PDF.
            return null;
        }


        /// <summary>
        /// 編集している画像データベースをクリアする
        /// </summary>
        public void Clear()
        {
            // Steps run in this order: stop the thumbnail worker, cancel compression, drop the
            // caches, delete item files, then retry earlier failed deletions. This way nothing
            // still reads a file while it is deleted. The worker and the compression are stopped
            // before the images lock is taken, because the page they are on may still need that lock.
            //サムネイル作成スレッドを停止する
            if (thumnailWorker != null) thumnailWorker.Stop();
            //Jpeg圧縮を行っている時にキャンセルを要求し、終了を待つ
            if (IsEnablePreJpegCompression)
            {
                // Wait blocks the calling thread until the compression task has ended.
                CancelPreJpegCompression().Wait();
            }
            // Holding the lock while caches, items and pending files are dropped keeps GetItem,
            // FindIndex and the add methods from seeing a half-cleared list.
            lock (images)
            {
                //サムネイルのキャッシュをクリアする
                ClearThumbnailCache();
                //保持している各画像の情報をクリアする
                ClearDbItems();
                //削除に失敗したファイルを記録したリストの残りを削除する
                DeletePendingCache();
            }
        }

        /// <summary>
        /// 保持している各画像の情報をクリアする
        /// </summary>
        private void ClearDbItems()
        {
             // database itemをクリアする
            foreach (var item in images)
            {
                // Pre-compressed JPEGs are deleted for every item, temporary or not.
                var jpegCompressFile = item.JpegCompressionTaskController?.CompressedFilePath ?? string.Empty;
                // An item without a controller gives an empty path here and nothing is deleted.
                if (!string.IsNullOrEmpty(jpegCompressFile) && File.Exists(jpegCompressFile))
                {
                    File.Delete(jpegCompressFile);
                }
                // A temporary file is deleted and the item disposed inside one try block. An
                // IOException keeps the name for a later retry, while a SecurityException drops it
                // without recording the name.
                if (item.IsTemporary)
                {
                    try
                    {
                        if (File.Exists(item.FileName))
                        {
                            File.Delete(item.FileName);
                        }
                        // Dispose is reached only when the deletion did not throw.
                        item.Dispose();
                    }
                    catch (IOException)
                    {
                        // 削除できないので、リストに格納しておき、次にまとめて削除を行う
                        disposedImages.Add(item.FileName);
                    }
                    catch (SecurityException)
                    {
                        // just ignore
                    }
                }
                else
                {
                    // Non-temporary items belong to the caller's files, so only the item is
                    // disposed and the file stays.
                    item.Dispose();
                }
            }
            // The list is emptied even when some files could not be deleted; those names live on
            // only in disposedImages.
            images.Clear();
        }

        /// <summary>
        /// サムネイルのキャッシュをクリアする（キャッシュマネージャのクリアを含む）
        /// </summary>
        private void ClearThumbnailCache()
        {
            // Disposing this cache disposes every cached thumbnail bitmap, and the cache object
            // stays usable afterwards.
            if (thumbanailCache != null) thumbanailCache.Dispose();
            // If a cache lock is still held, this drops only the images decoded on the calling
            // thread.
            cacheMgr.PurgeAllCache();
        }

        /// <summary>
        /// 削除に失敗したファイルを記録したリストの残りを削除する
        /// </summary>
        private void DeletePendingCache()
        {
            // Failures are ignored on this last attempt and the list is emptied either way.
            foreach (string cachedFile in disposedImages)
            {
                // Each file gets its own try block, so one failure does not stop the others from
                // being deleted.
                try
                {
                    if (File.Exists(cachedFile))
                        File.Delete(cachedFile);
                }
                catch (Exception)
                {
                }
            }
            // Names that still could not be deleted are forgotten here and are not retried again.
            disposedImages.Clear();
        }

        /// <summary>
        /// The returned lock also turns on cache disabling. While any such lock is held,
        /// GetCacheImage purges the images the calling thread decoded before it reads a new file,
        /// so one thread keeps about one decoded image at a time. Dispose the lock to release it.
        /// </summary>
        public IImageDatabaseLock CreateCacheLock()
        {
            return cacheMgr.CreateLock(true);
        }
        /// <summary>
        /// The handle stores the item's Id, not the index, so it follows the page through reorders;
        /// each property looks the index up again through FindIndex.
        /// </summary>
        public IImageFile GetImageFile(int index)
        {
            var item = GetItem(index);
            // An out-of-range index gives null.
            if (item != null)
                return new ImageFile(this, item.Id, item.HasMultiPage);
            return null;
        }
        /// <summary>
        /// Finds the page's current position under the lock, then goes through the index-based
        /// GetImage, which also selects the frame for multi-page items.
        /// </summary>
        public IBitmapImage GetImage(Guid id)
        {
            int index = -1;
            lock (images)
                for (int i = 0; i < images.Count; i++)
                    if (images[i].Id == id)
                    {
                        index = i;
                        break;
                    }
            // An Id that is not in the list gives null.
            if (index >= 0)
                return GetImage(index);
            return null;
        }
        /// <summary>
        /// Returns null for any index outside 0..Count-1, and callers use that null to mean no such
        /// page.
        /// </summary>
        private ImageDbItem GetItem(int index)
        {
            lock (images)
            {
                try
                {
                    if (index >= 0 && index < images.Count)
                        return images[index];
                }
                catch
                {
                }
            }
            return null;
        }
        /// <summary>
        /// The returned bitmap belongs to a cache entry. PurgeAllCache, ClearCacheItem and cache
        /// trimming dispose the IDbImage behind it, so a caller should not keep it past the next
        /// read of another file.
        /// </summary>
        public IBitmapImage GetImage(int index)
        {
            var item = GetItem(index);
            if (item == null)
                return null;
            IDbImage img = null;
            try
            {
                // Each call looks the file up by its exact name in the decoded-image cache and
                // decodes it there on a miss.
                img = cacheMgr.GetCacheImage(item.FileName);
            }
            catch (OutOfMemoryException)
            {
                // On OutOfMemoryException every decoded image the purge can release is dropped and
                // a collection may be forced before the second try below.
                cacheMgr.PurgeAllCache();
                ForceGC();
            }
            // This second lookup also runs when the first one returned null without throwing,
            // because GetCacheImage catches its own read errors and returns null.
            if (img == null)
                img = cacheMgr.GetCacheImage(item.FileName);
            if (img == null)
                return null;
            // A multi-page item shares one decoded file among its frames, so the wanted frame is
            // selected before the bitmap is returned.
            if (item.HasMultiPage && img != null)
            {
                return GetFrameImage(item, img);
            }

            // For single-frame items the cached image is returned as is, with no frame selection.
            return img.Image;
        }

        /// <summary>
        /// A result of 0 from SelectActiveFrame is treated as success. A nonzero result on the
        /// first selection returns null at once, with no retry.
        /// </summary>
        private IBitmapImage GetFrameImage(ImageDbItem item, IDbImage image)
        {
            try
            {
                // The frame is selected on the shared decoded image, so two pages of the same file
                // read one after another switch its active frame back and forth.
                if (image.SelectActiveFrame(item.FrameIndex) == 0)
                {
                    IBitmapImage bmp = image.Image;
                    // If the bitmap is null, frame selection is retried up to 10 times.
                    for (int i = 0; bmp == null && i < 10; i++)
                    {
                        if (image.SelectActiveFrame(item.FrameIndex) != 0)
                        {
                            continue;
                        }
                        bmp = image.Image;
                    }
                    // After ten failed retries bmp is still null and null is returned.
                    return bmp;
                }
                return null;
            }
            catch (OutOfMemoryException)
            {
                cacheMgr.PurgeAllCache();
                ForceGC();
            }
            // After an out-of-memory purge the frame is selected once more on the same IDbImage
            // and its bitmap is returned without a null check.
            if (image.SelectActiveFrame(item.FrameIndex) == 0)
                return image.Image;
            return null;
        }

        /// <summary>
        /// Inserts every frame of a file starting at index. PDFs are detected first and everything
        /// else, BMP included, goes through the header readers in CreateImage. The listed
        /// exceptions turn into false; an OutOfMemoryException is not caught here and reaches the
        /// caller.
        /// </summary>
        public bool InsertImage(int index, string file, bool isTemporary)
        {
            try
            {
                // The lock covers both decoding and insertion, so the index stays valid while the
                // frames go in.
                lock (images)
                {
                    if (DbPDFImage.IsPdf(file))
                    {
                        // The probe image is disposed once the items exist; items keep only the
                        // file name and frame index, and pixels are read again later through the
                        // cache.
                        using (var pdf = new DbPDFImage(file))
                        {
                            if (pdf != null)
                            {
                                return InsertImage(index, file, isTemporary, pdf);
                            }

                            return false;
                        }
                    }
                    using (IDbImage img = CreateImage(file, isTemporary))
                    {
                        if (img != null)
                        {
                            return InsertImage(index, file, isTemporary, img);
                        }

                        return false;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (Win32Exception)
            {
            }
            catch (InvalidOperationException)
            {
            }
            // Reached only after one of the listed exceptions, so a file that fails to open or
            // decode adds nothing.
            return false;
        }

        /// <summary>
        /// Files added this way count as not temporary and are never deleted by this class.
        /// </summary>
        public bool AddImage(string fileName)
        {
            return AddImage(fileName, false);
        }

        /// <summary>
        /// Appends every frame of a file to the end of the list. BMP files are read by header only
        /// here, unlike in InsertImage.
        /// </summary>
        public bool AddImage(string fileName, bool isTemporary)
        {
            try
            {
                lock (images)
                {
                    // The extension test is case-insensitive because of ToUpperInvariant, so
                    // ".bmp" and ".BMP" both match.
                    string ext = Path.GetExtension(fileName);
                    if (DbPDFImage.IsPdf(fileName))
                    {
                        using (var pdf = new DbPDFImage(fileName))
                        {
                            if (pdf != null)
                            {
                                return AddImage(fileName, isTemporary, pdf);
                            }
                            return false;
                        }
                    }
                    else if (ext.ToUpperInvariant() == ".BMP")
                    {
                        // DbBMPImage reads only the two headers unless they fail, so adding a BMP
                        // does not decode its pixels.
                        using (DbBMPImage img = new DbBMPImage(fileName))
                        {
                            if (img != null)
                            {
                                return AddImage(fileName, isTemporary, img);
                            }
                            return false;
                        }
                    }
                    else
                    {
                        using (IDbImage img = CreateImage(fileName, isTemporary))
                        {
                            if (img != null)
                            {
                                return AddImage(fileName, isTemporary, img);
                            }
                            return false;
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (Win32Exception)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch (OutOfMemoryException)
            {
                // After running out of memory the decoded cache is purged and a collection may be
                // forced, but the file is not retried and false is returned.
                PurgeCache();
                ForceGC();
            }
            return false;
        }

        /// <summary>
        /// The JPEG and PNG readers give an image object built from the header. Files they cannot
        /// read, such as TIFF, are decoded in full by CreateBitmapImage.
        /// </summary>
        private IDbImage CreateImage(string fileName, bool isTemporary)
        {
            // ファイルタイプ特有のヘッダー読み込みを試す
            // メモリー読み込み（Image）よりもサイズだけ取得するのが目的
            // ファイルアクセスでできるだけ時間を取る処理を行いたいので！
            var jpegInfoReader = new JpegInfoReader();
            // isTemporary is handed to the JPEG reader as well.
            if (jpegInfoReader.Read(fileName, isTemporary))
            {
                return jpegInfoReader.GetImage();
            }
            var pngInfoReader = new PngInfoReader();
            if (pngInfoReader.Read(fileName))
            {
                return pngInfoReader.GetImage();

            }
            // This decode can throw IOException from DbImage for 48-bit, 64-bit and 16-bit gray
            // images, which the add methods catch.
            return CreateBitmapImage(fileName);
        }
        /// <summary>
        /// Environment.TickCount of the last forced collection. It is static, so the limit applies
        /// across every ImageDatabase.
        /// </summary>
        private static int lastGC = 0;
        private static void ForceGC()
        {
            // TickCount counts milliseconds, so collections are forced at most once every 10
            // seconds. Example: last at 50000 and now 55000 gives 5000, and the call does nothing.
            if (Environment.TickCount - lastGC > 10000)
            {
                lastGC = Environment.TickCount;
                // The collect, wait for finalizers, collect sequence lets the second pass reclaim
                // objects released by finalizers in the first.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }
        /// <summary>
        /// On OutOfMemoryException the decoded cache is purged and the file decoded a second time.
        /// That second attempt is outside the try, so a repeated failure reaches the caller.
        /// </summary>
        private IDbImage CreateBitmapImage(string fileName)
        {
            try
            {
                return new DbImage(DcBitmapFactory.CreateBitmap(fileName));
            }
            catch (OutOfMemoryException)
            {
                PurgeCache();
                ForceGC();
            }
            return new DbImage(DcBitmapFactory.CreateBitmap(fileName));
        }

        /// <summary>
        /// Called only from the public InsertImage with the images lock already held.
        /// </summary>
        private bool InsertImage(int index, string fileName, bool isTemporary, IDbImage img)
        {
            // The index is clamped to 0..Count. Each frame of a multi-page file is then inserted
            // one after another starting at that index.
            index = Math.Max(0, Math.Min(images.Count, index));
            // FrameCount frames give FrameCount items that share one file name and differ in
            // FrameIndex.
            for (int i = 0; i < img.FrameCount; i++)
            {
                // The frame must be selected before CreateImageDbItem, because size, resolution
                // and pixel format are read from the active frame.
                img.SelectActiveFrame(i);

                var imgdbitem = CreateImageDbItem(fileName, isTemporary, img, i);
                // Using index + i keeps frames in file order. Example: a 3-frame file inserted at
                // 2 fills positions 2, 3 and 4, and the pages that were at 2 and after move back
                // by three.
                images.Insert(index + i, imgdbitem);
                // GetImageFile(index + i) finds the item just inserted, because the lock keeps the
                // list from changing in between.
                if (IsEnablePreJpegCompression)
                {
                    // The item must already be in the list, because GetImageFile looks it up by
                    // index and the task keeps a handle that finds it by Id.
                    var jpegTask = new JpegCompressTask(GetImageFile(index + i));
                    imgdbitem.JpegCompressionTaskController = jpegTask; // ImageDbItemにControllerを保持
                    JpegCompressQueue.PushBackQueue(jpegTask); // ControllerをQueueに追加
                }
            }
            return true;
        }

        /// <summary>
        /// Returns 1 when the page moved toward the front or stayed, -1 when it moved toward the
        /// end, and 0 when the Id was not found. Example: A,B,C,D moving D to 1 gives A,D,B,C and
        /// 1; moving A to 3 gives B,C,A,D and -1, so A lands just before the page that was at 3.
        /// </summary>
        public int MoveImage(int insertIndex, Guid imageId)
        {
            //対象Item検索
            ImageDbItem move_item = null;
            int move_index = 0;
            for (int i = 0; i < images.Count; i++)
            {
                if (images[i].Id == imageId)
                {
                    move_item = images[i];
                    move_index = i;
                    break;
                }
            }

            if (move_item != null)
            {
                //移動
                images.Insert(Math.Min(images.Count, insertIndex), move_item);
                // The copy is inserted first, so when the old position is at or after insertIndex
                // it has moved up by one and is removed at move_index + 1.
                if (move_index >= insertIndex)
                {
                    images.RemoveAt(move_index + 1);
                    return 1;
                }
                else
                {
                    images.RemoveAt(move_index);
                    return -1;
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads size, resolution and format from whichever frame is active on img, so the caller
        /// must select frame i first.
        /// </summary>
        private static ImageDbItem CreateImageDbItem(string fileName, bool isTemporary, IDbImage img, int i)
        {
            // Any PDF is marked multi-page even with one page, so PDF pages always go through
            // GetFrameImage. OriginalFileName drops folder and extension and is what the sorts
            // compare.
            ImageDbItem item =
                new ImageDbItem(new ImageInfo(img.Size, img.HorizontalResolution, img.VerticalResolution, img.PixelFormat))
                {
                    IsTemporary = isTemporary,
                    FileName = fileName,
                    HasMultiPage = (img.FrameCount > 1|| img is DbPDFImage),
                    FrameIndex = i,
                    OriginalFileName = Path.GetFileNameWithoutExtension(fileName)
                };
            // FileDate keeps the constructor's DateTime.Now when the write time cannot be read, so
            // such a page sorts as newly written.
            try
            {
                item.FileDate = new FileInfo(fileName).LastWriteTime;
            }
            catch
            {
            }
            return item;
        }

        /// <summary>
        /// Called with the images lock held from the public AddImage, so ItemCount - 1 is the item
        /// just appended.
        /// </summary>
        private bool AddImage(string fileName, bool isTemporary, IDbImage img)
        {
            for (int i = 0; i < img.FrameCount; i++)
            {
                img.SelectActiveFrame(i);

                ImageDbItem jpegitem = CreateImageDbItem(fileName, isTemporary, img, i);
                images.Add(jpegitem);
                if (IsEnablePreJpegCompression)
                {
                    var jpegTask = new JpegCompressTask(GetImageFile(ItemCount - 1));
                    jpegitem.JpegCompressionTaskController = jpegTask; // ImageDbItemにControllerを保持
                    JpegCompressQueue.PushBackQueue(jpegTask); // ControllerをQueueに追加
                }
            }
            return true;
        }

        /// <summary>
        /// Returns null on any exception. The int casts truncate, so a height of 56.7 becomes 56,
        /// while CreateThumbnail rounds the same kind of value.
        /// </summary>
        public static IBitmapImage createThumbnail(IBitmapImage image, int w, int h)
        {
            try
            {
                // The scale is chosen to fit inside w×h while keeping the aspect ratio. Example:
                // 2000×1000 into 112×112 gives a rate of 0.056 and a size of 112×56.
                float rate = (float)w / (float)image.PixelWidth;
                float rate2 = (float)h / (float)image.PixelHeight;
                float rateMin = Math.Min(rate, rate2);
                rate = image.PixelWidth * rateMin;
                rate2 = image.PixelHeight * rateMin;

                return image.ResizeImage((int)rate, (int)rate2, DcBitmapScalingMode.Linear);
            }
            catch (IOException)
            {
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// Used only by CreateThumbnailForBigImage2. Sources up to 8 times the target give step 1,
        /// so every row or column is read.
        /// </summary>
        private static int GetStep(int srcSize, int destSize)
        {
            int step = 1;
            // Source rows and columns are sampled with a stride once the image is more than 8, 16
            // or 24 times larger than the target. Example: 4000 px into 112 px is more than 24
            // times, so the step is 12.
            if (srcSize > destSize * 8) step = 4;
            if (srcSize > destSize * 16) step = 8;
            if (srcSize > destSize * 24) step = 12;
            return step;
        }
        /// <summary>
        /// Box-averages the source into an fw×fh grid. For each output cell it sums 24-bit samples
        /// into rb, gb and bb and counts them in cb, reading one source row at a time, then writes
        /// the averages centred into canvas.
        /// </summary>
        private static void CreateThumbnailForBigImage2(IBitmapImage image, int w, int h, IBitmapImage canvas, int fw, int fh)
        {
            var src = image;
            int stepx = GetStep(image.PixelWidth, fw);
            int stepy = GetStep(image.PixelHeight, fh);
            // Four accumulators with one slot per output pixel, indexed as x + y·fw.
            var rb = new int[fw * fh];
            var gb = new int[fw * fh];
            var bb = new int[fw * fh];
            var cb = new int[fw * fh];
            // The buffer holds one source row. It is sized for 4 bytes per pixel because
            // ApplyResizeResult reuses it for 32-bit output rows of fw pixels.
            var srcBuf = new byte[src.PixelWidth * 4 + 1];
            int imgWidth = src.PixelWidth;
            for (int y = 0; y < fh; y++)
            {
                // Output row y covers source rows from floor(y·H/fh) up to, but not including,
                // round((y+1)·H/fh). Example: H 1000 and fh 56 give rows 0..17 for y 0, since
                // 1000/56 = 17.86 rounds to 18.
                int sy1 = (int)Math.Min(src.PixelHeight, Math.Round((float)((y + 1) * src.PixelHeight) / fh));
                int sy2 = (int)Math.Floor((float)(y * src.PixelHeight) / fh);
                // When rounding leaves an empty range, it is widened to the single row just before
                // sy1.
                if (sy1 <= sy2)
                {
                    sy2 = Math.Max(0, sy1 - 1);
                }
                // The vertical loop uses stepx and the horizontal loop uses stepy, so the two
                // steps are swapped relative to their axes.
                for (int yy = sy2; yy < sy1; yy += stepx)
                {
                    GetLine(src, srcBuf, yy);
                    for (int x = 0; x < fw; x++)
                    {
                        // Output column x covers source columns from x·W/fw to (x+1)·W/fw.
                        // Example: W 2000 and fw 112 give 0 to 17.86, rounded to 18.
                        float x1 = ((float)x * imgWidth) / fw;
                        float x2 = ((float)(x + 1) * imgWidth) / fw;
                        int x2_ = (int)Math.Min(imgWidth, Math.Round(x2));
                        int x1_ = (int)(x1);

                        int count = 0;
                        // Sampling starts one past the truncated start, so with the example above
                        // columns 1..17 are summed. The byte offset xx·3 matches the 24-bit row
                        // that GetLine copies.
                        for (int xx = x1_ + 1; xx < x2_; xx += stepy)
                        {
                            rb[x + y * fw] += srcBuf[xx * 3];
                            gb[x + y * fw] += srcBuf[xx * 3 + 1];
                            bb[x + y * fw] += srcBuf[xx * 3 + 2];
                            cb[x + y * fw]++;
                            count++;
                        }
                        // Cells with no samples are counted as white. This also keeps cb above 0,
                        // so the division in ApplyResizeResult never divides by zero.
                        if (count == 0)
                        {
                            rb[x + y * fw] += 255;
                            gb[x + y * fw] += 255;
                            bb[x + y * fw] += 255;
                            cb[x + y * fw]++;
                        }
                    }
                }
            }
            // srcBuf is handed on as the output row buffer, which is why it was sized for 4 bytes
            // per source pixel.
            ApplyResizeResult(canvas, fw, fh, rb, gb, bb, cb, srcBuf);
        }
        /// <summary>
        /// Each channel sum is divided by its sample count to give the average, and alpha is set to
        /// 255, so the canvas receives opaque 32-bit pixels.
        /// </summary>
        private static void ApplyResizeResult(IBitmapImage canvas, int fw, int fh, int[] rb, int[] gb, int[] bb, int[] cb, byte[] srcBuf)
        {
            for (int y = 0; y < fh; y++)
            {
                for (int x = 0; x < fw; x++)
                {
                    srcBuf[x * 4] = (byte)(rb[x + y * fw] / cb[x + y * fw]);
                    srcBuf[x * 4 + 1] = (byte)(gb[x + y * fw] / cb[x + y * fw]);
                    srcBuf[x * 4 + 2] = (byte)(bb[x + y * fw] / cb[x + y * fw]);
                    srcBuf[x * 4 + 3] = 255;
                }
                // Each output row is written centred in the canvas.
                canvas.WritePixels(new DcRectangle((canvas.PixelWidth - fw) / 2, y + (canvas.PixelHeight - fh) / 2, fw, 1), srcBuf, fw * 4);
            }
        }

        /// <summary>
        /// Copies source row yIndex into srcBuf as 24-bit RGB, three bytes per pixel in the order
        /// CopyPixels delivers them.
        /// </summary>
        private static void GetLine(IBitmapImage bmp, byte[] srcBuf, int yIndex)
        {
            bmp.CopyPixels(new DcRectangle(0, yIndex, bmp.PixelWidth, 1), srcBuf, srcBuf.Length, 0, DcPixelFormats.Format24bppRgb);
        }

        /// <summary>
        /// Reads the count without taking the images lock.
        /// </summary>
        public int ItemCount
        {
            get { return images.Count; }
        }

        /// <summary>
        /// This and the next three getters return a neutral value for an unknown index:
        /// DcSize.Empty, 0 dpi or DontCare. They read the values stored at add time, not the file.
        /// </summary>
        public DcSize GetImageSize(int index)
        {
            ImageDbItem item = GetItem(index);
            if (item != null)
                return item.ImageInfo.Size;
            return DcSize.Empty;
        }
        public float GetResolutionY(int index)
        {
            ImageDbItem item = GetItem(index);
            if (item != null)
                return item.ImageInfo.DpiY;
            return 0;
        }
        public float GetResolutionX(int index)
        {
            ImageDbItem item = GetItem(index);
            if (item != null)
                return item.ImageInfo.DpiX;
            return 0;
        }
        public DcPixelFormats GetPixelFormat(int index)
        {
            ImageDbItem item = GetItem(index);
            if (item != null)
                return item.ImageInfo.PixelFormat;
            return DcPixelFormats.DontCare;
        }
        /// <summary>
        /// An invalid index is ignored without error. Properties live on the item, so they move
        /// with it when pages are reordered.
        /// </summary>
        public void SetImageProperty(int index, string keyword, object value)
        {
            ImageDbItem item = GetItem(index);
            if (item != null)
                item.SetProperty(keyword, value);
        }

        /// <summary>
        /// 指定した要求により画像データを作成して返却する 
        /// </summary>
        /// <param name="index">要求する画像のインデックス</param>
        /// <param name="desiredWidth">要求する幅</param>
        /// <param name="desiredHeight">要求する高さ</param>
        /// <returns>指定した要求により作成された画像データ</returns>
        /// <remarks>要求する画像はキャッシュや一時ファイル、あるいはitemに保持しているファイルなどから作成される</remarks>
        public IBitmapImage GetImage(int index, int desiredWidth, int desiredHeight)
        {
            // Multi-page items ignore the requested size and return the full-size cached frame.
            // Single-page items are decoded fresh at the requested size and not cached, so nothing
            // else holds that bitmap.
            ImageDbItem item = GetItem(index);
            if (item != null)
            {
                if (item.HasMultiPage)
                    return GetImage(index);
                else
                    return DcBitmapFactory.CreateBitmap(item.FileName, desiredWidth, desiredHeight);
            }
            return null;
        }

        /// <summary>
        /// Each item's dictionary is dropped, so afterwards GetImageProperty returns null and
        /// GetPropertyKeys yields nothing until a property is set again.
        /// </summary>
        public void ClearAllImageProperties()
        {
            lock (images)
            {
                foreach (var img in images)
                {
                    img.ClearProperty();
                }
            }
        }
        public object GetImageProperty(int index, string keyword)
        {
            ImageDbItem item = GetItem(index);
            if (item == null)
                return null;
            // "Id" is answered from the item's Id and never from the dictionary, so a stored
            // property with that key cannot be read here.
            if (keyword == "Id")
            {
                return item.Id;
            }

            return item.GetProperty(keyword);
        }

        /// <summary>
        /// Returns null for an unknown index but an empty sequence for a page with no properties.
        /// </summary>
        public IEnumerable<string> GetImagePropertyKeys(int index)
        {
            ImageDbItem item = GetItem(index);
            if (item == null)
                return null;
            return item.GetPropertyKeys();
        }
        /// <summary>
        /// Estimates the uncompressed pixel bytes. Example: 2480×3508 at 24 bits is 26,099,520
        /// bytes, under BigImageSize, while the same page at 32 bits is 34,799,360 bytes, over it.
        /// </summary>
        private static long GetEstimatedMemorySize(IBitmapImage bmp)
        {
            if (bmp == null)
                return 0;
            switch (bmp.PixelFormat)
            {
                case DcPixelFormats.Format24bppRgb:
                    return bmp.PixelWidth * 3 * bmp.PixelHeight;
                case DcPixelFormats.Format32bppArgb:
                case DcPixelFormats.Format32bppRgb:
                case DcPixelFormats.Format32bppPArgb:
                    return bmp.PixelWidth * 4 * bmp.PixelHeight;
                case DcPixelFormats.Format1bppIndexed:
                    // 1-bit rows are packed to whole bytes. Example: a width of 10 needs 2 bytes
                    // per row.
                    return ((bmp.PixelWidth + 7) / 8) * bmp.PixelHeight;
            }
            // Formats not listed count as one byte per pixel.
            return bmp.PixelWidth * bmp.PixelHeight;
        }

        /// <summary>
        /// Runs cmd on the page image, saves the result as a new temporary PNG and points the item
        /// at it. Any exception inside deletes the PNG and is rethrown wrapped.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public void DoImageTransform(int index, IImageTransform cmd)
        {
            string tempImgFile = string.Empty;
            bool isImgUpdated = false;
            // An unknown index does nothing and throws nothing.
            ImageDbItem item = GetItem(index);
            if (item != null)
            {
                try
                {
                    // The old file name is kept so its cache entry can be dropped after the item
                    // has moved to the new file.
                    string filename = item.FileName;
                    // The input is the cache-owned bitmap, selected to the right frame for
                    // multi-page items.
                    var img = GetImage(index);
                    // resultImg is disposed when this block ends. UpdateImageDbItem copies only
                    // its size, resolution and format, so the pixels are read back from the PNG
                    // the next time the page is needed.
                    using (IBitmapImage resultImg = cmd.DoCommand(img))
                    {
                        if (resultImg != null)
                        {
                            //save image to file
                            tempImgFile = ProjectUtility.GetTempFileName();
                            ProjectUtility.SaveAsPng(resultImg, tempImgFile);

                            //再利用のためにリサイズを行わなかった画像データはキャッシュしておく
                            if (GetEstimatedMemorySize(resultImg) < BigImageSize)
                            {
                                // For results under 32 MB the metadata is taken from resultImg
                                // directly, with no second decode.
                                UpdateImageDbItem(index, tempImgFile, resultImg);
                                isImgUpdated = true;
                            }
                        }
                    }

                    //再利用のためにリサイズを行わなかった画像データでキャッシュしていない時
                    if (!isImgUpdated)
                    {
                        //もう一度画像データを取りに行く
                        using (IBitmapImage resultImg = DcBitmapFactory.CreateBitmap(tempImgFile))
                        {
                            // Larger results are decoded once more from the PNG just to read their
                            // metadata, and that bitmap is disposed at once.
                            UpdateImageDbItem(index, tempImgFile, resultImg);
                        }
                    }

                    // The cache entry for the old file name is dropped, because the item now
                    // points at the new temporary PNG.
                    cacheMgr.ClearCacheItem(filename);
                }
                catch (Exception err)
                {
                    // Runs only when a temporary file was created before the failure; with no file
                    // yet the name is empty and nothing is deleted.
                    if (File.Exists(tempImgFile))
                    {
                        try
                        {
                            File.Delete(tempImgFile);
                        }
                        catch
                        {
                        }

                    }
                    // Any failure removes the half-written temporary file and is rethrown as
                    // ExternalException with the cause attached.
                    throw new System.Runtime.InteropServices.ExternalException(string.Empty, err);
                }
            }
        }

        /// <summary>
        /// 画像変換成功時にImageDbItemを更新する
        /// </summary>
        private void UpdateImageDbItem(int index, string tempImgFile, IBitmapImage resultImg)
        {
            // Order matters: the old file's cache entry is dropped, a temporary old file is
            // deleted, and only then is the item repointed at the new file.
            ImageDbItem item = GetItem(index);
            if (item == null)
                return;
            // The entry has to go before the file is deleted, because the cached image may still
            // read from the file.
            cacheMgr.ClearCacheItem(item.FileName);
            // Only IOException is caught when deleting, so any other failure here reaches
            // DoImageTransform's handler.
            if (item.IsTemporary)
            {
                try
                {
                    File.Delete(item.FileName);
                }
                catch (IOException)
                {
                    disposedImages.Add(item.FileName);
                }
            }

            // Size, resolution and format now describe the transformed page, and FrameIndex keeps
            // its old value.
            item.ImageInfo = new ImageInfo(resultImg.Size, resultImg.HorizontalResolution, resultImg.VerticalResolution, resultImg.PixelFormat);
            // After a transform the item always points at a temporary single-frame PNG, so the
            // file is deleted when the item is removed or cleared.
            item.IsTemporary = true;
            item.HasMultiPage = false;
            item.FileName = tempImgFile;
            // A new task replaces the item's controller, so the page is compressed again from the
            // PNG.
            if (IsEnablePreJpegCompression)
            {
                var jpegTask = new JpegCompressTask(GetImageFile(index));
                GetItem(index).JpegCompressionTaskController = jpegTask; // ImageDbItemにControllerを保持
                JpegCompressQueue.PushBackQueue(jpegTask); // ControllerをQueueに追加
            }
            // Removing the thumbnail makes the next thumbnail request build it from the new file.
            thumbanailCache.Delete(item.Id);
        }

        /// <summary>
        /// 32L·1024·1024·1024/1024 is 33,554,432 bytes, which is 32 MB.
        /// </summary>
        private const long BigImageSize = 32L * 1024 * 1024 * 1024 / 1024;//32MB
        /// <summary>
        /// Purges the decoded cache and may force a collection, swallowing any exception so the
        /// caller is not disturbed.
        /// </summary>
        private void cmd_MemoryRequest(object sender, EventArgs e)
        {
            try
            {
                PurgeCache();
                ForceGC();
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// 画像のソートを行う
        /// </summary>
        /// <param name="sortType">ソートの種別</param>
        /// <param name="ascendingOrder">昇順でソートするなら<c>true</c>、降順でソートするなら<c>false</c> を指定</param>
        public void Sort(ImageSortType sortType, bool ascendingOrder)
        {
            // Reorders the list in place without taking the images lock. An ImageSortType not
            // listed leaves the order unchanged.
            switch (sortType)
            {
                case ImageSortType.ImageSize:
                    SortBySize(ascendingOrder);
                    break;
                case ImageSortType.String:
                    SortByName(ascendingOrder);
                    break;
                case ImageSortType.ImageType:
                    SortByImageType(ascendingOrder);
                    break;
                case ImageSortType.ReverseOrder:
                    // Reverse flips the current order regardless of ascendingOrder.
                    images.Reverse();
                    break;
               case ImageSortType.FacingPagesSort:
                    FacingPagesSort();
                    break;
                case ImageSortType.UndoFacingPagesSort:
                    UndoFacingPagesSort();
                    break;
            }
        }

        /// <summary>
        /// Sorts ascending by bit depth from GetBitDepth, so for example 1-bit pages come before
        /// 8-bit and 24-bit ones.
        /// </summary>
        private void SortByImageType(bool ascendingOrder)
        {
            images.Sort((ImageDbItem i0, ImageDbItem i1) =>
            {
                int i0Bit = GetBitDepth(i0);
                int i1Bit = GetBitDepth(i1);
                // Pages are sorted by bit depth, and pages of equal depth by original name
                // ignoring case.
                int result = i0Bit == i1Bit ? string.Compare(i0.OriginalFileName, i1.OriginalFileName, StringComparison.OrdinalIgnoreCase) : i0Bit < i1Bit ? -1 : 1;
                if (!ascendingOrder) result = -result;
                return result;
            });
        }

        /// <summary>
        /// List.Sort is not a stable sort, so pages of equal physical size can change their
        /// relative order.
        /// </summary>
        private void SortBySize(bool ascendingOrder)
        {
            images.Sort((ImageDbItem item0, ImageDbItem item1) =>
            {
                // Sizes are compared by the longer physical side in inches. Example: 2480×3508 px
                // at 300 dpi gives 11.69.
                float d0 = Math.Max(item0.ImageInfo.Size.Width / item0.ImageInfo.DpiX, item0.ImageInfo.Size.Height / item0.ImageInfo.DpiY);
                float d1 = Math.Max(item1.ImageInfo.Size.Width / item1.ImageInfo.DpiX, item1.ImageInfo.Size.Height / item1.ImageInfo.DpiY);
                int result = d0 == d1 ? 0 : d0 < d1 ? -1 : 1;
                if (!ascendingOrder) result = -result;
                return result;
            });
        }
        /// <summary>
        /// Despite the name, FileDate is the main key and the original name only breaks ties.
        /// </summary>
        private void SortByName(bool ascendingOrder)
        {
            images.Sort((ImageDbItem i0, ImageDbItem i1) =>
            {
                // FileDate is the file's last write time, or the time the item was created when
                // that could not be read.
                if (i0.FileDate == i1.FileDate)
                {
                    int result = string.Compare(i0.OriginalFileName, i1.OriginalFileName, StringComparison.OrdinalIgnoreCase);
                    return ascendingOrder ? result : -result;
                }
                else
                {
                    int result = 0;
                    // Sorting by name actually puts newer files first when ascending; names only
                    // break ties of equal FileDate.
                    if (i0.FileDate < i1.FileDate)
                        result = 1;
                    else
                        result = -1;
                    return ascendingOrder ? result : -result;
                }
            });
        }

        /// <summary>
        /// Reorders pages for facing-page printing. UndoFacingPagesSort reverses it.
        /// </summary>
        private void FacingPagesSort()
        {
            // The reordering is written for at least 3 pages; with 2 or fewer it does nothing.
            if (images.Count <= 2)
                return;

            // Every slot is written once by the loop below before tmpItem replaces the list.
            ImageDbItem[] tmpItem = new ImageDbItem[images.Count];
            int s = 0, d = 0, b = 1;

            // The first page goes to the last slot. The rest are dealt in turns: two pages from
            // the front, then two pages filling from the back inward. Example with 6 pages:
            // 0,1,2,3,4,5 becomes 1,2,5,4,3,0 in slots 0..5.
            tmpItem[(images.Count - 1)] = images[s]; s++;
            // s walks the source in order, d fills from the front and b fills from Count-2
            // backward. Example with 5 pages: 0 goes to slot 4, 1 and 2 to slots 0 and 1, 3 and 4
            // to slots 3 and 2, giving 1,2,4,3,0.
            while (true)
            {
                tmpItem[d] = images[s]; d++; s++;
                if (s > images.Count - 1) break;
                tmpItem[d] = images[s]; s++;d++;
                if( s > images.Count - 1) break;
                tmpItem[(images.Count - 1) - b] = images[s]; s++; b++;
                if (s > images.Count - 1) break;
                tmpItem[(images.Count - 1) - b] = images[s]; s++; b++;
                if (s > images.Count - 1) break;
            }

            // The list is replaced as a whole, so item Ids and properties stay with their pages.
            images.Clear();
            images.AddRange(tmpItem);
        }
        /// <summary>
        /// Rebuilds the order FacingPagesSort started from.
        /// </summary>
        private void UndoFacingPagesSort()
        {
            if (images.Count <= 2)
                return;

            ImageDbItem[] tmpItem = new ImageDbItem[images.Count];
            int s = 0, d = 1, b = 1;

            // This reverses FacingPagesSort: the last slot becomes the first page, then pairs are
            // taken alternately from the front and from the back.
            tmpItem[0] = images[(images.Count - 1)];
            // Example: 1,2,5,4,3,0 becomes 0 from the last slot, then 1,2 from the front, then 3,4
            // read from the back inward, then 5 from the front, restoring 0,1,2,3,4,5.
            while (true)
            {
                tmpItem[d] = images[s]; s++; d++;
                if (d > images.Count - 1) break;
                tmpItem[d] = images[s]; d++; s++;
                if (d > images.Count - 1) break;
                tmpItem[d] = images[(images.Count - 1) - b]; d++; b++;
                if (d > images.Count - 1) break;
                tmpItem[d] = images[(images.Count - 1) - b]; d++; b++;
                if (d > images.Count - 1) break;
            }

            images.Clear();
            images.AddRange(tmpItem);
        }

        /// <summary>
        /// Used only by SortByImageType. Formats such as 32bppRgb and 32bppPArgb are not listed and
        /// fall through to 24.
        /// </summary>
        private static int GetBitDepth(ImageDbItem i0)
        {
            switch (i0.ImageInfo.PixelFormat)
            {
                case DcPixelFormats.Format24bppRgb:
                    return 24;
                case DcPixelFormats.Format32bppArgb:
                    return 32;
                case DcPixelFormats.Format1bppIndexed:
                    return 1;
                case DcPixelFormats.Format16bppGrayScale:
                    return 16;
                case DcPixelFormats.Format8bppIndexed:
                    return 8;
            }
            // Formats not listed sort as 24-bit.
            return 24;
        }

        /// <summary>
        /// Out-of-range or equal indexes leave the list unchanged, with no error.
        /// </summary>
        public void Swap(int item1, int item2)
        {
            lock (images)
            {
                // Both indexes are checked under the lock, so a swap never touches a slot outside
                // the list.
                if (item1 >= 0 && item1 < images.Count && item2 >= 0 && item2 < images.Count && item1 != item2)
                {
                    var t = images[item1];
                    images[item1] = images[item2];
                    images[item2] = t;
                }
            }
        }

        /// <summary>
        /// Removes one page. A non-temporary item's cache entry is left in place, and any
        /// pre-compressed JPEG file is not touched here.
        /// </summary>
        private void RemoveItem(ImageDbItem item)
        {
            // Only temporary files are deleted. If deletion fails the name is kept in
            // disposedImages for the next Clear.
            if (item.IsTemporary)
            {
                try
                {
                    cacheMgr.ClearCacheItem(item.FileName);
                    if (File.Exists(item.FileName))
                    {
                        File.Delete(item.FileName);
                    }
                }
                catch (IOException)
                {
                    disposedImages.Add(item.FileName);
                }
                catch (SecurityException)
                {
                }
            }
            images.Remove(item);
        }
        /// <summary>
        /// An out-of-range index does nothing.
        /// </summary>
        public void RemoveAt(int index)
        {
            ImageDbItem item = GetItem(index);
            if (item != null)
            {
                RemoveItem(item);
            }
        }

        /// <summary>
        /// Clear runs first, so the worker thread has been stopped and joined before its wait
        /// handles are released.
        /// </summary>
        public void Dispose()
        {
            Clear();
            if (thumnailWorker != null) thumnailWorker.Dispose();
        }

        /// <summary>
        /// Raised on the worker thread after each thumbnail is cached, without saying which page.
        /// Handlers that touch UI must move to their own thread and then ask for the thumbnail
        /// again.
        /// </summary>
        public event EventHandler ThumbnailCreated;
        /// <summary>
        /// Never blocks on decoding. A cache miss queues the page for the worker and returns null;
        /// the thumbnail appears in the cache later, and a repeated request moves a waiting page
        /// toward the front of the queue.
        /// </summary>
        public IBitmapImage GetCachedThumbnailAsync(int index)
        {
            if (index >= 0 && index < this.ItemCount)
            {
                // The images list is read here without the lock, which is why the bounds are
                // checked first.
                var info = images[index];
                IBitmapImage img = thumbanailCache.GetImage(info.Id);
                if (img == null)
                {
                    if (thumnailWorker == null)
                    {
                        thumnailWorker = new ThumbnailCacheWorker(this);
                    }
                    thumnailWorker.Add(info.Id);
                }

                return img;
            }
            return null;
        }
        /// <summary>
        /// Called by the worker with a cache lock held. Any exception, or an Id no longer in the
        /// list, gives null.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        internal IBitmapImage CreateThumbnail(Guid imageId)
        {
            try
            {
                // An Id that is gone gives -1 and goes to the else branch, where GetImage(Guid)
                // returns null and createThumbnail then fails and returns null.
                int index = FindIndex(imageId);
                // Single-page files are decoded straight at thumbnail size. Multi-page items need
                // a frame and go through the decoded image under a cache lock.
                if (index != -1 && !images[index].HasMultiPage)
                {
                    // Example: 2480×3508 at size 112 gives rates 0.0452 and 0.0319; the smaller
                    // one gives 79.2 × 112, rounded to 79×112.
                    var size = images[index].ImageInfo.Size;
                    float rate = (float)this.ThumbnailSize / (float)size.Width;
                    float rate2 = (float)this.ThumbnailSize / (float)size.Height;
                    float rateMin = Math.Min(rate, rate2);
                    rate = size.Width * rateMin;
                    rate2 = size.Height * rateMin;
                    return DcBitmapFactory.CreateBitmap(images[index].FileName, (int)Math.Round(rate), (int)Math.Round(rate2));
                }
                else
                {
                    using (this.CreateCacheLock())
                    {
                        return createThumbnail(GetImage(imageId), ThumbnailSize, ThumbnailSize);
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Builds a missing thumbnail on the calling thread and stores it. A null result is not
        /// stored, so a page that fails is tried again on each call.
        /// </summary>
        public IBitmapImage GetCachedThumbnail(int index)
        {
            ImageDbItem info = GetItem(index);
            if (info != null)
            {
                IBitmapImage img = thumbanailCache.GetImage(info.Id);
                if (img == null)
                {
                    // The thumbnail is built synchronously on the calling thread, unlike
                    // GetCachedThumbnailAsync.
                    img = CreateThumbnail(index);
                    // SetImage ignores null and disposes any thumbnail already stored for this Id.
                    thumbanailCache.SetImage(info.Id, img);
                }
                return img;
            }
            return null;
        }

        /// <summary>
        /// Used by GetCachedThumbnail. The header readers decide only which path is taken; their
        /// results are not used otherwise.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        internal IBitmapImage CreateThumbnail(int index)
        {
            if (index >= 0 && index < this.ItemCount)
            {
                try
                {

                    // A reader's Read call returns true when the file has that format's header.
                    var jpegInfoReader = new JpegInfoReader();
                    var pngInfoReader = new PngInfoReader();
                    IBitmapImage img;
                    // A thumbnail is decoded at reduced size only when a JPEG or PNG header can be
                    // read. If that fails, it falls back to scaling the full image.
                    if (jpegInfoReader.Read(images[index].FileName, images[index].IsTemporary) || pngInfoReader.Read(images[index].FileName))
                    {
                        //従来はGetImageを先に行っていたが、Builds上、動かず。
                        //なぜか分からないが、先に、GetThumbnailは実行しておいたほうが良さそう。
                        var size = images[index].ImageInfo.Size;
                        float rate = (float)this.ThumbnailSize / (float)size.Width;
                        float rate2 = (float)this.ThumbnailSize / (float)size.Height;
                        float rateMin = Math.Min(rate, rate2);
                        rate = size.Width * rateMin;
                        rate2 = size.Height * rateMin;
                        try
                        {
                            // Decodes straight to the rounded thumbnail size, with no full-size
                            // bitmap in between.
                            img = DcBitmapFactory.CreateBitmap(images[index].FileName, (int)Math.Round(rate), (int)Math.Round(rate2));
                        }
                        catch
                        {
                            // If the sized decode throws, the thumbnail is scaled from the
                            // cache-owned full image under a cache lock.
                            using (CreateCacheLock())
                                img = createThumbnail(GetImage(index), ThumbnailSize, ThumbnailSize);
                        }
                    }
                    else
                    {
                        using (CreateCacheLock())
                            img = createThumbnail(GetImage(index), ThumbnailSize, ThumbnailSize);
                    }
                    return img;
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Holds up to about 256 thumbnails keyed by Id, with mru keeping their insertion order so
        /// the oldest entry can be evicted. Every member takes cacheLock.
        /// </summary>
        internal sealed class ThumbnailCacheManager : IDisposable
        {
            /// <summary>
            /// Compared with the count before an entry is added.
            /// </summary>
            private const int MaxCache = 256;
            private Dictionary<Guid, IBitmapImage> cache = new Dictionary<Guid, IBitmapImage>();
            private List<Guid> mru = new List<Guid>();
            private readonly object cacheLock = new object();
            public ThumbnailCacheManager()
            {

            }
            /// <summary>
            /// Takes ownership of image: the cache disposes it when it is replaced, evicted,
            /// deleted or cleared.
            /// </summary>
            public void SetImage(Guid id, IBitmapImage image)
            {
                // A null image is never stored, so GetImage returning null always means not
                // cached.
                if (image == null)
                    return;
                lock (this.cacheLock)
                {
                    if (cache.ContainsKey(id))
                    {
                        // A replaced thumbnail is disposed here, so a caller still holding the old
                        // image from GetImage must not use it afterwards.
                        cache[id].Dispose();
                        cache[id] = image;
                    }
                    else
                    {
                        // Eviction only starts once the count is above MaxCache, so the cache can
                        // hold MaxCache + 1 entries (257) before the oldest one is dropped.
                        if (cache.Count > MaxCache)
                        {
                            DeleteCache();
                        }
                        cache[id] = image;
                        mru.Add(id);
                    }
                }
            }
            /// <summary>
            /// Returns the stored instance itself, not a copy, so it stays valid only until the
            /// cache disposes it.
            /// </summary>
            public IBitmapImage GetImage(Guid id)
            {
                lock (this.cacheLock)
                {
                    if (cache.ContainsKey(id))
                    {
                        // A hit does not change the id's place in mru.
                        return cache[id];
                    }
                }
                return null;
            }
            /// <summary>
            /// Only called with cacheLock held. The oldest entry is the one added first, because
            /// GetImage never moves an id to the back of mru, so this is insertion order rather
            /// than recent use.
            /// </summary>
            private void DeleteCache()
            {
                if (mru.Count > 0)
                {
                    cache[mru[0]].Dispose();
                    cache.Remove(mru[0]);
                    mru.RemoveAt(0);
                }
            }
            /// <summary>
            /// Disposes and forgets one thumbnail. Used when a page's file changes, so the next
            /// request builds a fresh one.
            /// </summary>
            internal void Delete(Guid id)
            {
                lock (this.cacheLock)
                {
                    if (cache.ContainsKey(id))
                    {
                        cache[id].Dispose();
                        cache.Remove(id);
                        mru.Remove(id);
                    }
                }
            }

            /// <summary>
            /// Disposing only empties the cache; later SetImage calls still work.
            /// </summary>
            public void Dispose()
            {
                Clear();
            }

            /// <summary>
            /// Errors while disposing a thumbnail are ignored so the rest are still released.
            /// </summary>
            private void Clear()
            {
                lock (this.cacheLock)
                {
                    foreach (var img in cache.Values)
                    {
                        try
                        {
                            img.Dispose();
                        }
                        catch
                        {
                        }
                    }
                    cache.Clear();
                    mru.Clear();
                }
            }
        }

        /// <summary>
        /// Holds decoded images per file name in insertion order, at most MaxCache after trimming.
        /// A nesting lock count and a disable flag make purges release only the calling thread's
        /// images while any lock is held.
        /// </summary>
        private class CacheManager
        {
            /// <summary>
            /// One decoded file, with the id of the thread that decoded it.
            /// </summary>
            private class CachedImage
            {
                public string FileName { get; set; }
                public IDbImage Image { get; set; }
                public int AttachedThreadId { get; set; }
            }
            /// <summary>
            /// Trimming runs before each new entry is added.
            /// </summary>
            private const int MaxCache = 2;
            /// <summary>
            /// Set while a lock made with disableCache is held. It makes each miss purge first.
            /// </summary>
            private bool _disableCache = false;
            /// <summary>
            /// True while at least one lock is held. PurgeAllCache then drops only the calling
            /// thread's images.
            /// </summary>
            private bool isCacheLocked = false;
            /// <summary>
            /// Number of locks held at once. LockCache adds one and UnlockCache takes one away.
            /// </summary>
            private int cacheLockCount = 0;
            /// <summary>
            /// Guards the three lock fields. cacheList is guarded by locking the list itself.
            /// </summary>
            private object lockObject = new object();
            /// <summary>
            /// Oldest entry first, so trimming removes from the front.
            /// </summary>
            private List<CachedImage> cacheList = new List<CachedImage>();

            /// <summary>
            /// Returns the cached image on a hit, otherwise decodes the file and appends it. Read
            /// failures of the caught kinds return null and are not cached.
            /// </summary>
            public IDbImage GetCacheImage(string file)
            {
                int current = System.Threading.Thread.CurrentThread.ManagedThreadId;
                lock (cacheList)
                {
                    foreach (CachedImage img in cacheList)
                    {
                        // Names are compared with ordinal string equality, so two spellings of one
                        // path are decoded and cached separately.
                        if (img.FileName == file)
                            return img.Image;
                    }

                    // With disable set and a lock held, this purges the calling thread's earlier
                    // images before the new decode.
                    if (_disableCache)
                    {
                        PurgeAllCache();
                    }
                    // The check runs before a new image is added, so the list can reach MaxCache +
                    // 1 entries (3). RemoveTopCache then trims it back to MaxCache.
                    if (cacheList.Count > MaxCache)
                    {
                        RemoveTopCache();
                    }
                }

                // The file is decoded outside the cacheList lock, so two threads asking for the
                // same file at once can each decode it and both add a copy to the list.
                CachedImage cached = new CachedImage();
                // The entry is built outside the lock and added only when ReadImage succeeded.
                cached.FileName = file;
                try
                {
                    ReadImage(file, cached);

                    // The decoding thread is recorded so a purge under a lock can release only
                    // that thread's images.
                    cached.AttachedThreadId = current;

                    lock (cacheList)
                        cacheList.Add(cached);
                }
                catch (IOException)
                {
                    // any error
                }
                catch (ArgumentException)
                {
                    // any error
                }
                catch (Win32Exception)
                {
                    // any error
                }
                catch (InvalidOperationException)
                {
                    // any error
                }
                catch (OutOfMemoryException)
                {
                }
                // On any caught failure this returns null, and GetImage then tries once more.
                return cached.Image;
            }

            /// <summary>
            /// PDFs open a decoder on page 0. Every other file is decoded in full.
            /// </summary>
            private void ReadImage(string file, CachedImage img)
            {
                string ext = Path.GetExtension(file);
                if (DbPDFImage.IsPdf(file))
                {
                    img.Image = new DbPDFImage(file);
                }
                else
                {
                    img.Image = CreateBitmapImage(file);
                }
            }
            /// <summary>
            /// 32-bit ARGB and RGB bitmaps are replaced by a 24-bit copy, which needs 3 bytes per
            /// pixel instead of 4. After an OutOfMemoryException the retry wraps the decoded bitmap
            /// without conversion, so it may stay 32-bit.
            /// </summary>
            private IDbImage CreateBitmapImage(string file)
            {
                try
                {
                    IBitmapImage img = CreateBitmap(file);
                    if (img.PixelFormat == DcPixelFormats.Format32bppArgb || img.PixelFormat == DcPixelFormats.Format32bppRgb)
                    {
                        // The 24-bit copy is kept; the decoded 32-bit original is released.
                        using (img)
                            return new DbImage(ConvertBitmapAs24bpp(img));
                    }
                    else
                        return new DbImage(img);
                }
                catch (OutOfMemoryException)
                {
                    PurgeAllCache();
                    ForceGC();
                }
                // The retry is outside the try, so a second failure goes up to GetCacheImage,
                // which catches OutOfMemoryException and returns null.
                return new DbImage(CreateBitmap(file));
            }

            /// <summary>
            /// Decodes the file at full size.
            /// </summary>
            private static IBitmapImage CreateBitmap(string file)
            {
                IBitmapImage bmp = null;
                if (bmp == null)
                    bmp = DcBitmapFactory.CreateBitmap(file);
                return bmp;
            }

            /// <summary>
            /// Clone with a target format produces the converted copy; the original remains owned
            /// by the caller.
            /// </summary>
            [PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
            private static IBitmapImage ConvertBitmapAs24bpp(IBitmapImage bmp)
            {
                return bmp.Clone(DcPixelFormats.Format24bppRgb);
            }

            /// <summary>
            /// The constructor takes the lock, so each CacheLock counts once from creation. Lock
            /// and Unlock add and remove further counts, and each must be paired, since Dispose
            /// removes only one.
            /// </summary>
            private class CacheLock : IImageDatabaseLock
            {
                private CacheManager cache;
                private bool _disableCache;
                public CacheLock(CacheManager cache, bool disableCache)
                {
                    this.cache = cache;
                    this._disableCache = disableCache;
                    this.cache.LockCache(disableCache);
                }
                public void Dispose()
                {
                    cache.UnlockCache();
                }
                public void Lock()
                {
                    cache.LockCache(this._disableCache);

                }
                public void Unlock()
                {
                    cache.UnlockCache();

                }
            }

            /// <summary>
            /// Every call adds one to the count. The disable flag is only turned on here, never
            /// off.
            /// </summary>
            private void LockCache(bool disableCache)
            {
                lock (this.lockObject)
                {
                    this.isCacheLocked = true;
                    if (disableCache)
                        this._disableCache = true;
                    this.cacheLockCount++;
                }
            }

            /// <summary>
            /// Releases one count. isCacheLocked goes false only when the last count is released.
            /// </summary>
            private void UnlockCache()
            {
                lock (this.lockObject)
                {
                    // Locks nest through the count, but any unlock clears _disableCache even while
                    // an outer lock is still held.
                    this.cacheLockCount--;
                    if (this.cacheLockCount <= 0)
                    {
                        this.isCacheLocked = false;
                        this.cacheLockCount = 0;
                    }
                    this._disableCache = false;
                }
            }

            /// <summary>
            /// Used by ImageDatabase.CreateCacheLock, which always passes true.
            /// </summary>
            public IImageDatabaseLock CreateLock(bool disableCache)
            {
                return new CacheLock(this, disableCache);
            }

            /// <summary>
            /// Without a lock this disposes and drops every decoded image. Bitmaps earlier handed
            /// out by GetImage are then no longer usable.
            /// </summary>
            public void PurgeAllCache()
            {
                lock (cacheList)
                {
                    // While a lock is held, purging goes through PurgeUnlockedCaheItem, which
                    // drops only the images that the calling thread read.
                    if (isCacheLocked)
                    {
                        this.PurgeUnlockedCaheItem();
                        return;
                    }
                    // Each entry's IDbImage is disposed before the list is emptied.
                    foreach (CachedImage img in cacheList)
                    {
                        img.Image.Dispose();
                    }
                    cacheList.Clear();
                }
            }
            /// <summary>
            /// Drops only the entries decoded on the calling thread, scanning the whole list once.
            /// </summary>
            private void PurgeUnlockedCaheItem()
            {
                int current = System.Threading.Thread.CurrentThread.ManagedThreadId;
                lock (cacheList)
                {
                    // An image that another thread read stays, because that thread may hold the
                    // lock and still be using it; the index moves on only past such an image.
                    for (int i = 0; i < cacheList.Count; )
                    {
                        CachedImage img = cacheList[i];
                        if (img.AttachedThreadId != current)
                        {
                            i++;
                            continue;
                        }
                        img.Image.Dispose();
                        cacheList.Remove(img);
                    }
                }
            }

            /// <summary>
            /// Removes every entry with that exact name, including duplicates made when two threads
            /// decoded the same file.
            /// </summary>
            public void ClearCacheItem(string fileName)
            {
                lock (cacheList)
                {
                    int i = 0;
                    while (i < cacheList.Count)
                    {
                        // After each removal the scan starts again from index 0, because RemoveAt
                        // shifts the later entries down.
                        if ((cacheList[i].FileName == fileName) && RemoveCacheItem(i))
                        {
                            i = 0;
                            continue;
                        }
                        i++;
                    }
                }
            }

            /// <summary>
            /// Trims from the front until MaxCache entries remain.
            /// </summary>
            private void RemoveTopCache()
            {
                // Example: with 3 cached entries and MaxCache 2, last is 1 and only the first
                // entry is disposed.
                int last = cacheList.Count - MaxCache;
                for (int i = 0; i < last; i++)
                {
                    RemoveCacheItem(i);
                }
            }

            /// <summary>
            /// Disposes and removes one entry; an index outside the list returns false and does
            /// nothing.
            /// </summary>
            private bool RemoveCacheItem(int index)
            {
                if (index < 0 || index >= cacheList.Count) return false;

                cacheList[index].Image.Dispose();
                cacheList.RemoveAt(index);
                return true;
            }
        }

        /// <summary>
        /// As an iterator, the purge runs when enumeration starts, not when GetFiles is called, and
        /// the names are read from the live list while enumerating.
        /// </summary>
        public IEnumerable<string> GetFiles()
        {
            cacheMgr.PurgeAllCache();
            foreach (var img in images)
            {
                yield return img.FileName;
            }
        }

        /// <summary>
        /// Public form of the full purge, with the same lock-aware behaviour.
        /// </summary>
        public void PurgeCache()
        {
            cacheMgr.PurgeAllCache();
        }

        /// <summary>
        /// One page: a file name plus frame index, its stored image info and a lazily created
        /// property bag. Each frame of a multi-page file is a separate item with its own Id.
        /// </summary>
        class ImageDbItem : IDisposable
        {
            /// <summary>
            /// Created on the first SetProperty and set back to null by ClearProperty.
            /// </summary>
            private Dictionary<string, object> propertyDictionary = null;

            public string FileName { get; set; }
            public string OriginalFileName { get; set; }
            public JpegCompressTask JpegCompressionTaskController { get; set; }        
            public bool IsTemporary { get; set; } = false;
            public ImageInfo ImageInfo { get; set; }
            /// <summary>
            /// A new Guid per item from the constructor. Pages are found by this value in FindIndex
            /// and through ImageFile handles.
            /// </summary>
            public Guid Id { get; protected set; }
            /// <summary>
            /// -1 until CreateImageDbItem sets the real frame number.
            /// </summary>
            public int FrameIndex { get; set; } = -1;
            public bool HasMultiPage { get; set; }
            public DateTime FileDate { get; set; }

            /// <summary>
            /// Setting an existing key overwrites its value.
            /// </summary>
            public void SetProperty(string keyword, object value)
            {
                if (this.propertyDictionary == null)
                {
                    this.propertyDictionary = new Dictionary<string, object>();
                }
                this.propertyDictionary[keyword] = value;
            }
            public object GetProperty(string keyword)
            {
                if (propertyDictionary == null) return null;
                if (propertyDictionary.ContainsKey(keyword))
                {
                    return propertyDictionary[keyword];
                }
                return null;
            }
            /// <summary>
            /// Yields the live keys lazily, so setting a new property while enumerating makes the
            /// Dictionary enumerator throw.
            /// </summary>
            public IEnumerable<string> GetPropertyKeys()
            {
                if (this.propertyDictionary == null) yield break;
                var keys = this.propertyDictionary.Keys;
                foreach (string key in keys)
                {
                    yield return key;
                }
            }
            /// <summary>
            /// Drops every property at once.
            /// </summary>
            public void ClearProperty()
            {
                this.propertyDictionary = null;
            }

            /// <summary>
            /// FileDate starts as the creation time and is replaced by the file's write time when
            /// that can be read.
            /// </summary>
            public ImageDbItem(ImageInfo imageInfo)
            {
                this.ImageInfo = imageInfo;
                this.Id = Guid.NewGuid();
                this.FileDate = DateTime.Now;
            }

            public void Dispose()
            {
            }
        }


        /// <summary>
        /// A handle bound to a page's Id. Every member looks up the current index again, so the
        /// handle stays correct after sorting or moving.
        /// </summary>
        internal sealed class ImageFile : IImageFile
        {
            private ImageDatabase dataBase;
            private Guid imageId;
            public bool HasMultiPage { get; private set; }

            public ImageFile(ImageDatabase dataBase, Guid imageId, bool hasMultiPage)
            {
                this.dataBase = dataBase;
                this.imageId = imageId;
                this.HasMultiPage = hasMultiPage;
            }

            /// <summary>
            /// A linear scan under the images lock on each read; -1 once the page is gone.
            /// </summary>
            public int Index
            {
                get { return dataBase.FindIndex(imageId); }
            }

            public IBitmapImage GetBitmap()
            {
                return dataBase.GetImage(imageId);
            }

            public string FileName
            {
                // Index is -1 once the item has been removed, which makes this indexer throw.
                get { return dataBase.images[Index].FileName; }
            }

            public DcSize ImageSize
            {
                get { return dataBase.GetImageSize(Index); }
            }

            public float ResolutionX
            {
                get { return dataBase.GetResolutionX(Index); }
            }

            public float ResolutionY
            {
                get { return dataBase.GetResolutionY(Index); }
            }

            /// <summary>
            /// An empty string when the page has no compression task.
            /// </summary>
            public string CompressedJpegFileName
            {
                get
                {
                    string filename = string.Empty;
                    var task = dataBase.GetItem(Index).JpegCompressionTaskController;
                    if (task != null) filename = task.CompressedFilePath;
                    return filename;
                }
            }

            public int CompressedJpegQuality
            {
                get
                {
                    int quality = 0;
                    var task = dataBase.GetItem(Index).JpegCompressionTaskController;
                    if (task != null) quality = task.Quality;
                    return quality;
                }
            }
            public bool CompressedJpegIsProgressive
            {
                get
                {
                    bool isProgressive = false;
                    var task = dataBase.GetItem(Index).JpegCompressionTaskController;
                    if (task != null) isProgressive = task.IsProgressive;
                    return isProgressive;
                }
            }
            public bool CompressedJpegHasICCProfile
            {
                get 
                {
                    bool hasICC = false;
                    var task = dataBase.GetItem(Index).JpegCompressionTaskController;
                    if (task != null) hasICC = task.HasICCProfile;
                    return hasICC;
                }
            }
            
            public DcPixelFormats PixelFormat
            {
                get { return dataBase.GetPixelFormat(Index); }
            }

            /// <summary>
            /// "Id", "HasMultiPage", "Thumbnail" and "Index" are answered by the handle itself;
            /// other keys go to the item's property bag. HasMultiPage is the value from when the
            /// handle was made, though transforms and SetImage later set the item's flag to false.
            /// </summary>
            public object GetProperty(string keyword)
            {
                if (keyword == "Id")
                {
                    return this.imageId;
                }
                else if (keyword == "HasMultiPage")
                {
                    return this.HasMultiPage;
                }
                else if (keyword == "Thumbnail")
                {
                    // Builds the thumbnail on the calling thread when it is not cached.
                    return dataBase.GetCachedThumbnail(Index);
                }
                else if (keyword == "Index")
                {
                    return Index;
                }
                return dataBase.GetImageProperty(Index, keyword);
            }

            public IEnumerable<string> GetPropertyKeys()
            {
                return dataBase.GetImagePropertyKeys(Index);
            }
        }

        /// <summary>
        /// Wraps a PDF decoder and exposes its pages as frames. Only the currently selected page is
        /// kept open.
        /// </summary>
        sealed class DbPDFImage : IDbImage, IDisposable
        {
            private PDFDecoder pdfDecoder;
            private IPdfPage page;
            /// <summary>
            /// Reads the whole file and opens page 0, so size and format are ready before any frame
            /// is selected.
            /// </summary>
            public DbPDFImage(string fileName)
            {
                pdfDecoder = new PDFDecoder();
                pdfDecoder.ReadFile(fileName);
                if (pdfDecoder.PageCount > 0)
                {
                    page = pdfDecoder.GetImage(0);
                }
            }
            public int FrameCount
            {
                get { return pdfDecoder.PageCount; }
            }

            /// <summary>
            /// The previous page is disposed before the next one is opened, and the result is 0
            /// whatever page index is passed.
            /// </summary>
            public int SelectActiveFrame(int index)
            {
                if (page != null)
                    page.Dispose();
                page = pdfDecoder.GetImage(index);
                return 0;
            }

            public DcSize Size
            {
                get
                {
                    if (page != null)
                        return new DcSize(page.PixelWidth, page.PixelHeight);
                    return DcSize.Empty;
                }
            }

            public float HorizontalResolution
            {
                get
                {
                    if (page != null) return page.HorizontalResolution;
                    return 0;
                }
            }

            public float VerticalResolution
            {
                get
                {
                    if (page != null) return page.VerticalResolution;
                    return 0;
                }
            }

            /// <summary>
            /// With no page open, the format is reported as 1-bit.
            /// </summary>
            public DcPixelFormats PixelFormat
            {
                get
                {
                    if (page != null) return page.PixelFormat;
                    return DcPixelFormats.Format1bppIndexed;
                }
            }

            /// <summary>
            /// The bitmap belongs to the current page and is released when another page is selected
            /// or the object is disposed.
            /// </summary>
            public IBitmapImage Image
            {
                get
                {
                    if (page != null) return page.Bitmap;
                    return null;
                }
            }

            /// <summary>
            /// Releases the current page only.
            /// </summary>
            public void Dispose()
            {
                if (page != null)
                    page.Dispose();
                page = null;
            }

            /// <summary>
            /// Any exception, such as a missing file, counts as not a PDF.
            /// </summary>
            internal static bool IsPdf(string file)
            {
                try
                {
                    // A .pdf extension is enough. Otherwise the first five bytes are compared with
                    // "%PDF-", and a read error counts as not a PDF.
                    if (Path.GetExtension(file).ToUpperInvariant() == ".PDF")
                        return true;

                    byte[] header = new byte[5];
                    using (FileStream fs = File.OpenRead(file))
                    {
                        // For a file shorter than five bytes the rest of header stays zero and the
                        // comparison fails.
                        fs.Read(header, 0, header.Length);
                        if (string.Compare(Encoding.ASCII.GetString(header), "%PDF-", StringComparison.OrdinalIgnoreCase) == 0)
                            return true;
                    }
                }
                catch
                {
                }
                return false;                
            }
        }
        /// <summary>
        /// Wraps one bitmap and owns it: Dispose disposes the bitmap.
        /// </summary>
        sealed class DbImage : IDbImage, IDisposable
        {
            private IBitmapImage image;
            public DbImage(IBitmapImage image)
            {
                this.image = image;
                // Formats with 48 or 64 bits, and 16-bit gray, are rejected as IOException so the
                // adding code skips the file.
                if (image != null && image != null)
                {
                    var format = image.PixelFormat;
                    if (format == DcPixelFormats.Format64bppPArgb ||
                        format == DcPixelFormats.Format48bppRgb ||
                        format == DcPixelFormats.Format64bppArgb ||
                        format == DcPixelFormats.Format16bppGrayScale)
                    {
                        Dispose();
                        throw new IOException();
                    }
                }
            }
            public int FrameCount
            {
                get { return image.FrameCount; }
            }

            /// <summary>
            /// An exception during frame selection is reported as 0, which callers treat as
            /// success.
            /// </summary>
            public int SelectActiveFrame(int index)
            {
                try
                {
                    return image.SelectActiveFrame(index);
                }
                catch (Exception)
                {
                }
                return 0;
            }

            public DcSize Size
            {
                get { return image.Size; }
            }

            public float HorizontalResolution
            {
                get { return image.HorizontalResolution; }
            }

            public float VerticalResolution
            {
                get { return image.VerticalResolution; }
            }

            public DcPixelFormats PixelFormat
            {
                get { return image.PixelFormat; }
            }

            public IBitmapImage Image
            {
                get { return image; }
            }

            public void Dispose()
            {
                if (image != null)
                {
                    image.Dispose();
                    image = null;
                }
            }
        }
        /// <summary>
        /// Reads only the BMP headers at construction and decodes the pixels the first time Image
        /// is read. If the headers cannot be read, the whole file is decoded at once.
        /// </summary>
        sealed class DbBMPImage : IDbImage, IDisposable
        {
            /// <summary>
            /// With Pack = 1 the five fields take 14 bytes, matching the on-disk file header.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct BITMAPFILEHEADER
            {
                public ushort bfType;
                public uint bfSize;
                public ushort bfReserved1;
                public ushort bfReserved2;
                public uint bfOffBits;
            }
            /// <summary>
            /// Its fields add up to 40 bytes and are naturally aligned, so Marshal.SizeOf in Init
            /// gives 40.
            /// </summary>
            public struct BITMAPINFOHEADER
            {
                public uint biSize;
                public int biWidth;
                public int biHeight;
                public ushort biPlanes;
                public ushort biBitCount;
                public uint biCompression;
                public uint biSizeImage;
                public int biXPelsPerMeter;
                public int biYPelsPerMeter;
                public uint biClrUsed;
                public uint biClrImportant;

                /// <summary>
                /// Fills biSize with the struct's marshalled size.
                /// </summary>
                public void Init()
                {
                    biSize = (uint)Marshal.SizeOf(this);
                }
            }

            /// <summary>
            /// Holds the header values reported while no bitmap has been decoded.
            /// </summary>
            private BITMAPINFOHEADER infoHeader;
            //遅延読み込み画像
            private IBitmapImage img;
            /// <summary>
            /// Set only when the headers were read, and used for the lazy decode in Image.
            /// </summary>
            private string fileName;
            public DbBMPImage(string file)
            {
                try
                {
                    // This FileStream constructor opens with read and write access, so a file that
                    // cannot be opened for writing ends in the catch and is decoded in full.
                    using (FileStream fs = new FileStream(file, FileMode.Open))
                    {
                        var fileHeader = ReadFileHeader(fs);
                        // 0x4D42 is the "BM" signature read little-endian. Any header failure
                        // falls back to decoding the whole file at once.
                        if (fileHeader.bfType != 0x4D42)
                            throw new NotSupportedException();
                        infoHeader = ReadInfoHeader(fs);
                    }
                    // Reached only after both headers were read without error.
                    fileName = file;
                }
                catch(Exception)
                {
                    // From here on img is set, so every property reads from the decoded bitmap
                    // instead of infoHeader.
                    img = DcBitmapFactory.CreateBitmap(file);
                }
            }

            /// <summary>
            /// Reads the eleven fields in file order. BitConverter uses the machine's byte order,
            /// which matches the little-endian file layout on little-endian hosts.
            /// </summary>
            private static BITMAPINFOHEADER ReadInfoHeader(FileStream fs)
            {
                BITMAPINFOHEADER header = new BITMAPINFOHEADER();
                byte[] bytes = new byte[4];
                fs.Read(bytes, 0, 4);
                header.biSize = BitConverter.ToUInt32(bytes, 0);
                fs.Read(bytes, 0, 4);
                header.biWidth = BitConverter.ToInt32(bytes, 0);
                fs.Read(bytes, 0, 4);
                header.biHeight = BitConverter.ToInt32(bytes, 0);
                fs.Read(bytes, 0, 2);
                header.biPlanes = BitConverter.ToUInt16(bytes, 0);
                fs.Read(bytes, 0, 2);
                header.biBitCount = BitConverter.ToUInt16(bytes, 0);

                fs.Read(bytes, 0, 4);
                header.biCompression = BitConverter.ToUInt32(bytes, 0);
                fs.Read(bytes, 0, 4);
                header.biSizeImage = BitConverter.ToUInt32(bytes, 0);
                fs.Read(bytes, 0, 4);
                header.biXPelsPerMeter = BitConverter.ToInt32(bytes, 0);
                fs.Read(bytes, 0, 4);
                header.biYPelsPerMeter = BitConverter.ToInt32(bytes, 0);
                fs.Read(bytes, 0, 4);
                header.biClrUsed = BitConverter.ToUInt32(bytes, 0);
                fs.Read(bytes, 0, 4);
                header.biClrImportant = BitConverter.ToUInt32(bytes, 0);
                return header;
            }

            /// <summary>
            /// Reads the 14-byte file header field by field, reusing one 4-byte buffer.
            /// </summary>
            private static BITMAPFILEHEADER ReadFileHeader(FileStream fs)
            {
                var f = new BITMAPFILEHEADER();
                byte[] bytes = new byte[4];
                fs.Read(bytes, 0, 2);
                f.bfType = BitConverter.ToUInt16(bytes, 0);
                fs.Read(bytes, 0, 4);
                f.bfSize = BitConverter.ToUInt32(bytes, 0);
                fs.Read(bytes, 0, 2);
                f.bfReserved1 = BitConverter.ToUInt16(bytes, 0);
                fs.Read(bytes, 0, 2);
                f.bfReserved2 = BitConverter.ToUInt16(bytes, 0);
                fs.Read(bytes, 0, 4);
                f.bfOffBits = BitConverter.ToUInt32(bytes, 0);
                return f;
            }
            /// <summary>
            /// A BMP always has a single frame, so SelectActiveFrame has nothing to switch.
            /// </summary>
            public int FrameCount
            {
                get { return 1; }
            }
            public int SelectActiveFrame(int index)
            {
                return 0;
            }

            public DcSize Size
            {
                get {
                    if (img != null)
                        return img.Size;
                    // A top-down file stores its height as a negative number.
                    return new DcSize(infoHeader.biWidth, Math.Abs(infoHeader.biHeight));
                }
            }

            public float HorizontalResolution
            {
                get {
                    if (img != null)
                        return img.HorizontalResolution;
                    // A header with no resolution is reported as 96 dpi.
                    if (infoHeader.biXPelsPerMeter == 0)
                        return 96;
                    // Pixels per metre are converted to dpi and rounded. Example: 11811 gives 300.
                    return (float)(infoHeader.biXPelsPerMeter * 254 / 10000.0 + 0.5);
                }
            }

            public float VerticalResolution
            {
                get
                {
                    if (img != null) return img.VerticalResolution;
                    if (infoHeader.biYPelsPerMeter == 0)
                        return 96;
                    return (float)(infoHeader.biYPelsPerMeter * 254 / 10000.0 + 0.5);
                }
            }

            public DcPixelFormats PixelFormat
            {
                get {
                    if (img != null) return img.PixelFormat;
                    // Bit counts not listed, such as 16, are reported as 24-bit.
                    switch (infoHeader.biBitCount)
                    {
                        case 1:
                            return DcPixelFormats.Format1bppIndexed;
                        case 4:
                            return DcPixelFormats.Format4bppIndexed;
                        case 8:
                            return DcPixelFormats.Format8bppIndexed;
                        case 24:
                            return DcPixelFormats.Format24bppRgb;
                        case 32:
                            return DcPixelFormats.Format32bppRgb;
                        default:
                            return DcPixelFormats.Format24bppRgb;
                    }
                }
            }

            /// <summary>
            /// A failed decode returns null and is tried again on the next read.
            /// </summary>
            public IBitmapImage Image
            {
                get
                {
                    try
                    {
                        if (img == null)
                        {
                            img = DcBitmapFactory.CreateBitmap(fileName);
                        }
                        return img;
                    }
                    catch (Exception)
                    {
                    }
                    return null;
                }
            }
            /// <summary>
            /// Releases the decoded bitmap; the header values stay readable.
            /// </summary>
            public void Dispose()
            {
                if (img != null)
                {
                    img.Dispose();
                    img = null;
                }
            }
        }

        /// <summary>
        /// A linear scan of the list without the images lock.
        /// </summary>
        public bool ContainsImage(Guid imageId)
        {
            foreach (ImageDbItem img in images)
            {
                if (img.Id == imageId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Points an existing page at another file while keeping its Id, position and properties.
        /// If the new file cannot be decoded, the item keeps the new name but its old size, format
        /// and flags.
        /// </summary>
        public void SetImage(Guid imageId, string fileName, bool isTemporary)
        {
            int index = FindIndex(imageId);
            if (index >= 0)
            {
                ImageDbItem item = GetItem(index);
                if (item == null)
                    return;
                IBitmapImage img = null;
                // Only a temporary item's old file is dropped; a non-temporary one is the user's
                // own file and stays on disk.
                if (item.IsTemporary)
                {
                    cacheMgr.ClearCacheItem(item.FileName);
                    try
                    {
                        File.Delete(item.FileName);
                    }
                    catch (Exception)
                    {
                        disposedImages.Add(item.FileName);
                    }
                }
                // The new name is set before GetImage so the image is read from the new file.
                item.FileName = fileName;
                // Decodes the new file through the cache, so the image stays cached under its new
                // name.
                img = GetImage(index);
                if (img != null)
                {
                    // Metadata comes from the decoded bitmap. HasMultiPage is cleared, so only one
                    // frame of a multi-page file is shown.
                    item.ImageInfo = new ImageInfo(img.Size, img.HorizontalResolution, img.VerticalResolution, img.PixelFormat);
                    item.IsTemporary = isTemporary;
                    item.HasMultiPage = false;
                    item.FileName = fileName;

                    thumbanailCache.Delete(item.Id);
                }
            }
        }

        /// <summary>
        /// A linear scan under the images lock; -1 when the Id is absent.
        /// </summary>
        public int FindIndex(Guid imageId)
        {
            lock (images)
            {
                for (int i = 0; i < images.Count; i++)
                {
                    if (images[i].Id == imageId)
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Builds the new list from order, where entry i is the old index of the page to put at i,
        /// and then renumbers "PageNumber". Example: pages A,B,C with order [2,0] give C,A, and B
        /// is dropped. A repeated index puts the same page in two slots.
        /// </summary>
        public bool ApplyOrderModifier(List<int> order)
        {
            try
            {
                // Only the first count entries of order are used. Items not listed are dropped,
                // and an out-of-range index fails the whole call, leaving the list unchanged.
                int count = Math.Min(images.Count, order.Count);
                ImageDbItem[] tmpItem = new ImageDbItem[count];
                for (int i = 0; i < count; i++)
                {
                    int index = order[i];
                    // An index outside the list throws here, before the list is touched, so the
                    // old order remains.
                    tmpItem[i] = images[index];
                }
                images.Clear();
                images.AddRange(tmpItem);
                //index -> property
                for (int i = 0; i < ItemCount; i++)
                {
                    this.SetImageProperty(i, "PageNumber", i);
                }
                return true;
            }
            catch (Exception ex)
            {
                DCPLog.Info(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Entry i of order applies to page i. Example: SeparatorCount 2 becomes 1 and IsSeparator
        /// is kept; 1 becomes 0 and IsSeparator is set to false; 0 or missing stays as it is.
        /// </summary>
        public bool ApplyPropteryModifier(List<ModifierType> order)
        {
            try
            {
                int count = Math.Min(this.ItemCount, order.Count);
                for (int i = 0; i < count; i++)
                {
                    // Values other than None and Minus1SeparatorCount are passed over.
                    var op = order[i];
                    if (op == ModifierType.None)
                    {
                        continue;
                    }
                    else if (op == ModifierType.Minus1SeparatorCount)
                    {
                        // A missing or non-int value counts as 0. The separator flag is cleared
                        // only when the count drops to 0.
                        int sep_count = GetImageProperty(i, "SeparatorCount") as int? ?? 0;
                        if (sep_count >= 1)
                        {
                            sep_count--;
                            SetImageProperty(i, "SeparatorCount", sep_count);
                            if(sep_count == 0)
                                SetImageProperty(i, "IsSeparator", false);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                DCPLog.Info(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Explicit interface form that forwards to the public GetImageFile.
        /// </summary>
        IImageFile IImageDatabase.GetImageFile(int i)
        {
            return GetImageFile(i);
        }

        /// <summary>
        /// Builds thumbnails on one background thread at below-normal priority. Requests are queued
        /// by Id, results go into the database's thumbnail cache, and ThumbnailCreated is raised
        /// after each one.
        /// </summary>
        class ThumbnailCacheWorker : IDisposable
        {
            /// <summary>
            /// An Id queue shared between Add on the caller's thread and the worker thread, guarded
            /// by thumbnailThreadLock.
            /// </summary>
            class ThumbnailTaskQueue
            {
                /// <summary>
                /// This only reads the first id and does not remove it. The worker removes it with
                /// DeleteQueuedItem after building the thumbnail, so an id added again meanwhile
                /// stays queued only once.
                /// </summary>
                public Guid PopImageId()
                {
                    Guid id = Guid.Empty;
                    lock (thumbnailThreadLock)
                    {
                        if (queuedTaskIds.Count == 0)
                        {
                            return Guid.Empty;
                        }
                        id = queuedTaskIds[0];
                    }
                    return id;
                }
                /// <summary>
                /// Removes the first occurrence of the Id, if present.
                /// </summary>
                public void DeleteQueuedItem(Guid imageId)
                {
                    lock (thumbnailThreadLock)
                    {
                        try
                        {
                            if (queuedTaskIds.Count > 0)
                            {
                                queuedTaskIds.Remove(imageId);
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                /// <summary>
                /// A new Id goes to the end of the queue.
                /// </summary>
                public void Add(Guid id)
                {
                    lock (thumbnailThreadLock)
                    {
                        int index = queuedTaskIds.FindIndex((Guid a) => { return a == id; });
                        if (index < 0)
                        {
                            queuedTaskIds.Add(id);
                        }
                        else
                        {
                            // An id already at index 0 or 1 stays where it is. Only ids further
                            // back are moved to the front, so the page most recently asked for is
                            // built first.
                            if (index > 1)
                            {
                                queuedTaskIds.Remove(id);
                                queuedTaskIds.Insert(0, id);
                            }
                        }
                    }
                }

                /// <summary>
                /// Empties the queue without taking the lock; Stop calls it after the worker thread
                /// has ended.
                /// </summary>
                internal void Clear()
                {
                    queuedTaskIds.Clear();
                }

                private readonly object thumbnailThreadLock = new object();
                private List<Guid> queuedTaskIds = new List<Guid>();
            }

            /// <summary>
            /// The owning database, used for cache locks, thumbnail creation, the thumbnail cache
            /// and the event.
            /// </summary>
            private ImageDatabase _imageDatabase;

            /// <summary>
            /// volatile so the worker sees Stop's write without further synchronization.
            /// </summary>
            private volatile bool cancelRequested = false;
            private Thread thumbnailThread;
            /// <summary>
            /// Auto-reset, so several Adds before the worker waits wake it once; the inner loop
            /// then drains the whole queue.
            /// </summary>
            private AutoResetEvent wakeEvent = new AutoResetEvent(false);
            /// <summary>
            /// Set by Stop to wake a waiting worker so it sees cancelRequested.
            /// </summary>
            private AutoResetEvent closeEvent = new AutoResetEvent(false);
            private ThumbnailTaskQueue taskQueue = new ThumbnailTaskQueue();
           
            /// <summary>
            /// No thread starts here; the first Add starts it.
            /// </summary>
            public ThumbnailCacheWorker(ImageDatabase database)
            {
                this._imageDatabase = database;
            }

            /// <summary>
            /// Releases only the wait handles and does not stop the thread; ImageDatabase.Dispose
            /// calls Clear, which stops it, beforehand.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    closeEvent.Dispose();
                    wakeEvent.Dispose();
                }
                catch
                {
                }
            }
            
            /// <summary>
            /// The thread wakes on wakeEvent or closeEvent and works through the queue until it is
            /// empty. cancelRequested is checked between items so Stop can end the thread after the
            /// current thumbnail.
            /// </summary>
            private void ThumbanailThreadProc()
            {
                while (!cancelRequested)
                {
                    // Blocks until an Add or Stop signals.
                    WaitHandle.WaitAny(new WaitHandle[] { wakeEvent, closeEvent });
                    if (cancelRequested)
                    {
                        break;
                    }
                    while (true)
                    {
                        if (cancelRequested)
                        {
                            break;
                        }
                        Guid id = Guid.Empty;
                        try
                        {
                            id = taskQueue.PopImageId();
                            if (id == Guid.Empty)
                            {
                                break;
                            }

                            IBitmapImage img = null;
                            // The lock is held only while the thumbnail is built. CreateThumbnail
                            // may take a second lock inside it, and the counts nest.
                            using (_imageDatabase.CreateCacheLock())
                            {
                                img = _imageDatabase.CreateThumbnail(id);
                            }
                            if (img != null)
                            {
                                // The cache now owns the thumbnail and disposes any older one
                                // stored for this Id.
                                _imageDatabase.thumbanailCache.SetImage(id, img);
                                _imageDatabase.ThumbnailCreated?.Invoke(this, EventArgs.Empty);
                            }
                        }
                        catch
                        {
                        }
                        // This also runs when building failed, so a failing id is dropped and not
                        // retried in a loop.
                        taskQueue.DeleteQueuedItem(id);
                    }
                }
            }

            /// <summary>
            /// Starts the thread on the first request and again after each Stop, since Stop clears
            /// thumbnailThread.
            /// </summary>
            internal void Add(Guid imageId)
            {
                if (thumbnailThread == null)
                {
                    StartThread();
                }
                taskQueue.Add(imageId);
                wakeEvent.Set();
            }

            /// <summary>
            /// cancelRequested is reset before Start so a worker restarted after Stop does not exit
            /// at once.
            /// </summary>
            private void StartThread()
            {
                thumbnailThread = new Thread(ThumbanailThreadProc);
                thumbnailThread.Priority = ThreadPriority.BelowNormal;
                cancelRequested = false;
                thumbnailThread.Start();
                // Waits up to about 100 ms for the thread to be running before returning.
                Thread.Sleep(0);
                for (int i = 0; (!thumbnailThread.IsAlive) && (i < 100); i++)
                {
                    Thread.Sleep(1);
                }
            }

            /// <summary>
            /// Does nothing when no thread was started. Otherwise the queue is emptied and the
            /// thread reference cleared, so the next Add starts a fresh thread.
            /// </summary>
            internal void Stop()
            {
                if (thumbnailThread != null)
                {
                    if (thumbnailThread.IsAlive)
                    {
                        cancelRequested = true;
                        closeEvent.Set();
                        // Join waits for the thumbnail being built to finish. Clear calls this
                        // before it takes the images lock, which that thumbnail may need.
                        thumbnailThread.Join();
                    }
                    taskQueue.Clear();
                    thumbnailThread = null;
                }
            }
        }
    }
}
