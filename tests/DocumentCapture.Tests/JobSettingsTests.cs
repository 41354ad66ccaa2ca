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
  }
}
