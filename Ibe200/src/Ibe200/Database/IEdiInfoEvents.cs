/*
 * Declares EDI message-info callbacks on top of the SSL callbacks from IBaseEvents.
 */
namespace Ibe200.Database
{
    public interface IEdiInfoEvents : IBaseEvents
    {
        /// <summary>
        /// duplicate is an array, so the handler can write into it.
        /// </summary>
        void FireEDIDataInfo(string name, string dataType, bool[] duplicate);
        void FireError(int errorCode, string description);
        void FireRecipientInfo(string issuer, string serialNumber, string subjectKeyIdentifier, string encryptionAlgorithm);
        void FireSignerCertInfo(string issuer, string serialNumber, string subjectKeyIdentifier, byte[] certEncoded);
        void FireCEMRequest(string requestId, string as2From);
        void FireCEMResponse(string requestId, string as2From);
        void FireLog(string logType, byte[] logMessage);
    }
}
