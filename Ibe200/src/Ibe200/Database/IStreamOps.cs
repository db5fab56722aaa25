/*
 * Internal stream operations: reading into a buffer slice, processing with an output offset and
 * flags, initialization from bytes, failure with an EngineException, reset, a final flag, and
 * close.
 */
namespace Ibe200.Database
{
    internal interface IStreamOps
    {
        int Read(byte[] buffer, int offset, int count);
        void Process(byte[] buffer, int offset, int count, int outputOffset, int flags);
        void Init(byte[] data);
        void Fail(EngineException error);
        void Reset();
        void SetFinal(bool final);
        void Close();
    }
}
