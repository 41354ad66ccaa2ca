using System;
using System.IO;
using System.Linq;
using System.Windows;
using DocumentCaptureCore;
using Mivolix.DocumentCaptureCore;

namespace DocumentCapture
{
    /// <summary>
    /// The start of DocumentCapture.exe: loads the settings, opens the start window and saves the
    /// settings again on exit.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The option that EncryptedJobDeployCmd passes with the folder of the jobs to deploy.
        /// </summary>
        private const string EncryptedJobOption = "/EncryptedJob";

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            DCPLog.Info("App.OnStartup");

            AppGlobalSettings.LoadFromXmlFile();

            // The action plug-ins load their connector assemblies from the extensions folder
            // (or its lib folder); only the DLLs shipped there are resolved.
            var extensionsDir = SpecialPath.ActionExtensionsDir;
            if (Directory.Exists(extensionsDir))
            {
                var connectorFiles = Directory.GetFiles(extensionsDir, "*.dll", SearchOption.AllDirectories).Select(Path.GetFileName).ToArray();
                Utility.ConnectorAssemblyResolver.Install(new[] { extensionsDir }, connectorFiles);
            }

            // Encrypted jobs handed over on the command line wait in the pending-import folder;
            // StartWindow imports them once the device is ready.
            for (int i = 0; i + 1 < e.Args.Length; i++)
            {
                if (string.Equals(e.Args[i], EncryptedJobOption, StringComparison.OrdinalIgnoreCase))
                {
                    QueueEncryptedJobs(e.Args[i + 1]);
                }
            }

            var startWindow = new StartWindow();
            this.MainWindow = startWindow;
            startWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            AppGlobalSettings.SaveToXmlFile();
            base.OnExit(e);
        }

        /// <summary>
        /// Copies the *.jxz files of a folder to the folder that StartWindow.ImportPendingEncryptedJobs reads.
        /// </summary>
        public static void QueueEncryptedJobs(string sourceDirectory)
        {
            try
            {
                if (!Directory.Exists(sourceDirectory))
                {
                    return;
                }
                var importTempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MIVOLIX\\Document Capture\\EncryptedJobTemp");
                Directory.CreateDirectory(importTempPath);
                foreach (var jobPath in Directory.EnumerateFiles(sourceDirectory, "*.jxz"))
                {
                    File.Copy(jobPath, Path.Combine(importTempPath, Path.GetFileName(jobPath)), true);
                }
            }
            catch (Exception ex)
            {
                DCPLog.Error(ex);
            }
        }
    }
}
