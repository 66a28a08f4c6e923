using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace WELVAVEX.Common.Utilities.Helpers
{
    /// <summary>
    /// AES-CBC with key and IV derived (Rfc2898) from the shared secret and salt, zero padding, base64.
    /// </summary>
    public static class EncryptionHelper
    {
        private const string SHARED_SECRET = "REPLACE_WITH_SHARED_SECRET";

        private static byte[] _salt = Encoding.ASCII.GetBytes("REPLACE_WITH_SALT");

        public static string EncryptString(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                throw new ArgumentNullException(nameof(plainText));
            }

            using (Aes cipher = CreateCipher())
            {
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                using (ICryptoTransform encryptor = cipher.CreateEncryptor())
                {
                    return Convert.ToBase64String(encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
                }
            }
        }

        /// <summary>
        /// Decrypts base64 text, plain or command-line safe; the zero padding (trailing NULs) is trimmed.
        /// </summary>
        public static string DecryptString(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                throw new ArgumentNullException(nameof(cipherText));
            }

            string base64 = cipherText.Trim().Replace('-', '+').Replace('_', '/');
            base64 = base64.PadRight(base64.Length + ((4 - (base64.Length % 4)) % 4), '=');
            byte[] cipherBytes = Convert.FromBase64String(base64);
            using (Aes cipher = CreateCipher())
            {
                using (ICryptoTransform decryptor = cipher.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length)).TrimEnd('\0');
                }
            }
        }

        /// <summary>
        /// Encrypts "username:password" and makes the base64 safe on a command line: '+' becomes '-',
        /// '/' becomes '_' and the '=' padding is dropped.
        /// </summary>
        public static string EncryptCredentialsCmdSafe(string username, string password)
        {
            return EncryptString(username + ":" + password).Replace('+', '-').Replace('/', '_').TrimEnd('=');
        }

        /// <summary>
        /// Decrypts "username:password" credentials, plain or command-line safe.
        /// </summary>
        public static NetworkCredential DecryptCredentials(string encryptedCredentials)
        {
            string credentials = DecryptString(encryptedCredentials);
            int delimiterIndex = credentials.IndexOf(':');
            string username = credentials.Substring(0, delimiterIndex);
            string password = credentials.Substring(delimiterIndex + 1);
            return new NetworkCredential(username, password);
        }

        private static Aes CreateCipher()
        {
            byte[] derived = Rfc2898DeriveBytes.Pbkdf2(SHARED_SECRET, _salt, 1000, HashAlgorithmName.SHA1, 48);
            Aes cipher = Aes.Create();
            cipher.Mode = CipherMode.CBC;
            cipher.Padding = PaddingMode.Zeros;
            cipher.Key = derived.AsSpan(0, 32).ToArray();
            cipher.IV = derived.AsSpan(32, 16).ToArray();
            return cipher;
        }
    }
}
