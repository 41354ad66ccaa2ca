using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using DocumentCaptureCore;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>
  /// DocumentCapture.exe's run of a job up to saving, where it touches no WPF type: the pages of
  /// a scan reaching the preview through ScanServer's pipe, and the separator count the
  /// recognition result windows keep when a separation value is set or cleared by hand.
  /// </summary>
  public class SaveTests
  {
    /// <summary>
    /// One 1024-byte frame as the scanner's runner writes it (UTF-16 JSON) or as the core's
    /// DeviceRunner ends the stream (UTF-8).
    /// </summary>
    private static byte[] Frame(string file, Encoding encoding)
    {
      var frame = new byte[1024];
      byte[] text = encoding.GetBytes("{\"filename\":\"" + file.Replace("\\", "\\\\") + "\"}");
      Buffer.BlockCopy(text, 0, frame, 0, text.Length);
      return frame;
    }

    [Fact]
    public async Task ScanServer_HandsOverEachScannedPageUntilTheEndOfData()
    {
      var pages = new List<string>();
      using (var server = new ScanServer())
      {
        Task task = server.StartTask(file => { lock (pages) { pages.Add(file); } });
        using (var pipe = new AnonymousPipeClientStream(PipeDirection.Out, server.ClientHandleString))
        {
          pipe.Write(Frame(@"C:\scan\page0001.jpg", Encoding.Unicode), 0, 1024);
          pipe.Write(Frame(@"C:\scan\page0002.jpg", Encoding.Unicode), 0, 1024);
          pipe.Write(Frame("::EndOfData", Encoding.UTF8), 0, 1024);
          pipe.Write(Frame(@"C:\scan\late.jpg", Encoding.Unicode), 0, 1024);
        }

        Assert.Same(task, await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(10))));
      }

      Assert.Equal(new[] { @"C:\scan\page0001.jpg", @"C:\scan\page0002.jpg" }, pages);
    }

    [Fact]
    public void SeparatorKeyReference_CountsAHandSetSeparationValueOnceAndClearsItWithTheLast()
    {
      const string formKey = "Folder.form.Text";
      const string barcodeKey = "Folder.barcode.Text";
      var database = new InnerImageDB(new List<string> { "page1.jpg", "page2.jpg" });

      // the user gives page 2 a form name, twice, then a barcode value as well
      JobSeparationFilterManager.AddSeparatorKeyReference(database, 1, formKey);
      database.SetImageProperty(1, formKey, "Invoice");
      JobSeparationFilterManager.AddSeparatorKeyReference(database, 1, formKey);
      database.SetImageProperty(1, formKey, "Order");
      JobSeparationFilterManager.AddSeparatorKeyReference(database, 1, barcodeKey);
      database.SetImageProperty(1, barcodeKey, "4711");
      Assert.Equal(2, database.GetImageProperty(1, "SeparatorCount"));
      Assert.Equal(true, database.GetImageProperty(1, "IsSeparator"));

      // clearing the form leaves the barcode separating; clearing that too ends the separation
      JobSeparationFilterManager.DecreaseSeparatorkeyReference(database, 1, formKey);
      database.SetImageProperty(1, formKey, null);
      Assert.Equal(true, database.GetImageProperty(1, "IsSeparator"));
      JobSeparationFilterManager.DecreaseSeparatorkeyReference(database, 1, barcodeKey);
      database.SetImageProperty(1, barcodeKey, null);
      JobSeparationFilterManager.DecreaseSeparatorkeyReference(database, 1, barcodeKey);

      Assert.Equal(0, database.GetImageProperty(1, "SeparatorCount"));
      Assert.Equal(false, database.GetImageProperty(1, "IsSeparator"));
      Assert.Null(database.GetImageProperty(0, "IsSeparator"));
    }
  }
}
