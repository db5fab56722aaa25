/*
 * Because an IChainedStream is itself an IStreamBase, SetInner can link one chained stream inside
 * another.
 */
namespace Ibe200.Database
{
    internal interface IChainedStream : IStreamBase
    {
        void SetInner(IStreamBase inner);
    }
}
