using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using DocumentCaptureCore;
using Mivolix.Action;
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

    private static readonly Guid FtpTypeId = new Guid("9B98A4C6-FAF2-4DFF-9E63-5393B6DE8029");

    private FtpActionImpl CreateAction(string password, bool overwrite)
    {
      return new FtpActionImpl { DestinationUri = new Uri("ftp://127.0.0.1:" + port + "/"), UserName = "scan", Password = password, OverwriteFie = overwrite };
    }

    /// <summary>The host's saved actions in the folder, through the descriptors beside the program.</summary>
    private static ActionStore Store(string location)
    {
      return new ActionStore(Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi"), 0) { Location = location };
    }

    private static TargetFileInfo SavedFile(string path)
    {
      var file = new TargetFileInfo(path);
      file.SetProperty("RelativeDir", "scans/day1");
      return file;
    }

    [Fact]
    public void SavedAction_RunByTheHost_UploadsTwoFilesIntoTheSubFolderItCreates()
    {
      // Saved as the destination settings save it; the job's run reads it back through the factory.
      string location = ActionTestSupport.NewFolder();
      FtpActionImpl saved = CreateAction("secret", false);
      Store(location).Update(FtpTypeId, new IAction[] { saved });
      string pageTwo = new string('2', 1 << 20);
      var files = new IFileInfo[] { SavedFile(ActionTestSupport.WriteFile(local, "a.txt", "page one")), SavedFile(ActionTestSupport.WriteFile(local, "b.txt", pageTwo)) };
      JobRunnerImpl.RunAction(location, new ActionProject { TypeId = FtpTypeId, Uid = saved.Id }, files, null, new Dictionary<string, object>());
      // The whole file is on the server once the action has returned.
      Assert.Equal("page one", File.ReadAllText(Path.Combine(root, "scans", "day1", "a.txt")));
      Assert.Equal(pageTwo, File.ReadAllText(Path.Combine(root, "scans", "day1", "b.txt")));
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
      var error = Assert.Throws<ActionException>(() => action.DoAction());
      Assert.StartsWith("The files could not be sent to the server. (", error.Message);
      Assert.False(File.Exists(Path.Combine(root, "a.txt")));
    }

    [Fact]
    public void JobListExportAndImport_KeepThePassword()
    {
      // As JobListSerializer does: the exported copy is re-keyed by the action read from the
      // device's actions, and on import by the action read from the exported copy.
      string device = ActionTestSupport.NewFolder(), exported = ActionTestSupport.NewFolder();
      FtpActionImpl saved = CreateAction("secret", false);
      Store(device).Update(FtpTypeId, new IAction[] { saved });
      string file = Path.Combine(device, saved.Id + ".xml"), copy = Path.Combine(exported, saved.Id + ".xml");
      File.Copy(file, copy);
      ((IExportProtectionInfoProvider)Store(device).CreateAction(FtpTypeId, saved.Id)).DecryptForExport(copy);
      // The exported password is not the one protected for this user.
      Assert.NotEqual(XDocument.Load(file).Root.Element("Password").Value, XDocument.Load(copy).Root.Element("Password").Value);

      ((IExportProtectionInfoProvider)Store(device).CreateAction(FtpTypeId, saved.Id, exported)).EncryptForImport(copy);
      var imported = (FtpActionImpl)Store(exported).CreateAction(FtpTypeId, saved.Id);
      Assert.Equal("secret", imported.Password);
      Assert.Equal(saved.DestinationUri, imported.DestinationUri);
    }
  }
}
