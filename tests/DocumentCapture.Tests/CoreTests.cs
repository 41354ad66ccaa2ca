using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using DocumentCaptureCore;
using DocumentCaptureCore.GlobalSettings;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>
  /// The core tests change process-wide state (the user's settings folder, the default culture),
  /// so they run alone.
  /// </summary>
  [CollectionDefinition("Core", DisableParallelization = true)]
  public class CoreCollection
  {
  }

  /// <summary>
  /// DocumentCaptureCore's jobs: job files, file naming, the option INI and the job-runner IPC
  /// channel.
  /// </summary>
  [Collection("Core")]
  public class CoreTests : IDisposable
  {
    private readonly string dir = Path.Combine(Path.GetTempPath(), "CoreTests_" + Guid.NewGuid().ToString("N"));

    public CoreTests()
    {
      Directory.CreateDirectory(dir);
    }

    public void Dispose()
    {
      try { Directory.Delete(dir, true); } catch { }
    }

    [Fact]
    public void ProjectInfo_SavedJobLoadsBackWithItsSettings()
    {
      var typeId = Guid.NewGuid();
      var job = new ProjectInfo { Name = "Invoices", Description = "Monthly invoices", OrderHint = 4, JobIconIndex = 2 };
      job.Action = new ActionProject { TypeId = typeId, Uid = Guid.NewGuid() };
      job.ScanProfile.Resolution = 300;
      job.ScanProfile.ImageType = ImageType.Gray;
      job.ScanProfile.SaveSettings.Format = SaveFormat.PDF;
      job.ScanProfile.SaveSettings.TargetFolderIndex = TargetFolderIndex.Custom;
      job.ScanProfile.SaveSettings.TargetFolder = Path.Combine(dir, "out");
      job.ScanProfile.SaveSettings.FileNamingScheme = new FileNamingScheme();
      job.ScanProfile.SaveSettings.FileNamingScheme.Add(new FixedStringCharacterNamingItem("INV", false));
      job.ScanProfile.SaveSettings.FileNamingScheme.Add(new CounterCharacterNamingItem(4, 7));
      string file = Path.Combine(dir, "invoices.plg");

      job.Save(file);
      var loaded = new ProjectInfo(file, false);

      Assert.Equal("Invoices", loaded.Name);
      Assert.Equal("Monthly invoices", loaded.Description);
      Assert.Equal(job.Uid, loaded.Uid);
      Assert.Equal(typeId, loaded.Action.TypeId);
      Assert.Equal(4, loaded.OrderHint);
      Assert.Equal(2, loaded.JobIconIndex);
      Assert.Equal(300, loaded.ScanProfile.Resolution);
      Assert.Equal(ImageType.Gray, loaded.ScanProfile.ImageType);
      Assert.Equal(SaveFormat.PDF, loaded.ScanProfile.SaveSettings.Format);
      Assert.Equal(Path.Combine(dir, "out"), loaded.ScanProfile.SaveSettings.GetSaveFolder());
      Assert.Equal("INV0007", loaded.ScanProfile.SaveSettings.FileNamingScheme.ToString());
    }

    [Fact]
    public void FileNameGenerator_NamesFromDateAndCounterAndSkipsTakenNumbers()
    {
      var setting = new SaveSetting
      {
        Format = SaveFormat.PDF,
        TargetFolderIndex = TargetFolderIndex.Custom,
        TargetFolder = dir,
        FileNamingScheme = new FileNamingScheme(),
      };
      setting.FileNamingScheme.Add(new DateTimeCharacterNamingItem(DateTime.Now, DateFormat.YYYYMMDD, TimeFormat.None, DateSeparatorFormat.None));
      setting.FileNamingScheme.Add(new CounterCharacterNamingItem(3, 1));
      var generator = FileEncodeManager.CreateFileNameGenerator(setting, null);
      string date = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

      string first = generator.CreateFileName(0);
      File.WriteAllText(first + ".pdf", "taken");
      string second = generator.CreateFileName(0);

      Assert.Equal(Path.Combine(dir, date + "_001"), first);
      Assert.Equal(Path.Combine(dir, date + "_002"), second);
    }

    [Fact]
    public void PDFEncodeManager_MergesTheStreamsIntoOnePdf()
    {
      var files = new[] { Path.Combine(dir, "front.pdf"), Path.Combine(dir, "back.pdf") };
      foreach (var (file, pages) in new[] { (files[0], 2), (files[1], 1) })
      {
        using (var doc = new PdfSharp.Pdf.PdfDocument())
        {
          for (int i = 0; i < pages; i++)
          {
            doc.AddPage();
          }
          doc.Save(file);
        }
      }
      var setting = new SaveSetting { Format = SaveFormat.PDF };
      int lastProgress = 0;

      PDFEncodeManager.Merge(setting, files, Path.Combine(dir, "merged"), (s, e) => lastProgress = e.ProgressPercentage);

      using (var merged = PdfSharp.Pdf.IO.PdfReader.Open(Path.Combine(dir, "merged.pdf"), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
      {
        Assert.Equal(3, merged.PageCount);
      }
      Assert.Equal(100, lastProgress);
    }

    [Fact]
    public void LogHelper_WritesTheJobIndexFileFromPageProperties()
    {
      var pages = new InnerImageDB(new System.Collections.Generic.List<string> { Path.Combine(dir, "p1.jpg"), Path.Combine(dir, "p2.jpg") }, false);
      pages.SetImageProperty(0, "JobName", "Invoices");
      pages.SetImageProperty(0, "User.Barcode.Text", "INV-1");
      pages.SetImageProperty(1, "JobName", "Invoices");
      pages.SetImageProperty(1, "User.Barcode.Text", "say \"hi\"");
      var setting = new LogOutputSetting { CreateLog = true, LogFormat = LogOutputSetting.LogFormatIndex.CSV };
      setting.AddIndex("JobName", "Job name", "Job");
      setting.AddIndex("User.Barcode.Text", "Barcode", "Code");

      LogHelper.OutputIndexInfoPerJob(setting, dir, pages);

      string[] index = Directory.GetFiles(dir, "*.csv");
      Assert.Single(index);
      Assert.Equal(new[] { "\"Job\",\"Code\"", "\"Invoices\",\"INV-1\"", "\"Invoices\",\"say \"\"hi\"\"\"" }, File.ReadAllLines(index[0]));
    }

    [Fact]
    public void LogOutputSetting_SavedAndLoadedBack_KeepsEachIndexElement()
    {
      var setting = new LogOutputSetting();
      setting.AddIndex("User.Passport.Text", "Passport", "Name", "Surname");
      var document = new IniDocument();
      string schemeFile = Path.Combine(dir, "log.ini");

      setting.Save(document, "LogOutputSettings", schemeFile);
      var loaded = new LogOutputSetting();
      loaded.Load(document, "LogOutputSettings", schemeFile);

      Assert.Equal("Surname", loaded.GetIndexList()[0].Element);
    }

    [Fact]
    public void OcrSetting_SavedUnderAnEmptyRootKey_LoadsBackUnderIt()
    {
      string file = Path.Combine(dir, "ocr.ini");
      new OcrSetting { DetectAllArea = true, FontType = OcrFontType.OCRA }.Save(file, string.Empty);

      var loaded = new OcrSetting(file, string.Empty);

      Assert.True(loaded.DetectAllArea);
      Assert.Equal(OcrFontType.OCRA, loaded.FontType);
    }

    [Fact]
    public void PassportFilterSetting_NameFieldWithoutGivenNames_StillWritesTheLaterFields()
    {
      var pages = new InnerImageDB(new System.Collections.Generic.List<string> { Path.Combine(dir, "p1.jpg") }, false);
      var id = Guid.NewGuid();
      var match = PassportFilterSetting.GetMatch("P<UTOABCDEFGHIJKLMNOPQRSTUVWXYZABCDEFGHIJKLM"
                                                 + "L898902C36UTO7408122F1204159ZE184226B<<<<<10");

      new PassportFilterSetting().OutputElements(pages, 0, "File", match, id);

      Assert.Equal("L898902C3", pages.GetImageProperty(0, "File." + id + ".00.Passport_PassportNumber"));
      Assert.Equal("120415", pages.GetImageProperty(0, "File." + id + ".00.Passport_DateOfExpiry"));
      Assert.Equal("", pages.GetImageProperty(0, "File." + id + ".00.Passport_Givennames"));
    }

    [Fact]
    public void FileFormatSetting_PdfPasswordsTurnedToTheExportKey_ReadBack()
    {
      var setting = new FileFormatSetting();
      setting.SetData(SaveFormat.PDF, "OpenEncryptPassword", "open-secret");

      setting.DecryptDpapiToHardcodedKey();

      Assert.Equal("open-secret", setting.GetData(SaveFormat.PDF, "OpenEncryptPassword", string.Empty));
    }

    [Fact]
    public void InnerImageDB_ReordersAPlainFileList()
    {
      var files = new System.Collections.Generic.List<string> { Path.Combine(dir, "p1.jpg"), Path.Combine(dir, "p2.jpg") };
      var pages = new InnerImageDB(files, false);

      Assert.True(pages.ApplyOrderModifier(new System.Collections.Generic.List<int> { 1, 0 }));
      Assert.Equal(new[] { Path.Combine(dir, "p2.jpg"), Path.Combine(dir, "p1.jpg") }, files);
    }

    [Fact]
    public void FastBatch_MergesThePdfPagesWithoutAProgressCallback()
    {
      var files = new System.Collections.Generic.List<string> { Path.Combine(dir, "page1.pdf"), Path.Combine(dir, "page2.pdf") };
      foreach (string file in files)
      {
        using (var doc = new PdfSharp.Pdf.PdfDocument())
        {
          doc.AddPage();
          doc.Save(file);
        }
      }
      var job = new ProjectInfo { Name = "Batch" };
      job.ScanProfile.SaveSettings.Format = SaveFormat.PDF;
      job.ScanProfile.SaveSettings.TargetFolderIndex = TargetFolderIndex.Custom;
      job.ScanProfile.SaveSettings.TargetFolder = Path.Combine(dir, "out");
      job.ScanProfile.SaveSettings.FileNamingScheme = new FileNamingScheme();
      job.ScanProfile.SaveSettings.FileNamingScheme.Add(new FixedStringCharacterNamingItem("Batch", false));
      var device = new DeviceInfo();
      device.SetModelId(1);
      var context = new JobContext(IntPtr.Zero, device, job);

      typeof(JobRunnerImpl).GetMethod("GenerateFastBatchResult", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
        .Invoke(null, new object[] { context, files, new InnerImageDB(files, false) });

      using (var merged = PdfSharp.Pdf.IO.PdfReader.Open(Path.Combine(dir, "out", "Batch.pdf"), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
      {
        Assert.Equal(2, merged.PageCount);
      }
    }

    [Fact]
    public void DocumentCaptureOption_ReadsCultureAndSilentModeFromTheOptionIni()
    {
      string ini = Path.Combine(DocumentCaptureCore.Utility.GetApplicationPath(), "DocumentCapture.Option.ini");
      var culture = CultureInfo.DefaultThreadCurrentCulture;
      var uiCulture = CultureInfo.DefaultThreadCurrentUICulture;
      File.WriteAllText(ini, "[OS]\r\nCultureInfo=de-DE\r\n[Job]\r\nIsSilent=1\r\n");
      try
      {
        var option = new DocumentCaptureOption();
        option.ApplyCultureInfo();

        Assert.True(option.IsSilentProgress());
        Assert.Equal("de-DE", CultureInfo.DefaultThreadCurrentCulture.Name);
        Assert.Equal("de-DE", CultureInfo.DefaultThreadCurrentUICulture.Name);
      }
      finally
      {
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = uiCulture;
        File.Delete(ini);
      }
    }

    /// <summary>
    /// A 24-bit BMP of the given size and pixels per metre; a negative height is a top-down file.
    /// </summary>
    private string WriteBmp(string name, int width, int height, int xPelsPerMeter, int yPelsPerMeter)
    {
      int stride = (width * 3 + 3) / 4 * 4;
      int size = stride * Math.Abs(height);
      string file = Path.Combine(dir, name);
      using (var w = new BinaryWriter(File.Create(file)))
      {
        w.Write((ushort)0x4D42); w.Write(54 + size); w.Write(0); w.Write(54);
        w.Write(40); w.Write(width); w.Write(height); w.Write((ushort)1); w.Write((ushort)24);
        w.Write(0); w.Write(size); w.Write(xPelsPerMeter); w.Write(yPelsPerMeter); w.Write(0); w.Write(0);
        w.Write(new byte[size]);
      }
      return file;
    }

    private static object Field(object owner, string name)
    {
      return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    private static void WaitUntilBlocked(Thread thread)
    {
      while ((thread.ThreadState & System.Threading.ThreadState.WaitSleepJoin) == 0)
      {
        Thread.Sleep(10);
      }
    }

    [Fact]
    public void ImageDatabase_ClearWhileTheThumbnailThreadIsAboutToLookUpItsPage_Returns()
    {
      var db = new ImageDatabase();
      Assert.True(db.AddImage(WriteBmp("page.bmp", 4, 4, 3780, 3780)));
      object cacheLock = Field(Field(db, "cacheMgr"), "lockObject");
      Thread clear = new Thread(db.Clear) { IsBackground = true };
      Monitor.Enter(cacheLock);
      try
      {
        // The thumbnail thread takes its wake signal and then stops on the cache lock, just
        // before it looks its page up.
        db.GetCachedThumbnailAsync(0);
        object worker = Field(db, "thumnailWorker");
        var wake = (AutoResetEvent)Field(worker, "wakeEvent");
        while (wake.WaitOne(0))
        {
          wake.Set();
          Thread.Sleep(10);
        }
        WaitUntilBlocked((Thread)Field(worker, "thumbnailThread"));
        clear.Start();
        WaitUntilBlocked(clear);
      }
      finally
      {
        Monitor.Exit(cacheLock);
      }

      Assert.True(clear.Join(10000));
      Assert.Equal(0, db.ItemCount);
    }

    /// <summary>
    /// A page handed to pre-compression that, when the compressor first asks for its file name,
    /// waits for the go signal and then looks the name up in the database as its pages do.
    /// </summary>
    private sealed class PausingPage : Mivolix.Imaging.IO.IImageFile
    {
      public ImageDatabase Database;
      public readonly ManualResetEventSlim Reading = new ManualResetEventSlim();
      public readonly ManualResetEventSlim Go = new ManualResetEventSlim();
      public string FileName { get { Reading.Set(); Go.Wait(); return Database.GetImageFile(0).FileName; } }
      public Mivolix.DocumentCaptureCore.ImagingCore.IBitmapImage GetBitmap() => null;
      public object GetProperty(string keyword) => null;
      public System.Collections.Generic.IEnumerable<string> GetPropertyKeys() => new string[0];
      public Mivolix.DocumentCaptureCore.ImagingCore.DcSize ImageSize => default(Mivolix.DocumentCaptureCore.ImagingCore.DcSize);
      public float ResolutionX => 0;
      public float ResolutionY => 0;
      public Mivolix.DocumentCaptureCore.ImagingCore.DcPixelFormats PixelFormat => Mivolix.DocumentCaptureCore.ImagingCore.DcPixelFormats.DontCare;
      public string CompressedJpegFileName => string.Empty;
      public int CompressedJpegQuality => 0;
      public bool CompressedJpegIsProgressive => false;
      public bool CompressedJpegHasICCProfile => false;
    }

    [Fact]
    public void ImageDatabase_ClearWhilePreCompressionIsAboutToLookUpItsPage_Returns()
    {
      var db = new ImageDatabase();
      Assert.True(db.AddImage(WriteBmp("page.bmp", 4, 4, 3780, 3780)));
      var page = new PausingPage { Database = db };
      db.StartPreJpegCompression(80, false, false);
      db.JpegCompressQueue.PushBackQueue(new JpegCompressTask(page));
      Thread clear = new Thread(db.Clear) { IsBackground = true };

      page.Reading.Wait();
      clear.Start();
      WaitUntilBlocked(clear);
      page.Go.Set();

      Assert.True(clear.Join(10000));
      Assert.Equal(0, db.ItemCount);
    }

    [Fact]
    public void ImageDatabase_SetImageOnAPageLoadedFromTheUsersFile_TakesTheNewFile()
    {
      var db = new ImageDatabase();
      string original = WriteBmp("scan.bmp", 4, 4, 3780, 3780);
      Assert.True(db.AddImage(original));
      string restored = WriteBmp("undo.bmp", 4, 4, 3780, 3780);

      db.SetImage((Guid)db.GetImageProperty(0, "Id"), restored, true);

      Assert.Equal(restored, db.GetImageFile(0).FileName);
      Assert.True(File.Exists(original));
    }

    [Fact]
    public void ImageDatabase_PageWithDifferentHorizontalAndVerticalDpi_ReportsEachOnItsAxis()
    {
      var db = new ImageDatabase();
      Assert.True(db.AddImage(WriteBmp("fax.bmp", 4, 4, 7874, 3937)));

      Assert.Equal(200f, db.GetResolutionX(0), 0);
      Assert.Equal(100f, db.GetResolutionY(0), 0);
    }

    [Fact]
    public void ImageDatabase_TopDownBitmap_HasAPositiveHeight()
    {
      var db = new ImageDatabase();
      Assert.True(db.AddImage(WriteBmp("topdown.bmp", 4, -3, 3780, 3780)));

      Assert.Equal(3, db.GetImageSize(0).Height);
    }

    /// <summary>
    /// The job-runner channel is registered with channel security on, which Mono's IPC channel
    /// (a unix socket) cannot give, so the channel test runs on .NET Framework only.
    /// </summary>
    public sealed class SecureIpcFactAttribute : FactAttribute
    {
      public SecureIpcFactAttribute()
      {
        if (Type.GetType("Mono.Runtime") != null)
        {
          Skip = "Mono's IPC channel is not securable; JobChannelServer/Client register theirs with security on";
        }
      }
    }

    [SecureIpcFact]
    public void JobChannelClient_ReachesAServerInTheSameProcess()
    {
      string port = "CoreTests" + Process.GetCurrentProcess().Id;
      using (var server = new JobChannelServer())
      using (var client = new JobChannelClient())
      {
        Assert.True(server.CreateServer(port));
        JobChannel.CreateObject(port).IsRunning = true;

        Assert.True(client.TryConnect(port));
      }
      using (var client = new JobChannelClient())
      {
        Assert.False(client.TryConnect(port + "_none"));
      }
    }
  }
}
