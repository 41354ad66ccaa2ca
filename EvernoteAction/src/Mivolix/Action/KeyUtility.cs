using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Mivolix.Action
{
    internal static class KeyUtility
    {
        #region 暗号化と複合化

        /// <summary>
        /// 文字列を暗号化する
        /// </summary>
        /// <param name="text">暗号化する文字列</param>
        /// <param name="key">暗号化に使用するキー</param>
        /// <returns>暗号化された文字列</returns>
        public static String EncryptString(String text, String key)
        {
            // バイト型配列に変換
            Byte[] bytesIn = System.Text.Encoding.UTF8.GetBytes(text);

            using (var des = new DESCryptoServiceProvider())
            {
                Byte[] bytesKey = System.Text.Encoding.UTF8.GetBytes(key);
                des.Key = ResizeBytesArray(bytesKey, des.Key.Length);
                des.IV = ResizeBytesArray(bytesKey, des.IV.Length);
                try
                {
                    return EncryptBytes(bytesIn, des);
                }
                catch (ArgumentException)
                {
                    throw new CryptographicException();
                }
            }
        }

        private static String EncryptBytes(Byte[] bytesIn, DESCryptoServiceProvider des)
        {
            using (var msOut = new MemoryStream())
            {
                using (var desencrypt = des.CreateEncryptor())
                using (var cryptStreem = new CryptoStream(msOut, desencrypt, CryptoStreamMode.Write))
                {
                    cryptStreem.Write(bytesIn, 0, bytesIn.Length);
                    cryptStreem.FlushFinalBlock();
                }

                var bytesOut = msOut.ToArray();
                return Convert.ToBase64String(bytesOut);
            }
        }

        /// <summary>
        /// 暗号化された文字列を複号化する
        /// </summary>
        /// <param name="text">暗号化された文字列</param>
        /// <param name="key">暗号化時に使用したキー</param>
        /// <returns>元の文字列</returns>
        public static String DecryptString(String text, String key)
        {
            using (var des = new DESCryptoServiceProvider())
            {
                try
                {
                    Byte[] bytesKey = System.Text.Encoding.UTF8.GetBytes(key);
                    des.Key = ResizeBytesArray(bytesKey, des.Key.Length);
                    des.IV = ResizeBytesArray(bytesKey, des.IV.Length);

                    Byte[] bytesIn = Convert.FromBase64String(text);
                    using (var msIn = new MemoryStream(bytesIn))
                    {
                        return DecryptFromStream(des, msIn);
                    }
                }
                catch (ArgumentException)
                {
                    throw new CryptographicException();
                }
            }
       }

        private static String DecryptFromStream(DESCryptoServiceProvider des,MemoryStream msIn)
        {
            using (var desdecrypt = des.CreateDecryptor())
            using (var cryptStreem = new CryptoStream(msIn, desdecrypt, CryptoStreamMode.Read))
            using (var br = new StreamReader(cryptStreem, System.Text.Encoding.UTF8))
            {
                return br.ReadToEnd();
            }
        }

        /// <summary>
        /// 指定されたバイト型配列を、指定された大きさに調整する。
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="newSize"></param>
        /// <returns></returns>
        private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
        {
            var temp = new byte[newSize];
            if (bytes.Length <= newSize)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    temp[i] = bytes[i];
                }
            }
            else
            {
                int index = 0;
                for (int i = 0; i < bytes.Length; i++)
                {
                    temp[index++] ^= bytes[i];
                    if (index >= temp.Length)
                    {
                        index = 0;
                    }
                }
            }
            return temp;
        }

        #endregion 暗号化と複合化

        internal static void WriteEncodeTextToXml(XmlWriter writer, string elementName, string text, string keyword)
        {
            if (text.Length == 0)
            {
                writer.WriteElementString(elementName, text);
                return;
            }

            try
            {
                var encodedText = KeyUtility.EncryptString(text, keyword);
                writer.WriteElementString(elementName, encodedText);
            }
            catch (CryptographicException)
            {
                writer.WriteElementString(elementName, text);
            }
        }
    }
}
