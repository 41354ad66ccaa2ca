using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DocumentCaptureCore;
using Mivolix.Action;
using Mivolix.Action.OpenFolder;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>
  /// The Folder destination (OpenFolderAction.dll) as the host creates, runs, exports and imports it.
  /// </summary>
  public class FolderActionTests
  {
    private static readonly Guid FolderTypeId = new Guid("10EF8CE2-EF9C-479e-8A2E-83EA3265CDFA");

    private static ActionStore NewStore(string location)
    {
      return new ActionStore(Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi"), 0) { Location = location };
    }

    [Fact]
    public void Job_SendsItsTwoPagesIntoItsSubFolderUnderTheTargetFolder()
    {
      var device = new DeviceInfo { DriverInfo = new DriverProperty("Folder Test Scanner", 1, 0, false), ModelDependency = true };
      device.SetModelId(0x4f46);
      string dir = ActionTestSupport.NewFolder(), save = Path.Combine(dir, "Scans"), target = Path.Combine(dir, "Target");
      try
      {
        // The Folder action saved in the device's store, where the job runner reads it back.
        var saved = new OpenFolderActionImpl { Name = "To target", TargetFolder = target };
        NewStore(Path.Combine(SpecialPath.GetDeviceDirectory(device), "actions")).Update(FolderTypeId, new IAction[] { saved });
        var job = new ProjectInfo { Action = new ActionProject(saved) };
        job.ScanProfile.SaveSettings.TargetFolderIndex = TargetFolderIndex.Custom;
        job.ScanProfile.SaveSettings.TargetFolder = save;
        // The save step wrote two pages into the job's separation folder.
        var encoder = new FileEncodeManager();
        Directory.CreateDirectory(Path.Combine(save, "Batch1"));
        encoder.AddFileName(ActionTestSupport.WriteFile(Path.Combine(save, "Batch1"), "p1.pdf", "page one"));
        encoder.AddFileName(ActionTestSupport.WriteFile(Path.Combine(save, "Batch1"), "p2.pdf", "page two"));

        var files = (FilesDatabase)typeof(JobRunnerImpl).GetMethod("CreateFileDatabase", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { encoder, job.ScanProfile.SaveSettings });
        typeof(JobRunnerImpl).GetMethod("DoAction", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new JobContext(IntPtr.Zero, device, job), files.Files });

        Assert.Equal("page one", File.ReadAllText(Path.Combine(target, "Batch1", "p1.pdf")));
        Assert.Equal("page two", File.ReadAllText(Path.Combine(target, "Batch1", "p2.pdf")));
      }
      finally
      {
        Directory.Delete(dir, true);
        string deviceDir = SpecialPath.GetDeviceDirectory(device);
        if (Directory.Exists(deviceDir)) Directory.Delete(deviceDir, true);
      }
    }

    [Fact]
    public void ExportAndImport_KeepTheNetworkFolderPassword()
    {
      string location = ActionTestSupport.NewFolder();
      var saved = new OpenFolderActionImpl { Name = "Share", TargetFolder = @"\\server\scans", UserName = "scan", Password = "share-pw-1" };
      NewStore(location).Update(FolderTypeId, new IAction[] { saved });
      string file = Path.Combine(location, saved.Id + ".xml");
      Func<IAction> read = () => NewStore(location).CreateAction(FolderTypeId, saved.Id);
      Assert.DoesNotContain("share-pw-1", File.ReadAllText(file));

      // The job-list export asks for a password for it and writes it in plain text into the
      // encrypted package; the import protects it again for the user.
      var provider = (IExportProtectionInfoProvider)read();
      Assert.True(provider.HasExportProtectionRequiredInfo(file));
      provider.DecryptForExport(file);
      Assert.Contains("<Password>share-pw-1</Password>", File.ReadAllText(file));
      ((IExportProtectionInfoProvider)read()).EncryptForImport(file);

      Assert.DoesNotContain("share-pw-1", File.ReadAllText(file));
      Assert.Equal("share-pw-1", ((OpenFolderActionImpl)read()).Password);
      Directory.Delete(location, true);
    }
  }
}
