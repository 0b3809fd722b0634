/*
 * Encrypts and decrypts byte arrays under a string key. Each call runs DeriveKeys, which turns the
 * key into one AES key and one HMAC key. Encrypt returns the IV (16 bytes), then the cipher text,
 * then a 32-byte HMAC-SHA256 over those two. Decrypt checks that tag before it decrypts anything.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CommonLib.Helpers.Utilities
{
    /// <summary>
    /// Symmetric encryption with a key derived from a string: AES in CBC mode, then an HMAC-SHA256 over the
    /// IV and the cipher text, so that data decrypted with another key, or changed, is refused.
    /// </summary>
    public static class SecurityHelper
    {
        private const int IvLength = 16;
        private const int MacLength = 32;
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("CommonLib.SecurityHelper");

        public static byte[] Encrypt(byte[] data, string key)
        {
            using (Aes aes = Aes.Create())
            using (HMACSHA256 hmac = new HMACSHA256())
            {
                DeriveKeys(key, aes, hmac);
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    // With the default PKCS7 padding, 20 bytes of data give 32 bytes of cipher
                    // text, so the output is 16 + 32 + 32 = 80 bytes.
                    byte[] body = aes.IV.Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray();
                    return body.Concat(hmac.ComputeHash(body)).ToArray();
                }
            }
        }

        public static byte[] Decrypt(byte[] data, string key)
        {
            using (Aes aes = Aes.Create())
            using (HMACSHA256 hmac = new HMACSHA256())
            {
                DeriveKeys(key, aes, hmac);
                int bodyLength = data.Length - MacLength;
                // A body shorter than an IV covers input under 48 bytes, including a negative
                // length. The short-circuit keeps ComputeHash from being called with such a
                // length.
                if (bodyLength < IvLength || !hmac.ComputeHash(data, 0, bodyLength).SequenceEqual(data.Skip(bodyLength)))
                {
                    throw new CryptographicException("The data was not encrypted with this key, or has been changed.");
                }

                aes.IV = data.Take(IvLength).ToArray();
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    // For an 80-byte input, bodyLength is 48, so bytes 16 to 47 are decrypted.
                    return decryptor.TransformFinalBlock(data, IvLength, bodyLength - IvLength);
                }
            }
        }

        private static void DeriveKeys(string key, Aes aes, HMAC hmac)
        {
            using (Rfc2898DeriveBytes derived = new Rfc2898DeriveBytes(key, Salt, 10000))
            {
                // Both keys are taken in turn from one derive stream. Encrypt and Decrypt get the
                // same pair only because both take the AES key first.
                aes.Key = derived.GetBytes(32);
                hmac.Key = derived.GetBytes(32);
            }
        }
    }
}
