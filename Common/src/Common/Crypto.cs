/*
 * Encrypts and decrypts the tool's stored text values with AES, as Base64 text; the key comes
 * from the pass phrase and a salt through Rfc2898DeriveBytes, and the salt is written in front of
 * the cipher text, where Decrypt reads it back. The two-argument Encrypt uses a fixed salt, so the
 * same text and key always give the same value, which Login compares with stored values; the
 * three-argument Encrypt uses a random one. Decrypting with another pass phrase throws
 * CryptographicException or, rarely, gives other text.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Common
{
    public class Crypto
    {
        /// <summary>
        /// Uses a fixed salt, so equal text and key give an equal value; Decrypt with keySize
        /// 256 reads it back.
        /// </summary>
        public static string Encrypt(string text, string key)
        {
            return Encrypt(text, key, 256, new byte[16]);
        }

        /// <summary>
        /// keySize is the AES key size in bits (callers pass 256).
        /// </summary>
        public static string Encrypt(string text, string passPhrase, int keySize)
        {
            byte[] salt = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            return Encrypt(text, passPhrase, keySize, salt);
        }

        public static string Decrypt(string text, string key, int keySize)
        {
            byte[] data = Convert.FromBase64String(text);
            return Encoding.UTF8.GetString(Transform(data.Skip(16).ToArray(), key, data.Take(16).ToArray(), keySize, false));
        }

        private static string Encrypt(string text, string passPhrase, int keySize, byte[] salt)
        {
            return Convert.ToBase64String(salt.Concat(Transform(Encoding.UTF8.GetBytes(text), passPhrase, salt, keySize, true)).ToArray());
        }

        private static byte[] Transform(byte[] data, string passPhrase, byte[] salt, int keySize, bool encrypt)
        {
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(passPhrase, salt, 1000))
            using (Aes aes = Aes.Create())
            {
                aes.KeySize = keySize;
                aes.Key = kdf.GetBytes(keySize / 8);
                aes.IV = kdf.GetBytes(16);
                using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                {
                    return transform.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }
    }
}
