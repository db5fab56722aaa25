/*
 * Callbacks built on IBaseEvents for connection lifecycle and status, errors, leveled logs,
 * acknowledgment in and out, and transfer start, data and end. FireAckOut's accept array lets the
 * handler answer.
 */
namespace Ibe200.Database
{
    public interface ISocketEvents : IBaseEvents
    {
        void FireConnected(int statusCode, string description);
        void FireDisconnected(int statusCode, string description);
        void FireConnectionStatus(string connectionEvent, int statusCode, string description);
        void FireError(int code, string message);
        void FireLog(int logLevel, string message, string logType);
        void FireAckIn(bool accepted);
        void FireAckOut(bool[] accept);
        void FireEndTransfer();
        void FireStartTransfer();
        void FireTransfer(long bytesTransferred, byte[] data);
    }
}
