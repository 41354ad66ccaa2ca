/*
 * Turns item text into one path segment. Every character from Path.GetInvalidFileNameChars becomes
 * '_', the result is trimmed, and null or blank input becomes "_". Directory names get the same
 * treatment plus the dot rules.
 */
using System;
using System.Text;
using System.IO;

namespace DocumentCapture
{
  internal static class PathUtility
  {
    private const string EmptyStringForFileName = "_";

    public static string CreateEscasedFileName(string name)
    {
      if (name == null)
      {
        return EmptyStringForFileName;
      }

      var invalidChars = Path.GetInvalidFileNameChars();

      StringBuilder sb = new StringBuilder(name);
      foreach (var c in invalidChars)
      {
        sb.Replace(c, '_');
      }

      name = sb.ToString();
      name = name.Trim();
      if (name.Length == 0)
      {
        return EmptyStringForFileName;
      }

      return name;
    }

    public static string CreateEscasedDirectoryName(string name)
    {
      if (name == null)
      {
        return EmptyStringForFileName;
      }

      var invalidChars = Path.GetInvalidFileNameChars();

      StringBuilder sb = new StringBuilder(name);
      foreach (var c in invalidChars)
      {
        sb.Replace(c, '_');
      }

      name = sb.ToString();
      name = name.Trim();
      if (name.Length == 0)
      {
        return EmptyStringForFileName;
      }

      // The special names "." and ".." are replaced by "_" and "__", so a directory item cannot
      // name the current or parent folder.
      if (string.Compare(name, "..", StringComparison.OrdinalIgnoreCase) == 0)
      {
        name = EmptyStringForFileName + EmptyStringForFileName;
      }

      if (string.Compare(name, ".", StringComparison.OrdinalIgnoreCase) == 0)
      {
        name = EmptyStringForFileName;
      }

      return name;
    }
  }
}
