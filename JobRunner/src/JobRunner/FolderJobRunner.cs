/*
 * Runs a folder-monitoring job on a background task and then shuts the WPF application down.
 * RunFolderJob reads the project file and target file list from the command arguments. Only when
 * the project path contains the MonitorFolder2 folder does it call ActionProc, passing the actions
 * folder beneath it. ActionProc wraps each file in a TargetFileInfo, runs the project's action
 * with an IsMonitorFolder flag, and copies progress into the shared IProgressInfo. Errors are
 * shown on that progress object until the user closes it, while cancellations end quietly, so the
 * caller always reaches shutdown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

using Mivolix.Action;
using Mivolix.DocumentCaptureCore;
using Mivolix.DocumentCaptureCore.ImagingCore;
using DocumentCapture;
using DocumentCaptureCore;

namespace JobRunner
{
    class FolderJobRunner
    {
        #region Private method

        static private async Task ActionProc(string actionDir, ProjectInfo actionProject, IEnumerable<string> actionTargetFiles, IProgressInfo progressInfo)
        {
            try {
                // The title and text are set in their own try, so a failure here does not stop the
                // action from running.
                try {
                    progressInfo.ProgressTitle = actionProject.Name;
                    progressInfo.ProgressText = Properties.Resources.Processing_Label;
                }
                catch {}

                List<IFileInfo> fileList = new List<IFileInfo>();
                foreach (string targetFileName in actionTargetFiles) {
                    fileList.Add(new TargetFileInfo(targetFileName));
                }

                Dictionary<string, object> Optionals = new Dictionary<string, object>();

                Optionals.Add("IsMonitorFolder", true);

                // RunAction is not awaited. Each progress event's ProgressPercentage is written
                // straight to progressInfo.Progress.
                JobRunnerImpl.RunAction(actionDir, actionProject.Action, fileList.ToArray(), (s, e) =>
                {
                    progressInfo.Progress = e.ProgressPercentage;
                }, Optionals);

            }
            catch(ActionException ex) {
                // Action errors show their own message and a close button, then wait up to about
                // 30 seconds for the user to dismiss them.
                progressInfo.ProgressText = ex.Message;
                progressInfo.ShowCloseButton = true;
                await JobRunnerUtil.WaitConfirmation(progressInfo);
            }
            // If the task is cancelled from ActionProc, the following exception is called.
            // The InnerException can be null and must be checked.
            catch(System.AggregateException ex) when (ex.InnerException?.GetType() == typeof(System.Threading.Tasks.TaskCanceledException))
            {
                // do nothing.
            }
            catch (OperationCanceledException) {
                // do nothing.
            }
            catch(Exception) {
                // Any other exception shows a generic message instead of the exception text.
                progressInfo.ShowCloseButton = true;
                progressInfo.ProgressText = Properties.Resources.Message_UnknownError;
                await JobRunnerUtil.WaitConfirmation(progressInfo);
            }
        }

        #endregion

        #region Public method

        static public void RunFolderJob(string[] args, IProgressInfo progressInfo)
        {
            string projectFile = CommandParser.GetProjectFile(args);
            // The work runs on a thread-pool task, so this method returns at once, and UI calls
            // later go through the application dispatcher.
            Task.Run(async () =>
            {
                try {
                    ProjectInfo actionProject = new ProjectInfo(projectFile, predfined: false);
                    // Since it is always selected in the list, get all the target file names
                    List<string> actionTargetFiles = CommandParser.GetFileList(args);

                    const string MONITOR_FOLDER2_NAME = "MonitorFolder2\\";
                    // Example: for a project at C:\Data\MonitorFolder2\job.plg, the
                    // case-insensitive match finds MonitorFolder2\, and the substring keeps
                    // everything up to and including it. The actions folder is then
                    // C:\Data\MonitorFolder2\actions. Without a match, no action runs.
                    var monitorFolderIndex = projectFile.IndexOf(MONITOR_FOLDER2_NAME, 0, StringComparison.OrdinalIgnoreCase);
                    if (monitorFolderIndex != -1)
                    {
                        DCPLog.Info("RunFolderJob:" + actionProject?.Name);
                        await ActionProc(
                            System.IO.Path.Combine(projectFile.Substring(0, monitorFolderIndex + MONITOR_FOLDER2_NAME.Length), "actions"),
                            actionProject, actionTargetFiles, progressInfo);
                    }

                    // Both the success path and the error path shut down. WaitDispatcher first
                    // gives Application.Current up to about ten seconds to appear, and if it is
                    // still null, the null-conditional calls skip shutdown.
                    JobRunnerUtil.WaitDispatcher();
                    Application.Current?.Dispatcher?.Invoke(
                        new Action(() =>
                        {
                            Application.Current?.Shutdown();
                        }));
                }
                catch(Exception ex)
                {
                    DCPLog.Info("RunFolderJob:" + ex);
                    JobRunnerUtil.WaitDispatcher();
                    Application.Current?.Dispatcher?.Invoke(
                        new Action(() =>
                        {
                            Application.Current?.Shutdown();
                        }));
                }
            });
        }
        #endregion
    }
}
