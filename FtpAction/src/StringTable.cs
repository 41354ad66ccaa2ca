// Stands for the string table of the shipped FtpAction.dll, which held the strings this source
// looks up by number. This source holds no string table, so no number can be turned into its
// text here: each lookup throws, and what depends on it (the factory's type id, the messages of
// LocalizedText, the export re-keying of ConfigEncryption) cannot run.
using System.Collections.Generic;

internal static class StringTable
{
    public static string LookupString(int id)
    {
        throw new KeyNotFoundException("String " + id + ": this source holds no string table.");
    }
}
