/*
 * Turns a password into Base64 AES ciphertext and back, for storage in the logon database. Each
 * call derives a fresh Aes object from fixed inputs, so text encrypted in one session decrypts in
 * any later one. Empty input gives empty output both ways, and so does ciphertext that cannot be
 * read.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Galdevio.Mobile.GTO.Interfaces;

namespace Galdevio.Mobile.GTO.Helpers
{
    /// <summary>
    /// Encrypts the remembered password for the logon database on the phone (AES, key derived in code).
    /// </summary>
    public class Cryptography : ICryptography
    {
        static readonly byte[] Salt = Encoding.UTF8.GetBytes("Galdevio.Mobile.GTO.LogonData");

        static Aes CreateAes()
        {
            var aes = Aes.Create();
            // The password, salt and 10000 SHA-256 iterations are fixed. Every call therefore
            // derives the same key and IV.
            using (var derive = new Rfc2898DeriveBytes("GTO-logon-password-store", Salt, 10000, HashAlgorithmName.SHA256))
            {
                aes.Key = derive.GetBytes(32);
                // GetBytes continues the derived stream. The first 32 bytes become the AES-256 key
                // and the next 16 the IV, so the two differ.
                aes.IV = derive.GetBytes(16);
            }
            return aes;
        }

        public string Encrypt(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return string.Empty;
            }

            using (var aes = CreateAes())
            using (var output = new MemoryStream())
            {
                using (var stream = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(plainText);
                    stream.Write(bytes, 0, bytes.Length);
                }
                // Output is read only after the inner using has closed the CryptoStream. Closing
                // it writes the final padded block, and reading earlier would drop that block.
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public string Decrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return string.Empty;
            }

            // Bad Base64 throws FormatException, and a wrong key or bad padding throws
            // CryptographicException. Both give an empty string, the same result as empty input.
            // Other exceptions propagate.
            try
            {
                using (var aes = CreateAes())
                using (var input = new MemoryStream(Convert.FromBase64String(cipherText)))
                using (var stream = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return string.Empty;
            }
        }
    }
}
