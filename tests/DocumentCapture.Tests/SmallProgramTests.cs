using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.CSharp;
using Microsoft.Win32;
using Mivolix.OfficeSolution.License;
using Xunit;

namespace DocumentCapture.Tests
{
  public class SmallProgramTests
  {
    private static int RunSSRegist(params string[] args)
    {
      var main = Assembly.Load("SSRegist").GetType("SSRegist.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
      return (int)main.Invoke(null, new object[] { args });
    }

    [Fact]
    public void SSRegist_MissingSerialIsUsageError()
    {
      Assert.Equal(2, RunSSRegist("/ACTIVATE", "/SN:"));
    }

    [Fact]
    public void SSRegist_ActivationIsRefused()
    {
      // Without the signed licence components the licence library is never initialised.
      Assert.Equal((int)LicenseDll.RegistErrInfo.REGISTER_INVALID_METHOD, RunSSRegist("/ACTIVATE", "/SN:", "X"));
    }

    private static MethodInfo DeployMain()
    {
      return Assembly.Load("EncryptedJobDeployCmd").GetType("EncryptedJobDeployCmd.App").GetMethod("Main");
    }

    private static string DeployDir()
    {
      return Path.GetDirectoryName(Assembly.Load("EncryptedJobDeployCmd").Location);
    }

    [Fact]
    public void EncryptedJobDeployCmd_ReturnsZeroWithoutRunOnceFolder()
    {
      Assert.False(Directory.Exists(Path.Combine(DeployDir(), "RunOnce")));
      Assert.Equal(0, DeployMain().Invoke(null, new object[] { new string[0] }));
    }

    [Fact]
    public void EncryptedJobDeployCmd_StartsDocumentCaptureWithRunOnceFolder()
    {
      // The program runs from a folder of its own, beside a RunOnce folder and a stand-in for the
      // main program that writes the arguments it was started with beside itself.
      string dir = Path.Combine(Path.GetTempPath(), "deploytest-" + Guid.NewGuid().ToString("N"));
      string runOnce = Path.Combine(dir, "RunOnce");
      Directory.CreateDirectory(runOnce);
      try
      {
        string deploy = Path.Combine(dir, "EncryptedJobDeployCmd.exe");
        File.Copy(Path.Combine(DeployDir(), "EncryptedJobDeployCmd.exe"), deploy);
        var options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(dir, "DocumentCapture.exe") };
        var result = new CSharpCodeProvider().CompileAssemblyFromSource(options,
          "class P { static void Main(string[] a) { System.IO.File.WriteAllLines(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, \"args.txt\"), a); } }");
        Assert.False(result.Errors.HasErrors);

        using (var process = Process.Start(new ProcessStartInfo("mono", "\"" + deploy + "\"") { UseShellExecute = false }))
        {
          Assert.True(process.WaitForExit(60000));
          Assert.Equal(0, process.ExitCode);
        }
        Assert.Equal(new[] { "/EncryptedJob", runOnce }, File.ReadAllLines(Path.Combine(dir, "args.txt")));
      }
      finally
      {
        Directory.Delete(dir, true);
      }
    }

    private static readonly string ProtectIni = Path.Combine(
      Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Mivolix\\Document Capture\\protect.ini");

    private const string ProtectKey = @"Software\MIVOLIX\Document Capture\IntegrityState\PIBKUP";

    [Fact]
    public void JobProtectionTool_UpdateWritesFileAndRegistryAndDeleteRemovesThem()
    {
      // App.xaml.cs is linked into the tests: its class derives from no WPF type there.
      Assert.Equal(0, JobProtectionTool.App.Main(new[] { "/update", "/salt:S1", "/hash:H1", "/ver:2.0", "/iter:1000" }));
      var ini = new IniDocument();
      ini.Load(ProtectIni);
      Assert.Equal("2.0", ini.GetValueAsString("JobProtection", "Ver", null));
      Assert.Equal("S1", ini.GetValueAsString("JobProtection", "Salt", null));
      Assert.Equal("H1", ini.GetValueAsString("JobProtection", "Hash", null));
      Assert.Equal("1000", ini.GetValueAsString("JobProtection", "Iter", null));
      Assert.Equal("32", ini.GetValueAsString("JobProtection", "DkLen", null));
      using (var key = Registry.CurrentUser.OpenSubKey(ProtectKey))
      {
        Assert.Equal(1000, key.GetValue("Iter"));
        Assert.Equal("H1", key.GetValue("Hash"));
      }

      Assert.Equal(0, JobProtectionTool.App.Main(new[] { "/delete" }));
      Assert.False(File.Exists(ProtectIni));
      Assert.Null(Registry.CurrentUser.OpenSubKey(ProtectKey));
    }

    [Fact]
    public void JobProtectionTool_UpdateWithoutVersionWritesSaltAndHashOnly()
    {
      JobProtectionTool.App.Main(new[] { "/delete" });
      Assert.Equal(0, JobProtectionTool.App.Main(new[] { "/update", "/salt:S2", "/hash:H2" }));
      var ini = new IniDocument();
      ini.Load(ProtectIni);
      Assert.Equal("S2", ini.GetValueAsString("JobProtection", "Salt", null));
      Assert.Null(ini.GetValueAsString("JobProtection", "Ver", null));
      Assert.Null(Registry.CurrentUser.OpenSubKey(ProtectKey));
      JobProtectionTool.App.Main(new[] { "/delete" });
    }
  }
}
