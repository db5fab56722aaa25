/*
 * Callbacks built on IBaseEvents for connection lifecycle, headers, redirects, cookies, status
 * lines, logs, message info, name-value response values, directional transfer and errors.
 * OnRedirect's accept array is the only channel through which the handler can answer. OnStatus
 * passes the protocol version as a string with an int status code.
 */
namespace Ibe200.Database
{
    public interface IRequestEvents : IBaseEvents
    {
        void OnConnected(int statusCode, string description);
        void OnConnectionStatus(string connectionEvent, int statusCode, string description);
        void OnDisconnected(int statusCode, string description);
        void OnHeader(string field, string value);
        void OnRedirect(string location, bool[] accept);
        void OnSetCookie(string name, string value, string expires, string domain, string path, bool secure);
        void OnStatus(string httpVersion, int statusCode, string description);
        void OnLog(int logLevel, string message, string logType);
        void OnMessageInfo(string messageId, string sender, string recipient, string subject, string date, string status);
        void OnResponseValue(string name, string value);
        void OnStartTransfer(int direction);
        void OnTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
        void OnEndTransfer(int direction);
        void OnError(int errorCode, string description);
    }
}
