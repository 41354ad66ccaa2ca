using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace EncryptedJobDeployCmd
{
    class App
    {
        public static int Main(string[] args)
        {
            try
            {
                // Check for job existance
                string sCurrentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string jobPath = Path.Combine(sCurrentDir, "RunOnce");
                if (!Directory.Exists(jobPath))
                {
                    return 0;
                }

                // Run job 
                string DCEXE = System.IO.Path.Combine(sCurrentDir, "DocumentCapture.exe");

                // The folder path is quoted so a directory containing spaces still reaches
                // DocumentCapture.exe as a single argument; the invariant culture keeps the text
                // independent of locale.
                string DCCommandLine = string.Format(CultureInfo.InvariantCulture, "/EncryptedJob \"{0}\"", jobPath);
                using (var process = Process.Start(DCEXE, DCCommandLine))
                {
                    // Waiting keeps this process alive until the job finishes, so its exit marks
                    // the job's end.
                    process.WaitForExit();
                }
            }
            catch (Exception)
            {
                // Ignore all exceptions since the command will be set to RunOnce and we need to make sure no error pop up at next logon
            }

            // Always returns 0, even after a caught failure.
            return 0;
        }
    }
}
