/*
 * Exposes one accessor that returns the size as a long.
 */
namespace Ibe200.Database
{
    internal interface ITransferSize
    {
        long GetSize();
    }
}
