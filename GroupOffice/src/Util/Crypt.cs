/*
 * Two-way string encryption for config values. DESEncrypt turns UTF-8 text into DES ciphertext
 * written as Base64, and DESDecrypt reverses that. Both use the same fixed key and IV, so only
 * text produced by DESEncrypt decrypts correctly.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GroupOffice.Util
{
    /// <summary>
    /// DES encryption of the password kept in the config file (Base64 text).
    /// </summary>
    class Crypt
    {
        private static readonly byte[] KEY = Encoding.ASCII.GetBytes("GOPCMSGR");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("GOFFICE1");

        public static string DESEncrypt(string text)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(KEY, IV), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(text);
                    cs.Write(data, 0, data.Length);
                }
                // The CryptoStream must be disposed before ToArray, because disposal writes the
                // final padded block; read earlier, the output would lack its last block.
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static string DESDecrypt(string text)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(KEY, IV), CryptoStreamMode.Write))
                {
                    // Input that is not valid Base64 throws FormatException here. Ciphertext with
                    // bad padding fails with a CryptographicException when the stream is disposed.
                    byte[] data = Convert.FromBase64String(text);
                    cs.Write(data, 0, data.Length);
                }
                // Disposal has flushed the last decrypted block by this point, so ToArray holds
                // the whole plaintext.
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
