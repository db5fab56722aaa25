/*
 * Connection callbacks built on IBaseEvents: status, protocol trail, headers, transfer start,
 * progress and end, errors, and logs whose message arrives as raw bytes.
 */
namespace Ibe200.Database
{
    public interface IConnectionEvents : IBaseEvents
    {
        void FireConnectionStatus(string connectionEvent, int statusCode, string description);
        void FirePITrail(int direction, string message);
        void FireHeader(string field, string value);
        void FireStartTransfer();
        void FireTransfer(long bytesTransferred);
        void FireEndTransfer();
        void FireError(int code, string message);
        void FireLog(string logType, byte[] logMessage);
    }
}
