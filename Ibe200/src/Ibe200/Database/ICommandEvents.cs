/*
 * Callbacks for a session covering connection, host key and session details, interactive prompts
 * and file transfers. Several members take arrays (echo, response, cancel, newName, accept). The
 * handler can set their elements, so the caller reads the handler's answer once the call returns.
 */
namespace Ibe200.Database
{
    public interface ICommandEvents : IBaseEvents
    {
        void OnConnectionStatus(string connectionEvent, int statusCode, string description);
        void OnError(int errorCode, string description);
        void OnPITrail(int direction, string message);
        void OnSessionReady();
        void OnConnected(int statusCode, string description);
        void OnDisconnected(int statusCode, string description);
        /// <summary>
        /// Reports all negotiated session details in one call; keyLength is its only numeric value.
        /// </summary>
        void OnSessionInfo(string hostKey, string fingerprint, string keyAlgorithm, string certSubject, int keyLength, string cipher, string compression, string macAlgorithm, string kexAlgorithm, string version);
        void OnHostKey(string hostKey, string fingerprint, string keyAlgorithm, int keyLength, string certSubject);
        /// <summary>
        /// echo is a writable array rather than a plain flag, so the handler's setting reaches the
        /// caller.
        /// </summary>
        void OnPrompt(string name, string instruction, bool[] echo);
        /// <summary>
        /// The handler answers through response; setting cancel ends authentication.
        /// </summary>
        void OnAuthenticationPrompt(string name, string instruction, string prompt, string[] response, bool[] cancel);
        void OnSessionClosed();
        void OnStartTransfer(int direction);
        /// <summary>
        /// The handler may fill newName and accept. size is a long, so sizes beyond int range fit.
        /// </summary>
        void OnFileRequest(int direction, string localFile, string remoteFile, string user, string path, string[] newName, string mode, long size, bool[] accept);
        /// <summary>
        /// text carries bytes alongside the long count and int percentage; cancel is the handler's
        /// writable answer.
        /// </summary>
        void OnTransfer(int direction, string localFile, string remoteFile, long bytesTransferred, int percentDone, byte[] text, bool[] cancel);
        void OnEndTransfer(int direction, string localFile, string remoteFile, bool success);
    }
}
