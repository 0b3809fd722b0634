// Stand-in for the license-file library that src/SoftwareKeyProtection.cs derives from: only the members
// that it calls, written from those calls.
using System.Security.Cryptography;
using System.Text;

namespace com.softwarekey.Client.Licensing
{
    /// <summary>
    /// The key that encrypts the license file and its alias copies: AES with a key hashed from the two strings
    /// and a fixed IV, so that the same license always gives the same bytes.
    /// </summary>
    public class AuthorEncryptionKey
    {
        private readonly byte[] mKey;

        public AuthorEncryptionKey(string key, string envelope, bool unused)
        {
            using (SHA256 sha = SHA256.Create())
            {
                mKey = sha.ComputeHash(Encoding.UTF8.GetBytes(key + "\n" + envelope));
            }
        }

        internal byte[] Encrypt(byte[] data)
        {
            return Transform(data, true);
        }

        internal byte[] Decrypt(byte[] data)
        {
            return Transform(data, false);
        }

        private byte[] Transform(byte[] data, bool encrypt)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = mKey;
                aes.IV = new byte[16];
                using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                {
                    return transform.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }
    }
}
