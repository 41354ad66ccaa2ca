using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Mivolix.Action.OpenFolder
{
    /// <summary>
    /// Protection of the password in the settings file: for the current user with DPAPI; in an
    /// exported job (whose package is itself password-protected) as plain text.
    /// </summary>
    internal static class FileProtection
    {
        /// <summary>Protects a password for the current user.</summary>
        public static string Protect(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// A value that is not DPAPI-protected for this user (plain text from an export or an
        /// older file) comes back unchanged.
        /// </summary>
        public static string Unprotect(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser));
            }
            catch (FormatException)
            {
                return text;
            }
            catch (CryptographicException)
            {
                return text;
            }
        }

        /// <summary>On export: turns the protected password back into plain text.</summary>
        public static void UnprotectFile(string file)
        {
            ConvertFile(file, false);
        }

        /// <summary>On import: protects the plain password for this user.</summary>
        public static void ProtectFile(string file)
        {
            ConvertFile(file, true);
        }

        private static void ConvertFile(string file, bool protect)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(file);
            XmlElement root = document[StringTable.cc(-1826436656)];
            if (root == null)
            {
                return;
            }
            foreach (XmlNode node in root)
            {
                if (node.Name == StringTable.cc(-1826436663))
                {
                    string plain = Unprotect(node.InnerText);
                    node.InnerText = protect ? Protect(plain) : plain;
                }
            }
            document.Save(file);
        }
    }
}
