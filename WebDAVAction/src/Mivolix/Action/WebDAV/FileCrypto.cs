using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Mivolix.Action.WebDAV
{
    /// <summary>How a stored value was encoded.</summary>
    internal enum CryptMode
    {
        /// <summary>Protected for the current user with DPAPI.</summary>
        Default,

        /// <summary>
        /// The encoding of versions before 4.1. The shipped scheme is not in the source; it is read
        /// here as plain Base64 of the UTF-8 text.
        /// </summary>
        EncodeBeforeVer4_1
    }

    /// <summary>
    /// Protection of the password and address in the settings file: for the current user with
    /// DPAPI; in an exported job (whose package is itself password-protected) as plain text.
    /// </summary>
    internal static class FileCrypto
    {
        public static string Encode(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// A value that is not DPAPI-protected for this user (plain text from an export) comes back
        /// unchanged.
        /// </summary>
        public static string Decode(string text)
        {
            return Decode(text, CryptMode.Default);
        }

        public static string Decode(string text, CryptMode mode)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            try
            {
                byte[] data = Convert.FromBase64String(text);
                if (mode == CryptMode.EncodeBeforeVer4_1)
                {
                    return Encoding.UTF8.GetString(data);
                }
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser));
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

        /// <summary>On import: protects the plain password and address for this user.</summary>
        public static void EncodeFile(string file)
        {
            ConvertFile(file, true);
        }

        /// <summary>On export: turns the protected password and address back into plain text.</summary>
        public static void DecodeFile(string file)
        {
            ConvertFile(file, false);
        }

        private static void ConvertFile(string file, bool encode)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(file);
            XmlElement root = doc["WebDavAction"];
            if (root == null)
            {
                return;
            }
            foreach (XmlNode node in root)
            {
                if (node.Name == "Password" || node.Name == "TargetUri")
                {
                    string plain = Decode(node.InnerText);
                    node.InnerText = encode ? Encode(plain) : plain;
                }
            }
            doc.Save(file);
        }
    }
}
