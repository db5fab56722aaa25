/*
 * Encrypts and decrypts short strings with a fixed Rijndael key and authenticates them with
 * HMAC-SHA256 under a second fixed key. The result has the form hmac:iv:ciphertext, with each part
 * in Base64. Encrypt and Decrypt share the Base64 helpers, ConcatBytes and ComputeMAC, so the MAC
 * always covers the IV followed by the ciphertext. The class also generates random passwords.
 * EncryptPassword forwards to AES_256, which cannot reach the private key fields held here.
 */
using Velderen.Datum.Encryption;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Velderen.LORVENIA.Common.Utility
{
    public static class PasswordManager
    {
        private static string key = "x+GgIrJ0s3q8BCErK66PxgFc/V89aM9VX6ae8gN4qEA=";
        private static string macKey = "lXxrpeC4k6X5AbOBR8W1/pWdtX8iRrhAwkwk3l6u7ag=";

        public static string Encrypt(string password)
        {
            ICryptoTransform encryptor = null;

            // Convert base64 strings to usable byte arrays
            byte[] keyBytes = B64Decode(key);
            byte[] macKeyBytes = B64Decode(macKey);

            // Instantiate Rijndael
            using (RijndaelManaged rijndael = new RijndaelManaged())
            {
                // Auto-generate a new initialization vector
                rijndael.GenerateIV();

                // Get encryptor
                encryptor = rijndael.CreateEncryptor(keyBytes, rijndael.IV);

                byte[] passwordBytes = new UTF8Encoding().GetBytes(password);

                byte[] cipherText = encryptor.TransformFinalBlock(passwordBytes, 0, passwordBytes.Length);

                // The MAC covers the IV and the ciphertext together, so changing either one makes
                // Decrypt reject the string.
                byte[] hmac = ComputeMAC(ConcatBytes(rijndael.IV, cipherText), macKeyBytes);

                // Base64 never contains ':', which lets Decrypt split the three parts on that
                // character.
                return B64Encode(hmac) + ":" + B64Encode(rijndael.IV) + ":" + B64Encode(cipherText);
            }
        }

        public static string Decrypt(string password)
        {
            ICryptoTransform decryptor = null;

            // Convert base64 strings to usable byte arrays
            byte[] keyBytes = B64Decode(key);
            byte[] macKeyBytes = B64Decode(macKey);

            // Split HMAC, IV, and message
            string[] pieces = password.Split(':');
            // Input with fewer than three ':'-separated parts throws IndexOutOfRangeException
            // before any MAC check.
            byte[] hmac = B64Decode(pieces[0]);
            byte[] iv = B64Decode(pieces[1]);
            byte[] cipherText = B64Decode(pieces[2]);

            // Authenticate the HMAC
            byte[] calculatedMAC = ComputeMAC(ConcatBytes(iv, cipherText), macKeyBytes);
            // A MAC that differs, even only in length, stops processing here before any decryption
            // is tried.
            if (!EqualBytes(hmac, calculatedMAC))
                throw new Exception("Unable to decrypt password");

            

            // Instantiate Rijndael
            using (RijndaelManaged rijndael = new RijndaelManaged())
            {
                // Get decryptor
                decryptor = rijndael.CreateDecryptor(keyBytes, iv);
            }

            byte[] passwordBytes = decryptor.TransformFinalBlock(cipherText, 0, cipherText.Length);

            
            return new UTF8Encoding().GetString(passwordBytes);
        }

        /// <summary>
        /// Returns true only when the lengths match and every byte matches; it returns false at the
        /// first difference.
        /// </summary>
        private static bool EqualBytes(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
                return false;

            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i])
                    return false;

            return true;
        }

        private static byte[] ComputeMAC(byte[] msgBytes, byte[] keyBytes)
        {
            using (HMACSHA256 hmac = new HMACSHA256())
            {
                hmac.Key = keyBytes;
                return hmac.ComputeHash(msgBytes);
            }
        }

        private static byte[] ConcatBytes(byte[] a, byte[] b)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ms.SetLength(0);
                ms.Write(a, 0, a.Length);
                ms.Write(b, 0, b.Length);
                return ms.ToArray();
            }
        }

        public static byte[] B64Decode(string b64Str)
        {
            UTF8Encoding encoder = new UTF8Encoding();
            byte[] base64Bytes = encoder.GetBytes(b64Str);

            // The whole string is decoded as one final block, and malformed Base64 input throws.
            return new FromBase64Transform().TransformFinalBlock(base64Bytes, 0, base64Bytes.Length);
        }

        public static string B64Encode(byte[] bytes)
        {
            // Determine how many bytes can be encoded as full blocks
            int bytesPerBlock = new ToBase64Transform().InputBlockSize;

            // InputBlockSize is 3, so each chunk of up to three bytes becomes four characters, and
            // only the last short chunk gets '=' padding. The joined result is therefore ordinary
            // Base64. For example, 5 bytes give chunks of 3 and 2, which produce 4 + 4 characters
            // ending in one '='.
            string b64Str = "";
            int index = 0;
            // An empty array skips the loop and returns an empty string.
            while (index <= bytes.Length - 1)
            {
                // Encode bytes to base64 in chunks
                int bytesToTransform = Math.Min(bytesPerBlock, bytes.Length - index);
                byte[] encoded = new ToBase64Transform().TransformFinalBlock(bytes, index, bytesToTransform);
                b64Str += new UTF8Encoding().GetString(encoded);
                index += bytesPerBlock;
            }

            return b64Str;
        }

        public static string GenerateRandomPassword(int length = 15)
        {
            const string AvailableCharacters = "ABCDEFGHJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789!@#$%^&*?_-";

            char[] chars = new char[length];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < length; i++)
                {
                    random.GetBytes(buffer);
                    uint value = BitConverter.ToUInt32(buffer, 0);
                    // Each character is chosen by taking a random 32-bit value modulo the alphabet
                    // length.
                    chars[i] = AvailableCharacters[(int)(value % (uint)AvailableCharacters.Length)];
                }
            }

            return new string(chars);
        }

        public static string EncryptPassword(string password)
        {
            // Delegates to AES_256; the key fields above are private and are not used by this
            // path.
            return AES_256.EncryptString(password);
        }
    }
}
