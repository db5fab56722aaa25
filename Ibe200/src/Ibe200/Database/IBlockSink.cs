/*
 * A single write target that takes a slice of a buffer by offset and count.
 */
namespace Ibe200.Database
{
    public interface IBlockSink
    {
        void Write(byte[] buffer, int offset, int count);
    }
}
