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
  public class DeviceRunnerScanTests
  {
    private static ScanImageResult ScanWithProjectRunner(ScanContext context)
    {
      const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;
      string resultFile = Path.GetTempFileName();
      string args = (string)typeof(DeviceRunner).GetMethod("MakeScanCommandToProjectRunner", Private).Invoke(null, new object[] { context, resultFile, null });
      string runner = (string)typeof(DeviceRunner).GetProperty("ProjectRunnerPath", Private).GetValue(null);
      using (var process = Process.Start(new ProcessStartInfo(runner, args) { UseShellExecute = false }))
      {
        process.WaitForExit();
      }
      var result = (ScanImageResult)typeof(DeviceRunner).GetMethod("CreateResult", Private).Invoke(null, new object[] { resultFile, false, false });
      File.Delete(resultFile);
      return result;
    }

    [Fact]
    public void Scan_GivesTheDevicesPagesAsNumberedFilesWithTheirSheetIndex()
    {
      var result = ScanWithProjectRunner(new ScanContext(IntPtr.Zero, ScanningTests.ScannerName, "job.scp", "USB") { IsSilent = true });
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
    public void Scan_ScannerNotConnected_MapsTheRunnersCodeToDeviceNotOnline()
    {
      var result = ScanWithProjectRunner(new ScanContext(IntPtr.Zero, "FM-Scanner 2000", "job.scp", "USB") { IsSilent = true });
      Assert.Equal(ScanResult.DeviceNotOnline, result.Code);
      Assert.Equal(0, result.ImageCount);
    }
  }
}
