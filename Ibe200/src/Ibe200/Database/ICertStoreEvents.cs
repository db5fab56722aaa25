/*
 * Callbacks that report certificate chains, certificate lists, keys and stores one item per call,
 * plus error and log callbacks. FireCertList flags whether a private key is present, and FireLog
 * takes a numeric level.
 */
namespace Ibe200.Database
{
    public interface ICertStoreEvents
    {
        void FireCertChain(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, int trustStatus, int trustInfo);
        void FireCertList(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, bool hasPrivateKey);
        void FireKeyList(string keyContainer, int keyType, string algId, int keyLen);
        void FireError(int errorCode, string description);
        void FireStoreList(string certStore);
        void FireLog(int logLevel, string message, string logType);
    }
}
