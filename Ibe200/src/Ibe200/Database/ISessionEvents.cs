/*
 * Callbacks built on IBaseEvents for connection lifecycle, channel-numbered data with an isLast
 * flag, headers, redirects, cookies, a ready-to-send signal, errors and logs. OnRedirect's accept
 * array is the handler's writable answer.
 */
namespace Ibe200.Database
{
    public interface ISessionEvents : IBaseEvents
    {
        void OnConnected(int statusCode, string description);
        void OnConnectionStatus(string connectionEvent, int statusCode, string description);
        void OnData(int channel, byte[] data, bool isLast);
        void OnDisconnected(int statusCode, string description);
        void OnError(int errorCode, string description);
        void OnHeader(string field, string value);
        void OnReadyToSend();
        void OnRedirect(string location, bool[] accept);
        void OnSetCookie(string name, string value, string expires, string domain, string path, bool secure);
        void OnLog(int logLevel, string message, string logType);
    }
}
