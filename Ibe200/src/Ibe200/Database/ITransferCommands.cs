/*
 * Callbacks built on IBaseEvents for connection lifecycle, headers, redirects, cookies, status
 * lines, directory creation, file deletion, upload and download completion, errors, and
 * directional transfer progress. OnRedirect's accept array is the only value the handler can pass
 * back.
 */
namespace Ibe200.Database
{
    public interface ITransferCommands : IBaseEvents
    {
        void OnConnected(int statusCode, string description);
        void OnConnectionStatus(string connectionEvent, int statusCode, string description);
        void OnDisconnected(int statusCode, string description);
        void OnEndTransfer(int direction);
        void OnError(int errorCode, string description);
        void OnHeader(string field, string value);
        void OnRedirect(string location, bool[] accept);
        void OnSetCookie(string name, string value, string expires, string domain, string path, bool secure);
        void OnStatus(string httpVersion, int statusCode, string description);
        void OnDirectoryCreated(string path);
        void OnFileDeleted(string path);
        void OnFileUploaded(string path);
        void OnFileDownloaded(string path);
        void OnStartTransfer(int direction);
        void OnTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
    }
}
