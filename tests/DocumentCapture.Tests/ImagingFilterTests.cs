using System;
using System.Linq;
using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.Imaging.Filter;
using Xunit;
using ZXing;
using ZXing.Common;

namespace DocumentCapture.Tests
{
  public class ImagingFilterTests
  {
    [Fact]
    public void EachRecognitionSettingCreatesItsFilterFromTheProgramFolder()
    {
      var settings = new IImageFilterSetting[] { new BlankPageFilterSetting(), new BarcodeFilterSetting(), new OcrFilterSetting(), new FormFilterSetting(), new PassportFilterSetting() };
      Assert.Equal(new[] { "BlankPageFilter", "OBRFilter", "OCRFilter", "FormFilter", "MRZFilter" }, settings.Select(s => s.CreateFilter().GetType().Name));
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
      var found = OBRFilter.Decode(gray, width, matrix.Height + 40, filter.GetFormats()).Single();
      Assert.Equal("DC-4711", found.Text);
      // The core casts the page's symbol type to int to name it (JobSeparationFilterManager.OutputBarcodeType).
      Assert.Equal(BarcodeSetting.ESDL_SYMBOLOGY_CODE128, new OBRFilter.BarcodeProperty(found, 0, 0).GetData("SymbolType"));

      filter.SetFilterProperty("AllType_Enabled", false);
      filter.SetFilterProperty("CODE128_Enabled", false);
      Assert.Empty(OBRFilter.Decode(gray, width, matrix.Height + 40, filter.GetFormats()));
    }

    [Fact]
    public void Barcode_ReadsDataMatrixNearCornerBesideQr()
    {
      // ZXing's Data Matrix detector looks round the middle of the page only; here the code is
      // at the top right, with a QR code beside it, and its box is on the page.
      int width = 800, height = 1000;
      byte[] gray = Enumerable.Repeat((byte)255, width * height).ToArray();
      foreach (var (format, text, left) in new[] { (BarcodeFormat.DATA_MATRIX, "DM-LOT-0815", 660), (BarcodeFormat.QR_CODE, "QR-4711", 480) })
      {
        var matrix = new MultiFormatWriter().encode(text, format, 120, 120);
        for (int y = 0; y < matrix.Height; y++)
          for (int x = 0; x < matrix.Width; x++)
            if (matrix[x, y]) gray[(y + 20) * width + x + left] = 0;
      }

      var found = OBRFilter.Decode(gray, width, height, new OBRFilter().GetFormats()).Select(r => new OBRFilter.BarcodeProperty(r, 0, 0)).ToList();
      Assert.Equal(new[] { "DM-LOT-0815 4096", "QR-4711 256" }, found.Select(p => p.GetData("Text") + " " + p.GetData("SymbolType")).OrderBy(t => t));
      Assert.InRange(((DcRectangle)found.Single(p => (int)p.GetData("SymbolType") == 4096).GetData("Rectangle")).X, 660, 780);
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
    public void Ocr_KeepsOnlyTheJobsCharacterTypes()
    {
      var setting = new OcrFilterSetting();
      Assert.Equal("Inv No. 42-a", ((OCRFilter)setting.CreateFilter()).FilterText("Inv No. 42-a"));
      setting.OcrSettings.TargetCharacter = OcrTargetCharacter.CapitalAlphabet | OcrTargetCharacter.Numeric;
      Assert.Equal("I N 42", ((OCRFilter)setting.CreateFilter()).FilterText("Inv No. 42-a"));
    }

    [Fact]
    public void Encoder_WritesTheOfferedFormatsOnly()
    {
      var manager = new FileEncodeManager();
      foreach (var format in new[] { SaveFormat.BMP, SaveFormat.JPEG, SaveFormat.JPEG2000, SaveFormat.TIFF, SaveFormat.MultiTiff, SaveFormat.PDF })
        Assert.NotNull(manager.CreateEncoder(new SaveSetting { Format = format }));
      Assert.Equal(85, manager.CreateEncoderUI(SaveFormat.JPEG).Settings.GetValue("Quality"));
      Assert.Null(manager.CreateEncoderUI(SaveFormat.TIFF));
    }
  }
}
