/*
 * Reports whether a named system mutex already existed. IsRunning is true when another handle had
 * already created it, false when this instance created it, and null if creation failed or after
 * Dispose.
 */
using System.Threading;

namespace DocumentCaptureCore
{
    public class JobRunnerMutex : System.IDisposable
    {
        private Mutex _mutex;

        public bool? IsRunning { get; private set; }

        public JobRunnerMutex()
        {
            try
            {
                bool createdNew;
                _mutex = new Mutex(false, "Mivolix.DocumentCapturePro.JobRunner", out createdNew);
                IsRunning = !createdNew;
            }
            catch
            {
            }
        }

        ~JobRunnerMutex()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (_mutex != null)
            {
                _mutex?.Close();
                _mutex = null;
                IsRunning = null;
            }
        }
    }
}
