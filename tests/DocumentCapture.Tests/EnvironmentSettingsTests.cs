using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>
  /// The General tab's job-settings password: written through JobProtectionTool with the
  /// arguments the tab builds, then checked the way the tab and the job list check it; and the
  /// Support tab's export of the log.
  /// </summary>
  public class EnvironmentSettingsTests
  {
    private static readonly Type Utility = Assembly.Load("DocumentCapture").GetType("DocumentCapture.ApplicationUtility", true);

    [Fact]
    public void JobSettingsPassword_SetThroughTheToolIsCheckedByTheApplication()
    {
      // As AppSetting_GeneralControl.SaveProtectionSettings builds them.
      var salt = Guid.NewGuid();
      var hash = (string)AppTests.Call(Utility, "GetSecureHash", "secret", salt.ToString(), 200000, 32);
      var toolOption = string.Format(CultureInfo.InvariantCulture,
        "/update /salt:{0} /hash:{1} /ver:{2} /iter:{3} /dkLen:{4}", salt, hash, "2.0", 200000, 32);
      try
      {
        Assert.Equal(0, JobProtectionTool.App.Main(toolOption.Split(' ')));

        Assert.True((bool)Utility.GetProperty("IsJobProtected").GetValue(null));
        Assert.True((bool)AppTests.Call(Utility, "ValidateJobProtectionHash", "secret"));
        Assert.False((bool)AppTests.Call(Utility, "ValidateJobProtectionHash", "Secret"));
      }
      finally
      {
        JobProtectionTool.App.Main(new[] { "/delete" });
      }
    }

    [Fact]
    public void SupportExport_ZipsTheLogThatDCPLogWrites()
    {
      var zip = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
      // On Windows the log folder's parent is the data folder; under MONO_IOMAP it may be too, so
      // only what the test made is removed: the log folder, and its parent where that is left empty
      // (left behind, a folder that differs from the data folder only in case would take the data
      // folder's new files).
      var logRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MIVOLIX", "Document Capture");
      var logDir = Path.Combine(logRoot, "Logs");
      var existed = Directory.Exists(logDir);
      // The program reads the log configuration from its own folder; the test host's is another.
      var core = typeof(Mivolix.DocumentCaptureCore.DCPLog).Assembly;
      var logs = log4net.LogManager.GetRepository(core);
      log4net.Config.XmlConfigurator.Configure(logs, new FileInfo(Path.Combine(Path.GetDirectoryName(core.Location), "DocumentCaptureCore.log4net.config")));
      try
      {
        Mivolix.DocumentCaptureCore.DCPLog.EnableLog(true);
        Mivolix.DocumentCaptureCore.DCPLog.Info("Support export test");

        Assert.True((bool)AppTests.Call(Utility, "ExportDiagnosticLog", zip));
        using (var archive = ZipFile.OpenRead(zip))
        {
          Assert.Contains(archive.Entries, entry => entry.Name == "DocumentCapture.log" && entry.Length > 0);
        }
      }
      finally
      {
        Mivolix.DocumentCaptureCore.DCPLog.EnableLog(false);
        logs.ResetConfiguration();
        File.Delete(zip);
        if (!existed)
        {
          Directory.Delete(logDir, true);
          if (Directory.GetFileSystemEntries(logRoot).Length == 0) Directory.Delete(logRoot);
        }
      }
    }
  }
}
