/*
 * Accepts input in buffer slices through Update and exposes a byte-array result and a long length.
 */
namespace Ibe200.Database
{
    internal interface IBlockCipher
    {
        void Update(byte[] buffer, int offset, int count);
        byte[] GetResult();
        long GetLength();
    }
}
