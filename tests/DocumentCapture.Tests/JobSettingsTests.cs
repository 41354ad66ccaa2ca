using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using DocumentCaptureCore;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>
  /// Job settings of DocumentCapture.exe that touch no WPF type: the monitored-folder jobs that
  /// the Folder tab's job window (FolderJobSettingWindow) edits through FolderActionManager.
  /// </summary>
  public class JobSettingsTests
  {
    private static readonly Assembly App = Assembly.Load("DocumentCapture");

    private static object NewFolderActionManager()
    {
      // The manager lists the action types from the descriptors beside the program.
      Directory.CreateDirectory(SpecialPath.ActionExtensionsDir);
      return Activator.CreateInstance(App.GetType("DocumentCapture.FolderActionManager", true), true);
    }

    private static ProjectInfoBase[] Projects(object manager)
    {
      return ((IEnumerable)manager.GetType().GetProperty("Projects").GetValue(manager)).Cast<ProjectInfoBase>().ToArray();
    }

    /// <summary>
    /// The Folder tab saves each job of the job window as &lt;Uid&gt;.plg (AppSetting_FolderControl)
    /// and reloads the folder; the job comes back under its id, name and type, after the
    /// "take no action" entry.
    /// </summary>
    [Fact]
    public void FolderJob_SavedByTheFolderTab_IsReadBack()
    {
      var dir = Path.Combine(Path.GetTempPath(), "JobSettingsTests-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      try
      {
        var editor = NewFolderActionManager();
        AppTests.Call(editor, "LoadProjects", dir);
        var job = (ProjectInfoBase)AppTests.Call(editor, "CreateNewProject");
        job.Name = "Invoices";
        job.Description = "scanned invoices";
        foreach (var project in Projects(editor).Where(p => p.Uid != Guid.Empty))
        {
          project.Save(Path.Combine(dir, project.Uid + ".plg"));
        }

        var reader = NewFolderActionManager();
        AppTests.Call(reader, "LoadProjects", dir);
        var projects = Projects(reader);

        Assert.Equal(2, projects.Length);
        Assert.Equal(Guid.Empty, projects[0].Uid);
        Assert.Equal(700, projects[1].Id);
        Assert.Equal(job.Uid, projects[1].Uid);
        Assert.Equal("Invoices", projects[1].Name);
        Assert.Equal("scanned invoices", projects[1].Description);
        Assert.Equal((int)ProjectType.ActionOnly, projects[1].ProjectTypeMask);
      }
      finally
      {
        Directory.Delete(dir, true);
      }
    }

    /// <summary>
    /// A duplicated job takes the next free id of the folder-job range and a Uid of its own, so
    /// its file does not overwrite the source's.
    /// </summary>
    [Fact]
    public void FolderJob_Duplicate_TakesTheNextFreeIdAndItsOwnUid()
    {
      var manager = NewFolderActionManager();
      var first = (ProjectInfoBase)AppTests.Call(manager, "CreateNewProject");
      var copy = (ProjectInfoBase)AppTests.Call(manager, "DuplicateProject", first);

      Assert.Equal(700, first.Id);
      Assert.Equal(701, copy.Id);
      Assert.Equal(first.Name, copy.Name);
      Assert.NotEqual(first.Uid, copy.Uid);
    }
      /// <summary>
    /// The save step as the job window joins it: format, folder and a blank-page separation
    /// that makes a folder per document, set through the step's view models, saved with the
    /// job and read back; reopening the step selects them again.
    /// </summary>
    [Fact]
    public void SaveStep_SettingsReachTheSavedJobAndComeBack()
    {
      var dir = Path.Combine(Path.GetTempPath(), "JobSettingsTests-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      try
      {
        var job = new ProjectInfo { Name = "Invoices" };
        var save = new SaveSettingsControlViewModel(null) { IsJobSettingsMode = true, JobName = job.Name, SaveSettings = job.ScanProfile.SaveSettings };
        save.SelectedFormat = EnumInfoEx.Find(save.AvailableSaveFormats, (int)SaveFormat.PDF);
        save.TargetFolder = Path.Combine(dir, "out");
        var separation = new JobSeparationSettingsViewModel(
          new JobSeparationSetting(save.SaveSettings.JobSeparationSettings),
          save.FolderName,
          NameItemHelper.GetFolderNameSettings(save.SaveSettings.FileNamingScheme), null)
        {
          IsJobSettingsMode = true,
          SeparatorType = new GuidInfo(BlankPageFilterSetting.GetTypeId(), string.Empty),
          CreateFolder = true,
        };
        save.SaveSettings.JobSeparationSettings = separation.JobSeparationSettings;
        save.UpdateSeparatorType(separation.SeparatorType);
        job.ScanProfile.SaveSettings = save.SaveSettings;
        var file = Path.Combine(dir, "invoices.plg");

        job.Save(file);
        var loaded = new ProjectInfo(file, false);
        var reopened = new SaveSettingsControlViewModel(null) { SaveSettings = loaded.ScanProfile.SaveSettings };

        var saved = loaded.ScanProfile.SaveSettings;
        Assert.Equal(SaveFormat.PDF, saved.Format);
        Assert.Equal(Path.Combine(dir, "out"), saved.GetSaveFolder());
        Assert.True(saved.JobSeparationSettings.UseJobSeparation);
        Assert.Equal(BlankPageFilterSetting.GetTypeId(), saved.JobSeparationSettings.CurrentFilter.TypeId);
        Assert.Equal(SeparatorAction.CreateFolder, saved.JobSeparationSettings.Action);
        Assert.Equal((int)SaveFormat.PDF, reopened.SelectedFormat.Value);
        Assert.Equal(BlankPageFilterSetting.GetTypeId(), reopened.SeparatorType.Value);
        Assert.Equal(Path.Combine(dir, "out"), reopened.TargetFolder);
      }
      finally
      {
        Directory.Delete(dir, true);
      }
    }

    /// <summary>
    /// A separation saved with a second level and then saved again into the same file once that
    /// level is removed reads back without it.
    /// </summary>
    [Fact]
    public void JobSeparation_ChildRemovedAndSavedAgain_DoesNotComeBack()
    {
      var file = Path.Combine(Path.GetTempPath(), "JobSettingsTests-" + Guid.NewGuid().ToString("N") + ".ini");
      try
      {
        var setting = new JobSeparationSetting { UseJobSeparation = true, Child = new JobSeparationSetting { UseJobSeparation = true } };
        setting.Save(file);
        setting.Child = null;
        setting.Save(file);

        Assert.Null(new JobSeparationSetting(file).Child);
      }
      finally
      {
        File.Delete(file);
      }
    }

    /// <summary>
    /// The send step as the job window joins it, on two jobs of one device: one given no
    /// destination, one a WebDAV address typed into the plug-in's control. Both are saved and
    /// read back by the device's ProjectManager; reopening the WebDAV job's step shows the saved
    /// address, and an edit keeps its one stored setting. The core then names each job's
    /// destination as the run starts.
    /// </summary>
    [Fact]
    public void SendStep_JobsWithNoDestinationAndWithWebDav_AreSavedEditedAndRun()
    {
      var device = new DeviceInfo { DriverInfo = new DriverProperty("Send Step Scanner", 1, 0, false), ModelDependency = true };
      device.SetModelId(0x4a52);
      var managerType = App.GetType("DocumentCapture.ProjectManager", true);
      Func<object> newManager = () => Activator.CreateInstance(managerType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { device }, null);
      Func<object, ProjectInfo> newJob = manager => (ProjectInfo)managerType.GetMethod("CreateProject", Type.EmptyTypes).Invoke(manager, null);
      var webDav = new Guid("DE39C694-1CB9-41D0-B59B-A52843D7FBF3");
      try
      {
        var manager = newManager();
        var store = (ActionStore)managerType.GetProperty("ActionDataStore").GetValue(manager);
        var plain = newJob(manager);
        plain.Name = "Plain";
        new DestinationSettingsControlViewModel(store).UpdateProject(store, plain);
        AppTests.Call(manager, "AddProject", plain);
        var dav = newJob(manager);
        dav.Name = "To WebDAV";
        var step = new DestinationSettingsControlViewModel(store) { ActionTypeId = webDav };
        step.CreateWinFormUI().Controls.Find("addressText", true)[0].Text = "http://127.0.0.1:8080/dav/";
        step.UpdateProject(store, dav);
        AppTests.Call(manager, "AddProject", dav);
        AppTests.Call(manager, "Save", plain);
        AppTests.Call(manager, "Save", dav);

        var edit = new DestinationSettingsControlViewModel(store) { ActionTypeId = dav.Action.TypeId, ActionId = dav.Action.Uid };
        var control = edit.CreateWinFormUI();
        Assert.Equal("http://127.0.0.1:8080/dav/", control.Controls.Find("addressText", true)[0].Text);
        control.Controls.Find("userNameText", true)[0].Text = "scanner";
        edit.UpdateProject(store, dav);
        AppTests.Call(manager, "Save", dav);

        var reloaded = newManager();
        var jobs = ((IEnumerable)managerType.GetProperty("Projects").GetValue(reloaded)).Cast<ProjectInfo>().Where(p => !p.Predefined).ToArray();
        var savedStore = (ActionStore)managerType.GetProperty("ActionDataStore").GetValue(reloaded);
        Assert.Null(jobs.Single(p => p.Name == "Plain").Action);
        var davJob = jobs.Single(p => p.Name == "To WebDAV");
        var setting = savedStore.GetActionManager(webDav).Actions.Single();
        Assert.Equal(setting.Uid, davJob.Action.Uid);
        var action = (Mivolix.Action.WebDAV.WebDavActionImpl)savedStore.CreateAction(webDav, setting.Uid);
        Assert.Equal("http://127.0.0.1:8080/dav/", action.TargetUri.ToString());
        Assert.Equal("scanner", action.UserName);
        var setRunInfo = typeof(JobRunnerImpl).GetMethod("SetRunProjectInfo", BindingFlags.NonPublic | BindingFlags.Static);
        foreach (var job in jobs)
        {
          var context = new JobContext(IntPtr.Zero, device, job);
          setRunInfo.Invoke(null, new object[] { context });
          Assert.Equal(job == davJob ? "WebDAV" : string.Empty, context.ExecutionInfo.DestinationType);
        }
      }
      finally
      {
        var deviceDir = SpecialPath.GetDeviceDirectory(device);
        if (Directory.Exists(deviceDir)) Directory.Delete(deviceDir, true);
      }
    }

    /// <summary>
    /// After the environment settings close, the device's ProjectManager rebuilds its action store
    /// (RefreshActionDataStore with no store); the saved destinations are listed again.
    /// </summary>
    [Fact]
    public void RefreshActionDataStore_WithNoStore_ListsTheSavedActions()
    {
      var device = new DeviceInfo { DriverInfo = new DriverProperty("Refresh Store Scanner", 1, 0, false) };
      var managerType = App.GetType("DocumentCapture.ProjectManager", true);
      var openApp = new Guid("133A67D9-84C2-4e57-8D53-0F984A8147C8");
      try
      {
        var manager = Activator.CreateInstance(managerType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { device }, null);
        Func<ActionStore> store = () => (ActionStore)managerType.GetProperty("ActionDataStore").GetValue(manager);
        var action = new Mivolix.Action.OpenApp.OpenApplicationActionImpl { Name = "Open" };
        store().Update(openApp, new Mivolix.Action.IAction[] { action });

        AppTests.Call(manager, "RefreshActionDataStore", device, null);

        Assert.Equal(action.Id, store().GetActionManager(openApp).Actions.Single().Uid);
      }
      finally
      {
        var deviceDir = SpecialPath.GetDeviceDirectory(device);
        if (Directory.Exists(deviceDir)) Directory.Delete(deviceDir, true);
      }
    }
  }
}
