/*
 * Runs queued JPEG compression tasks on one background worker while other threads keep adding to
 * the queue. PushBackQueue can be called from any thread. StartJpegCompressProcess drains the
 * queue in order using the given quality, progressive and ICC settings. The worker stops when the
 * queue is empty after NotifyFinishEdit, or after NotifyCancel, which can leave tasks unprocessed.
 * Neither flag is ever reset, so one instance serves a single run.
 */
namespace DocumentCaptureCore
{
    using System;
    using DocumentCapture;
    using Mivolix.DocumentCaptureCore;
    using Mivolix.DocumentCaptureCore.ImagingCore;

    /// <summary>
    /// Jpeg圧縮のキュー制御
    /// </summary>
    public class JpegCompressQueueController
    {
        /// <summary>編集終了の状態</summary>
        private volatile bool IsClosed;

        /// <summary>CancelボタンをクリックしたかどうかをJpegCompressへ伝えるために使用</summary>
        private volatile bool IsCanceled;

        /// <summary>QueueInfo</summary>
        private System.Collections.Generic.Queue<JpegCompressTask> JpegCompressQueue = new System.Collections.Generic.Queue<JpegCompressTask>();

        /// <summary>
        /// PushBackQueue
        /// </summary>
        /// <param name="task">Jpeg圧縮のタスク情報</param>
       public void PushBackQueue(JpegCompressTask task)
        {
            // All queue access locks the queue's SyncRoot, because Queue<T> itself is not
            // thread-safe.
            lock (((System.Collections.ICollection)this.JpegCompressQueue).SyncRoot)
            {
                this.JpegCompressQueue.Enqueue(task);
            }
        }

        /// <summary>
        /// キューの要素数を取得する
        /// </summary>
        /// <returns>要素数</returns>
        private int GetQueueCount()
        {
            lock (((System.Collections.ICollection)this.JpegCompressQueue).SyncRoot)
            {
                return this.JpegCompressQueue.Count;
            }
        }

        /// <summary>
        /// 編集の終了を通知する。
        /// </summary>
        public void NotifyFinishEdit()
        {
            this.IsClosed = true;
        }

        /// <summary>
        /// キャンセルを通知する。
        /// </summary>
        public void NotifyCancel()
        {
            this.IsCanceled = true;
        }

        /// <summary>
        /// ・所定のJpeg圧縮処理を開始する。(With PreJpeg Compress Function)
        /// ・所定の編集モードによって制御を行う。
        /// </summary>
        /// <param name="Quality">Jpegの品質</param>
        /// <param name="bIsProgressive">プログレッシブのJPEGの必要性</param>
        /// <param name="bHasICC">IncCプロファイル付きの必要性</param>
        /// <returns>処理状態</returns>
        public async System.Threading.Tasks.Task<int> StartJpegCompressProcess(int Quality, bool bIsProgressive, bool bHasICC)
        {
            DCPLog.Info("StartJpegCompressProcess [START]");

            int sts = 0;

            try
            {
                // The loop runs on a thread-pool thread, which leaves the caller's thread free.
                // Because of ConfigureAwait(false), the code after the await may resume on a
                // different thread.
                await System.Threading.Tasks.Task.Run(() =>
                {
                    do
                    {
                        JpegCompressTask task = null;
                        lock (((System.Collections.ICollection)this.JpegCompressQueue).SyncRoot)
                        {
                            if (this.JpegCompressQueue.Count > 0)
                            {
                                // The lock is held only while one task is taken. Compression runs
                                // outside the lock, so producers can keep enqueuing during it.
                                task = this.JpegCompressQueue.Dequeue();
                            }
                        }

                        if (task != null)
                        {
                            task.DoJpegCompression(Quality, bIsProgressive, bHasICC);
                        }

                        // The loop polls every 10 ms. When the queue is empty it sleeps and checks
                        // again rather than waiting on a signal.
                        System.Threading.Thread.Sleep(10);
                        // Exiting needs both an empty queue and IsClosed, so tasks queued before
                        // NotifyFinishEdit are still compressed. Cancel is checked only at the end
                        // of each pass, so a task already running finishes first.
                        if (this.GetQueueCount() == 0 && this.IsClosed)
                        {
                            break;
                        }
                    }
                    while (!this.IsCanceled);
                }).ConfigureAwait(false);

                DCPLog.Info("StartJpegCompressProcess [END]");
            }
            catch (System.OutOfMemoryException)
            {
                // The status codes are 0 for a normal finish, -1 for out of memory and -2 for not
                // supported. The END line is not logged in the error cases, and any other
                // exception reaches the awaiting caller.
                sts = -1;
            }
            catch (System.NotSupportedException)
            {
                sts = -2;
            }

            return sts;
        }
    }
}
