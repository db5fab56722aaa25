/*
 * Per-connection callbacks layered on ISslEvents; every member except FireConnectionRequest names
 * its connection by id. FireConnectionRequest and FireAckOut pass accept arrays, and the handler
 * sets their elements to give its decision back to the caller.
 */
namespace Ibe200.Database
{
    public interface IConnectionRequestEvents : ISslEvents
    {
        void FireConnected(string connectionId, int statusCode, string description);
        void FireConnectionRequest(string address, int port, bool[] accept);
        void FireDisconnected(string connectionId, int statusCode, string description);
        void FireError(string connectionId, int errorCode, string description);
        void FireEndTransfer(string connectionId);
        void FireStartTransfer(string connectionId);
        void FireTransfer(string connectionId, long bytesTransferred, byte[] data);
        void FireLog(string connectionId, int logLevel, string message, string logType);
        void FireAckIn(string connectionId, bool accepted);
        void FireAckOut(string connectionId, bool[] accept);
    }
}
