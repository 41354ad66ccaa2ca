using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Mivolix.Action.SharePoint
{
	/// <summary>
	/// Protection of the password and address in the settings file: for the current user with
	/// DPAPI; in an exported job (whose package is itself password-protected) as plain text.
	/// </summary>
	internal static class CryptoUtil
	{
		public static string Encrypt(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}
			return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser));
		}

		/// <summary>
		/// A value that is not DPAPI-protected for this user (plain text from an export or from an
		/// older file) comes back unchanged.
		/// </summary>
		public static string Decrypt(string text)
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

		/// <summary>
		/// Decrypts a value of the legacy format: DES, key and IV from the UTF-8 key text.
		/// </summary>
		public static string Decrypt(string text, string key)
		{
			if (string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}
			using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
			{
				byte[] keyBytes = new byte[8];
				Array.Copy(Encoding.UTF8.GetBytes(key), keyBytes, Math.Min(8, Encoding.UTF8.GetByteCount(key)));
				using (ICryptoTransform transform = des.CreateDecryptor(keyBytes, keyBytes))
				{
					byte[] data = Convert.FromBase64String(text);
					return Encoding.UTF8.GetString(transform.TransformFinalBlock(data, 0, data.Length));
				}
			}
		}

		/// <summary>On import: protects the plain password and address for this user.</summary>
		public static void EncryptFile(string file)
		{
			ConvertFile(file, Encrypt);
		}

		/// <summary>On export: turns the protected password and address back into plain text.</summary>
		public static void DecryptFile(string file)
		{
			ConvertFile(file, Decrypt);
		}

		private static void ConvertFile(string file, Func<string, string> convert)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(file);
			XmlElement root = doc[SharePointActionImpl.C_SHARE_POINT_ACTION_NAME];
			if (root == null)
			{
				return;
			}
			foreach (XmlNode node in root)
			{
				if (node.Name == SharePointActionImpl.C_PASSWORD_NAME || node.Name == SharePointActionImpl.C_URI_NAME)
				{
					node.InnerText = convert(Decrypt(node.InnerText));
				}
			}
			doc.Save(file);
		}
	}
}
