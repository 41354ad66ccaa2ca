using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Security.Cryptography;
using Microsoft.Win32;
using Mivolix.IO;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>
  /// The encrypted job list the start window imports.
  /// </summary>
  public partial class AppTests
  {
    /// <summary>
    /// A job list as the export writes it (Setting.ini naming the device), zipped and encrypted
    /// with the serializer's own file encryption.
    /// </summary>
    private static string MakeEncryptedJobList(string dir, string device, string password)
    {
      var data = Path.Combine(dir, "data");
      Directory.CreateDirectory(data);
      File.WriteAllText(Path.Combine(data, "Setting.ini"), "[Export]\r\nModelId=4660\r\nDevice=" + device + "\r\nHasDepend=1\r\n");
      var jxz = Path.Combine(dir, "jobs.jxz");
      var zip = new ZipHelper();
      zip.ZipDirectory(data);
      zip.Save(jxz);
      Call(App.GetType("DocumentCapture.JobListSerializer", true), "EncryptFile", jxz, password);
      return jxz;
    }

    [Fact]
    public void EncryptedJobList_NamesItsDeviceWithTheRightPassword()
    {
      var dir = Path.Combine(Path.GetTempPath(), "AppTests-" + Guid.NewGuid().ToString("N"));
      try
      {
        var jxz = MakeEncryptedJobList(dir, "Test Scanner", "secret");
        var serializer = NewSerializer();

        Assert.True((bool)Call(serializer, "IsEncrypted", jxz));
        Assert.Equal("Test Scanner", Call(serializer, "GetDeviceName", jxz, "secret"));
        // A wrong password fails in the decryption; the start window asks again on this exception.
        Assert.ThrowsAny<CryptographicException>(() => Call(serializer, "GetDeviceName", jxz, "wrong"));
      }
      finally
      {
        Directory.Delete(dir, true);
      }
    }

    [Fact]
    public void JobList_ExportedAndImportedBack_BringsTheJobAndSaveFormatRegistry()
    {
      var device = new DeviceInfo { DriverInfo = new DriverProperty("Export Test Scanner", 1, 0, false), ModelDependency = true, EventType = ScannerEventType.Job_Registration, EventCount = 3 };
      device.SetModelId(0x4a51);
      var regKey = (string)Call(typeof(ProjectUtility), "GetDocumentCaptureSaveFormatRegsitryKey", device);
      var dir = Path.Combine(Path.GetTempPath(), "AppTests-" + Guid.NewGuid().ToString("N"));
      WithRegExeOnPath(device, dir, () =>
      {
        // The device folder's actions, as the program keeps them: the action table beside the action files.
        Directory.CreateDirectory(Path.Combine(dir, "actions"));
        File.WriteAllText(Path.Combine(dir, "actions", "actionTable.ini"), "");
        using (var key = Registry.CurrentUser.CreateSubKey(regKey + "\\Save"))
        {
          key.SetValue("FileFormat", 3, RegistryValueKind.DWord);
        }
        var jxz = Path.Combine(dir, "jobs.jxz");
        var serializer = NewSerializer();
        Call(serializer, "ExportJxzFile", new[] { new ProjectInfo { Id = 703 } }, device, dir, jxz, "secret", null, null);
        Registry.CurrentUser.DeleteSubKeyTree(regKey);

        Assert.Equal("Export Test Scanner", Call(serializer, "ImportJxzFile", jxz, "secret"));
        using (var key = Registry.CurrentUser.OpenSubKey(regKey + "\\Save"))
        {
          Assert.Equal(3, key.GetValue("FileFormat"));
        }
        var manager = Activator.CreateInstance(App.GetType("DocumentCapture.ProjectManager", true), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { device }, null);
        var settings = (string)manager.GetType().GetProperty("CustomSettingDir").GetValue(manager);
        Assert.True(File.Exists(Path.Combine(settings, "703.plg")));
      });
    }

    /// <summary>
    /// Runs a job-list import or export with the reg.exe stand-in on PATH, then puts PATH and the
    /// event mapping file back and removes the device's save-format key, dir and device folder.
    /// </summary>
    private static void WithRegExeOnPath(DeviceInfo device, string dir, Action run)
    {
      // reg.exe is started by bare name: the stand-in (in the program folder) is found on PATH once executable.
      var regDir = ActionHostTests.ProgramDir;
      Process.Start("chmod", "+x \"" + Path.Combine(regDir, "reg.exe") + "\"").WaitForExit();
      var path = Environment.GetEnvironmentVariable("PATH");
      var mappingFile = SpecialPath.EventMappingFile;
      var existing = File.Exists(mappingFile) ? File.ReadAllBytes(mappingFile) : null;
      Environment.SetEnvironmentVariable("PATH", regDir + Path.PathSeparator + path);
      try
      {
        run();
      }
      finally
      {
        Environment.SetEnvironmentVariable("PATH", path);
        Registry.CurrentUser.DeleteSubKeyTree((string)Call(typeof(ProjectUtility), "GetDocumentCaptureSaveFormatRegsitryKey", device), false);
        if (existing != null) File.WriteAllBytes(mappingFile, existing); else if (File.Exists(mappingFile)) File.Delete(mappingFile);
        Directory.Delete(dir, true);
        var deviceDir = SpecialPath.GetDeviceDirectory(device);
        if (Directory.Exists(deviceDir)) Directory.Delete(deviceDir, true);
      }
    }

    [Fact]
    public void JobList_WhoseRegistryFileNamesAnotherKey_ImportsTheJobButNotThatKey()
    {
      var device = new DeviceInfo { DriverInfo = new DriverProperty("Registry Test Scanner", 1, 0, false), ModelDependency = true };
      device.SetModelId(0x4a52);
      var regKey = (string)Call(typeof(ProjectUtility), "GetDocumentCaptureSaveFormatRegsitryKey", device);
      const string otherKey = "Software\\Mivolix\\Document Capture\\RegistryImportTest";
      var dir = Path.Combine(Path.GetTempPath(), "AppTests-" + Guid.NewGuid().ToString("N"));
      try
      {
        WithRegExeOnPath(device, dir, () =>
        {
          // A job list as the export lays it out, whose registry file also holds a key beside the model's.
          var data = Path.Combine(dir, "data");
          Directory.CreateDirectory(Path.Combine(data, "Settings"));
          Directory.CreateDirectory(Path.Combine(data, "actions"));
          File.WriteAllText(Path.Combine(data, "Setting.ini"), "[Export]\r\nModelId=" + 0x4a52 + "\r\nDevice=Registry Test Scanner\r\nHasDepend=1\r\n");
          File.WriteAllText(Path.Combine(data, "Mapping.ini"), "");
          File.WriteAllText(Path.Combine(data, "actions", "actionTable.ini"), "");
          new ProjectInfo { Id = 704 }.Save(Path.Combine(data, "Settings", "704.plg"));
          File.WriteAllText(Path.Combine(data, "em.reg"), "Windows Registry Editor Version 5.00\r\n\r\n[HKEY_CURRENT_USER\\" + regKey + "\\Save]\r\n\"FileFormat\"=dword:00000003\r\n\r\n[HKEY_CURRENT_USER\\" + otherKey + "]\r\n\"FileFormat\"=dword:00000003\r\n");
          var jxz = Path.Combine(dir, "jobs.jxz");
          var zip = new ZipHelper();
          zip.ZipDirectory(data);
          zip.Save(jxz);

          Assert.Equal("Registry Test Scanner", Call(NewSerializer(), "ImportJxzFile", jxz, null));
          Assert.Null(Registry.CurrentUser.OpenSubKey(otherKey));
        });
      }
      finally
      {
        Registry.CurrentUser.DeleteSubKeyTree(otherKey, false);
      }
    }
  }
}
