using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Mivolix.Action;
using Mivolix.Action.OpenApp;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>OpenApplicationActionImpl starting a real program: a shell script that logs its arguments.</summary>
  public class OpenApplicationActionTests
  {
    private readonly string dir = ActionTestSupport.NewFolder();

    private string[] Run(ParameterType type, string parameter)
    {
      string log = Path.Combine(dir, "args.log");
      string program = ActionTestSupport.WriteFile(dir, "logargs.sh", "#!/bin/sh\nfor a in \"$@\"; do echo \"$a\"; done > " + log + ".tmp && mv " + log + ".tmp " + log + "\n");
      Process.Start("chmod", "+x " + program).WaitForExit();
      var action = new OpenApplicationActionImpl { AppPath = program, ParameterType = type, Parameter = parameter };
      action.AddFile(new TestFileInfo(ActionTestSupport.WriteFile(dir, "a.pdf", "a")));
      action.AddFile(new TestFileInfo(ActionTestSupport.WriteFile(dir, "b.pdf", "b")));
      action.DoAction();
      for (int i = 0; i < 100 && !File.Exists(log); i++) Thread.Sleep(100);
      return File.ReadAllLines(log);
    }

    [Fact]
    public void DoAction_StartsTheProgramWithBothFiles()
    {
      Assert.Equal(new[] { Path.Combine(dir, "a.pdf"), Path.Combine(dir, "b.pdf") }, Run(ParameterType.FilePath, null));
    }

    [Fact]
    public void DoAction_FillsTheFileTemplate()
    {
      Assert.Equal(new[] { "--print", Path.Combine(dir, "a.pdf"), Path.Combine(dir, "b.pdf"), "--quiet" }, Run(ParameterType.UserDefined, "--print %File --quiet"));
    }

    [Fact]
    public void DoAction_RefusesAMissingProgram()
    {
      var action = new OpenApplicationActionImpl { AppPath = Path.Combine(dir, "missing"), ParameterType = ParameterType.FilePath };
      action.AddFile(new TestFileInfo(ActionTestSupport.WriteFile(dir, "a.pdf", "a")));
      Assert.Throws<ActionException>(() => action.DoAction());
    }
  }
}
