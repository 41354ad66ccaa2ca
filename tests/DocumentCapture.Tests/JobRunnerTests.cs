using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace DocumentCapture.Tests
{
  public class JobRunnerTests
  {
    [Fact]
    public void ApplyJobProperties_SwitchesOntoTheSavedJob()
    {
      var action = Guid.NewGuid();
      var job = new ProjectInfo { Action = new ActionProject { TypeId = Guid.NewGuid(), Uid = Guid.NewGuid() } };
      job.ScanProfile.DocumentSource = DocumentSource.DuplexADF;
      string[] args =
      {
        "/J", "/DocumentSource:ADF", "/Orientation:Landscape", "/PaperSize:A4", "/Resolution:2", "/ImageType:gray",
        "/FileFormat:PDF", "/Action:" + action, "/Copies:3",
      };

      Assembly.Load("JobRunner").GetType("JobRunner.JobCommandManager").GetMethod("ApplyJobProperties").Invoke(null, new object[] { args, job });

      // A plain ADF request keeps the job's duplex feeder; landscape A4 is 11.69 by 8.27 inches.
      Assert.Equal(DocumentSource.DuplexADF, job.ScanProfile.DocumentSource);
      Assert.Equal(11.69, job.ScanProfile.PaperWidth, 2);
      Assert.Equal(8.27, job.ScanProfile.PaperHeight, 2);
      Assert.Equal(600, job.ScanProfile.Resolution);
      Assert.Equal(ImageType.Gray, job.ScanProfile.ImageType);
      Assert.Equal(SaveFormat.PDF, job.ScanProfile.SaveSettings.Format);
      Assert.Equal(action, job.Action.Uid);
      Assert.Equal(3, job.GetAttachedActionProperty("Copies"));
    }

    [Fact]
    public void JobName_FindsTheJobSavedForTheStandInScanner()
    {
      // The device's section of the device info file, as DeviceManager has DeviceRunner write it.
      var infoFile = SpecialPath.DeviceInfoFile;
      var existing = File.Exists(infoFile) ? File.ReadAllBytes(infoFile) : null;
      var runner = new ProcessStartInfo(Path.Combine(ActionHostTests.ProgramDir, "DeviceRunner.exe"),
        "/M /DS:\"" + ScanningTests.ScannerName + "\" /F:\"" + infoFile + "\"") { UseShellExecute = false };
      using (var process = Process.Start(runner))
      {
        process.WaitForExit();
      }
      var ini = new IniDocument();
      ini.Load(infoFile);
      // A job saved as the job settings save it, in the folder ProjectManager keeps the device's jobs.
      var manager = Activator.CreateInstance(Assembly.Load("DocumentCapture").GetType("DocumentCapture.ProjectManager", true),
        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { DeviceInfo.Create(ScanningTests.ScannerName, ini) }, null);
      var job = (ProjectInfo)manager.GetType().GetMethod("CreateProject", Type.EmptyTypes).Invoke(manager, null);
      job.Name = "Invoices " + Guid.NewGuid().ToString("N");
      manager.GetType().GetMethod("Save", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(manager, new object[] { job });
      var jobFile = Path.Combine((string)manager.GetType().GetProperty("CustomSettingDir").GetValue(manager), job.Id + ".plg");
      var contextType = Assembly.Load("JobRunner").GetType("JobRunner.JobRequestContext", true);
      try
      {
        using (var context = (IDisposable)Activator.CreateInstance(contextType, new object[] { new[] { "/Start", "/Device:" + ScanningTests.ScannerName, "/JobName:" + job.Name, "/Resolution:High", "/Copies:0" } }))
        {
          var found = (ProjectInfo)contextType.GetMethod("CreateJob").Invoke(context, null);

          Assert.Equal(jobFile, contextType.GetField("JobFileName").GetValue(context));
          Assert.Equal(job.Uid, found.Uid);
          // JobCommandManager applied the command line's options to it; a copy count of 0 on a
          // job with no destination looks for no print action.
          Assert.Equal(ResolutionIndex.High, found.ScanProfile.ResolutionIndex);
        }
      }
      finally
      {
        var support = Path.Combine(Path.GetDirectoryName(jobFile), job.Uid.ToString());
        File.Delete(jobFile);
        File.Delete(support + ".scp");
        Directory.Delete(support, true);
        if (existing != null) File.WriteAllBytes(infoFile, existing); else File.Delete(infoFile);
      }
    }
  }
}
