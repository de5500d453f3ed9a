/*
 * Turns a password into Base64 text made of a fresh random IV followed by its AES ciphertext, and
 * turns such text back into the password. The 32-byte key is read from secure storage on first
 * use, or generated and written there when none is stored, and the lazy field shares it between
 * Encrypt and Decrypt on this instance. Empty input, bad Base64 and failed decryption all give an
 * empty string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Galdevio.Mobile.GTO.Interfaces;
using Xamarin.Essentials;

namespace Galdevio.Mobile.GTO.Helpers
{
    /// <summary>
    /// Encrypts the remembered password for the logon database on the phone (AES, with a random key kept in the phone's
    /// secure storage and a random IV stored in front of each encrypted entry).
    /// </summary>
    public class Cryptography : ICryptography
    {
        /// <summary>
        /// Changing this entry name leaves the stored key unfound, so a new key is made and
        /// passwords saved earlier can no longer be read back.
        /// </summary>
        const string KeyName = "Galdevio.Mobile.GTO.LogonData";

        /// <summary>
        /// Lazy's default thread-safe mode runs this body once per instance, even with concurrent
        /// callers; the async storage calls are waited on synchronously.
        /// </summary>
        readonly Lazy<byte[]> _key = new Lazy<byte[]>(() =>
        {
            var stored = SecureStorage.GetAsync(KeyName).GetAwaiter().GetResult();
            if (!string.IsNullOrEmpty(stored))
            {
                return Convert.FromBase64String(stored);
            }

            var key = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(key);
            }
            SecureStorage.SetAsync(KeyName, Convert.ToBase64String(key)).GetAwaiter().GetResult();
            return key;
        });

        Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.Key = _key.Value;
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
                output.Write(aes.IV, 0, aes.IV.Length);
                using (var stream = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(plainText);
                    stream.Write(bytes, 0, bytes.Length);
                }
                // ToArray runs after the CryptoStream's using has closed it, which writes the
                // final padded block; a 3-byte password gives 16 IV bytes plus 16 cipher bytes, 32
                // bytes or 44 Base64 characters.
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public string Decrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return string.Empty;
            }

            try
            {
                using (var aes = CreateAes())
                using (var input = new MemoryStream(Convert.FromBase64String(cipherText)))
                {
                    // BlockSize is 128 bits, so this reads back the 16 IV bytes Encrypt wrote in
                    // front.
                    var iv = new byte[aes.BlockSize / 8];
                    input.Read(iv, 0, iv.Length);
                    using (var stream = new CryptoStream(input, aes.CreateDecryptor(aes.Key, iv), CryptoStreamMode.Read))
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                // A wrong key, cut-off data or non-Base64 text end here as an empty string; other
                // exception types still propagate.
                return string.Empty;
            }
        }
    }
}
