using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Velderen.Common.Helpers
{
    /// <summary>
    /// SHA-256 digests as lower-case hex text.
    /// </summary>
    public static class HashHelper
    {
        public static string ComputeFileHash(string filePath)
        {
            return SHA256CheckSum(filePath);
        }

        public static string SHA256CheckSum(string filePath)
        {
            using (SHA256 sha = SHA256.Create())
            using (FileStream stream = File.OpenRead(filePath))
            {
                return ToHex(sha.ComputeHash(stream));
            }
        }

        public static string SHA256CheckSum(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return ToHex(sha.ComputeHash(data));
            }
        }

        private static string ToHex(byte[] hash)
        {
            StringBuilder hex = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
                hex.Append(b.ToString("x2"));
            return hex.ToString();
        }
    }
}
