using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ActionExec;
using DocumentCaptureCore;
using Mivolix.Action;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>
  /// The plug-in host: the descriptors shipped in the program folder, the actions ActionStore
  /// creates, saves and lists through them, and ActionExec running an action DLL.
  /// </summary>
  public class ActionHostTests
  {
    internal static readonly string ProgramDir = FindProgramDir();

    private static string FindProgramDir()
    {
      string dir = Path.GetDirectoryName(typeof(ActionHostTests).Assembly.Location);
      while (!File.Exists(Path.Combine(dir, "DocumentCapture.sln")))
      {
        dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
      }
      return Path.Combine(dir, "bin", "Debug");
    }

    private static ActionStore NewStore(string location)
    {
      var store = new ActionStore(Directory.GetFiles(Path.Combine(ProgramDir, "Resources", "Applications", "Extensions"), "*.adi"), 0) { Location = location };
      store.Load();
      return store;
    }

    /// <summary>
    /// Types whose plug-in reads its type id from its string table, which the sources do not hold
    /// (the FTP factory, the open-folder action), so no action of them can be created here.
    /// </summary>
    private static readonly Guid[] HiddenTypeIds = { new Guid("9B98A4C6-FAF2-4DFF-9E63-5393B6DE8029"), new Guid("10EF8CE2-EF9C-479e-8A2E-83EA3265CDFA") };

    /// <summary>
    /// A new action of the plug-in's own action class, as its setting UI would make one; null when
    /// the DLL holds no action class yet.
    /// </summary>
    private static IAction NewAction(ActionManager manager)
    {
      Type type = Assembly.LoadFrom(manager.ExtModule).GetTypes()
        .FirstOrDefault(t => typeof(IAction).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null);
      var action = type == null ? null : (IAction)Activator.CreateInstance(type);
      if (action != null)
      {
        action.Name = manager.Name + " test";
      }
      return action;
    }

    [Fact]
    public void ShippedDescriptorsCreateEachActionTypeWhoseDllIsPresent()
    {
      string location = ActionTestSupport.NewFolder();
      var created = new List<string>();
      var failed = new List<string>();
      foreach (ActionManager manager in NewStore(location).Item.Where(m => File.Exists(m.ExtModule) && m.TypeId != Guid.Empty && !HiddenTypeIds.Contains(m.TypeId)))
      {
        try
        {
          IAction newAction = NewAction(manager);
          if (newAction == null)
          {
            continue;
          }
          NewStore(location).Update(manager.TypeId, new[] { newAction });
          ActionStore store = NewStore(location);
          ActionProject saved = store.GetActionManager(manager.TypeId).Actions.Single();
          IAction action = store.CreateAction(manager.TypeId, saved.Uid);
          Assert.Equal(manager.TypeId, action.TypeId);
          Assert.Equal(manager.Name + " test", action.Name);
          created.Add(manager.Name);
        }
        catch (Exception e)
        {
          failed.Add(manager.Name + ": " + e.Message);
        }
      }
      Assert.Equal(new string[0], failed.ToArray());
      Assert.Contains("Open with application", created);
    }

    [Fact]
    public void SimpleScanListsTheOneTimeDestinationsOfAFreshProfile_TypesWithNoRunnerFormGetTheirActionFromTheHosts()
    {
      AppGlobalSettings.Instance = new AppGlobalSettings();
      Assembly app = Assembly.Load("DocumentCapture");
      var device = new DeviceInfo { DriverInfo = new DriverProperty("Simple Scan Test Scanner", 1, 0, false) };
      object projectManager = Activator.CreateInstance(app.GetType("DocumentCapture.ProjectManager", true), device);
      var listed = (List<ActionManager>)app.GetType("DocumentCapture.Utility.SimpleScanUtility", true).GetMethod("GetAvailableActionsForSimpleScan").Invoke(null, new[] { projectManager });

      Assert.Equal(new[] { "FTP", "E-mail", "Folder", "Print", "SharePoint", "WebDAV", "SugarSync", "Google Drive", "Evernote", "Open with application" }, listed.OrderBy(m => m.OrderHint).Select(m => m.Name).ToArray());
      ActionStore store = NewStore(ActionTestSupport.NewFolder());
      foreach (string name in new[] { "E-mail", "Folder", "Print", "SugarSync", "Evernote", "Open with application" })
      {
        ActionManager manager = store.GetActionManager(listed.Single(m => m.Name == name).TypeId);
        using (IActionRunnerUI runner = manager.CreateRunnerForm())
        {
          Assert.Equal(System.Windows.Forms.DialogResult.OK, runner.ShowSetting(null));
          Assert.Equal(Path.GetFileName(manager.ExtModule), Path.GetFileName(runner.SelectedAction.GetType().Assembly.Location));
        }
      }
    }

    [Fact]
    public void UpdateDeletesTheSettingsFilesOfDroppedActions()
    {
      string location = ActionTestSupport.NewFolder();
      var typeId = new Guid("133A67D9-84C2-4e57-8D53-0F984A8147C8");
      ActionManager manager = NewStore(location).GetActionManager(typeId);
      IAction first = NewAction(manager), second = NewAction(manager);
      second.Name = "second";
      NewStore(location).Update(typeId, new[] { first, second });

      ActionStore store = NewStore(location);
      Assert.Equal(new[] { first.Id, second.Id }, store.GetActionManager(typeId).Actions.Select(p => p.Uid).ToArray());
      store.Update(typeId, new[] { store.CreateAction(typeId, second.Id) });

      Assert.False(File.Exists(Path.Combine(location, first.Id + ".xml")));
      Assert.Null(NewStore(location).CreateAction(typeId, first.Id));
      Assert.Equal("second", NewStore(location).CreateAction(typeId, NewStore(location).GetActionManager(typeId).Actions.Single().Uid).Name);
    }

    [Fact]
    public void TargetFileInfoGivesTheRelativeFolderUnderThePluginsNames()
    {
      var file = new TargetFileInfo("scan.pdf");
      file.SetProperty("RelativeDir", "A" + Path.DirectorySeparatorChar + "B");

      // FTP, Google Drive and SharePoint, WebDAV
      foreach (string name in new[] { "TARGET_DIR", "Path", "SaveFolderPath" })
      {
        Assert.Equal(file.GetProperty("RelativeDir"), file.GetProperty(name));
      }
    }

    [Fact]
    public void ActionExecRunsOpenApplicationActionOnTheListedFiles()
    {
      string dir = ActionTestSupport.NewFolder();
      string outDir = Path.Combine(dir, "out");
      string app = ActionTestSupport.WriteFile(dir, "app.sh", "#!/bin/sh\nmkdir -p '" + outDir + "'\nfor f in \"$@\"; do cp \"$f\" '" + outDir + "'; done\n");
      System.Diagnostics.Process.Start("chmod", "+x " + app).WaitForExit();
      string a = ActionTestSupport.WriteFile(dir, "a.txt", "a"), b = ActionTestSupport.WriteFile(dir, "b.txt", "b");
      string settings = ActionTestSupport.WriteFile(dir, "action.xml",
        "<OpenApplicationAction><Version>1.0</Version><Name>copy</Name><Id>" + Guid.NewGuid() + "</Id><AppPath>" + app + "</AppPath><Parameter></Parameter><ParameterType>FilePath</ParameterType></OpenApplicationAction>");
      string list = ActionTestSupport.WriteFile(dir, "list.ini", "[file]\ncount=3\n1=" + a + "\n3=" + b + "\n");

      new ActionExecImpl(new Guid("133A67D9-84C2-4e57-8D53-0F984A8147C8"), Path.Combine(ProgramDir, "OpenApplicationAction.dll"), settings).DoAction(list);

      for (int i = 0; i < 100 && !(File.Exists(Path.Combine(outDir, "a.txt")) && File.Exists(Path.Combine(outDir, "b.txt"))); i++)
      {
        Thread.Sleep(100);
      }
      Assert.Equal(new[] { "a.txt", "b.txt" }, Directory.GetFiles(outDir).Select(Path.GetFileName).OrderBy(n => n).ToArray());
    }
  }
}
