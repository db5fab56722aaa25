/*
 * Callbacks built on IBaseEvents for connection lifecycle, headers, redirects, cookies, status
 * lines, logs, errors and directional transfer progress. Only OnRedirect takes a writable array,
 * which lets the handler return a decision to the caller.
 */
namespace Ibe200.Database
{
    public interface IFileTransferEvents : IBaseEvents
    {
        void OnConnected(int statusCode, string description);
        void OnConnectionStatus(string connectionEvent, int statusCode, string description);
        void OnDisconnected(int statusCode, string description);
        void OnHeader(string field, string value);
        void OnRedirect(string location, bool[] accept);
        void OnSetCookie(string name, string value, string expires, string domain, string path, bool secure);
        void OnStatus(string httpVersion, int statusCode, string description);
        void OnLog(int logLevel, string message, string logType);
        void OnStartTransfer(int direction);
        void OnTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
        void OnEndTransfer(int direction);
        void OnError(int errorCode, string description);
    }
}
