/// <summary>
/// The plug-in's table of its own hidden strings (type id, service addresses, HTTP headers, page
/// templates, XML names, keys), looked up by number. The table itself is not part of the sources
/// and is not rebuilt here, so every lookup fails.
/// </summary>
internal static class StringTable
{
    internal static string t(int id)
    {
        throw new System.NotSupportedException("String " + id + " of the plug-in's string table is not available.");
    }
}
