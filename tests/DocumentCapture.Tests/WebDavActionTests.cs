using System;
using System.Diagnostics;
using System.IO;
using Mivolix.Action;
using Mivolix.Action.WebDAV;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>WebDavActionImpl against lighttpd's WebDAV module on 127.0.0.1.</summary>
  public class WebDavActionTests : IDisposable
  {
    private readonly string root = ActionTestSupport.NewFolder();
    private readonly string local = ActionTestSupport.NewFolder();
    private readonly int port = ActionTestSupport.FreePort();
    private readonly Process server;

    public WebDavActionTests()
    {
      server = ActionTestSupport.StartWebDav(root, local, port);
    }

    public void Dispose()
    {
      server.Kill();
      server.WaitForExit();
    }

    private WebDavActionImpl CreateAction(string password)
    {
      return new WebDavActionImpl { TargetUri = new Uri("http://127.0.0.1:" + port + "/"), UserName = "scan", Password = password };
    }

    [Fact]
    public void DoAction_UploadsTwoFilesIntoTheSubFolderItCreates()
    {
      var action = CreateAction("secret");
      action.AddFile(new TestFileInfo(ActionTestSupport.WriteFile(local, "a.txt", "page one"), SaveProperies.SaveFolderPath, "scans/day1"));
      action.AddFile(new TestFileInfo(ActionTestSupport.WriteFile(local, "b.txt", "page two"), SaveProperies.SaveFolderPath, "scans/day1"));
      action.DoAction();
      Assert.Equal("page one", File.ReadAllText(Path.Combine(root, "scans", "day1", "a.txt")));
      Assert.Equal("page two", File.ReadAllText(Path.Combine(root, "scans", "day1", "b.txt")));
    }

    [Fact]
    public void DoAction_CreatesEveryLevelOfADeepSubFolder()
    {
      var action = CreateAction("secret");
      action.AddFile(new TestFileInfo(ActionTestSupport.WriteFile(local, "a.txt", "page one"), SaveProperies.SaveFolderPath, "scans/2026/day1"));
      action.DoAction();
      Assert.Equal("page one", File.ReadAllText(Path.Combine(root, "scans", "2026", "day1", "a.txt")));
    }

    [Fact]
    public void DoAction_FailsWhenTheLoginIsRefused()
    {
      var action = CreateAction("wrong");
      action.AddFile(new TestFileInfo(ActionTestSupport.WriteFile(local, "a.txt", "page one")));
      Assert.Throws<ActionException>(() => action.DoAction());
      Assert.False(File.Exists(Path.Combine(root, "a.txt")));
    }
  }
}
