/*
 * Encrypts and decrypts strings as extension methods, with both sides deriving the same AES key
 * from a fixed passphrase and salt. Encrypt writes a fresh IV ahead of the ciphertext and returns
 * base64, and Decrypt splits that IV off again before decrypting. Both return null or empty input
 * unchanged.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RenneNia
{
    /// <summary>
    /// Reversible encryption of the passwords kept in settings files: AES with a key derived
    /// (PBKDF2) from the application's passphrase, a random IV stored before the ciphertext,
    /// base64 text.
    /// </summary>
    public static class CryptoUtils
    {
        private const string Passphrase = "RenneNia.CryptoUtils";
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("RenneNia.Salt.v1");

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            // PBKDF2 with 1000 iterations yields 32 bytes, which makes this AES-256, and every
            // call derives the same key again.
            using (var derive = new Rfc2898DeriveBytes(Passphrase, Salt, 1000))
                aes.Key = derive.GetBytes(32);
            return aes;
        }

        public static string Encrypt(this string plainText)
        {
            if (String.IsNullOrEmpty(plainText))
                return plainText;
            using (Aes aes = CreateAes())
            using (var ms = new MemoryStream())
            {
                aes.GenerateIV();
                ms.Write(aes.IV, 0, aes.IV.Length);
                // The CryptoStream is disposed before ms.ToArray because disposing writes the
                // final padded block; a 5-byte text becomes 16 IV bytes plus 16 ciphertext bytes,
                // which is 44 base64 characters.
                using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(plainText);
                    cs.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static string Decrypt(this string cipherText)
        {
            if (String.IsNullOrEmpty(cipherText))
                return cipherText;
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = CreateAes())
            {
                // BlockSize is 128 bits, so the first 16 bytes are the IV that Encrypt wrote.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var ms = new MemoryStream(data, iv.Length, data.Length - iv.Length))
                using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(cs, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }
    }
}
