/*
 * Listing callbacks built on IBaseEvents: connection status, directory entries with size and time,
 * protocol trail, and transfer start, progress and end, each keyed by an int direction.
 */
namespace Ibe200.Database
{
    public interface IDirectoryListingEvents : IBaseEvents
    {
        void FireConnectionStatus(string connectionEvent, int statusCode, string description);
        void FireDirList(string dirEntry, string fileName, bool isDir, long fileSize, string fileTime);
        void FirePITrail(int direction, string message);
        void FireStartTransfer(int direction);
        void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
        void FireEndTransfer(int direction);
    }
}
