using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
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
      // SIZE only in binary mode: so each session starts in binary mode here. The server reads
      // uploads at 256 KB/s, slower than the action writes them, as over a network.
      string script = ActionTestSupport.WriteFile(local, "ftpd.py", string.Join("\n",
        "import sys",
        "from pyftpdlib.authorizers import DummyAuthorizer",
        "from pyftpdlib.handlers import FTPHandler, ThrottledDTPHandler",
        "from pyftpdlib.servers import FTPServer",
        "class Handler(FTPHandler):",
        "    def on_login(self, username): self._current_type = 'i'",
        "ThrottledDTPHandler.read_limit = 1 << 18",
        "Handler.dtp_handler = ThrottledDTPHandler",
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

    private FtpActionImpl CreateAction(string password, bool overwrite)
    {
      return new FtpActionImpl { DestinationUri = new Uri("ftp://127.0.0.1:" + port + "/"), UserName = "scan", Password = password, OverwriteFie = overwrite };
    }

    [Fact]
    public void DoAction_UploadsTwoFilesIntoTheSubFolderItCreates()
    {
      var action = CreateAction("secret", false);
      string pageTwo = new string('2', 1 << 20);
      action.AddFile(new TestFileInfo(ActionTestSupport.WriteFile(local, "a.txt", "page one"), "TARGET_DIR", "scans/day1"));
      action.AddFile(new TestFileInfo(ActionTestSupport.WriteFile(local, "b.txt", pageTwo), "TARGET_DIR", "scans/day1"));
      action.DoAction();
      // The whole file is on the server once the action has returned.
      Assert.Equal("page one", File.ReadAllText(Path.Combine(root, "scans", "day1", "a.txt")));
      Assert.Equal(pageTwo, File.ReadAllText(Path.Combine(root, "scans", "day1", "b.txt")));
    }

    [Fact]
    public void SavedAction_LoadedAsTheHostLoadsIt_UploadsWithItsSettings()
    {
      var settings = Path.Combine(local, "action.xml");
      var saved = CreateAction("secret", false);
      saved.Save(settings);
      // As the plug-in's ActionFactory.Create reads it (the factory itself needs the hidden strings).
      FtpActionImpl action;
      using (var reader = new StreamReader(settings))
      {
        action = (FtpActionImpl)new XmlSerializer(typeof(FtpActionImpl)).Deserialize(reader);
      }
      action.AddFile(new TestFileInfo(ActionTestSupport.WriteFile(local, "a.txt", "page one")));
      action.DoAction();
      Assert.Equal("page one", File.ReadAllText(Path.Combine(root, "a.txt")));
    }

    [Fact]
    public void DoAction_ReplacesAnExistingFileOnlyWhenOverwriteIsSet()
    {
      ActionTestSupport.WriteFile(root, "a.txt", "old");
      string file = ActionTestSupport.WriteFile(local, "a.txt", "new");
      var keep = CreateAction("secret", false);
      keep.AddFile(new TestFileInfo(file));
      Assert.ThrowsAny<Exception>(() => keep.DoAction());
      Assert.Equal("old", File.ReadAllText(Path.Combine(root, "a.txt")));

      var replace = CreateAction("secret", true);
      replace.AddFile(new TestFileInfo(file));
      replace.DoAction();
      Assert.Equal("new", File.ReadAllText(Path.Combine(root, "a.txt")));
    }

    [Fact]
    public void DoAction_FailsWithAWrongPasswordAndSendsNothing()
    {
      var action = CreateAction("wrong", true);
      action.AddFile(new TestFileInfo(ActionTestSupport.WriteFile(local, "a.txt", "page one")));
      // The action's own message is hidden in its string table, so the lookup of it is what
      // surfaces here (see README).
      Assert.ThrowsAny<Exception>(() => action.DoAction());
      Assert.False(File.Exists(Path.Combine(root, "a.txt")));
    }
  }
}
