// The strings FtpAction.dll looks up by number: the factory's type id, LocalizedText's resource
// names, and what ConfigEncryption re-keys in the settings file as FtpActionImpl.WriteXml writes it.
using System.Collections.Generic;

internal static class StringTable
{
    private static readonly Dictionary<int, string> strings = new Dictionary<int, string>
    {
        // ActionFactory: FtpActionImpl.TypeId, the type id FtpAction.adi names.
        { 1293614636, "9B98A4C6-FAF2-4DFF-9E63-5393B6DE8029" },
        // LocalizedText: src/FtpAction/Properties/Resources.resx and the keys of the messages
        // DoAction and TestConnection throw. GetMessage4, 5, 6, 10 and 11 are called by nothing.
        { 1293613835, "FtpAction.Properties.Resources" },
        { 1293613830, "Message_ConnectionTest_Fail" },
        { 1293613944, "Message_FolderNotFound" },
        { 1293613997, "Message_LoginFailed" },
        { 1293613084, "Message_FileExists" },
        { 1293613178, "Message_SendFailed" },
        { 1293613145, "Message_SftpFileExists" },
        // ConfigEncryption: the root, the version ReadXml compares, the three elements
        // WriteXml protects for the user, the marker ReadXml reads as IsExport, and the export key.
        { 1293614812, "FtpAction" },
        { 1293613769, "/FtpAction/SerializeVersion" },
        { 1293614871, "Destination" },
        { 1293614976, "Password" },
        { 1293615007, "Host" },
        { 1293614886, "_is_exported" },
        { 1293613872, "true" },
        { 1293613785, "FtpActionExportKey" },
    };

    public static string LookupString(int id)
    {
        return strings[id];
    }
}
