/*
 * Holds key/value settings for each save format in a two-level dictionary (format name, then key),
 * loaded from and saved to INI sections named section + ".FileFormatSettings." + format. The two
 * PDF password keys are stored encrypted. SetData protects them with DPAPI and marks the format
 * with SecureKeyMethod "0" and IsEncryptionVersion "2". GetData reads those markers to choose
 * between DPAPI and the DES key cipher when decrypting. The two conversion methods re-encode
 * stored PDF passwords between the schemes in memory only, so Save must follow to persist them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DocumentCapture
{
	public class FileFormatSetting
	{
		private const string KeySectionName = "FileFormatSettings";

		private const string SecureMethodKey = "SecureKeyMethod";

		private const string IsEncryptionVersionKey = "IsEncryptionVersion";

		private const string SecureKeySeq = "<LEGACY_KEY_PLACEHOLDER>";

		/// <summary>
		/// The outer key is a SaveFormat name and the inner dictionary maps INI key names to stored
		/// strings; secure values stay encrypted here and are decrypted only on GetData.
		/// </summary>
		private Dictionary<string, Dictionary<string, string>> settings = new Dictionary<string, Dictionary<string, string>>();

		public FileFormatSetting()
		{
		}

		/// <summary>
		/// Builds new inner dictionaries so that later SetData on the copy does not touch src; a
		/// null src leaves the settings empty.
		/// </summary>
		public FileFormatSetting(FileFormatSetting src)
		{
			if (src == null)
			{
				return;
			}
			foreach (string key in src.settings.Keys)
			{
				settings[key] = new Dictionary<string, string>();
				foreach (string keyName in src.settings[key].Keys)
				{
					settings[key][keyName] = src.settings[key][keyName];
				}
			}
		}

		/// <summary>
		/// Every SaveFormat name gets an entry even when its INI section has no keys, so GetData
		/// then falls back to the caller's default.
		/// </summary>
		public FileFormatSetting(string fileName, string sectionName)
		{
			IniDocument iniDocument = new IniDocument();
			iniDocument.Load(fileName);
			string[] names = Enum.GetNames(typeof(SaveFormat));
			foreach (string formatName in names)
			{
				settings[formatName] = new Dictionary<string, string>();
				string formatSectionName = sectionName + ".FileFormatSettings." + formatName;
				IEnumerable<string> sectionKeys = iniDocument.GetSectionKeys(formatSectionName);
				foreach (string keyName in sectionKeys)
				{
					settings[formatName][keyName] = iniDocument.GetValueAsString(formatSectionName, keyName, string.Empty);
				}
			}
		}

		/// <summary>
		/// Only the PDF keys OpenEncryptPassword and PrivilegesEncryptPassword count as secure; all
		/// other keys of every format are kept as plain text.
		/// </summary>
		private bool IsSecureData(SaveFormat format, string keyName)
		{
			if (format == SaveFormat.PDF)
			{
				if (!(keyName == "OpenEncryptPassword"))
				{
					return keyName == "PrivilegesEncryptPassword";
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Maps any enum to SaveFormat by member name, so Enum.Parse throws if the name has no
		/// SaveFormat member.
		/// </summary>
		public string GetData<T>(T format, string keyName, string defaultValue) where T : struct
		{
			return GetData((SaveFormat)Enum.Parse(typeof(SaveFormat), format.ToString()), keyName, defaultValue);
		}

		public string GetData(SaveFormat format, string keyName, string defaultValue)
		{
			string key = format.ToString();
			if (settings.ContainsKey(key) && settings[key].ContainsKey(keyName))
			{
				// Decrypts only when the format carries SecureKeyMethod "0" and the stored value
				// is non-empty; otherwise the raw stored string is returned unchanged.
				if (IsSecureData(format, keyName) && settings[key].ContainsKey("SecureKeyMethod") && settings[key]["SecureKeyMethod"] == "0" && !string.IsNullOrEmpty(settings[key][keyName]))
				{
					string value;
					// Version "2" selects DPAPI; a missing or other version, such as the empty
					// string left by DecryptDpapiToHardcodedKey, selects the key cipher.
					if (settings[key].TryGetValue("IsEncryptionVersion", out value) && value == "2")
					{
						return KeyUtility.DecryptDpapi(settings[key][keyName]);
					}
					return KeyUtility.DecryptString(settings[key][keyName], SecureKeySeq);
				}
				return settings[key][keyName];
			}
			return defaultValue;
		}

		public void SetData(SaveFormat format, string keyName, string value)
		{
			string key = format.ToString();
			if (!settings.ContainsKey(key))
			{
				settings[key] = new Dictionary<string, string>();
			}
			// Null or empty passwords are stored as given, and the markers are left untouched.
			if (IsSecureData(format, keyName) && !string.IsNullOrEmpty(value))
			{
				settings[key][keyName] = KeyUtility.EncryptDpapi(value);
				settings[key]["SecureKeyMethod"] = "0";
				settings[key]["IsEncryptionVersion"] = "2";
			}
			else
			{
				settings[key][keyName] = value;
			}
		}

		/// <summary>
		/// Loads the existing file first so that keys not held here survive; only keys present in
		/// memory are written, and nothing is removed.
		/// </summary>
		public void Save(string fileName, string sectionName)
		{
			IniDocument iniDocument = new IniDocument();
			iniDocument.Load(fileName);
			foreach (string key in settings.Keys)
			{
				foreach (string keyName in settings[key].Keys)
				{
					string formatSectionName = sectionName + ".FileFormatSettings." + key;
					iniDocument.SetValueAsString(formatSectionName, keyName, settings[key][keyName]);
				}
			}
			iniDocument.Save(fileName);
		}

		/// <summary>
		/// Converts PDF passwords from DPAPI to the key cipher: GetData decrypts with whichever
		/// scheme the markers name, and EncryptString re-encodes the plain text. Clearing
		/// IsEncryptionVersion afterwards makes GetData choose the key cipher on the next read,
		/// while SecureKeyMethod stays "0".
		/// </summary>
		public void DecryptDpapiToHardcodedKey()
		{
			string pdfKey = SaveFormat.PDF.ToString();
			string[] passwordKeyNames = new string[2] { "OpenEncryptPassword", "PrivilegesEncryptPassword" };
			foreach (string keyName in passwordKeyNames)
			{
				if (settings.ContainsKey(pdfKey) && settings[pdfKey].ContainsKey(keyName))
				{
					string data = GetData(SaveFormat.PDF, keyName, string.Empty);
					if (!string.IsNullOrEmpty(data))
					{
						settings[pdfKey][keyName] = KeyUtility.EncryptString(data, SecureKeySeq);
					}
				}
			}
			if (settings.ContainsKey(pdfKey) && settings[pdfKey].ContainsKey("IsEncryptionVersion"))
			{
				settings[pdfKey]["IsEncryptionVersion"] = string.Empty;
			}
		}

		/// <summary>
		/// Expects the stored passwords to be key-cipher text; it decrypts each one and passes it
		/// to SetData, which re-encrypts it with DPAPI and sets both markers.
		/// </summary>
		public void HardcodedKeyToEncryptDpapi()
		{
			string pdfKey = SaveFormat.PDF.ToString();
			string[] passwordKeyNames = new string[2] { "OpenEncryptPassword", "PrivilegesEncryptPassword" };
			foreach (string keyName in passwordKeyNames)
			{
				if (settings.ContainsKey(pdfKey) && settings[pdfKey].ContainsKey(keyName) && !string.IsNullOrEmpty(settings[pdfKey][keyName]))
				{
					string password = KeyUtility.DecryptString(settings[pdfKey][keyName], SecureKeySeq);
					if (!string.IsNullOrEmpty(password))
					{
						SetData(SaveFormat.PDF, keyName, password);
					}
				}
			}
		}

		internal static class KeyUtility
		{
			public static string EncryptDpapi(string text)
			{
				if (string.IsNullOrEmpty(text))
				{
					return string.Empty;
				}
				// CurrentUser scope means only the same Windows user profile can unprotect the
				// result.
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
					byte[] bytes = ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser);
					return Encoding.UTF8.GetString(bytes);
				}
				catch
				{
					throw new CryptographicException();
				}
			}

			public static string EncryptString(string text, string key)
			{
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
				{
					byte[] keyBytes = Encoding.UTF8.GetBytes(key);
					// Key and IV are both derived from the same key bytes, each fitted by
					// ResizeBytesArray to the DES sizes.
					des.Key = ResizeBytesArray(keyBytes, des.Key.Length);
					des.IV = ResizeBytesArray(keyBytes, des.IV.Length);
					try
					{
						return EncryptBytes(bytes, des);
					}
					catch (ArgumentException)
					{
						throw new CryptographicException();
					}
				}
			}

			private static string EncryptBytes(byte[] bytesIn, DESCryptoServiceProvider des)
			{
				using (ICryptoTransform transform = des.CreateEncryptor())
				{
					using (MemoryStream memoryStream = new MemoryStream())
					{
						using (CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write))
						{
							cryptoStream.Write(bytesIn, 0, bytesIn.Length);
							// Writes the padded final block into memoryStream before its bytes are
							// read out.
							cryptoStream.FlushFinalBlock();
						}
						return Convert.ToBase64String(memoryStream.ToArray());
					}
				}
			}

			public static string DecryptString(string text, string key)
			{
				using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
				{
					try
					{
						byte[] bytes = Encoding.UTF8.GetBytes(key);
						des.Key = ResizeBytesArray(bytes, des.Key.Length);
						des.IV = ResizeBytesArray(bytes, des.IV.Length);
						byte[] bytesIn = Convert.FromBase64String(text);
						return DecryptFromStream(des, bytesIn);
					}
					catch (ArgumentException)
					{
						throw new CryptographicException();
					}
				}
			}

			private static string DecryptFromStream(DESCryptoServiceProvider des, byte[] bytesIn)
			{
				using (ICryptoTransform transform = des.CreateDecryptor())
				{
					// Disposing the reader also closes the CryptoStream and the MemoryStream it
					// wraps.
					using (StreamReader streamReader = new StreamReader(new CryptoStream(new MemoryStream(bytesIn), transform, CryptoStreamMode.Read), Encoding.UTF8))
					{
						return streamReader.ReadToEnd();
					}
				}
			}

			/// <summary>
			/// Shorter input is zero-padded; longer input is folded in by XOR, wrapping round the
			/// array. For example, 10 bytes into 8 gives b0^b8, b1^b9, then b2 through b7.
			/// </summary>
			private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
			{
				byte[] resized = new byte[newSize];
				if (bytes.Length <= newSize)
				{
					for (int i = 0; i < bytes.Length; i++)
					{
						resized[i] = bytes[i];
					}
				}
				else
				{
					int index = 0;
					for (int j = 0; j < bytes.Length; j++)
					{
						resized[index++] ^= bytes[j];
						if (index >= resized.Length)
						{
							index = 0;
						}
					}
				}
				return resized;
			}
		}
	}
}
