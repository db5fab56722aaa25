/*
 * Callbacks built on IBaseEvents for connection lifecycle, headers, redirects, cookies, status
 * lines, logs, directional transfer, and resource events for creation, deletion, properties,
 * locks, copies, moves, renames and listings. OnRedirect and OnLockToken are the only members with
 * writable arrays, through which the handler passes values back to the caller.
 */
namespace Ibe200.Database
{
    public interface IProtocolResponder : IBaseEvents
    {
        void OnConnected(int statusCode, string description);
        void OnConnectionStatus(string connectionEvent, int statusCode, string description);
        void OnDisconnected(int statusCode, string description);
        void OnHeader(string field, string value);
        void OnRedirect(string location, bool[] accept);
        void OnSetCookie(string name, string value, string expires, string domain, string path, bool secure);
        void OnStatus(string httpVersion, int statusCode, string description);
        void OnLog(int logLevel, string message, string logType);
        void OnResourceCreated(string uri);
        void OnResourceDeleted(string uri);
        void OnResourceProperty(string resourceUri, string propertyName, string propertyValue, bool isSet);
        void OnResourceLocked(string uri);
        void OnStartTransfer(int direction);
        void OnError(int errorCode, string description);
        void OnLockToken(string uri, string[] lockToken);
        void OnResourceUnlocked(string uri);
        void OnResourceCopied(string uri);
        void OnResourceMoved(string uri);
        /// <summary>
        /// The only resource callback that passes both an old and a new URI; OnResourceMoved passes
        /// just one.
        /// </summary>
        void OnResourceRenamed(string oldUri, string newUri);
        void OnListEntry(string resourceUri, string displayName, string contentType, bool isCollection);
        void OnPropertyStatus(string propertyName, string status);
        void OnEndTransfer(int direction);
        void OnTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
    }
}
