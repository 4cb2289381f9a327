/*
 * Encrypts and decrypts strings with Rijndael (AES-256) in CBC mode and returns Base64 text;
 * Decrypt reads the encrypted settings in the config files. Both methods derive the same 32-byte
 * key with Rfc2898DeriveBytes from the fixed password and salt, and both use the fixed IV. So text
 * from Encrypt round-trips through Decrypt, apart from trailing NUL characters.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RaldeNo.Services.Core
{
    public class Cripto
    {
        /// <summary>
        /// Encrypt and Decrypt both depend on these three values, so changing any of them makes
        /// every value already encrypted unreadable.
        /// </summary>
        private static readonly String PasswordHash = "CHANGE_ME_PASSWORD";
        private static readonly String SaltKey      = "CHANGE_ME_SALT";
        /// <summary>
        /// VIKey must encode to exactly 16 ASCII bytes, because that is the 128-bit block size the
        /// CBC IV needs.
        /// </summary>
        private static readonly String VIKey        = "CHANGE_ME_IV_16B";

        public static string Encrypt(string plainText)
        {
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            byte[] cipherTextBytes;
            byte[] keyBytes = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(256 / 8);
            // Zero padding fills the last block with 0x00 bytes: 5 UTF-8 bytes become 16 bytes of
            // ciphertext, and 21 bytes become 32.
            var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros };
            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey));

            using (var memoryStream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                    cryptoStream.FlushFinalBlock();
                    // The stream is read only after FlushFinalBlock, so the padded final block is
                    // included.
                    cipherTextBytes = memoryStream.ToArray();
                    cryptoStream.Close();
                }

                memoryStream.Close();
            }

            return Convert.ToBase64String(cipherTextBytes);
        }

        public static string Decrypt(string encryptedText)
        {
            byte[] cipherTextBytes = Convert.FromBase64String(encryptedText);
            byte[] keyBytes = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(256 / 8);
            // Padding is not stripped here; the zero bytes added by Encrypt come back as '\0'
            // characters, and TrimEnd removes them below, along with any '\0' the plaintext itself
            // ended with.
            var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.None };
            ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey));
            var memoryStream = new MemoryStream(cipherTextBytes);
            var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            var plainTextBytes = new byte[cipherTextBytes.Length];
            int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

            memoryStream.Close();
            cryptoStream.Close();

            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount).TrimEnd("\0".ToCharArray());
        }
    }
}
