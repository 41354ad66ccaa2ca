using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FennoMex.Scanner;
using Xunit;

namespace DocumentCapture.Tests
{
  // the scanner library's DeviceInfo, not the core's DocumentCapture.DeviceInfo
  using DeviceInfo = FennoMex.Scanner.DeviceInfo;

  /// <summary>
  /// Scanning through ES2ScannerController, which starts the scanner runner (here the stand-in in
  /// bin/Debug/core, found through the registry key its /install writes, as the vendor's installer
  /// would) and reads the files and exit code it leaves.
  /// </summary>
  [Collection(ScannerCollection)]
  public class ScanningTests
  {
    /// <summary>
    /// One scanner: its tests run on their own, after the others, so that the pipe reader's
    /// pool thread is not starved by other tests while the runner is writing to it.
    /// </summary>
    internal const string ScannerCollection = "Scanner";

    /// <summary>
    /// The collection installs the runner before its first test, whichever class that is in.
    /// </summary>
    [CollectionDefinition(ScannerCollection, DisableParallelization = true)]
    public class ScannerCollectionDefinition : ICollectionFixture<ScannerCollectionDefinition>
    {
      public ScannerCollectionDefinition()
      {
        using (var install = Process.Start(new ProcessStartInfo(Path.Combine(ActionHostTests.ProgramDir, "core", "ES2ProjectRunner.exe"), "/install") { UseShellExecute = false }))
        {
          install.WaitForExit();
        }
      }
    }

    internal const string ScannerName = "FM-Scanner 1000";

    private static DeviceInfo Scanner()
    {
      return ES2ScannerController.Execute(new ES2ScannerController.Enumeration()).Single();
    }

    [Fact]
    public void Scan_Duplex_HandsBackFrontAndBackOfOneSheet_DeletedOnDispose()
    {
      var scan = new ES2ScannerController.Scan(Scanner(), IntPtr.Zero) { Duplex = true };
      string[] files;
      using (var result = ES2ScannerController.Execute(scan))
      {
        Assert.Equal(ES2ScannerController.Result.Success, result.ScanResult);
        Assert.Equal(2, result.ScanImages.Count);
        Assert.All(result.ScanImages, image => Assert.Equal(0, image.Page));
        Assert.Equal(new[] { ES2ScannerController.PaperSide.Front, ES2ScannerController.PaperSide.Back },
                     result.ScanImages.Select(image => image.PaperSide).OrderBy(side => side).ToArray());
        files = result.ScanImages.Select(image => image.FilePath).ToArray();
        Assert.All(files, file => Assert.True(new FileInfo(file).Length > 0));
      }
      Assert.All(files, file => Assert.False(File.Exists(file)));
    }

    [Fact]
    public void ExecuteWithPipe_PassesTheRunnersProgressToTheCallback()
    {
      // The reader stops when ExecuteWithPipe returns and closes the pipe, so only the first
      // page's message, sent well before the runner ends, is sure to have been read.
      var received = new System.Collections.Concurrent.ConcurrentQueue<string>();
      var cancel = new System.Threading.CancellationTokenSource();
      using (var result = ES2ScannerController.ExecuteWithPipe(new ES2ScannerController.Scan(Scanner(), IntPtr.Zero), received.Enqueue, cancel))
      {
        string first = Path.GetFileName(result.ScanImages[0].FilePath);
        System.Threading.SpinWait.SpinUntil(() => received.Any(message => message.Contains(first)), 5000);
        cancel.Cancel();
        Assert.Equal(ES2ScannerController.Result.Success, result.ScanResult);
        Assert.Contains(received, message => message.Contains(first));
      }
    }

    [Fact]
    public void Scan_ScannerNotConnected_GivesDeviceNotOnlineAndNoPages()
    {
      var absent = new DeviceInfo("FM-Scanner 2000", "ES0161", "0161", string.Empty, null);
      using (var result = ES2ScannerController.Execute(new ES2ScannerController.Scan(absent, IntPtr.Zero)))
      {
        Assert.Equal(ES2ScannerController.Result.DeviceNotOnline, result.ScanResult);
        Assert.Empty(result.ScanImages);
      }
    }
  }
}
