/*
 * Lifecycle, header, cookie, directional transfer, error and byte-array log callbacks built on
 * IBaseEvents. It is declared separately from ISessionLifecycleEvents with the same members in the
 * same order, so a class must implement each interface by name.
 */
namespace Ibe200.Database
{
    public interface ITransferEvents : IBaseEvents
    {
        void FireConnected(int statusCode, string description);
        void FireDisconnected(int statusCode, string description);
        void FireEndTransfer(int direction);
        void FireError(int errorCode, string description);
        void FireHeader(string field, string value);
        void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure);
        void FireStartTransfer(int direction);
        void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
        void FireLog(string logType, byte[] logMessage);
    }
}
