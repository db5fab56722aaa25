/*
 * Internal chunk receiver with indexed data slices, an error callback and OnEnd.
 */
namespace Ibe200.Database
{
    internal interface IChunkSink
    {
        void OnChunk(int index, int offset, byte[] data, int length, string name);
        void OnError(int errorCode, string description);
        void OnEnd();
    }
}
