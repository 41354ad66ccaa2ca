using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Mivolix.Mail
{
    /// <summary>
    /// Protects the secrets of the mail settings: DPAPI for the current user, and the older DES
    /// form that files written before ConfigVersion 0.0.0.1 used.
    /// </summary>
    internal static class KeyUtility
    {
        /// <summary>
        /// Elements whose text is kept DPAPI-protected in the settings files.
        /// </summary>
        private static readonly string[] ProtectedElements = { "Password", "SmtpServer" };

        public static string EncryptString(string text, string key)
        {
            byte[] bytesIn = Encoding.UTF8.GetBytes(text);
            using (var des = new DESCryptoServiceProvider())
            {
                byte[] keyByte = Encoding.UTF8.GetBytes(key);
                des.Key = ResizeBytesArray(keyByte, des.Key.Length);
                des.IV = ResizeBytesArray(keyByte, des.IV.Length);
                using (var msOut = new MemoryStream())
                {
                    using (var encryptor = des.CreateEncryptor())
                    using (var cs = new CryptoStream(msOut, encryptor, CryptoStreamMode.Write))
                    {
                        cs.Write(bytesIn, 0, bytesIn.Length);
                        cs.FlushFinalBlock();
                    }
                    return Convert.ToBase64String(msOut.ToArray());
                }
            }
        }

        public static string DecryptString(string text, string key)
        {
            using (var des = new DESCryptoServiceProvider())
            {
                try
                {
                    byte[] keyByte = Encoding.UTF8.GetBytes(key);
                    des.Key = ResizeBytesArray(keyByte, des.Key.Length);
                    des.IV = ResizeBytesArray(keyByte, des.IV.Length);
                    using (var msIn = new MemoryStream(Convert.FromBase64String(text)))
                    using (var decryptor = des.CreateDecryptor())
                    using (var cs = new CryptoStream(msIn, decryptor, CryptoStreamMode.Read))
                    using (var sr = new StreamReader(cs, Encoding.UTF8))
                    {
                        return sr.ReadToEnd();
                    }
                }
                catch (ArgumentException)
                {
                    throw new CryptographicException();
                }
            }
        }

        private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
        {
            var newBytes = new byte[newSize];
            if (bytes.Length <= newSize)
            {
                Array.Copy(bytes, newBytes, bytes.Length);
            }
            else
            {
                int index = 0;
                for (int i = 0; i < bytes.Length; i++)
                {
                    newBytes[index++] ^= bytes[i];
                    if (index >= newBytes.Length)
                    {
                        index = 0;
                    }
                }
            }
            return newBytes;
        }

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
        /// Protects for this user the secrets of a settings file that was exported in plain form.
        /// </summary>
        public static void EncryptForImport(string file)
        {
            TransformProtectedElements(file, EncryptDpapi);
        }

        /// <summary>
        /// Turns the secrets of a settings file back into plain text so that another user or
        /// machine can import it; the export package protects them instead.
        /// </summary>
        public static void DecryptForExport(string file)
        {
            TransformProtectedElements(file, DecryptDpapi);
        }

        private static void TransformProtectedElements(string file, Func<string, string> transform)
        {
            var doc = new XmlDocument();
            doc.Load(file);
            bool changed = false;
            foreach (var name in ProtectedElements)
            {
                foreach (XmlNode node in doc.GetElementsByTagName(name))
                {
                    if (!string.IsNullOrEmpty(node.InnerText))
                    {
                        node.InnerText = transform(node.InnerText);
                        changed = true;
                    }
                }
            }
            if (changed)
            {
                doc.Save(file);
            }
        }
    }
}
