// Stands for the string table of the shipped open-folder action, which held the strings this
// source looks up by number. This source holds no string table, so no number can be turned into
// its text here: each lookup throws, and what depends on it (the type id, the settings file's
// element names, the sub-folder property key) cannot run.
using System.Collections.Generic;

internal static class StringTable
{
    public static string cc(int id)
    {
        throw new KeyNotFoundException("String " + id + ": this source holds no string table.");
    }
}
