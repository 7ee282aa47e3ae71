/*
 * Encrypts strings for use in URLs. Encrypt turns UTF-8 text into AES ciphertext, Base64-encodes
 * it and escapes '+' as %2B; Decrypt undoes each step in reverse. The key and IV both come from
 * one PBKDF2 derivation of the fixed password and salt, so every call derives the same pair and
 * equal inputs give identical ciphertext. The two methods stay compatible only while the constants
 * and the 1000-iteration count match. EncodeForUrl and DecodeForUrl apply only the '+' escape.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MobileFax_General.Wrappers
{
    public class CryptologyWrapper
    {
        private const string Password   = "PASSWORD_PLACEHOLDER";
        private const string Salt       = "SALT_PLACEHOLDER";

        /// <summary>
        /// A null str throws from GetBytes.
        /// </summary>
        public static byte[] StrToByteArray(string str)
        {
            var encoding = new System.Text.UTF8Encoding();

            return encoding.GetBytes(str);
        }
        public static string Encrypt(string dataToEncrypt)
        {
            AesManaged aes = null;
            MemoryStream memoryStream = null;
            CryptoStream cryptoStream = null;

            try
            {
                // Rfc2898DeriveBytes is PBKDF2; the first 32 derived bytes become the AES-256 key
                // and the next 16 the IV, so the order of the two GetBytes calls matters.
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(Password, System.Text.Encoding.UTF8.GetBytes(Salt), 1000);
                aes = new AesManaged
                {
                    Key = key.GetBytes(32),
                    IV = key.GetBytes(16)
                };

                memoryStream = new MemoryStream();
                cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(),CryptoStreamMode.Write);
                byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(dataToEncrypt);
                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                // Writes the final PKCS7-padded block, without which the ciphertext tail would be
                // missing; a 5-byte input yields 16 ciphertext bytes, or 24 Base64 characters.
                cryptoStream.FlushFinalBlock();
                string encryptedData = Convert.ToBase64String(memoryStream.ToArray());

                // Only '+' is escaped; the '/' and '=' that Base64 can produce are left as they
                // are, so "ab+c=" becomes "ab%2Bc=".
                encryptedData = encryptedData.Replace("+","%2B");

                return encryptedData;
            }
            finally
            {
                if (null != cryptoStream)
                    cryptoStream.Close();
                if (null != memoryStream)
                    memoryStream.Close();
                if (null != aes)
                    aes.Clear();
            }
        }
        public static string Decrypt(string dataToDecrypt)
        {
            AesManaged aes = null;
            MemoryStream memoryStream = null;

            // Null input returns null instead of throwing.
            if (dataToDecrypt == null)
                return null;

            // Restores '+' so that FromBase64String sees the Base64 that Encrypt produced.
            dataToDecrypt = dataToDecrypt.Replace("%2B", "+");

            try
            {
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(Password, System.Text.Encoding.UTF8.GetBytes(Salt), 1000);
                aes = new AesManaged
                {
                    Key = key.GetBytes(32),
                    IV = key.GetBytes(16)
                };

                memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateDecryptor(), CryptoStreamMode.Write);
                byte[] encryptedDataBytes = Convert.FromBase64String(dataToDecrypt);
                cryptoStream.Write(encryptedDataBytes, 0, encryptedDataBytes.Length);
                // Checks and strips the padding; input not made with the same key and IV usually
                // fails here with a CryptographicException.
                cryptoStream.FlushFinalBlock();
                byte[] plainTextBytes = memoryStream.ToArray();
                cryptoStream.Dispose();

                return System.Text.Encoding.UTF8.GetString(plainTextBytes, 0, plainTextBytes.Length);
            }
            finally
            {
                if (null != memoryStream)
                    memoryStream.Dispose();
                if (null != aes)
                    aes.Clear();
            }
        }
        /// <summary>
        /// Applies the same '+' escape that Encrypt does, and a null str throws.
        /// </summary>
        public static string EncodeForUrl(string str)
        {
            return str.Replace("+", "%2B");
        }
        public static string DecodeForUrl(string str)
        {
            return str.Replace("%2B", "+");
        }
    }

}
