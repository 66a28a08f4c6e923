/*
 * Encrypts and decrypts strings with AES under a key derived from a fixed secret and salt, so only
 * code holding the same constants can read the output. EncryptString emits Base64 of a 4-byte IV
 * length, the random IV and the ciphertext. DecryptString reads that layout back, with
 * ReadByteArray recovering the IV. The credential methods wrap these two, joining username and
 * password with a colon.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace WELVAVEX.Common.SecureApp
{
    internal static class EncryptionHelper
    {
        private const string SHARED_SECRET = "REPLACE_WITH_SHARED_SECRET";

        public static string EncryptString(string plainText)
        {
            if(string.IsNullOrEmpty(plainText))
            {
                throw new ArgumentNullException(nameof(plainText));
            }

            string encrypted = null;
            AesManaged cipher = null;
            try
            {
                var derivedBytes = new Rfc2898DeriveBytes(SHARED_SECRET, _salt);
                cipher = new AesManaged();
                // AesManaged defaults to a 256-bit key, so this takes 32 bytes. The derivation
                // gives the same bytes for the same secret and salt, which is what lets
                // DecryptString rebuild the identical key.
                cipher.Key = derivedBytes.GetBytes(cipher.KeySize / 8);
                var encryptor = cipher.CreateEncryptor(cipher.Key, cipher.IV);
                using (var msEncrypt = new MemoryStream())
                {
                    // The IV length goes ahead of the IV so the reader knows how many bytes to
                    // take. Each AesManaged instance generates its own IV, so the IV must travel
                    // with the ciphertext.
                    msEncrypt.Write(BitConverter.GetBytes(cipher.IV.Length), 0, 4);
                    msEncrypt.Write(cipher.IV, 0, cipher.IV.Length);
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }
                    }
                    // This runs only after the CryptoStream is disposed, which writes the final
                    // padded block. MemoryStream.ToArray still works on the stream closed by that
                    // disposal.
                    encrypted = Convert.ToBase64String(msEncrypt.ToArray());
                }
            }
            finally
            {
                if (cipher != null)
                {
                    cipher.Clear();
                }
            }
            return encrypted;
        }

        public static string DecryptString(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                throw new ArgumentNullException(nameof(cipherText));
            }

            AesManaged cipher = null;
            string plainText = null;
            try
            {
                var derivedBytes = new Rfc2898DeriveBytes(SHARED_SECRET, _salt);
                var cipherBytes = Convert.FromBase64String(cipherText);
                using (var msDecrypt = new MemoryStream(cipherBytes))
                {
                    cipher = new AesManaged();
                    cipher.Key = derivedBytes.GetBytes(cipher.KeySize / 8);
                    // This must come before CreateDecryptor. It consumes the length prefix and the
                    // IV, leaving the stream positioned at the ciphertext that the CryptoStream
                    // reads next.
                    cipher.IV = ReadByteArray(msDecrypt);
                    var decryptor = cipher.CreateDecryptor(cipher.Key, cipher.IV);
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new StreamReader(csDecrypt))
                        {
                            plainText = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            finally
            {
                if (cipher != null)
                {
                    cipher.Clear();
                }
            }
            return plainText;
        }

        /// <summary>
        /// Encrypts username and password credentials using <see cref="EncryptionHelper"/>'s shared secret algorithm
        /// </summary>
        public static string EncryptCredentials(string username, string password)
        {
            return EncryptString(username + ":" + password);
        }

        /// <summary>
        /// Decrypts username and password credentials using <see cref="EncryptionHelper"/>'s shared secret algorithm
        /// </summary>
        public static NetworkCredential DecryptCredentials(string encryptedCredentials)
        {
            var credentials = DecryptString(encryptedCredentials);
            // Splits at the first colon, so a password may contain colons but a username may not.
            // For bob:pa:ss the index is 3, giving bob and pa:ss. With no colon, IndexOf returns
            // -1 and Substring throws.
            var delimiterIndex = credentials.IndexOf(':');
            var length = credentials.Length;
            var username = credentials.Substring(0, delimiterIndex);
            var password = credentials.Substring(delimiterIndex + 1, length - delimiterIndex - 1);
            return new NetworkCredential(username, password);
        }

        /// <summary>
        /// Helper to read a length-prefixed byte array from a stream
        /// </summary>
        private static byte[] ReadByteArray(Stream s)
        {
            // Matches the layout EncryptString writes: a 4-byte BitConverter length, then that
            // many bytes. A Read returning fewer bytes than requested raises SystemException.
            var rawLength = new byte[sizeof(int)];
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
            {
                throw new SystemException("Stream did not contain properly formatted byte array");
            }

            var buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new SystemException("Did not read byte array properly");
            }

            return buffer;
        }

        private static byte[] _salt = Encoding.ASCII.GetBytes("REPLACE_WITH_SALT");
    }
}
