using System;
using System.Diagnostics;
using System.IO;
using Mivolix.Action;
using Mivolix.Action.SharePoint;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>SharePointActionImpl against lighttpd's WebDAV module, reached as localhost (the action refuses a host name with a dot).</summary>
  public class SharePointActionTests : IDisposable
  {
    private readonly string root = ActionTestSupport.NewFolder();
    private readonly string local = ActionTestSupport.NewFolder();
    private readonly int port = ActionTestSupport.FreePort();
    private readonly Process server;

    public SharePointActionTests()
    {
      server = ActionTestSupport.StartWebDav(root, local, port);
    }

    public void Dispose()
    {
      server.Kill();
      server.WaitForExit();
    }

    private SharePointActionImpl CreateAction(string password)
    {
      return new SharePointActionImpl { TargetUri = new Uri("http://localhost:" + port + "/"), UserName = "scan", Password = password };
    }

    [Fact]
    public void DoAction_UploadsTwoFilesIntoTheSubFolderItCreates()
    {
      var action = CreateAction("secret");
      action.AddFile(new TestFileInfo(ActionTestSupport.WriteFile(local, "a.txt", "page one"), FileInfoPropertyKey.Path, "scans/day1"));
      action.AddFile(new TestFileInfo(ActionTestSupport.WriteFile(local, "b.txt", "page two"), FileInfoPropertyKey.Path, "scans/day1"));
      action.DoAction();
      Assert.Equal("page one", File.ReadAllText(Path.Combine(root, "scans", "day1", "a.txt")));
      Assert.Equal("page two", File.ReadAllText(Path.Combine(root, "scans", "day1", "b.txt")));
    }

    [Fact]
    public void DoAction_CreatesEveryLevelOfADeepSubFolder()
    {
      var action = CreateAction("secret");
      action.AddFile(new TestFileInfo(ActionTestSupport.WriteFile(local, "a.txt", "page one"), FileInfoPropertyKey.Path, "scans/2026/day1"));
      action.DoAction();
      Assert.Equal("page one", File.ReadAllText(Path.Combine(root, "scans", "2026", "day1", "a.txt")));
    }

    [Fact]
    public void DoAction_CreatesTheSubFolderBelowAFolderThatAlreadyExists()
    {
      Directory.CreateDirectory(Path.Combine(root, "scans"));
      var action = CreateAction("secret");
      action.AddFile(new TestFileInfo(ActionTestSupport.WriteFile(local, "a.txt", "page one"), FileInfoPropertyKey.Path, "scans/day1"));
      action.DoAction();
      Assert.Equal("page one", File.ReadAllText(Path.Combine(root, "scans", "day1", "a.txt")));
    }

    [Fact]
    public void TestConnection_SucceedsAgainstTheServer()
    {
      Assert.True(CreateAction("secret").TestConnection());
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
