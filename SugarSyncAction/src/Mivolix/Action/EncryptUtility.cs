using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Mivolix.Action
{
    /// <summary>
    /// Protects the password in the settings file with DPAPI for the current user.
    /// </summary>
    internal static class EncryptUtility
    {
        /// <summary>
        /// Elements of the settings file whose text is DPAPI-protected.
        /// </summary>
        private static readonly string[] ProtectedElements = { "Password" };

        public static string EncryptDpapi(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser));
        }

        public static string DecryptDpapi(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser));
            }
            catch
            {
                throw new CryptographicException();
            }
        }

        /// <summary>
        /// Protects for this user the password of a settings file that was exported in plain form.
        /// </summary>
        public static void EncryptForImport(string file)
        {
            Transform(file, EncryptDpapi);
        }

        /// <summary>
        /// Writes the password of a settings file in plain form so that another user can import
        /// it; the export package protects it instead.
        /// </summary>
        public static void DecryptForExport(string file)
        {
            Transform(file, DecryptDpapi);
        }

        private static void Transform(string file, Func<string, string> transform)
        {
            var doc = new XmlDocument();
            doc.Load(file);
            foreach (var name in ProtectedElements)
            {
                foreach (XmlNode node in doc.GetElementsByTagName(name))
                {
                    if (!string.IsNullOrEmpty(node.InnerText))
                    {
                        node.InnerText = transform(node.InnerText);
                    }
                }
            }
            doc.Save(file);
        }
    }
}
