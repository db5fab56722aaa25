/*
 * Error, entry, log and progress callbacks; OnProgress adds an operation code and a cancel array
 * the handler can set.
 */
namespace Ibe200.Database
{
    public interface IDataEvents
    {
        void OnError(int errorCode, string description);
        void OnEntry(string name, bool isDirectory);
        void OnLog(string message);
        void OnProgress(long bytesProcessed, int percentDone, int operation, bool[] cancel);
    }
}
