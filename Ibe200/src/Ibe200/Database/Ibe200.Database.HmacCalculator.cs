/*
 * Computes an HMAC over data with a given hash algorithm: the key is XORed with inner and outer
 * pad bytes, the inner hash covers the inner padded key plus data, and the outer hash covers the
 * outer padded key plus that inner hash.
 */
using System.Security.Cryptography;

namespace Ibe200.Database {
    internal class HmacCalculator {
        private const int BlockSize = 64;
        private const int InnerPad = 54;
        private const int OuterPad = 92;

        /// <summary>
        /// The key is used directly, not hashed or zero-padded, so it must hold at least blockSize
        /// bytes; only the first blockSize bytes take part.
        /// </summary>
        internal static byte[] ComputeHmac(HashAlgorithm hash, byte[] key, byte[] data) {
            int blockSize = GetBlockSize(hash);
            byte[] innerKey = new byte[blockSize];
            int i;
            for (i = 0; i < blockSize; i++) {
                innerKey[i] = (byte)(key[i] ^ InnerPad);
            }
            byte[] outerKey = new byte[blockSize];
            for (i = 0; i < blockSize; i++) {
                outerKey[i] = (byte)(key[i] ^ OuterPad);
            }
            byte[] innerInput = new byte[blockSize + data.Length];
            Core.ArrayCopyHelper.Copy(innerKey, 0, innerInput, 0, blockSize);
            Core.ArrayCopyHelper.Copy(data, 0, innerInput, blockSize, data.Length);
            byte[] innerHash = hash.ComputeHash(innerInput);
            byte[] outerInput = new byte[blockSize + innerHash.Length];
            Core.ArrayCopyHelper.Copy(outerKey, 0, outerInput, 0, blockSize);
            Core.ArrayCopyHelper.Copy(innerHash, 0, outerInput, blockSize, innerHash.Length);
            return hash.ComputeHash(outerInput);
        }

        /// <summary>
        /// 128 bytes for Sha512Hash and 64 for every other algorithm.
        /// </summary>
        internal static int GetBlockSize(HashAlgorithm hash) {
            if (hash is BlockHashWrapper) {
                return BlockSize;
            }
            if (hash is Sha1Hash) {
                return BlockSize;
            }
            if (hash is KeyedHashWrapper) {
                return BlockSize;
            }
            return hash is Sha512Hash ? 128 : BlockSize;
        }
    }
}
