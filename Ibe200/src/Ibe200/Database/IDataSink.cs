/*
 * Receives named, indexed data arrays, errors and an end signal.
 */
namespace Ibe200.Database
{
    public interface IDataSink
    {
        void OnData(byte[] data, string name, int index);
        void OnError(int errorCode, string description);
        void OnEnd();
    }
}
