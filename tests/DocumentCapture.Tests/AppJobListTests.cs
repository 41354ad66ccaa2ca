using System;
using System.IO;
using System.Security.Cryptography;
using Mivolix.IO;
using Xunit;

namespace DocumentCapture.Tests
{
  /// <summary>
  /// The encrypted job list the start window imports, and the job-settings protection check.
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
    public void JobProtection_NeedsSaltAndHashInProtectIni()
    {
      var ini = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Mivolix", "Document Capture", "protect.ini");
      var utility = App.GetType("DocumentCapture.ApplicationUtility", true);
      Func<bool> isProtected = () => (bool)utility.GetProperty("IsJobProtected").GetValue(null);
      var existing = File.Exists(ini) ? File.ReadAllBytes(ini) : null;
      Directory.CreateDirectory(Path.GetDirectoryName(ini));
      try
      {
        File.WriteAllText(ini, "[JobProtection]\r\nSalt=5c1b0d3e\r\n");
        Assert.False(isProtected());
        File.WriteAllText(ini, "[JobProtection]\r\nSalt=5c1b0d3e\r\nHash=9f86d081884c7d65\r\n");
        Assert.True(isProtected());
      }
      finally
      {
        if (existing != null) File.WriteAllBytes(ini, existing); else File.Delete(ini);
      }
    }
  }
}
