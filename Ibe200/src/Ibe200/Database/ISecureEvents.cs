/*
 * Callbacks built on IBaseEvents that combine signer and recipient certificate details with
 * connection, header, cookie, transfer, error and log events. FireRecipientInfo lists
 * subjectKeyIdentifier before encryptionAlgorithm, the reverse of ICertEvents, so arguments must
 * be matched by name, not position.
 */
namespace Ibe200.Database
{
    public interface ISecureEvents : IBaseEvents
    {
        void FireLog(string logType, string logMessage);
        void FireSignerCertInfo(string issuer, string serialNumber, string subjectKeyIdentifier, byte[] certEncoded);
        void FireRecipientInfo(string issuer, string serialNumber, string subjectKeyIdentifier, string encryptionAlgorithm);
        void FireConnected(int statusCode, string description);
        void FireDisconnected(int statusCode, string description);
        void FireEndTransfer(int direction);
        void FireError(int errorCode, string description);
        void FireHeader(string field, string value);
        void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure);
        void FireStartTransfer(int direction);
        void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
    }
}
