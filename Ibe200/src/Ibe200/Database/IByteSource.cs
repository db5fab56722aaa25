/*
 * Exposes one method that yields its content as a byte array.
 */
namespace Ibe200.Database
{
    internal interface IByteSource
    {
        byte[] GetBytes();
    }
}
