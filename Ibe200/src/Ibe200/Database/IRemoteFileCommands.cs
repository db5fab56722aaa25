/*
 * Per-connection server callbacks layered on ISslEvents; every member carries a connectionId. Most
 * request callbacks take int[] statusCode and string[] statusText arrays. Because arrays are
 * references, the handler can set their elements to choose the status the caller reads afterward.
 */
namespace Ibe200.Database
{
    public interface IRemoteFileCommands : ISslEvents
    {
        void OnConnected(string connectionId, int statusCode, string description);
        void OnError(string connectionId, int errorCode, string description, string details);
        void OnDisconnected(string connectionId, int statusCode, string description);
        /// <summary>
        /// response is a writable array through which the handler answers the cookie callback.
        /// </summary>
        void OnCookie(string connectionId, string name, string value, string[] response);
        void OnAuthorization(string connectionId, string user, string password, bool secure, int[] statusCode, string[] statusText);
        void OnUserConnected(string connectionId, string user, bool secure, int[] statusCode, string[] statusText);
        /// <summary>
        /// Beyond the status arrays, the handler can fill localPath and contentType.
        /// </summary>
        void OnFileUpload(string connectionId, string uri, string fileName, bool overwrite, string[] localPath, string[] contentType, int[] statusCode, string[] statusText);
        void OnRequestCompleted(string connectionId, string uri, bool secure, int[] statusCode, string[] statusText);
        void OnRequestStarted(string connectionId, string uri, bool secure, int[] statusCode, string[] statusText);
        /// <summary>
        /// data is a string array rather than bytes, and bytesReceived is a long.
        /// </summary>
        void OnDataReceived(string connectionId, string uri, long bytesReceived, bool isLast, string[] data, int[] statusCode, string[] statusText);
        void OnHeadersParsed(string connectionId, string uri, bool secure, string[] userData, int[] statusCode, string[] statusText);
        void OnRequestParsed(string connectionId, string uri, bool secure, string[] userData, int[] statusCode, string[] statusText);
        void OnDavRequest(string connectionId, string method, string uri, bool secure, int[] statusCode, string[] statusText);
        /// <summary>
        /// Passes contentLength as a long alongside keepAlive, chunked and secure flags, plus
        /// writable userData and status arrays.
        /// </summary>
        void OnRequestProcessed(string connectionId, string uri, long contentLength, bool keepAlive, bool chunked, bool secure, string[] userData, int[] statusCode, string[] statusText);
        /// <summary>
        /// Has no statusCode array; instead it exposes responseHeaders, statusText and a match
        /// array for the handler to set.
        /// </summary>
        void OnETag(string connectionId, string uri, int index, string eTag, string condition, string[] responseHeaders, string[] statusText, bool[] match);
        void OnSessionStarted(string connectionId);
        void OnSessionEnded(string connectionId);
        /// <summary>
        /// accept lets the handler answer the keep-alive callback that carries the given timeout.
        /// </summary>
        void OnKeepAlive(string connectionId, int timeout, bool[] accept);
        /// <summary>
        /// The parameter order is message then level, unlike the connection log callbacks in
        /// IBinaryEvents and IConnectionRequestEvents, which put the level first.
        /// </summary>
        void OnLog(string connectionId, string message, int logLevel);
        /// <summary>
        /// offset is a long, so range positions beyond int range are representable.
        /// </summary>
        void OnRangeChunk(string connectionId, string uri, int rangeIndex, long offset, byte[] data);
        void OnRedirect(string connectionId, string uri, int statusCode, int delay, string location);
    }
}
