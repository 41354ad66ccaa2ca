/*
 * Turns strings into Base64 ciphertext and back in two ways: DES keyed by a caller-supplied
 * string, or Windows DPAPI tied to the current user account. For DES, the key string's UTF-8 bytes
 * are padded or folded by ResizeBytesArray to the provider's key and IV sizes. Encryption writes
 * the bytes through a CryptoStream into memory, and decryption reads a CryptoStream over the
 * decoded Base64. Several failures are turned into a bare CryptographicException.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DocumentCapture
{
    internal static class KeyUtility
    {
        private const string SEQUENCE2           = "KEY_SEQUENCE_PLACEHOLDER";

        public static string EncryptString(string text, string key)
        {
            byte[] bytesIn = Encoding.UTF8.GetBytes( text );

            using ( var des = new DESCryptoServiceProvider() )
            {
                // Key bytes are taken outside the try, so a null key raises ArgumentNullException
                // here rather than CryptographicException, unlike in DecryptString.
                byte[] keyByte = Encoding.UTF8.GetBytes( key );
                // The same bytes fill both Key and IV, so equal key and text always give equal
                // ciphertext.
                des.Key        = ResizeBytesArray( keyByte, des.Key.Length );
                des.IV         = ResizeBytesArray( keyByte, des.IV.Length );
                try
                {
                    return EncryptBytes( bytesIn , des );
                }
                catch ( ArgumentException )
                {
                    throw new CryptographicException();
                }
            }
        }
        /// <summary>
        /// バイト配列をDESを使用して暗号化して返します
        /// </summary>
        /// <param name="bytesIn">暗号化するバイト配列</param>
        /// <param name="des"></param>
        /// <returns>暗号化された文字列</returns>
        private static string EncryptBytes(Byte[] bytesIn, DESCryptoServiceProvider des)
        {
            using ( var msOut = new MemoryStream() )
            {
                using ( var encryptor = des.CreateEncryptor() )
                {
                    using ( var cs = new CryptoStream( msOut , encryptor , CryptoStreamMode.Write ) )
                    {
                        cs.Write( bytesIn , 0 , bytesIn.Length );
                        // FlushFinalBlock pads and writes the last block; without it msOut would
                        // lack the final bytes.
                        cs.FlushFinalBlock();
                    }
                    return( Convert.ToBase64String( msOut.ToArray()));
                }
            }

        }

        public static string DecryptString(string text, string key)
        {
            using ( var des = new DESCryptoServiceProvider() )
            {
                try
                {
                    // Here a null key or null text raises ArgumentNullException inside the try and
                    // surfaces as CryptographicException; malformed Base64 throws FormatException,
                    // which is not caught.
                    byte[] keyByte = Encoding.UTF8.GetBytes( key );
                    des.Key        = ResizeBytesArray( keyByte, des.Key.Length );
                    des.IV         = ResizeBytesArray( keyByte, des.IV.Length );
                    using ( var stringStream = new MemoryStream( Convert.FromBase64String( text ) ) ) // MemoryStreamの初期化子で直接具象クラスを参照してるのでusingを噛ませるのが無難
                    {
                        return DecryptFromStream( des, stringStream );
                    }
                }
                catch ( ArgumentException )
                {
                    throw new CryptographicException();
                }
            }
        }

        /// <summary>
        /// バイト配列を指定した秘密鍵を使って復号化する
        /// </summary>
        /// <param name="msIn">暗号化されたバイト配列</param>
        /// <param name="des"></param>
        /// <returns>復号化された文字列</returns>
        private static string DecryptFromStream(DESCryptoServiceProvider des, MemoryStream msIn)
        {
            using ( var encryptor = des.CreateDecryptor() )
            {
                using ( var cs = new CryptoStream( msIn , encryptor , CryptoStreamMode.Read ) )
                {
                    using ( var sr = new StreamReader( cs, Encoding.UTF8) )
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// 配列のサイズをDESの鍵にサイズにリサイズする
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="newSize"></param>
        /// <returns></returns>
        private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
        {
            var newBytes = new byte[newSize];
            // Shorter input is copied and zero-padded, so a 5-byte key in 8 slots gives the 5
            // bytes then three zeros.
            if ( bytes.Length <= newSize )
            {
                for ( int i = 0; i < bytes.Length; i++ )
                {
                    newBytes[i] = bytes[i];
                }
            }
            else
            {
                // Longer input is folded: byte i is XORed into slot i mod newSize, so a 10-byte
                // key in 8 slots XORs bytes 8 and 9 into slots 0 and 1.
                int newArrayCount = 0;
                for ( int i = 0; i < bytes.Length; i++ )
                {
                    newBytes[newArrayCount++] ^= bytes[i];
                    if ( newArrayCount >= newBytes.Length )
                    {
                        newArrayCount = 0;
                    }
                }
            }
            return newBytes;

        }

        public static string EncryptDpapi(string text)
        {
            // Null or empty input maps to empty, the same as in DecryptDpapi.
            if ( string.IsNullOrEmpty( text ) )
            {
                return String.Empty;
            }
            // CurrentUser scope means only the same Windows user account can unprotect the result;
            // no extra entropy is supplied.
            return Convert.ToBase64String( ProtectedData.Protect( Encoding.UTF8.GetBytes( text ) , null , DataProtectionScope.CurrentUser ) );
        }

        public static string DecryptDpapi( string text )
        {
            if ( string.IsNullOrEmpty( text ) )
            {
                return String.Empty;
            }
            try
            {
                var bData = ProtectedData.Unprotect( Convert.FromBase64String( text ) , null , DataProtectionScope.CurrentUser );
                return Encoding.UTF8.GetString( bData );
            }
            catch
            {
                // Every failure, including bad Base64 or data protected by another user, is
                // replaced by a bare CryptographicException.
                throw new CryptographicException();
            }
        }
    }
}
