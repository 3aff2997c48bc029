using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DalreMex
{
    /// <summary>
    /// Decrypts text encrypted with a pass phrase: Base64 of salt (16 bytes), IV (16 bytes) and the
    /// AES-256-CBC cipher text, the key derived from the pass phrase and the salt with PBKDF2 (SHA-1, 1000 rounds).
    /// </summary>
    public static class StringCipher
    {
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int KeySize = 32;
        private const int Iterations = 1000;

        public static string Decrypt(string cipherText, string passPhrase)
        {
            // Example: 48 decoded bytes split into a 16-byte salt, a 16-byte IV and 16 bytes of
            // cipher text. Invalid Base64 throws FormatException.
            var data = Convert.FromBase64String(cipherText.Trim());
            var salt = data.Take(SaltSize).ToArray();
            var iv = data.Skip(SaltSize).Take(IvSize).ToArray();
            var cipher = data.Skip(SaltSize + IvSize).ToArray();

            // The three-argument constructor uses SHA-1, and 32 key bytes select AES-256.
            using (var keyBytes = new Rfc2898DeriveBytes(passPhrase, salt, Iterations))
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = keyBytes.GetBytes(KeySize);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                using (var stream = new CryptoStream(new MemoryStream(cipher), decryptor, CryptoStreamMode.Read))
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    // A wrong pass phrase or altered data most often fails the PKCS7 padding check
                    // and throws CryptographicException.
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
