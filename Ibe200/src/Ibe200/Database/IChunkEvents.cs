/*
 * Callbacks for entries, for progress given as current of total, and for chunks that pair header
 * bytes with data bytes, each tagged with a type string.
 */
namespace Ibe200.Database
{
    public interface IChunkEvents
    {
        void OnError(int errorCode, string description);
        void OnEntry(int index, string name, string path, bool isDirectory, string size, string date, string attributes);
        void OnProgress(int current, int total);
        void OnChunk(byte[] header, string headerType, byte[] data, string dataType, int offset, int length);
    }
}
