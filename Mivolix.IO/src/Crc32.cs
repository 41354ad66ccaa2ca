/*
 * Computes the standard reflected CRC-32 used by ZIP: the constructor builds a 256-entry lookup
 * table once, and ComputeChecksum folds each input byte through it, starting from all ones and
 * inverting at the end.
 */
using System;
using System.Text;

namespace Mivolix.IO
{
  class Crc32
  {
    private readonly UInt32[] table;

    public UInt32 ComputeChecksum(byte[] bytes)
    {
      var crc = 0xffffffff;

      for(int i=0; i<bytes.Length; i++)
      {
        var index = (byte)((crc & 0xff) ^ bytes[i]);

        crc = (crc >> 8) ^ table[index];
      }

      return ~crc;
    }

    public byte[] ComputeChecksumBytes(byte[] bytes)
    {
      // The four bytes follow BitConverter's order, which is the machine's endianness.
      return BitConverter.GetBytes(ComputeChecksum(bytes));
    }

    public Crc32()
    {
      // CRC32生成多項式
      const UInt32 poly = 0xedb88320u;

      table = new UInt32[256];
      UInt32 temp = 0;

      for(uint i=0; i<table.Length; i++)
      {
        temp = i;

        for(int j=8; j>0; j--)
        {
          if((temp & 1) == 1)
          {
            temp = (uint)((temp >> 1) ^ poly);
          }
          else
          {
            temp >>= 1;
          }
        }

        table[i] = temp;
      }
    }
  }
}
