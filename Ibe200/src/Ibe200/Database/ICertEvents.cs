/*
 * Certificate-related log, signer, recipient and error callbacks. FireTokenAuthentication hands
 * the handler a password array and an accept array, and the handler can fill both to answer the
 * caller.
 */
namespace Ibe200.Database
{
    public interface ICertEvents
    {
        void FireLog(string logType, string logMessage);
        void FireSignerCertInfo(string issuer, string serialNumber, string subjectKeyIdentifier, byte[] certEncoded);
        void FireRecipientInfo(string issuer, string serialNumber, string encryptionAlgorithm, string subjectKeyIdentifier);
        void FireError(int errorCode, string description);
        void FireTokenAuthentication(string user, string[] password, string passwordType, bool[] accept);
    }
}
