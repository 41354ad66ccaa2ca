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

    private static object Call(object target, string method, params object[] args)
    {
      try
      {
        return target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
      }
      catch (TargetInvocationException e)
      {
        throw e.InnerException;
      }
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
        Call(editor, "LoadProjects", dir);
        var job = (ProjectInfoBase)Call(editor, "CreateNewProject");
        job.Name = "Invoices";
        job.Description = "scanned invoices";
        foreach (var project in Projects(editor).Where(p => p.Uid != Guid.Empty))
        {
          project.Save(Path.Combine(dir, project.Uid + ".plg"));
        }

        var reader = NewFolderActionManager();
        Call(reader, "LoadProjects", dir);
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
      var first = (ProjectInfoBase)Call(manager, "CreateNewProject");
      var copy = (ProjectInfoBase)Call(manager, "DuplicateProject", first);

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
  }
}
