/*
 * Callbacks built on IBaseEvents for connection status, headers, message lists, protocol trail and
 * transfer progress. Here FireTransfer adds an EOL flag beside the text bytes.
 */
namespace Ibe200.Database
{
    public interface IListingEvents : IBaseEvents
    {
        void FireConnectionStatus(string connectionEvent, int statusCode, string description);
        void FireHeader(string field, string value);
        void FireMessageList(int messageNumber, string messageUID, int messageSize);
        void FirePITrail(int direction, string message);
        void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text, bool EOL);
    }
}
