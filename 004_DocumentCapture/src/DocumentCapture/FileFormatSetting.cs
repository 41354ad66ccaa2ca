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

		private Dictionary<string, Dictionary<string, string>> settings = new Dictionary<string, Dictionary<string, string>>();

		public FileFormatSetting()
		{
		}

		public FileFormatSetting(FileFormatSetting src)
		{
			if (src == null)
			{
				return;
			}
			foreach (string key in src.settings.Keys)
			{
				settings[key] = new Dictionary<string, string>();
				foreach (string key2 in src.settings[key].Keys)
				{
					settings[key][key2] = src.settings[key][key2];
				}
			}
		}

		public FileFormatSetting(string fileName, string sectionName)
		{
			IniDocument iniDocument = new IniDocument();
			iniDocument.Load(fileName);
			string[] names = Enum.GetNames(typeof(SaveFormat));
			foreach (string text in names)
			{
				settings[text] = new Dictionary<string, string>();
				string sectionName2 = sectionName + ".FileFormatSettings." + text;
				IEnumerable<string> sectionKeys = iniDocument.GetSectionKeys(sectionName2);
				foreach (string text2 in sectionKeys)
				{
					settings[text][text2] = iniDocument.GetValueAsString(sectionName2, text2, string.Empty);
				}
			}
		}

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

		public string GetData<T>(T format, string keyName, string defaultValue) where T : struct
		{
			return GetData((SaveFormat)Enum.Parse(typeof(SaveFormat), format.ToString()), keyName, defaultValue);
		}

		public string GetData(SaveFormat format, string keyName, string defaultValue)
		{
			string key = format.ToString();
			if (settings.ContainsKey(key) && settings[key].ContainsKey(keyName))
			{
				if (IsSecureData(format, keyName) && settings[key].ContainsKey("SecureKeyMethod") && settings[key]["SecureKeyMethod"] == "0" && !string.IsNullOrEmpty(settings[key][keyName]))
				{
					string value;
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

		public void Save(string fileName, string sectionName)
		{
			IniDocument iniDocument = new IniDocument();
			iniDocument.Load(fileName);
			foreach (string key in settings.Keys)
			{
				foreach (string key2 in settings[key].Keys)
				{
					string sectionName2 = sectionName + ".FileFormatSettings." + key;
					iniDocument.SetValueAsString(sectionName2, key2, settings[key][key2]);
				}
			}
			iniDocument.Save(fileName);
		}

		public void DecryptDpapiToHardcodedKey()
		{
			string text = SaveFormat.PDF.ToString();
			string[] array = new string[2] { "OpenEncryptPassword", "PrivilegesEncryptPassword" };
			foreach (string text2 in array)
			{
				if (settings.ContainsKey(text) && settings[text].ContainsKey(text2))
				{
					string data = GetData(SaveFormat.PDF, text2, string.Empty);
					if (!string.IsNullOrEmpty(data))
					{
						settings[text][text2] = KeyUtility.EncryptString(data, SecureKeySeq);
					}
				}
			}
			if (settings.ContainsKey(text) && settings[text].ContainsKey("IsEncryptionVersion"))
			{
				settings[text]["IsEncryptionVersion"] = string.Empty;
			}
		}

		public void HardcodedKeyToEncryptDpapi()
		{
			string text = SaveFormat.PDF.ToString();
			string[] array = new string[2] { "OpenEncryptPassword", "PrivilegesEncryptPassword" };
			foreach (string text2 in array)
			{
				if (settings.ContainsKey(text) && settings[text].ContainsKey(text2) && !string.IsNullOrEmpty(settings[text][text2]))
				{
					string text3 = KeyUtility.DecryptString(settings[text][text2], SecureKeySeq);
					if (!string.IsNullOrEmpty(text3))
					{
						SetData(SaveFormat.PDF, text2, text3);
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
				using (DESCryptoServiceProvider dESCryptoServiceProvider = new DESCryptoServiceProvider())
				{
					byte[] bytes2 = Encoding.UTF8.GetBytes(key);
					dESCryptoServiceProvider.Key = ResizeBytesArray(bytes2, dESCryptoServiceProvider.Key.Length);
					dESCryptoServiceProvider.IV = ResizeBytesArray(bytes2, dESCryptoServiceProvider.IV.Length);
					try
					{
						return EncryptBytes(bytes, dESCryptoServiceProvider);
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
							cryptoStream.FlushFinalBlock();
						}
						return Convert.ToBase64String(memoryStream.ToArray());
					}
				}
			}

			public static string DecryptString(string text, string key)
			{
				using (DESCryptoServiceProvider dESCryptoServiceProvider = new DESCryptoServiceProvider())
				{
					try
					{
						byte[] bytes = Encoding.UTF8.GetBytes(key);
						dESCryptoServiceProvider.Key = ResizeBytesArray(bytes, dESCryptoServiceProvider.Key.Length);
						dESCryptoServiceProvider.IV = ResizeBytesArray(bytes, dESCryptoServiceProvider.IV.Length);
						byte[] bytesIn = Convert.FromBase64String(text);
						return DecryptFromStream(dESCryptoServiceProvider, bytesIn);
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
					using (StreamReader streamReader = new StreamReader(new CryptoStream(new MemoryStream(bytesIn), transform, CryptoStreamMode.Read), Encoding.UTF8))
					{
						return streamReader.ReadToEnd();
					}
				}
			}

			private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
			{
				byte[] array = new byte[newSize];
				if (bytes.Length <= newSize)
				{
					for (int i = 0; i < bytes.Length; i++)
					{
						array[i] = bytes[i];
					}
				}
				else
				{
					int num = 0;
					for (int j = 0; j < bytes.Length; j++)
					{
						array[num++] ^= bytes[j];
						if (num >= array.Length)
						{
							num = 0;
						}
					}
				}
				return array;
			}
		}
	}
}
