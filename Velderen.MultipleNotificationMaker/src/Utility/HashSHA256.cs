/*
 * Hashes a string's UTF-8 bytes with SHA-256 and returns the 32-byte digest as a 64-character
 * lowercase hexadecimal string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Velderen.MultipleNotificationMaker.Utility
{
    public static class HashSHA256
    {
        /// <summary>
        /// A null rawData makes Encoding.UTF8.GetBytes throw ArgumentNullException.
        /// </summary>
        public static string ComputeSha256Hash(string rawData)
        {
            // Create a SHA256   
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // ComputeHash - returns byte array  
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rawData));

                // Convert byte array to a string   
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Format x2 pads each byte to two lowercase digits, so 10 becomes 0a and the
                    // length stays fixed.
                    builder.Append(bytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
