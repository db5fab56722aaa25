/*
 * Listing callbacks built on IBaseEvents: connection status, directory entries, transfer start,
 * progress and end by direction, errors, protocol trail, and logs whose message arrives as a byte
 * array rather than a string.
 */
namespace Ibe200.Database
{
    public interface IListEvents2 : IBaseEvents
    {
        void FireConnectionStatus(string connectionEvent, int statusCode, string description);
        void FireDirList(string dirEntry, string fileName, bool isDir, long fileSize, string fileTime);
        void FireEndTransfer(int direction);
        void FireError(int errorCode, string description);
        void FirePITrail(int direction, string message);
        void FireStartTransfer(int direction);
        void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
        void FireLog(string logType, byte[] logMessage);
    }
}
