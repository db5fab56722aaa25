/*
 * Declares server-side callback interfaces: a remote sender, session and version reporters, and
 * IConnectionEvents2, most of whose callbacks name the connection they concern by connectionId.
 * The array parameters are how a handler answers back, by writing into elements the caller also
 * holds.
 */
namespace Ibe200.Database
{
    public interface IRemoteSender : IClientEventsBase
    {
        void ReportRemoteCode(int code, string text);
        void ReportRemoteNamed(string name, int code, string text);
        void ReportRemoteText(int code, string text);
        void ReportRemoteNotice(int code, string text);
        void ReportRemoteName(string name);
        void SendRemoteBlob(string name, byte[] data);
        void SendRemoteSigned(string name, string type, byte[] data, bool[] accept);
        void SendRemoteCommand(string command);
        void SendRemoteEncrypted(string name, string type, byte[] data, bool[] accept);
        void SendRemotePayload(string name, string type, byte[] data);
        void SendRemoteLine(string line);
        void SendRemoteText(string text);
    }
    /// <summary>
    /// ISessionEvents2 declares no base interface, so implementers supply only these two methods
    /// and no SSL callbacks.
    /// </summary>
    public interface ISessionEvents2
    {
        void ReportSessionCode(int code, string text);
        /// <summary>
        /// The eight values are positional. Swapping two ints or two strings still compiles, so the
        /// order must match on both sides.
        /// </summary>
        void ReportSessionDetail(int code, string text, string detail, int first, int second, int third, string extra, bool flag);
    }
    /// <summary>
    /// Through ISslEvents this interface also requires the connection-scoped SSL callbacks, which
    /// take a connectionId like most methods here.
    /// </summary>
    public interface IConnectionEvents2 : ISslEvents
    {
        void FireAcceptConnection(string connectionId, string clientSFIDCode, string clientPassword, int clientVersion, int[] serverVersion, bool[] accept, int[] errorCode, string[] errorDescription);
        void FireAcceptFile(string connectionId, string virtualFileName, string dateTimeStamp, string destination, string originator, bool[] accept, string[] filename, bool[] overwrite, int[] errorCode, string[] errorDescription);
        void FireConnected(string connectionId, int statusCode, string description);
        /// <summary>
        /// This is the only callback here without a connectionId; it takes an address and port
        /// instead, and accept lets the handler answer the incoming connection.
        /// </summary>
        void FireConnectionRequest(string address, int port, bool[] accept);
        void FireDisconnected(string connectionId, int statusCode, string description);
        void FireError(string connectionId, int errorCode, string description);
        /// <summary>
        /// The parameters repeat those of IVirtualFileEvents.FireEndTransfer, with connectionId
        /// placed first.
        /// </summary>
        void FireEndTransfer(string connectionId, int direction, string localFile, string virtualFileName, string virtualFileDateTime, string destination, string originator, int reasonCode, string reasonText, long fileSize, string fileHash, bool[] sendEndResp);
        void FirePITrail(string connectionId, int direction, byte[] data, int commandId, string commandDescription);
        void FireReadyToSend(string connectionId);
        void FireStartTransfer(string connectionId, int direction, string[] localFile, string virtualFileName, string virtualFileDateTime, string destination, string originator);
        void FireTransfer(string connectionId, int direction, string localFile, string virtualFileName, string virtualFileDateTime, string destination, string originator, long bytesTransferred, byte[] text);
        void FireCertificateReceived(string connectionId, string certFileName, int certExchangeType);
        void FireEndResponse(string connectionId, string virtualFileName, string virtualFileDate, string destination, string originator, string creator, int reasonCode, string reasonText, string[] fileHash, string signature, int direction);
    }
    public interface IVersionReporter
    {
        void ReportVersion(int version, string text);
    }
}
