/*
 * Turns strings into Base64 DES ciphertext and back using a key taken from a passphrase, writes
 * optionally encrypted text into XML elements, and derives lowercase hex hashes with PBKDF2.
 * ResizeBytesArray fits the same passphrase bytes into both the DES key and the IV, so decryption
 * matches only when it is given the passphrase used to encrypt. EncryptString and DecryptString
 * set up the provider and pass the stream work to their private helpers. Argument errors on either
 * path surface as CryptographicException, which WriteEncodeTextToXml catches so it can fall back
 * to plain text.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Xml;

namespace SetupCofigurationTool
{
    /// <summary>
    /// Static helpers only; the class keeps no state between calls.
    /// </summary>
    class KeyUtility
    {
        /// ******************************************************************
        /// <summary>   暗号化   </summary>
        /// ******************************************************************
        public static string EncryptString(string text, string key)
        {
            // 暗号化対象の文字列をbyte配列に変換
            byte[] textArray = Encoding.UTF8.GetBytes(text);

            using (DESCryptoServiceProvider desCP = new DESCryptoServiceProvider())
            {
                // 暗号化するときと複合化するときに同じキーを使用する必要がある
                byte[] bytesForKey = Encoding.UTF8.GetBytes(key);
                // DES uses an 8-byte key and an 8-byte IV, so both come from the same folded
                // bytes; with a passphrase of up to 8 UTF-8 bytes they are identical zero-padded
                // copies.
                desCP.Key = ResizeBytesArray(bytesForKey, desCP.Key.Length);
                desCP.IV = ResizeBytesArray(bytesForKey, desCP.IV.Length);

                try
                {
                    // 暗号化するメソッドを実行
                    return EncryptBytes(textArray, desCP);
                }
                catch (ArgumentException)
                {
                    // An ArgumentException is rethrown as CryptographicException, so callers
                    // handle a single exception type.
                    throw new CryptographicException();
                }
            }
        }

        /// ******************************************************************
        /// <summary>   文字列byteを暗号化する   </summary>
        /// ******************************************************************
        private static string EncryptBytes(byte[] bytesIn, DESCryptoServiceProvider des)
        {
            // 入出力用ストリーム
            using (MemoryStream msOut = new MemoryStream())
            {
                // 暗号化オブジェクトの作成
                using (ICryptoTransform desEncrypt = des.CreateEncryptor())
                {
                    // 暗号化ストリームの作成
                    using (CryptoStream cryptStream = new CryptoStream(
                                        msOut, desEncrypt, CryptoStreamMode.Write))
                    {
                        // 暗号化
                        cryptStream.Write(bytesIn, 0, bytesIn.Length);
                        // FlushFinalBlock writes the padded last block; without it the output
                        // would be cut short. A 5-byte input pads to one 8-byte block, which is 12
                        // Base64 characters.
                        cryptStream.FlushFinalBlock();
                    }

                    // 暗号化されたデータの取得
                    return Convert.ToBase64String(msOut.ToArray());
                }
            }
        }

        /// ******************************************************************
        /// <summary>   復号化   </summary>
        /// ******************************************************************
        public static string DecryptString(string text, string key)
        {
            // DESCryptoServiceProviderオブジェクトを作成
            using (DESCryptoServiceProvider desCP = new DESCryptoServiceProvider())
            {
                // Only ArgumentException is converted here; a FormatException from invalid Base64
                // text reaches the caller unchanged.
                try
                {
                    // 暗号化するときと復号化するときに同じキーを使用する必要がある
                    byte[] bytesForKey = Encoding.UTF8.GetBytes(key);
                    desCP.Key = ResizeBytesArray(bytesForKey, desCP.Key.Length);
                    desCP.IV = ResizeBytesArray(bytesForKey, desCP.IV.Length);

                    // 入出力用ストリーム
                    using (MemoryStream msIn = new MemoryStream(Convert.FromBase64String(text)))
                    {
                        // With a passphrase other than the one used to encrypt, reading fails with
                        // a CryptographicException or yields unreadable text.
                        return DecryptFromStream(desCP, msIn);
                    }
                }
                catch (ArgumentException)
                {
                    throw new CryptographicException();
                }
            }
        }

        /// ******************************************************************
        /// <summary>   暗号化されたものを複合化   </summary>
        /// ******************************************************************
        private static string DecryptFromStream(DESCryptoServiceProvider des, MemoryStream msIn)
        {
            // 暗号オブジェクトの作成
            using (ICryptoTransform desDecrypt = des.CreateDecryptor())
            {
                // 暗号化された値を復号化する
                // CryptoStreamオブジェクトの作成
                using (CryptoStream crStream = new CryptoStream(
                    msIn, desDecrypt, CryptoStreamMode.Read))
                using (StreamReader reader = new StreamReader(crStream, Encoding.UTF8))
                {
                    // ReadToEnd decrypts the whole stream and decodes it as UTF-8, the same
                    // encoding EncryptString used.
                    string tmpBuf = reader.ReadToEnd();

                    // 取得できた値を返す
                    return tmpBuf;
                }
            }
        }

        /// ******************************************************************
        /// <summary>   指定サイズに合うようにbyte配列のサイズ変更する   </summary>
        /// ******************************************************************
        private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
        {
            // The new array starts as all zero bytes, so shorter input ends up zero-padded.
            byte[] newBytes = new byte[newSize];

            // Equal-length input is copied unchanged. For a 3-byte passphrase and newSize 8, the
            // result is those 3 bytes followed by 5 zeros.
            if (bytes.Length <= newSize)
            {
                // 必要なサイズよりも小さい場合は新しい配列に順番にbyte値を代入していく
                for (int i = 0; i < bytes.Length; i++)
                {
                    newBytes[i] = bytes[i];
                }
            }
            else
            {
                // 必要なサイズよりも大きい場合は新しい配列のインデックスを順番に使用しながら
                // XORでbyte値を暗号化していく
                int pos = 0;
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Longer input is folded in by XOR while cycling over the output. For 10 bytes
                    // into 8, out[0] is b0^b8, out[1] is b1^b9, and out[2..7] are b2..b7.
                    newBytes[pos++] ^= bytes[i];

                    // 新しい配列のサイズよりも大きくなったら最初に戻る
                    if (pos >= newBytes.Length)
                    {
                        pos = 0;
                    }
                }
            }

            return newBytes;
        }





        /// ******************************************************************
        /// <summary>
        /// このインスタンスが保持する情報を xml インスタンスへ書き込みます。
        /// </summary>
        /// <param name="writer">
        /// このインスタンスが保持する情報の書き込み先 xml インスタンスを含む
        /// XmlWriter
        /// </param>
        /// ******************************************************************
        public static void WriteEncodeTextToXml(XmlWriter writer, string elementName, string text, string keyword)
        {
            // Empty text is written unencrypted, so an empty value stays empty in the XML instead
            // of becoming a padded block.
            if (text.Length == 0)
            {
                writer.WriteElementString(elementName, text);
                return;
            }

            try
            {
                string tmpBuf = EncryptString(text, keyword);
                writer.WriteElementString(elementName, tmpBuf);
            }
            catch (CryptographicException)
            {
                // On a CryptographicException the element holds the plain text instead of
                // ciphertext.
                writer.WriteElementString(elementName, text);
            }
        }



        /// ******************************************************************
        /// <summary>   salt値・キー値・イテレーター回数・生成キー字数からハッシュ値を作成   </summary>
        /// ******************************************************************
        public static string GetSecureHash(string salt, string key, int iterations, int keySize)
        {
            // C#の場合は Encoding.UTF8.GetBytes 変換でいい
            byte[] passwordBytes = UTF8Encoding.UTF8.GetBytes(key);
            // The library takes the first string as the password and the byte array as the salt,
            // so salt supplies the password and key's UTF-8 bytes supply the salt. key must encode
            // to at least 8 bytes, or the constructor throws.
            using (Rfc2898DeriveBytes derivedBytes = new Rfc2898DeriveBytes(salt, passwordBytes, iterations,HashAlgorithmName.SHA256))
            {
                byte[] secureKey = derivedBytes.GetBytes(keySize);

                // Hex output uses two characters per byte, so keySize 32 gives 64 characters;
                // "AB-0F" becomes "ab0f".
                return BitConverter.ToString(secureKey)
                    .ToLower(CultureInfo.InvariantCulture)
                    .Replace("-", "");
            }
        }
    }
}
