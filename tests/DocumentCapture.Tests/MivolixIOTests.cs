using System.IO;
using System.Text;
using Mivolix.IO;
using Xunit;

namespace DocumentCapture.Tests
{
  public class MivolixIOTests
  {
    private static uint Crc(byte[] data)
    {
      uint c = 0xFFFFFFFF;
      foreach (var b in data)
      {
        c ^= b;
        for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? (c >> 1) ^ 0xEDB88320 : c >> 1;
      }
      return ~c;
    }

    // Writes a zip of stored (uncompressed) entries, the form that ZipReader reads.
    private static void WriteStoredZip(string zipFile, params (string name, byte[] data)[] entries)
    {
      using (var w = new BinaryWriter(File.Create(zipFile)))
      {
        foreach (var (name, data) in entries)
        {
          var nameBytes = Encoding.UTF8.GetBytes(name);
          w.Write(0x04034b50u); w.Write((ushort)20); w.Write((ushort)0x0800); w.Write((ushort)0);
          w.Write((ushort)0); w.Write((ushort)0); w.Write(Crc(data));
          w.Write((uint)data.Length); w.Write((uint)data.Length);
          w.Write((ushort)nameBytes.Length); w.Write((ushort)0); w.Write(nameBytes); w.Write(data);
        }
        w.Write(0x06054b50u); w.Write(new byte[18]);
      }
    }

    [Fact]
    public void ZipReader_UnpacksEntriesIntoFolders()
    {
      var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
      var zip = Path.Combine(dir, "jobs.zip");
      WriteStoredZip(zip, ("a.txt", Encoding.ASCII.GetBytes("first")), ("sub/b.txt", Encoding.ASCII.GetBytes("second")));

      new ZipReader().Unzip(zip, Path.Combine(dir, "out"));

      Assert.Equal("first", File.ReadAllText(Path.Combine(dir, "out", "a.txt")));
      Assert.Equal("second", File.ReadAllText(Path.Combine(dir, "out", "sub", "b.txt")));
    }

    [Fact]
    public void ZipReader_RejectsDamagedEntry()
    {
      var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
      var zip = Path.Combine(dir, "bad.zip");
      WriteStoredZip(zip, ("a.txt", Encoding.ASCII.GetBytes("first")));
      var bytes = File.ReadAllBytes(zip);
      bytes[30 + 5] ^= 0xFF; // flip a byte of the stored data
      File.WriteAllBytes(zip, bytes);

      Assert.Throws<InvalidDataException>(() => new ZipReader().Unzip(zip, Path.Combine(dir, "out")));
    }
  }
}
