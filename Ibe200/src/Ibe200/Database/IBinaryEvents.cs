/*
 * Callbacks for status, transfers, logs, certificates and disconnection. Every member except
 * OnError and OnMessageInfo names its connection by connectionId. The two certificate callbacks
 * take an accept array, and because arrays are references, a handler that sets an element changes
 * what the caller reads after the call returns.
 */
namespace Ibe200.Database
{
    public interface IBinaryEvents
    {
        void OnError(int errorCode, string description);
        /// <summary>
        /// Passes the data bytes together with a separate int size value.
        /// </summary>
        void OnMessageInfo(int index, string messageId, int status, string sender, string recipient, string subject, string contentType, bool signed, byte[] data, string fileName, int size);
        void OnStatus(string connectionId, int statusCode, int subCode, string description);
        void OnTransferStatus(string connectionId, int statusCode, int subCode, string description);
        void OnLog(string connectionId, int logLevel, string message);
        /// <summary>
        /// Server and client certificate callbacks share one signature, so only the member that is
        /// called tells them apart.
        /// </summary>
        void OnServerCertificate(string connectionId, int index, byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
        void OnClientCertificate(string connectionId, int index, byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
        void OnDisconnected(string connectionId, int statusCode, string description);
    }
}
