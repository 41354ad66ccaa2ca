// The strings the open-folder action looks up by number: its type id (the host's folder id), the
// key under which the host's TargetFileInfo gives a file's folder below the save folder, and the
// names and formats of its settings file, as WriteXml writes and ReadXml, FileProtection and
// HasExportProtectionRequiredInfo read them.
using System.Collections.Generic;

internal static class StringTable
{
    private static readonly Dictionary<int, string> Strings = new Dictionary<int, string>
    {
        { -1826436715, "10EF8CE2-EF9C-479e-8A2E-83EA3265CDFA" }, // TypeId
        { -1826436767, "RelativeDir" },                          // the file's sub-folder
        { -1826436656, "OpenFolderAction" },                     // root element (XmlRoot)
        { -1826436833, "TypeId" },                               // header: the type id
        { -1826436963, "Version" },
        { -1826436973, "1.0" },                                  // version before one is read
        { -1826436830, "1.0" },                                  // version written
        { -1826436981, "Name" },
        { -1826436940, "Id" },
        { -1826436892, "D" },                                    // Id's Guid format
        { -1826436929, "TargetFolder" },
        { -1826436925, "UserName" },
        { -1826436663, "Password" },
        { -1826436912, "OpenFolder" },
        { -1826436880, "OverwriteFile" },
    };

    public static string cc(int id)
    {
        return Strings[id];
    }
}
