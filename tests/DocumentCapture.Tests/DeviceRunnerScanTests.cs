using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using DocumentCaptureCore;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>
  /// The core's scan path: DeviceRunner.DoScan builds the runner's command line from the
  /// ScanContext, starts ProjectRunner.exe from the core's folder (here the stand-in), waits, and
  /// turns the result file into a ScanImageResult of renamed page files. DoScan itself also
  /// reaches WPF (Application, Dispatcher), which Mono cannot load, so its steps run one by one.
  /// </summary>
  [Collection(ScanningTests.ScannerCollection)]
  public class DeviceRunnerScanTests
  {
    /// <summary>What DoScan does between building the command line and reading the result file.</summary>
    private static ScanImageResult ScanWith(ScanContext context, bool useES2ProjectRunner)
    {
      const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;
      string resultFile = Path.GetTempFileName();
      string args = useES2ProjectRunner
        ? (string)typeof(DeviceRunner).GetMethod("MakeScanCommandToES2ProjectRunner", Private).Invoke(null, new object[] { context, resultFile })
        : (string)typeof(DeviceRunner).GetMethod("MakeScanCommandToProjectRunner", Private).Invoke(null, new object[] { context, resultFile, null });
      string runner = (string)typeof(DeviceRunner).GetProperty(useES2ProjectRunner ? "ES2ProjectRunnerPath" : "ProjectRunnerPath", Private).GetValue(null);
      using (var process = Process.Start(new ProcessStartInfo(runner, args) { UseShellExecute = false }))
      {
        process.WaitForExit();
      }
      var result = (ScanImageResult)typeof(DeviceRunner).GetMethod("CreateResult", Private).Invoke(null, new object[] { resultFile, false, useES2ProjectRunner });
      File.Delete(resultFile);
      return result;
    }

    [Fact]
    public void ProjectRunnerScan_GivesTheDevicesPagesAsNumberedFilesWithTheirSheetIndex()
    {
      var result = ScanWith(new ScanContext(IntPtr.Zero, ScanningTests.ScannerName, "job.scp", "USB") { IsSilent = true }, false);
      try
      {
        Assert.Equal(ScanResult.Success, result.Code);
        Assert.Equal(2, result.ImageCount);
        Assert.All(result.Files, file => Assert.Matches(@"doc\d{5}\.png$", file));
        Assert.All(result.Files, file => Assert.True(File.Exists(file)));
        Assert.Equal(1, result.GetProperty(1, DeviceRunner.ActualPageIndexKey));
        Assert.Equal(true, result.GetProperty(1, DeviceRunner.IsActualLastPageKey));
      }
      finally
      {
        foreach (string file in result.Files) File.Delete(file);
      }
    }

    [Fact]
    public void ProjectRunnerScan_ScannerNotConnected_MapsTheRunnersCodeToDeviceNotOnline()
    {
      var result = ScanWith(new ScanContext(IntPtr.Zero, "FM-Scanner 2000", "job.scp", "USB") { IsSilent = true }, false);
      Assert.Equal(ScanResult.DeviceNotOnline, result.Code);
      Assert.Equal(0, result.ImageCount);
    }

    [Fact]
    public void ScanServer_RunnerEndsWithoutTheEndOfData_ReaderEndsWhenTheServerIsDisposed()
    {
      var pages = new System.Collections.Concurrent.ConcurrentQueue<string>();
      using (var server = new ScanServer())
      {
        var task = server.StartTask(pages.Enqueue);
        var result = ScanWith(new ScanContext(IntPtr.Zero, ScanningTests.ScannerName, "job.scp", "USB") { IsSilent = true, PipeServerHandleString = server.ClientHandleString }, false);
        foreach (string file in result.Files) File.Delete(file);
        server.Dispose();
        Assert.True(task.Wait(TimeSpan.FromSeconds(10)));
        Assert.Equal(2, pages.Count);
      }
    }

    [Fact]
    public void ES2ProjectRunnerScan_FoundThroughTheRegistry_GivesTheDevicesPages()
    {
      var result = ScanWith(new ScanContext(IntPtr.Zero, ScanningTests.ScannerName, "job.ssf", "USB") { IsSilent = true, IsExistsSsfFile = true }, true);
      try
      {
        Assert.Equal(ScanResult.Success, result.Code);
        Assert.Equal(2, result.ImageCount);
        Assert.All(result.Files, file => Assert.True(File.Exists(file)));
      }
      finally
      {
        foreach (string file in result.Files) File.Delete(file);
      }
    }
  }

  /// <summary>
  /// A job whose scan settings lack the deskew, double-feed and text-enhancement choices takes
  /// them from the scanner's profile, which ScanSetting asks the runner for (/getConnectInfo and
  /// /getval with the model id of the job's Model folder).
  /// </summary>
  [Collection(ScanningTests.ScannerCollection)]
  public class ScanSettingTests
  {
    [Fact]
    public void Load_JobWithoutProfile_TakesTheMissingChoicesFromTheScannersProfile()
    {
      string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Model160");
      Directory.CreateDirectory(dir);
      string file = Path.Combine(dir, "job.scp");
      File.WriteAllText(file, "[General]\r\nName=Job\r\n[Advanced]\r\nExtProfilePath=job.ssf\r\n");
      try
      {
        var setting = new ScanSetting(file);
        Assert.True(setting.CorrectDocumentSkew);
        Assert.True(setting.DoubleFeedDetection);
        Assert.True(setting.TextEnhancement);
        var saved = new IniDocument();
        saved.Load(file);
        Assert.Equal(1, saved.GetValueAsInt("Advanced", "CorrectDocumentSkew", 0));
        Assert.Contains("ESDocContentDeskew", File.ReadAllText(Path.Combine(dir, "job_merge.ssf"), System.Text.Encoding.Unicode));
      }
      finally
      {
        Directory.Delete(Path.GetDirectoryName(dir), true);
      }
    }
  }
}
