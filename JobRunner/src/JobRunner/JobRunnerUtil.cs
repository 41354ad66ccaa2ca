/*
 * Two polling helpers. WaitConfirmation waits asynchronously until the progress display is no
 * longer busy, checking every 100 ms for about 30 seconds at most. WaitDispatcher blocks the
 * calling thread for up to about 10 seconds until a WPF Application exists.
 */
using System.Threading.Tasks;
using System.Windows;
using DocumentCapture;

namespace JobRunner
{
    static class JobRunnerUtil
    {
        static public async Task WaitConfirmation(IProgressInfo progress)
        {
            int count = 0;
            while (true)
            {
                // The first check comes after the delay, so even an idle progress display waits at
                // least 100 ms.
                await Task.Delay(100);
                
                if (!progress.IsBusy)
                {
                    break;
                }

                count++;
                if (count > 300) // 300 * 100ms = 30sec
                {
                    break;
                }
            }
        }

        public static void WaitDispatcher()
        {
            for(int i = 0; i < 100; ++i)// 100 * 100ms = 10sec
            {
                if(Application.Current != null)
                {
                    break;
                }
                System.Threading.Thread.Sleep(100);
            }
        }
    }
}
