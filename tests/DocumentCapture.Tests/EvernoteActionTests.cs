using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Mivolix.Action;
using Mivolix.Action.EvernoteConnector;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>
  /// The Evernote action through the note tool stand-in (stubs/ENScript), registered under the
  /// App Paths key where the action looks for the tool.
  /// </summary>
  public class EvernoteActionTests : IDisposable
  {
    const string ENScriptKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\ENScript.exe";

    readonly string dir = ActionTestSupport.NewFolder();

    public EvernoteActionTests()
    {
      using (var key = Registry.LocalMachine.CreateSubKey(ENScriptKey))
      {
        key.SetValue("", Path.Combine(Path.GetDirectoryName(typeof(EvernoteActionTests).Assembly.Location), "ENScript.exe"));
      }
      Environment.SetEnvironmentVariable("ENSCRIPT_NOTES_DIR", Path.Combine(dir, "notes"));
    }

    public void Dispose()
    {
      Registry.LocalMachine.DeleteSubKeyTree(ENScriptKey, false);
      Environment.SetEnvironmentVariable("ENSCRIPT_NOTES_DIR", null);
      Directory.Delete(dir, true);
    }

    IAction CreateAction(params string[] files)
    {
      var saved = new EvernoteActionImpl { Name = "Evernote", NoteBook = "Scans" };
      var settings = Path.Combine(dir, "action.xml");
      saved.Save(settings);
      var factory = (IActionFactory)saved.GetType().Assembly.CreateInstance("Mivolix.Action.ActionFactory");
      var action = factory.Create(saved.TypeId, settings);
      foreach (var f in files) action.AddFile(new TestFileInfo(f));
      return action;
    }

    [Fact]
    public void DoAction_CreatesOneNotePerFileInTheNotebook()
    {
      var a = Path.Combine(dir, "page1.pdf");
      var b = Path.Combine(dir, "page 2.pdf");
      File.WriteAllText(a, "first");
      File.WriteAllText(b, "second");

      CreateAction(a, b).DoAction();

      var notes = Directory.GetDirectories(Path.Combine(dir, "notes", "Scans")).OrderBy(n => n).ToArray();
      Assert.Equal(2, notes.Length);
      Assert.Equal("first", File.ReadAllText(Path.Combine(notes[0], "page1.pdf")));
      Assert.Equal("second", File.ReadAllText(Path.Combine(notes[1], "page 2.pdf")));
    }

    [Fact]
    public void DoAction_ToolRefusesFile_ThrowsActionException()
    {
      var action = CreateAction(Path.Combine(dir, "missing.pdf"));
      Assert.Throws<ActionException>(() => action.DoAction());
    }
  }
}
