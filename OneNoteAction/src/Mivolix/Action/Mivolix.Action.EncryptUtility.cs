/*
 * Encrypts and decrypts files and strings with Rijndael, deriving both key and IV from a password
 * through DeriveKey, so data round-trips only when both directions use the same password. String
 * results travel as Base64, which WriteEncodeTextToXml uses to store an element's text in
 * encrypted form. The four encrypt and decrypt methods each create their own RijndaelManaged and
 * dispose their streams before returning.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Security.Cryptography;

namespace Mivolix.Action
{
	internal class EncryptUtility
	{
		public EncryptUtility()
		{
		}

		/// <summary>
		/// Draws keySize/8 and then blockSize/8 bytes from one PBKDF2 stream of 1000 iterations, so
		/// the IV continues where the key ends. With RijndaelManaged's default 256-bit key and
		/// 128-bit block, this gives 32 key bytes followed by 16 IV bytes. The pair depends only on
		/// the password and the table salt, which is how the encrypt and decrypt methods reproduce
		/// it independently.
		/// </summary>
		private static void DeriveKey(string password, int keySize, out byte[] key, int blockSize, out byte[] iv)
		{
			byte[] salt = Encoding.UTF8.GetBytes(StringTable.t(882667759));
			Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(password, salt);
			deriveBytes.IterationCount = 1000;
			key = deriveBytes.GetBytes(keySize / 8);
			iv = deriveBytes.GetBytes(blockSize / 8);
		}

		public static void EncryptFile(string inputFile, string outputFile, string password)
		{
			using (RijndaelManaged rijndael = new RijndaelManaged())
			{
				byte[] key;
				byte[] iv;
				DeriveKey(password, rijndael.KeySize, out key, rijndael.BlockSize, out iv);
				rijndael.Key = key;
				rijndael.IV = iv;
				using (FileStream output = new FileStream(outputFile, FileMode.Create, FileAccess.Write))
				{
					ICryptoTransform transform = rijndael.CreateEncryptor();
					// Disposing the CryptoStream writes the final padded block, so it must close
					// before the output file does; the nesting of the using blocks gives that
					// order.
					using (CryptoStream cryptoStream = new CryptoStream(output, transform, CryptoStreamMode.Write))
					{
						using (FileStream input = new FileStream(inputFile, FileMode.Open, FileAccess.Read))
						{
							byte[] buffer = new byte[1024];
							int read;
							while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
							{
								cryptoStream.Write(buffer, 0, read);
							}
						}
					}
					transform.Dispose();
				}
			}
		}

		public static void DecryptFile(string inputFile, string outputFile, string password)
		{
			using (RijndaelManaged rijndael = new RijndaelManaged())
			{
				byte[] key;
				byte[] iv;
				DeriveKey(password, rijndael.KeySize, out key, rijndael.BlockSize, out iv);
				rijndael.Key = key;
				rijndael.IV = iv;
				using (FileStream input = new FileStream(inputFile, FileMode.Open, FileAccess.Read))
				{
					ICryptoTransform transform = rijndael.CreateDecryptor();
					CryptoStream cryptoStream = new CryptoStream(input, transform, CryptoStreamMode.Read);
					using (FileStream output = new FileStream(outputFile, FileMode.Create, FileAccess.Write))
					{
						byte[] buffer = new byte[1024];
						int read;
						// Reading to the end lets the decryptor remove the padding. A wrong
						// password or damaged input can surface here as a CryptographicException
						// when the last block is processed.
						while ((read = cryptoStream.Read(buffer, 0, buffer.Length)) > 0)
						{
							output.Write(buffer, 0, read);
						}
						cryptoStream.Close();
						transform.Dispose();
					}
				}
			}
		}

		internal static string DecryptString(string encryptedText, string password)
		{
			using (RijndaelManaged rijndael = new RijndaelManaged())
			{
				byte[] key;
				byte[] iv;
				DeriveKey(password, rijndael.KeySize, out key, rijndael.BlockSize, out iv);
				rijndael.Key = key;
				rijndael.IV = iv;
				// Input must be Base64 as produced by EncryptString; other text makes Convert
				// throw a FormatException before any decryption starts.
				byte[] encryptedBytes = Convert.FromBase64String(encryptedText);
				using (MemoryStream input = new MemoryStream(encryptedBytes))
				{
					ICryptoTransform transform = rijndael.CreateDecryptor();
					CryptoStream cryptoStream = new CryptoStream(input, transform, CryptoStreamMode.Read);
					using (StreamReader reader = new StreamReader(cryptoStream, Encoding.UTF8))
					{
						return reader.ReadToEnd();
					}
				}
			}
		}

		public static string EncryptString(string text, string password)
		{
			using (RijndaelManaged rijndael = new RijndaelManaged())
			{
				byte[] key;
				byte[] iv;
				DeriveKey(password, rijndael.KeySize, out key, rijndael.BlockSize, out iv);
				rijndael.Key = key;
				rijndael.IV = iv;
				using (MemoryStream output = new MemoryStream())
				{
					ICryptoTransform transform = rijndael.CreateEncryptor();
					using (CryptoStream cryptoStream = new CryptoStream(output, transform, CryptoStreamMode.Write))
					{
						byte[] textBytes = Encoding.UTF8.GetBytes(text);
						using (MemoryStream input = new MemoryStream(textBytes))
						{
							byte[] buffer = new byte[1024];
							int read;
							while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
							{
								cryptoStream.Write(buffer, 0, read);
							}
						}
					}
					transform.Dispose();
					// Read only after the CryptoStream's using block has ended, because its
					// disposal flushes the last block. ToArray still works on the closed
					// MemoryStream.
					byte[] encryptedBytes = output.ToArray();
					return Convert.ToBase64String(encryptedBytes);
				}
			}
		}

		public static void WriteEncodeTextToXml(XmlWriter writer, string elementName, string text, string password)
		{
			// Null or empty text is written unencrypted, so it reads back as empty rather than as
			// ciphertext. A CryptographicException during encryption also falls back to writing
			// the text unchanged.
			if (string.IsNullOrEmpty(text))
			{
				writer.WriteElementString(elementName, text);
				return;
			}
			try
			{
				string encrypted = EncryptString(text, password);
				writer.WriteElementString(elementName, encrypted);
			}
			catch (CryptographicException)
			{
				writer.WriteElementString(elementName, text);
			}
		}
	}
}
