using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace Velderen.Datum.Encryption
{
    /// <summary>
    /// AES-256 (CBC, PKCS7) of UTF-8 text. The key is the base64 text of 32 bytes in the appSettings
    /// entry "AES256Key" of the program's configuration. The result is the base64 text of a random
    /// 16-byte IV followed by the cipher text.
    /// </summary>
    public static class AES_256
    {
        public const string KeySetting = "AES256Key";

        public static string EncryptString(string plainText)
        {
            using (Aes aes = CreateAes())
            {
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(plainText);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    byte[] result = new byte[aes.IV.Length + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                    Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        public static string DecryptString(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = CreateAes())
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                if (data.Length <= iv.Length)
                    throw new CryptographicException("The encrypted text is too short.");
                Buffer.BlockCopy(data, 0, iv, 0, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static Aes CreateAes()
        {
            string setting = ConfigurationManager.AppSettings[KeySetting];
            if (string.IsNullOrEmpty(setting))
                throw new ConfigurationErrorsException("appSettings \"" + KeySetting + "\" holds no AES-256 key.");
            byte[] key = Convert.FromBase64String(setting);
            if (key.Length != 32)
                throw new ConfigurationErrorsException("appSettings \"" + KeySetting + "\" must hold 32 bytes in base64.");
            Aes aes = Aes.Create();
            aes.KeySize = 256;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key;
            return aes;
        }
    }
}
