using System;
using System.Threading;
using System.Threading.Tasks;

namespace DocumentCaptureCore.JobRunner
{
    /// <summary>
    /// Lets one job at a time process its pages in this process. WaitOneAsync waits without
    /// blocking the caller's thread; Dispose lets the next job go on.
    /// </summary>
    public sealed class MutexWrapper : IDisposable
    {
        private static readonly SemaphoreSlim JobLock = new SemaphoreSlim(1, 1);

        private bool acquired;

        /// <summary>
        /// Waits until no other job holds the lock, then holds it.
        /// </summary>
        public async Task WaitOneAsync()
        {
            await JobLock.WaitAsync().ConfigureAwait(false);
            acquired = true;
        }

        public void Dispose()
        {
            if (acquired)
            {
                acquired = false;
                JobLock.Release();
            }
        }
    }
}
