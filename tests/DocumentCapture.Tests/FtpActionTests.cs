using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Mivolix.Action.Ftp;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>
  /// FtpActionImpl against pyftpdlib (Debian: python3-pyftpdlib) on 127.0.0.1. The action reads the
  /// program's folder from Assembly.GetEntryAssembly(): the tests run in the test host's own
  /// AppDomain (xunit.runner.json), where it is set, as in the program.
  /// </summary>
  public class FtpActionTests : IDisposable
  {
    private readonly string root = ActionTestSupport.NewFolder();
    private readonly string local = ActionTestSupport.NewFolder();
    private readonly int port = ActionTestSupport.FreePort();
    private readonly Process server;

    public FtpActionTests()
    {
      // Mono's FtpWebRequest sends SIZE without a TYPE command before it, and pyftpdlib answers
      // SIZE only in binary mode: so each session starts in binary mode here.
      string script = ActionTestSupport.WriteFile(local, "ftpd.py", string.Join("\n",
        "import sys",
        "from pyftpdlib.authorizers import DummyAuthorizer",
        "from pyftpdlib.handlers import FTPHandler",
        "from pyftpdlib.servers import FTPServer",
        "class Handler(FTPHandler):",
        "    def on_login(self, username): self._current_type = 'i'",
        "Handler.authorizer = DummyAuthorizer()",
        "Handler.authorizer.add_user('scan', 'secret', sys.argv[2], perm='elradfmw')",
        "FTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()"));
      server = ActionTestSupport.StartServer("/usr/bin/python3", script + " " + port + " " + root, port);
    }

    public void Dispose()
    {
      server.Kill();
      server.WaitForExit();
    }

    private void Run(CrossAppDomainDelegate test)
    {
      AppDomain.CurrentDomain.SetData("root", root);
      AppDomain.CurrentDomain.SetData("local", local);
      AppDomain.CurrentDomain.SetData("port", port);
      test();
    }

    private static string Root { get { return (string)AppDomain.CurrentDomain.GetData("root"); } }

    private static string Local { get { return (string)AppDomain.CurrentDomain.GetData("local"); } }

    private static FtpActionImpl CreateAction(string password, bool overwrite)
    {
      return new FtpActionImpl { DestinationUri = new Uri("ftp://127.0.0.1:" + AppDomain.CurrentDomain.GetData("port") + "/"), UserName = "scan", Password = password, OverwriteFie = overwrite };
    }

    [Fact]
    public void DoAction_UploadsTwoFilesIntoTheSubFolderItCreates()
    {
      Run(DoAction_UploadsTwoFilesIntoTheSubFolderItCreatesBody);
    }

    private static void DoAction_UploadsTwoFilesIntoTheSubFolderItCreatesBody()
    {
      var action = CreateAction("secret", false);
      action.AddFile(new TestFileInfo(ActionTestSupport.WriteFile(Local, "a.txt", "page one"), "TARGET_DIR", "scans/day1"));
      action.AddFile(new TestFileInfo(ActionTestSupport.WriteFile(Local, "b.txt", "page two"), "TARGET_DIR", "scans/day1"));
      action.DoAction();
      Assert.Equal("page one", File.ReadAllText(Path.Combine(Root, "scans", "day1", "a.txt")));
      Assert.Equal("page two", File.ReadAllText(Path.Combine(Root, "scans", "day1", "b.txt")));
    }

    [Fact]
    public void DoAction_ReplacesAnExistingFileOnlyWhenOverwriteIsSet()
    {
      Run(DoAction_ReplacesAnExistingFileOnlyWhenOverwriteIsSetBody);
    }

    private static void DoAction_ReplacesAnExistingFileOnlyWhenOverwriteIsSetBody()
    {
      ActionTestSupport.WriteFile(Root, "a.txt", "old");
      string file = ActionTestSupport.WriteFile(Local, "a.txt", "new");
      var keep = CreateAction("secret", false);
      keep.AddFile(new TestFileInfo(file));
      Assert.ThrowsAny<Exception>(() => keep.DoAction());
      Assert.Equal("old", File.ReadAllText(Path.Combine(Root, "a.txt")));

      var replace = CreateAction("secret", true);
      replace.AddFile(new TestFileInfo(file));
      replace.DoAction();
      Assert.Equal("new", File.ReadAllText(Path.Combine(Root, "a.txt")));
    }

    [Fact]
    public void DoAction_FailsWithAWrongPasswordAndSendsNothing()
    {
      Run(DoAction_FailsWithAWrongPasswordAndSendsNothingBody);
    }

    private static void DoAction_FailsWithAWrongPasswordAndSendsNothingBody()
    {
      var action = CreateAction("wrong", true);
      action.AddFile(new TestFileInfo(ActionTestSupport.WriteFile(Local, "a.txt", "page one")));
      // The action's own message is hidden in its string table, so the lookup of it is what
      // surfaces here (see README).
      Assert.ThrowsAny<Exception>(() => action.DoAction());
      Assert.False(File.Exists(Path.Combine(Root, "a.txt")));
    }
  }
}
