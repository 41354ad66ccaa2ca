using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mivolix.Action;
using Mivolix.Action.Print;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>
  /// PrintActionImpl printing through Mono's printing to CUPS (Debian: cups, printer-driver-cups-pdf),
  /// whose printer "PDF" writes each job as a PDF file into ~/PDF.
  /// </summary>
  public class PrintActionTests
  {
    private static void Shell(string command)
    {
      Process.Start(new ProcessStartInfo("/bin/sh", "-c \"" + command + "\"") { UseShellExecute = false }).WaitForExit();
    }

    private static string Page(string dir, string name, string text)
    {
      string path = Path.Combine(dir, name);
      using (var bmp = new Bitmap(850, 1100))
      using (var g = Graphics.FromImage(bmp))
      {
        bmp.SetResolution(100, 100);
        g.Clear(Color.White);
        g.DrawString(text, new Font(FontFamily.GenericSansSerif, 40), Brushes.Black, 100, 100);
        bmp.Save(path, ImageFormat.Png);
      }
      return path;
    }

    [Fact]
    public void DoAction_PrintsBothFilesAsTwoPagesOnTheNamedPrinter()
    {
      Shell("lpstat -r | grep -q 'is running' || cupsd; sleep 1; lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd -E");
      string output = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PDF");
      Directory.CreateDirectory(output);
      var before = Directory.GetFiles(output, "*.pdf");
      string dir = ActionTestSupport.NewFolder();
      var action = new PrintActionImpl { Name = "PDF" };
      action.AddFile(new TestFileInfo(Page(dir, "one.png", "page one")));
      action.AddFile(new TestFileInfo(Page(dir, "two.png", "page two")));
      action.DoAction();

      string printed = null;
      for (int i = 0; i < 300 && printed == null; i++)
      {
        Thread.Sleep(100);
        printed = Directory.GetFiles(output, "*.pdf").Except(before).FirstOrDefault();
      }
      Assert.NotNull(printed);
      Thread.Sleep(1000);
      Assert.Equal(2, Regex.Matches(Encoding.ASCII.GetString(File.ReadAllBytes(printed)), @"/Type\s*/Page[^s]").Count);
    }

    [Fact]
    public void DoAction_RefusesAPrinterThatIsNotInstalled()
    {
      var action = new PrintActionImpl { Name = "NoSuchPrinter" };
      action.AddFile(new TestFileInfo(Page(ActionTestSupport.NewFolder(), "one.png", "page one")));
      Assert.Throws<ActionException>(() => action.DoAction());
    }
  }
}
