using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using DocumentCaptureCore;
using Xunit;

namespace DocumentCapture.Tests
{
  public class JobRunnerTests
  {
    private static object Parse(string member, params object[] args)
    {
      var parser = Assembly.Load("JobRunner").GetType("JobRunner.CommandParser");
      return parser.GetMethod(member, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
    }

    [Fact]
    public void CommandParser_ReadsBatchJobCommandLine()
    {
      var action = Guid.NewGuid();
      string[] args =
      {
        "/J", "/Source:ip://192.168.0.10", "/Device:MIVOLIX DS-100", "/JobDescriptor:JD-7", "/Request:Cancel",
        "/Timeout:120", "/JobFile:C:\\Jobs\\scan.plg", "/EventUid:EV-1", "/JobName:Invoices", "/silent",
        "/DocumentSource:DuplexADF", "/Orientation:Landscape", "/PaperSize:A3", "/Resolution:2", "/ImageType:gray",
        "/FileFormat:PDF", "/Action:" + action, "/Copies:3",
      };

      Assert.Equal("ip://192.168.0.10", Parse("GetSource", (object)args));
      Assert.Equal("ip___192_168_0_10", Parse("GetPortName", "ip://192.168.0.10"));
      Assert.Equal("MIVOLIX DS-100", Parse("GetDeviceName", (object)args));
      Assert.Equal("JD-7", Parse("GetJobDescriptor", (object)args));
      Assert.Equal(PushScanRequestType.Cancel, Parse("GetSubRequestType", (object)args));
      Assert.Equal(120, Parse("GetOperationTimeout", args, 60));
      Assert.Equal("C:\\Jobs\\scan.plg", Parse("GetProjectFile", (object)args));
      Assert.Equal("EV-1", Parse("GetEventUid", (object)args));
      Assert.Equal("Invoices", Parse("GetJobName", (object)args));
      Assert.Equal(true, Parse("GetIsSilentProgress", (object)args));
      Assert.Equal(DocumentSource.DuplexADF, Parse("GetDocumentSource", args, DocumentSource.Flatbed));
      Assert.Equal(ScanOrientation.Landscape, Parse("GetScanOrientation", args, ScanOrientation.Portrait));
      Assert.Equal(PaperSize.A3, Parse("GetPaperSize", args, PaperSize.A4));
      Assert.Equal(ResolutionIndex.High, Parse("GetResolutionIndex", args, ResolutionIndex.Low));
      Assert.Equal(ImageType.Gray, Parse("GetImageType", args, ImageType.Color));
      Assert.Equal(SaveFormat.PDF, Parse("GetFileFormat", args, SaveFormat.JPEG));
      Assert.Equal(action, Parse("GetActionUid", args, Guid.Empty));
      var copies = new object[] { args, 0 };
      Assert.Equal(true, Parse("GetPrintCopies", copies));
      Assert.Equal(3, copies[1]);
    }

    [Fact]
    public void CommandParser_ReadsFolderJobAndKeepsDefaultsForMalformedSwitch()
    {
      string[] args =
      {
        "/MJ", "/JobFile:C:\\Data\\MonitorFolder2\\AppInfo1\\job.plg", "/File:C:\\In\\a.pdf", "/Resolution:fine",
        "/File:C:\\In\\b 2.pdf",
      };

      Assert.Equal("C:\\Data\\MonitorFolder2\\AppInfo1\\job.plg", Parse("GetProjectFile", (object)args));
      Assert.Equal(new[] { "C:\\In\\a.pdf", "C:\\In\\b 2.pdf" }, (List<string>)Parse("GetFileList", (object)args));
      // "/Resolution:fine" names no resolution: the project's own stays.
      Assert.Equal(ResolutionIndex.Middle, Parse("GetResolutionIndex", args, ResolutionIndex.Middle));
      Assert.Equal(PushScanRequestType.Continue, Parse("GetSubRequestType", (object)args));
      Assert.Equal(60, Parse("GetOperationTimeout", args, 60));
      Assert.Equal(false, Parse("GetPrintCopies", args, 0));
      Assert.Equal(false, Parse("GetIsSilentProgress", (object)args));
    }

    [Fact]
    public void JobName_FindsTheJobSavedForTheStandInScanner()
    {
      // The device's section of the device info file, as DeviceManager has DeviceRunner write it.
      var infoFile = SpecialPath.DeviceInfoFile;
      var existing = File.Exists(infoFile) ? File.ReadAllBytes(infoFile) : null;
      var runner = new ProcessStartInfo(Path.Combine(ScanningTests.ProgramDir, "DeviceRunner.exe"),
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
        using (var context = (IDisposable)Activator.CreateInstance(contextType, new object[] { new[] { "/Start", "/Device:" + ScanningTests.ScannerName, "/JobName:" + job.Name, "/Resolution:High" } }))
        {
          var found = (ProjectInfo)contextType.GetMethod("CreateJob").Invoke(context, null);

          Assert.Equal(jobFile, contextType.GetField("JobFileName").GetValue(context));
          Assert.Equal(job.Uid, found.Uid);
          // JobCommandManager applied the command line's options to it.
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
