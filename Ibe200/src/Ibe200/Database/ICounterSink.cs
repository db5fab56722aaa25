/*
 * Same two members as ICounterEvents, but a distinct type that a class must implement separately.
 */
namespace Ibe200.Database
{
    public interface ICounterSink
    {
        void OnError(int errorCode, string description);
        void OnProgress(long bytesProcessed, int percentDone);
    }
}
