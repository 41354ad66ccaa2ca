using System;
using System.Threading.Tasks;
using System.Windows;

using DocumentCaptureCore;

namespace JobRunner
{
    /// <summary>
    /// JobRunner runs one job without the main window: /J (batch job) and /Start run a job's scan,
    /// /MJ runs a monitored folder's action on the listed files. The progress window shows until the
    /// job ends, unless progress is silent.
    /// </summary>
    public partial class App : Application
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                return 0;
            }

            // Holds the "DCP.JobRunner" mutex until the job ends.
            using (var request = new JobRequestContext(args))
            {
                var progress = new ProgressInfo { IsBusy = true, IsIndeterminateProgress = true };
                DocumentCapture.JobSeparationFilterManager.CreateRecognitionResultWindow = progress.CreateRecognitionResultWindow;
                bool isSilent = false;

                if (request.IsMonitorFolderCommand)
                {
                    FolderJobRunner.RunFolderJob(args, progress);
                }
                else if (request.IsBatchCommand || request.IsStartCommand)
                {
                    request.CreateJobLock();

                    var jobContext = new JobContext(IntPtr.Zero, request.CreateDeviceInfo(), request.CreateJob());
                    jobContext.ProgressCallback = progress;
                    request.InitJobContextProperty(jobContext);
                    // Unless this process became the job's channel server above, a running
                    // instance for the same device takes the request and this process exits there.
                    request.SendStartCommand();
                    isSilent = jobContext.IsSilentProgress;
                    RunJob(request, jobContext, progress);
                }
                else
                {
                    return 0;
                }

                var app = new App();
                app.InitializeComponent();
                if (isSilent)
                {
                    return app.Run();
                }
                return app.Run(new ProgressWindow { DataContext = progress });
            }
        }

        /// <summary>
        /// Runs the job on a worker thread; a failure is shown until it is closed or 30 seconds
        /// pass, then the application shuts down.
        /// </summary>
        static void RunJob(JobRequestContext request, JobContext jobContext, ProgressInfo progress)
        {
            Task.Run(async () =>
            {
                string message = null;
                try
                {
                    progress.ProgressTitle = jobContext.Project.Name;
                    if (!Utility.CheckJobLicenseStatus(jobContext.Device, jobContext.Project))
                    {
                        message = JobRunner.Properties.Resources.Message_BatchFail;
                    }
                    else
                    {
                        switch (await JobRunnerImpl.RunProject(jobContext, null, request.JobFileName))
                        {
                            case ProjectResultCode.Success:
                                break;
                            case ProjectResultCode.ErrorNoDocument:
                                message = JobRunner.Properties.Resources.Message_NoDocument;
                                break;
                            case ProjectResultCode.ErrorIgnoreConfirmation:
                                message = JobRunner.Properties.Resources.Message_Error_ConfirmationIgnore;
                                break;
                            default:
                                message = JobRunner.Properties.Resources.Message_BatchFail;
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                    message = JobRunner.Properties.Resources.Message_UnknownError;
                }

                if (message != null && !jobContext.IsSilentProgress)
                {
                    progress.ProgressText = message;
                    progress.ShowCloseButton = true;
                    await JobRunnerUtil.WaitConfirmation(progress);
                }

                JobRunnerUtil.WaitDispatcher();
                Application.Current?.Dispatcher?.Invoke(new Action(() =>
                {
                    Application.Current?.Shutdown();
                }));
            });
        }
    }
}
