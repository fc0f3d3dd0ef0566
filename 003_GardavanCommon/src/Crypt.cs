/*
 * Encrypts and decrypts strings with DES under a fixed key and IV, producing and reading Base64
 * text. Null or empty input gives an empty string in both directions.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Gardavan.Common
{
    public static class Crypt
    {
        /// <summary>
        /// DES takes an 8-byte key and IV, and ASCII gives one byte per character.
        /// </summary>
        private static Byte[] rgbKey = Encoding.ASCII.GetBytes("KEY_HERE");
        private static Byte[] rgbIV = Encoding.ASCII.GetBytes("IV__HERE");

        public static string Encrypt(string original)
        {
            if (string.IsNullOrEmpty(original))
            {
                return "";
            }

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, des.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
            StreamWriter sWriter = new StreamWriter(cStream);
            sWriter.Write(original);
            sWriter.Flush();
            // Writes the padded last block; without it the ciphertext is incomplete.
            cStream.FlushFinalBlock();
            sWriter.Flush();
            // GetBuffer can hold unused capacity past the data, so only the first Length bytes are
            // encoded.
            return Convert.ToBase64String(mStream.GetBuffer(), 0, (int)mStream.Length);
        }

        public static string Decrypt(string encryptedString)
        {
            if (string.IsNullOrEmpty(encryptedString))
            {
                return "";
            }

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            // Malformed Base64 throws here, before the try, so the error reaches the caller
            // instead of becoming null.
            byte[] encryptedData = Convert.FromBase64String(encryptedString);
            MemoryStream ms = new MemoryStream(encryptedData);
            CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Read);
            StreamReader sReader = new StreamReader(cs);

            try
            {
                // Corrupt data or bad padding fails while reading and returns null, which callers
                // can tell apart from the empty result for empty input.
                return sReader.ReadToEnd();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
