using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Mivolix.DocumentCapture.Action
{
    /// <summary>
    /// Scrambles the Google tokens and the stored client secrets with a key. Each character in
    /// the printable ASCII blocks is XORed with the key inside its own block, so the text stays
    /// printable and fit for XML, and applying the same key again gives the text back.
    /// </summary>
    internal static class RawCryptExtensions
    {
        /// <summary>
        /// Key used where the caller names none.
        /// </summary>
        private const string DEFAULT_KEY = "D6E2B268-AF8F-4ba2-B7B3-6931466675E1";

        /// <summary>
        /// Elements of the settings file whose text is scrambled.
        /// </summary>
        private static readonly string[] TokenElements = { "AccessToken", "RefreshToken" };

        public static string RawEncrypt(this string text, string key = DEFAULT_KEY)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(key))
            {
                return text;
            }
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                int k = key[i % key.Length];
                if (c >= 0x40 && c <= 0x7F)
                {
                    c = (char)(0x40 + ((c - 0x40) ^ (k & 0x3F)));
                }
                else if (c >= 0x20 && c <= 0x3F)
                {
                    c = (char)(0x20 + ((c - 0x20) ^ (k & 0x1F)));
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        public static string RawDecrypt(this string text, string key = DEFAULT_KEY)
        {
            return RawEncrypt(text, key);
        }

        /// <summary>
        /// Scrambles again the token elements of a settings file that was exported in plain form.
        /// </summary>
        public static void EncryptFile(this string file)
        {
            TransformTokens(file, t => t.RawEncrypt());
        }

        /// <summary>
        /// Writes the token elements of a settings file in plain form for export.
        /// </summary>
        public static void DecryptFile(this string file)
        {
            TransformTokens(file, t => t.RawDecrypt());
        }

        private static void TransformTokens(string file, Func<string, string> transform)
        {
            var doc = new XmlDocument();
            doc.Load(file);
            foreach (var name in TokenElements)
            {
                foreach (XmlNode node in doc.GetElementsByTagName(name))
                {
                    node.InnerText = transform(node.InnerText);
                }
            }
            doc.Save(file);
        }
    }
}
