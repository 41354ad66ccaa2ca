/*
 * Encrypts and decrypts whole files with Rijndael, using a key and IV both derived from a
 * password, so the same password given to DecryptFile reverses EncryptFile. Each method derives
 * the key material, streams the file through a CryptoStream in 1024-byte chunks and writes the
 * result to a new file.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;


namespace DocumentCapture
{
    class EncryptUtility
    {
        /// <summary>
        /// Derives the key and then the IV from one PBKDF2 stream with a fixed salt and 1000
        /// iterations, so a given password always yields the same pair. With the default 256-bit
        /// key and 128-bit block, this draws 32 bytes for the key and the next 16 for the IV. Both
        /// callers must keep this order and these sizes for the pair to match.
        /// </summary>
        private static void GenerateKeyFromPassword(
            string password, int keySize, out byte[] key, int blockSize, out byte[] iv)
        {
            byte[] salt = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");
            Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(password, salt);
            deriveBytes.IterationCount = 1000;
            key = deriveBytes.GetBytes(keySize / 8);
            iv = deriveBytes.GetBytes(blockSize / 8);
        }

        public static void EncryptFile(string sourceFile, string destFile, string password)
        {
            using (var algo = new RijndaelManaged())
            {
                byte[] key;
                byte[] iv;
                GenerateKeyFromPassword(password, algo.KeySize, out key, algo.BlockSize, out iv);
                algo.Key = key;
                algo.IV = iv;
                // FileMode.Create truncates any existing destination before any data is written.
                using (FileStream outFile = new FileStream(destFile, FileMode.Create, FileAccess.Write))
                {
                    var transformer = algo.CreateEncryptor();
                    // Disposing the CryptoStream before the output file closes writes the final
                    // padded block. With the default PKCS7 padding, a 2500-byte file read as 1024,
                    // 1024 and 452 bytes becomes 2512 bytes, and an empty file becomes 16.
                    using (var encryptStream = new CryptoStream(outFile, transformer, CryptoStreamMode.Write))
                    using (var inFile = new FileStream(sourceFile, FileMode.Open, FileAccess.Read))
                    {
                        byte[] buf = new byte[1024];
                        int size;
                        while ((size = inFile.Read(buf, 0, buf.Length)) > 0)
                        {
                            encryptStream.Write(buf, 0, size);
                        }
                    }
                    transformer.Dispose();
                }
            }
        }

        public static void DecryptFile(string sourceFile, string destFile, string password)
        {
            using (var algo = new RijndaelManaged())
            {
                byte[] key;
                byte[] iv;
                GenerateKeyFromPassword(password, algo.KeySize, out key, algo.BlockSize, out iv);
                algo.Key = key;
                algo.IV = iv;
                using (FileStream inFile = new FileStream(sourceFile, FileMode.Open, FileAccess.Read))
                {
                    var transformer = algo.CreateDecryptor();
                    CryptoStream decryptStream = new CryptoStream(inFile, transformer, CryptoStreamMode.Read);
                    using (var outFile = new FileStream(destFile, FileMode.Create, FileAccess.Write))
                    {
                        byte[] buf = new byte[1024];
                        int size;
                        // Read returns 0 only after the last block has been decrypted and its
                        // padding removed.
                        while ((size = decryptStream.Read(buf, 0, buf.Length)) > 0)
                        {
                            outFile.Write(buf, 0, size);
                        }
                        decryptStream.Close();
                        transformer.Dispose();
                    }
                }
            }
        }
    }
}
