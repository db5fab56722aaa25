/*
 * Connection status, error, protocol trail and directional transfer callbacks; OnTransfer reports
 * only a count and a percentage, with no data bytes.
 */
namespace Ibe200.Database
{
    public interface ISendEvents : IBaseEvents
    {
        void OnConnectionStatus(string connectionEvent, int statusCode, string description);
        void OnError(int errorCode, string description);
        void OnPITrail(int direction, string message);
        void OnStartTransfer(int direction);
        void OnTransfer(int direction, long bytesTransferred, int percentDone);
        void OnEndTransfer(int direction);
    }
}
