/*
 * Connection lifecycle and error callbacks only; these are the same four members as IStreamEvents,
 * without the data callbacks.
 */
namespace Ibe200.Database
{
    public interface IResultEvents
    {
        void OnConnected(int statusCode, string description);
        void OnConnectionStatus(string connectionEvent, int statusCode, string description);
        void OnDisconnected(int statusCode, string description);
        void OnError(int errorCode, string description);
    }
}
