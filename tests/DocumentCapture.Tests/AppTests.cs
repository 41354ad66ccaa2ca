using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>
  /// The parts of DocumentCapture.exe that touch no WPF type: the scanner buttons' job mapping.
  /// </summary>
  public partial class AppTests
  {
    private static readonly Assembly App = Assembly.Load("DocumentCapture");

    private static object NewSerializer()
    {
      return Activator.CreateInstance(App.GetType("DocumentCapture.JobListSerializer", true), true);
    }

    internal static object Call(object target, string method, params object[] args)
    {
      var type = target as Type ?? target.GetType();
      var flags = BindingFlags.Public | BindingFlags.NonPublic | (target is Type ? BindingFlags.Static : BindingFlags.Instance);
      try
      {
        return type.GetMethod(method, flags).Invoke(target is Type ? null : target, args);
      }
      catch (TargetInvocationException e)
      {
        throw e.InnerException;
      }
    }


    private static object NewEventManager(DeviceInfo device)
    {
      var table = Activator.CreateInstance(App.GetType("DocumentCapture.EventIdTable", true), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { device }, null);
      return Activator.CreateInstance(App.GetType("DocumentCapture.DeviceEventManager", true), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
        new object[] { table, device.DriverInfo.Name, device.EventType, device.ModelId }, null);
    }

    private static object[] Events(object manager)
    {
      return ((IEnumerable)manager.GetType().GetProperty("Events").GetValue(manager)).Cast<object>().ToArray();
    }

    [Fact]
    public void ButtonMapping_IsSavedAndReadBackPerDevice()
    {
      var device = new DeviceInfo { DriverInfo = new DriverProperty("App Test Scanner", 1, 0, false), EventType = ScannerEventType.Job_Registration, EventCount = 3 };
      var mappingFile = SpecialPath.EventMappingFile;
      var existing = File.Exists(mappingFile) ? File.ReadAllBytes(mappingFile) : null;
      try
      {
        var manager = NewEventManager(device);
        var events = Events(manager);
        // A job-registration scanner has one event per job button: 201, 202, 203.
        Assert.Equal(new[] { 201, 202, 203 }, events.Select(e => (int)e.GetType().GetProperty("Id").GetValue(e)).ToArray());

        var job = new ProjectInfo { Id = 702 };
        Call(manager, "SetProject", events[1], job);
        Call(manager, "Save");

        var reloaded = NewEventManager(device);
        var found = (Array)Call(reloaded, "FindEventsForProject", job);
        Assert.Single(found.Cast<object>());
        Assert.Equal(202, (int)found.GetValue(0).GetType().GetProperty("Id").GetValue(found.GetValue(0)));
        Assert.Equal(702, (int)Call(reloaded, "GetMappedProjectId", Events(reloaded)[1]));
      }
      finally
      {
        if (existing != null) File.WriteAllBytes(mappingFile, existing); else if (File.Exists(mappingFile)) File.Delete(mappingFile);
      }
    }

    [Fact]
    public void EventFile_WithoutAJobList_LoadsWithNoJobs()
    {
      var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".plg");
      File.WriteAllText(file, "[Event]\r\nEventID=3000\r\n");
      try
      {
        var info = Activator.CreateInstance(App.GetType("DocumentCapture.EventInfo", true), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
          new object[] { file, 0 }, null);
        Assert.Equal(3000, (int)info.GetType().GetProperty("Id").GetValue(info));
        Assert.Empty(((IEnumerable)info.GetType().GetProperty("SupportedProjectIds").GetValue(info)).Cast<object>());
      }
      finally
      {
        File.Delete(file);
      }
    }

    [Fact]
    public void BarcodeTypes_ATypeClearedStaysClearedWhenAllTypesIsUnticked()
    {
      var model = new BarcodeSettingsViewModel(new BarcodeSetting()) { DetectAllBarcodeTypes = true };
      model.EanEnabled = false;
      model.DetectAllBarcodeTypes = false;
      Assert.False(model.EanEnabled);
      Assert.True(model.QrEnabled);
    }

    [Fact]
    public void PageCounter_OfTheSecondSaveSetting_IsKeptInTheSecondSaveSetting()
    {
      var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".plg");
      var job = new ProjectInfo { Name = "Two streams" };
      job.ScanProfile.SaveSettings.FileNamingScheme = new FileNamingScheme();
      job.ScanProfile.SaveSettings.FileNamingScheme.Add(new CounterCharacterNamingItem(4, 1));
      job.ScanProfile.SaveSettings2 = new SaveSetting { FileNamingScheme = new FileNamingScheme() };
      job.ScanProfile.SaveSettings2.FileNamingScheme.Add(new CounterCharacterNamingItem(4, 20) { SaveCounter = true });
      try
      {
        job.Save(file);
        ApplicationUtility.SavePageCounterIfRequired(new ProjectInfo(file, false), file);

        var saved = new ProjectInfo(file, false);
        Assert.Equal("0001", saved.ScanProfile.SaveSettings.FileNamingScheme.ToString());
        Assert.Equal("0021", saved.ScanProfile.SaveSettings2.FileNamingScheme.ToString());
      }
      finally
      {
        File.Delete(file);
        var dir = Path.Combine(Path.GetDirectoryName(file), job.Uid.ToString());
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
      }
    }

    [Fact]
    public void DuplicateName_OfANameWithABrace_IsTheNameWithTheNextNumber()
    {
      var model = new UserIndexSettingsWindowViewModel(new LogSetting(), new UserIndexSetting());
      Assert.Equal("Total {net}(1)", model.getDuplicateName("Total {net}"));
    }
  }
}
