using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Mivolix.Imaging.Filter;
using Mivolix.Imaging.IO;
using Xunit;
using ZXing;
using ZXing.Common;

namespace DocumentCapture.Tests
{
  public class ImagingFilterTests
  {
    /// <summary>
    /// The program's output folder, where the build puts every filter and encoder DLL.
    /// </summary>
    private static readonly string ProgramFolder = Path.GetFullPath(Path.Combine(
      Path.GetDirectoryName(new Uri(typeof(ImagingFilterTests).Assembly.CodeBase).LocalPath), "..", "..", "..", "..", "bin", "Debug"));

    [Theory]
    [InlineData("MRZFilter.dll", "Mivolix.Imaging.Filter.MRZFilter")]
    [InlineData("OCRFilter.dll", "Mivolix.Imaging.Filter.OCRFilter")]
    [InlineData("FormFilter.dll", "Mivolix.Imaging.Filter.FormFilter")]
    [InlineData("BlankPageFilter.dll", "Mivolix.Imaging.Filter.BlankPageFilter")]
    [InlineData("OBRFilter.dll", "Mivolix.Imaging.Filter.OBRFilter")]
    [InlineData("ImageEncoder.dll", "Mivolix.Imaging.IO.FileEncoderFactory2")]
    public void LoaderCreatesEachModuleFromTheProgramFolder(string file, string className)
    {
      // What ProjectUtility.CreateInstance does: load the file from the program's folder and
      // create the class by name.
      object instance = Assembly.LoadFile(Path.Combine(ProgramFolder, file)).CreateInstance(className);
      Assert.True(instance is IImageFilter || instance is IFileEncoderFactory2, className);
    }

    [Fact]
    public void BlankPage_HigherLevelAcceptsMoreInk()
    {
      // 0.1 % dark pixels: blank at High and Medium, not at Low; Off never finds a blank page.
      Assert.False(BlankPageFilter.IsBlank(1000, 1000000, 1));
      Assert.True(BlankPageFilter.IsBlank(1000, 1000000, 2));
      Assert.True(BlankPageFilter.IsBlank(1000, 1000000, 3));
      Assert.False(BlankPageFilter.IsBlank(0, 1000000, 0));
    }

    [Fact]
    public void Barcode_ReadsOnlyEnabledTypes()
    {
      var matrix = new MultiFormatWriter().encode("DC-4711", BarcodeFormat.CODE_128, 300, 80);
      byte[] gray = new byte[(matrix.Width + 40) * (matrix.Height + 40)];
      int width = matrix.Width + 40;
      for (int i = 0; i < gray.Length; i++) gray[i] = 255;
      for (int y = 0; y < matrix.Height; y++)
        for (int x = 0; x < matrix.Width; x++)
          if (matrix[x, y]) gray[(y + 20) * width + x + 20] = 0;

      var filter = new OBRFilter();
      Assert.Equal("DC-4711", OBRFilter.Decode(gray, width, matrix.Height + 40, filter.GetFormats()).Single().Text);

      filter.SetFilterProperty("AllType_Enabled", false);
      filter.SetFilterProperty("CODE128_Enabled", false);
      Assert.Empty(OBRFilter.Decode(gray, width, matrix.Height + 40, filter.GetFormats()));
    }

    [Fact]
    public void Form_MatchesSameLayoutInOtherShadeAndNotAnother()
    {
      // A form with a dark band at the top; its scan is lighter overall, another form has the
      // band at the bottom.
      byte[] Page(int bandTop, byte paper, byte ink)
      {
        var page = new byte[200 * 300];
        for (int y = 0; y < 300; y++)
          for (int x = 0; x < 200; x++)
            page[y * 200 + x] = y >= bandTop && y < bandTop + 40 ? ink : paper;
        return page;
      }
      double[] form = FormFilter.GetFeature(Page(20, 250, 10), 200, 300);
      double[] scan = FormFilter.GetFeature(Page(20, 230, 60), 200, 300);
      double[] other = FormFilter.GetFeature(Page(240, 250, 10), 200, 300);

      Assert.True(FormFilter.Similarity(scan, form) > 0.9);
      Assert.True(FormFilter.Similarity(other, form) < 0.6);
      // Read back to front, the upside-down page is the form again.
      Assert.True(FormFilter.Similarity(Enumerable.Reverse(other).ToArray(), form) > 0.9);
    }

    [Fact]
    public void Ocr_KeepsOnlyEnabledCharacterTypes()
    {
      var filter = new OCRFilter();
      Assert.Equal("Inv No. 42-a", filter.FilterText("Inv No. 42-a"));
      filter.SetFilterProperty("AllCharacterType_Enabled", false);
      filter.SetFilterProperty("SmallAlphabetType_Enabled", false);
      filter.SetFilterProperty("SymbolCharacter_Enabled", false);
      Assert.Equal("I N 42", filter.FilterText("Inv No. 42-a"));
    }

    [Fact]
    public void Encoder_WritesTheOfferedFormatsOnly()
    {
      var factory = new FileEncoderFactory2();
      foreach (var mime in new[] { "image/bmp", "image/jpeg", "image/tiff", "application/vnd.dcp.mtiff", "application/pdf" })
        Assert.NotNull(factory.CreateEncoder(mime));
      Assert.Null(factory.CreateEncoder("image/jp2"));
      Assert.False(factory.ValidateEncoder("application/vnd.openxmlformats-officedocument.wordprocessingml.document", IntPtr.Zero));
      Assert.Equal(85, factory.CreateEncoderUI("image/jpeg").Settings.GetValue("Quality"));
      Assert.Null(factory.CreateEncoderUI("image/tiff"));
    }
  }
}
