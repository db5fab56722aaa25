/*
 * Credential-needed callbacks for verification and encryption, a message-status callback whose
 * status and accept arrays the handler can fill, and a log-line writer.
 */
namespace Ibe200.Database
{
    public interface IFileEvents
    {
        void OnVerificationCredentialNeeded(string issuer, string serialNumber, string subjectKeyIdentifier, byte[] certEncoded);
        void OnEncryptionCredentialNeeded(string issuer, string serialNumber, string subjectKeyIdentifier, string algorithm);
        void OnMessageStatus(string messageId, string[] status, string description, bool[] accept);
        void WriteLogLine(string logType, string message);
    }
}
