using System;
using System.Diagnostics;
using System.IO;
using Mivolix.Action;
using Mivolix.DocumentCapture.Action;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>
  /// The SugarSync action against the SugarSync stand-in server (stubs/SugarSyncServer) on
  /// 127.0.0.1, which the setting SUGARSYNC_API_URI points the action at.
  /// </summary>
  public class SugarSyncActionTests : IDisposable
  {
    readonly string dir = ActionTestSupport.NewFolder();
    readonly Process server;

    public SugarSyncActionTests()
    {
      var port = ActionTestSupport.FreePort();
      var root = Path.GetDirectoryName(typeof(SugarSyncActionTests).Assembly.Location);
      while (!File.Exists(Path.Combine(root, "DocumentCapture.sln"))) root = Path.GetDirectoryName(root);
      server = ActionTestSupport.StartServer("/usr/bin/python3",
        $"\"{Path.Combine(root, "stubs", "SugarSyncServer", "sugarsync_server.py")}\" {port} \"{Path.Combine(dir, "store")}\" user@example.com secret", port);
      Environment.SetEnvironmentVariable("SUGARSYNC_API_URI", $"http://127.0.0.1:{port}");
    }

    public void Dispose()
    {
      try { server.Kill(); } catch (InvalidOperationException) { }
      Environment.SetEnvironmentVariable("SUGARSYNC_API_URI", null);
      Directory.Delete(dir, true);
    }

    IAction CreateAction(string password, params string[] files)
    {
      var saved = new SugarSyncActionImpl { Name = "SugarSync", UserName = "user@example.com", Password = password, Folder = "Scans", FolderType = SugarSyncFolderType.MagicBriefcase };
      var settings = Path.Combine(dir, "action.xml");
      saved.Save(settings);
      var factory = (IActionFactory)saved.GetType().Assembly.CreateInstance("Mivolix.Action.ActionFactory");
      var action = factory.Create(saved.TypeId, settings);
      foreach (var f in files) action.AddFile(new TestFileInfo(f, "RelativeDir", "Batch1"));
      return action;
    }

    [Fact]
    public void DoAction_UploadsTwoFilesIntoNewSubFolder()
    {
      var a = Path.Combine(dir, "page1.pdf");
      var b = Path.Combine(dir, "page2.jpg");
      File.WriteAllText(a, "first page");
      File.WriteAllText(b, "second page");

      CreateAction("secret", a, b).DoAction();

      var target = Path.Combine(dir, "store", "magicBriefcase", "Scans", "Batch1");
      Assert.Equal("first page", File.ReadAllText(Path.Combine(target, "page1.pdf")));
      Assert.Equal("second page", File.ReadAllText(Path.Combine(target, "page2.jpg")));
    }

    [Fact]
    public void DoAction_WrongPassword_ThrowsLoginError()
    {
      var a = Path.Combine(dir, "page1.pdf");
      File.WriteAllText(a, "first page");
      var ex = Assert.Throws<ActionException>(() => CreateAction("wrong", a).DoAction());
      Assert.Equal("Failed connect to SugarSync with the provided settings.", ex.Message);
      Assert.False(Directory.Exists(Path.Combine(dir, "store", "magicBriefcase", "Scans")));
    }
  }
}
