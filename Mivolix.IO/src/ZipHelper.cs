/*
 * Writes an uncompressed ZIP archive of a directory tree. ZipDirectory records the base folder and
 * gathers the file paths depth-first. Save then writes each path's local header and raw bytes,
 * noting the header offset in offsetMap, followed by a central directory that reuses those offsets
 * and cached CRCs, and the end record. ZipDirectory must run before Save, since names and entries
 * come from its state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Mivolix.IO
{
  public class ZipHelper
  {
    private Crc32 crcCalc = new Crc32();
    private List<string> fileEntries = new List<string>();
    /// <summary>
    /// Maps each file path to the stream position of its local header; Add throws on a repeated
    /// key, so each path can be written only once per instance.
    /// </summary>
    private Dictionary<string, UInt32> offsetMap = new Dictionary<string, UInt32>();
    private UInt32 offsetOfCentralDir = 0x0000;
    private UInt32 sizeOfCentralDir = 0x0000;
    /// <summary>
    /// Holds each file's CRC so the central directory reuses the value computed for the local
    /// header instead of reading the file again.
    /// </summary>
    private Dictionary<string, UInt32> crcCache = new Dictionary<string, UInt32>();
    /// <summary>
    /// Ends with a directory separator once ZipDirectory runs; GetEntryName strips this prefix from
    /// full paths.
    /// </summary>
    private string baseDir = string.Empty;

    private void AddEntry(string fileName)
    {
      fileEntries.Add(fileName);
    }

    private string GetEntryName(string fileName)
    {
      // Matching ignores case; with baseDir C:\data\ the path C:\data\sub\a.txt becomes sub/a.txt,
      // while a path outside baseDir is returned unchanged.
      if(fileName.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
      {
        fileName = fileName.Substring(baseDir.Length, fileName.Length - baseDir.Length);

        // Zipファイル内に記録されるファイル名として、フォルダの区切り文字にはスラッシュを使用する必要がある
        fileName = fileName.Replace(Path.DirectorySeparatorChar, '/');
      }

      return fileName;
    }

    public void Save(string targetZipFile)
    {
      // File.OpenWrite does not truncate an existing file, so deleting it first keeps bytes of a
      // longer old archive from trailing the new one.
      if(File.Exists(targetZipFile))
      {
        // 同名のファイルが存在する場合は削除する
        File.Delete(targetZipFile);
      }

      using(var bw = new BinaryWriter(File.OpenWrite(targetZipFile)))
      {
        foreach(var entry in fileEntries)
        {
          // ローカルファイルヘッダ＆ファイル内容を書き込む
          WriteLocalFileHeader(bw, entry);
          WriteFileData(bw, entry);
        }

        // 仮想フォルダ情報（セントラルディレクトリ）をファイル末尾に追加する
        WriteCentralDirectory(bw);

        // 仮想フォルダ情報（セントラルディレクトリ）のサイズ情報等、Zip圧縮ファイルの末尾情報を追加する
        WriteEndOfCentralDirectoryRecord(bw);
      }
    }

    private void AddDirectory(string directory)
    {
      foreach(var file in Directory.GetFiles(directory, "*.*"))
      {
        AddEntry(file);
      }

      foreach(var dir in Directory.GetDirectories(directory, "*.*"))
      {
        AddDirectory(dir);
      }
    }

    public void ZipDirectory(string directory)
    {
      // The trailing separator keeps stripped entry names from starting with one; C:\data and
      // C:\data\ both give C:\data\.
      baseDir = directory.EndsWith(Path.DirectorySeparatorChar.ToString()) ? directory : directory + Path.DirectorySeparatorChar;

      AddDirectory(directory);
    }

    private void WriteEndOfCentralDirectoryRecord(BinaryWriter bw)
    {
      // EOCDR先頭4バイトのシグネチャ
      UInt32 signature = 0x06054b50;
      bw.Write(signature);

      // 複数ディスク対応時に使用するパラメータ（単一ディスクの場合は関係ない）
      UInt16 number_of_disk = 0x0000;
      bw.Write(number_of_disk);
      UInt16 number_of_disk_start = 0x0000;
      bw.Write(number_of_disk_start);

      // ファイル数に関する情報
      UInt16 total_number_of_entries_in_the_central_dir_on_this_disk = (UInt16)fileEntries.Count;
      bw.Write(total_number_of_entries_in_the_central_dir_on_this_disk);
      UInt16 total_number_of_entries_in_the_central_dir = (UInt16)fileEntries.Count;
      bw.Write(total_number_of_entries_in_the_central_dir);

      // センタラルディレクトリのサイズ・位置情報
      bw.Write(sizeOfCentralDir);
      bw.Write(offsetOfCentralDir);

      // ZIPファイルコメントに関する情報（コメントしないことを意味する１６ビットの0）
      UInt16 comment_length = 0x0000;
      bw.Write(comment_length);
    }

    /// <summary>
    /// Reads and hashes the whole file only on first request; the local header pass fills the cache
    /// and the central directory pass hits it.
    /// </summary>
    private uint GetCheckSum(string fileName)
    {
      if(crcCache.ContainsKey(fileName) == false)
      {
        var crc32 = crcCalc.ComputeChecksum(File.ReadAllBytes(fileName));

        crcCache[fileName] = crc32;
      }

      return crcCache[fileName];
    }

    /// <summary>
    /// ファイルヘッダー情報を出力する。
    /// </summary>
    /// <param name="bw"></param>
    private void WriteCentralDirectory(BinaryWriter bw)
    {
      // セントラルディレクトリの開始位置を記憶しておく（サイズ計算用）
      sizeOfCentralDir = (UInt32)bw.BaseStream.Position;

      // FileHeadersの先頭のオフセット位置を記憶しておく
      offsetOfCentralDir = (UInt32)bw.BaseStream.Position;

      // 各ファイル（エントリー）毎に、FileHeaderを追加する
      foreach(var entry in fileEntries)
      {
        // FileHeader中の情報
        UInt32 signature = 0x02014b50;
        // In write order these four values fill the version-made-by, version-needed, flag and
        // compression fields, so 0x0800 sets the UTF-8 name flag and the final zero marks the
        // entry as stored.
        UInt16 version_maker = 0x0000;
        UInt16 version_viewer = 0x0800;
        UInt16 version_utf8 = 0x0000;
        bw.Write(signature);
        bw.Write(version_maker);
        bw.Write(version_maker);
        bw.Write(version_viewer);
        bw.Write(version_utf8);

        // The timestamp is the time of writing, not the file's modification time, and is taken
        // separately from the one in the local header.
        var date = DateTime.Now;

        // FileHeader中の情報
        bw.Write(DateTimeFormatter.GetMsDosTime(date));
        bw.Write(DateTimeFormatter.GetMsDosDate(date));
        bw.Write(GetCheckSum(entry));

        FileInfo fileInfo = new FileInfo(entry);

        // FileHeader中の情報
        UInt32 compressed_file_size = (UInt32)fileInfo.Length;
        UInt32 uncompressed_file_size = (UInt32)fileInfo.Length;
        byte[] file_name_utf8 = Encoding.UTF8.GetBytes(GetEntryName(entry));
        UInt16 file_name_length = (UInt16)file_name_utf8.Length;
        bw.Write(compressed_file_size);
        bw.Write(uncompressed_file_size);
        bw.Write(file_name_length);

        // FileHeader中の情報
        UInt16 extra_field_length = 0x0000;
        UInt16 file_comment_length = 0x0000;
        UInt16 file_start_disk_num = 0x0000;
        UInt16 internal_attribute = 0x0000;
        uint external_attribute = 0x0000;
        bw.Write(extra_field_length);
        bw.Write(file_comment_length);
        bw.Write(file_start_disk_num);
        bw.Write(internal_attribute);
        bw.Write(external_attribute);

        // FileHeader中の情報
        UInt32 offset = GetRelativeOffset(entry);
        bw.Write(offset);

        // FileHeader中の情報
        bw.Write(file_name_utf8);
      }

      // 現在位置からセントラルディレクトリの開始位置を引いてサイズを求める
      sizeOfCentralDir = (UInt32)bw.BaseStream.Position - sizeOfCentralDir;
    }

    private UInt32 GetRelativeOffset(string file)
    {
      return offsetMap[file];
    }

    private static void WriteFileData(BinaryWriter bw, string file)
    {
      bw.Write(File.ReadAllBytes(file));
    }

    private void WriteLocalFileHeader(BinaryWriter bw, string file)
    {
      offsetMap.Add(file, (UInt32)bw.BaseStream.Position);

      UInt32 signature = 0x04034b50;
      // 0x0014 is version 2.0 needed to extract, 0x0800 flags the name as UTF-8, and compression 0
      // means stored.
      UInt16 version = 0x0014;
      UInt16 flag = 0x0800;
      UInt16 compression = 0x0000;
      bw.Write(signature);
      bw.Write(version);
      bw.Write(flag);
      bw.Write(compression);

      var date = DateTime.Now;
      bw.Write(DateTimeFormatter.GetMsDosTime(date));
      bw.Write(DateTimeFormatter.GetMsDosDate(date));
      bw.Write(GetCheckSum(file));

      FileInfo fileInfo = new FileInfo(file);

      UInt32 compressed_file_size = (UInt32)fileInfo.Length;
      UInt32 uncompressed_file_size = (UInt32)fileInfo.Length;
      byte[] file_name_utf8 = Encoding.UTF8.GetBytes(GetEntryName(file));
      UInt16 file_name_length = (UInt16)file_name_utf8.Length;

      bw.Write(compressed_file_size);
      bw.Write(uncompressed_file_size);
      bw.Write(file_name_length);

      UInt16 extra_field_length = 0x0000;
      bw.Write(extra_field_length);

      bw.Write(file_name_utf8);
    }
  }

  static class DateTimeFormatter
  {
    public static UInt16 GetMsDosDate(DateTime dateTime)
    {
      // Packs the day into bits 0-4, the month into bits 5-8 and the years since 1980 into bits
      // 9-15.
      return (UInt16)((dateTime.Day | (dateTime.Month << 5) | ((dateTime.Year - 1980) << 9)));
    }

    public static UInt16 GetMsDosTime(DateTime dateTime)
    {
      // Seconds are halved, giving two-second resolution; for 13:45:30 this yields 15 | 45<<5 |
      // 13<<11 = 15 + 1440 + 26624 = 28079.
      return (UInt16)((((dateTime.Second / 2) & 0x1F) | (dateTime.Minute << 5) | (dateTime.Hour << 11)));
    }
  }
}
