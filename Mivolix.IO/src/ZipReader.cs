/*
 * Extracts stored, uncompressed ZIP entries by scanning the archive from its start. ReadRecords
 * walks records by signature, listing each local header in fileList and skipping its data; Unzip
 * then seeks to each data position, checks the CRC and writes the bytes under the target folder.
 * Sizes and CRCs come only from local headers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Mivolix.IO
{
  public class ZipReader
  {
    private List<LocalFileInfo> fileList = new List<LocalFileInfo>();

    private class LocalFileInfo
    {
      public string FileName { get; set; }

      public uint FileSize { get; set; }

      /// <summary>
      /// Absolute stream position of the entry's first data byte, just past the name and extra
      /// field.
      /// </summary>
      public long FilePosition { get; set; }

      public uint Crc { get; set; }
    }

    public void Unzip(string targetZipFile, string targetFolder)
    {
      var crcCalc = new Crc32();

      using(var br = new BinaryReader(File.OpenRead(targetZipFile)))
      {
        fileList.Clear();
        ReadRecords(br);

        foreach(var fileInfo in fileList)
        {
          var fileName = fileInfo.FileName;
          // Every .. in a name becomes __, and GetTargetPath then rejects any resulting path that
          // leaves the target folder.
          fileName = fileName.Replace("..", "__");
          fileName = fileName.Replace('/', System.IO.Path.DirectorySeparatorChar);

          var targetFile = GetTargetPath(targetFolder, fileName);

          // This runs before the directory-entry check, so a name like sub/ yields a path ending
          // in a separator whose directory part is sub itself, creating that folder.
          Directory.CreateDirectory(Path.GetDirectoryName(targetFile));

          if(fileInfo.FileName.EndsWith("/", StringComparison.Ordinal))
          {
            continue;
          }

          using(var bw = new BinaryWriter(File.Create(targetFile)))
          {
            br.BaseStream.Position = fileInfo.FilePosition;

            var fileData = br.ReadBytes((int)(fileInfo.FileSize));

            var crc32 = crcCalc.ComputeChecksum(fileData);

            if(crc32 != fileInfo.Crc)
            {
              throw new InvalidDataException();
            }

            bw.Write(fileData);
          }
        }
      }
    }

    private static string GetTargetPath(string targetFolder, string fileName)
    {
      // Combining with . and resolving gives an absolute, normalized folder even for a relative
      // targetFolder.
      var baseFolder = Path.GetFullPath(Path.Combine(targetFolder, "."));

      // The trailing separator makes the prefix test exact: with base C:\out\, a path such as
      // C:\outx\f no longer passes.
      if(!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
      {
        baseFolder += Path.DirectorySeparatorChar;
      }

      // A rooted fileName replaces the base in Path.Combine, so it passes only if it still lies
      // under the base folder.
      var targetFile = Path.GetFullPath(Path.Combine(baseFolder, fileName));

      if(!targetFile.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
      {
        throw new InvalidDataException();
      }

      return targetFile;
    }

    private void ReadRecords(BinaryReader br)
    {
      while(true)
      {
        // ReadUInt32 throws EndOfStreamException if the stream ends before an
        // end-of-central-directory or unknown signature is met.
        var signature = br.ReadUInt32();

        switch(signature)
        {
          case 0x04034b50:
            var fileInfo = ReadLocalFileHeader(br);

            fileList.Add(fileInfo);

            br.ReadBytes((int)(fileInfo.FileSize));
            break;

          // These records are skipped by the length field each carries, or by a fixed 16 bytes for
          // 0x07064b50.
          case 0x08064b50:
            var data_descripter_size = br.ReadUInt32();

            br.ReadBytes((int)(data_descripter_size));
            break;

          case 0x02014b50:
            ReadCentralDirectoryRecord(br);
            break;

          case 0x05054b50:
            var zip_file_comment_length = br.ReadUInt16();

            br.ReadBytes((int)(zip_file_comment_length));
            break;

          case 0x06064b50:
            var sizeOfEndOfCentralDirectoryRecord = br.ReadUInt64();

            br.ReadBytes((int)(sizeOfEndOfCentralDirectoryRecord));
            break;

          case 0x07064b50:
            br.ReadBytes(16);
            break;

          case 0x06054b50:
            return;

          // An unrecognized signature also ends the scan, leaving fileList with the entries found
          // so far.
          default:
            return;
        }
      }
    }

    /// <summary>
    /// Reads the fixed 42 bytes after the signature, then the name, extra field and comment they
    /// size, so the stream lands on the next record.
    /// </summary>
    private static void ReadCentralDirectoryRecord(BinaryReader br)
    {
      var version_maker = br.ReadUInt16();
      var version_viewer = br.ReadUInt16();
      var general_purpose_bit_flag = br.ReadUInt16();
      var compression_method = br.ReadUInt16();
      var filetime = br.ReadUInt16();
      var filedate = br.ReadUInt16();
      var crc32 = br.ReadUInt32();
      var compressed_file_size = br.ReadUInt32();
      var uncompressed_file_size = br.ReadUInt32();
      var file_name_length = br.ReadUInt16();
      var extra_field_length = br.ReadUInt16();
      var comment_length = br.ReadUInt16();
      var start_num = br.ReadUInt16();
      var attribute = br.ReadUInt16();
      var permission = br.ReadUInt32();
      var offset_of_local_header = br.ReadUInt32();

      if((general_purpose_bit_flag >> 11 & 0x0001) != 0)
      {
        var file_name = Encoding.UTF8.GetString(br.ReadBytes((int)(file_name_length)));
      }
      else
      {
        var file_name = Encoding.Default.GetString(br.ReadBytes((int)(file_name_length)));
      }

      br.ReadBytes((int)(extra_field_length));
      br.ReadBytes((int)(comment_length));
    }

    private static LocalFileInfo ReadLocalFileHeader(BinaryReader br)
    {
      var fileInfo = new LocalFileInfo();

      var version = br.ReadUInt16();
      var general_purpose_bit_flag = br.ReadUInt16();
      var utf8Flag = (general_purpose_bit_flag >> 11 & 0x0001) != 0;
      var compression_method = br.ReadUInt16();

      // Only method 0, stored, is accepted; any other throws NotSupportedException.
      if(compression_method != 0)
      {
        throw new NotSupportedException();
      }

      var filetime = br.ReadUInt16();
      var filedate = br.ReadUInt16();

      fileInfo.Crc = br.ReadUInt32();

      var compressed_file_size = br.ReadUInt32();
      var uncompressed_file_size = br.ReadUInt32();

      // Stored entries must have equal sizes; a difference throws InvalidDataException.
      if(compressed_file_size != uncompressed_file_size)
      {
        throw new InvalidDataException();
      }

      fileInfo.FileSize = compressed_file_size;

      var file_name_length = br.ReadUInt16();
      var extra_field_length = br.ReadUInt16();

      if(utf8Flag)
      {
        fileInfo.FileName = Encoding.UTF8.GetString(br.ReadBytes((int)(file_name_length)));
      }
      else
      {
        fileInfo.FileName = Encoding.Default.GetString(br.ReadBytes((int)(file_name_length)));
      }

      br.ReadBytes((int)(extra_field_length));

      fileInfo.FilePosition = br.BaseStream.Position;

      return fileInfo;
    }
  }
}
