/*
 * Error, status, certificate and log callbacks. OnCertificate's accept array takes the handler's
 * answer, and OnStatus flags whether a status is final.
 */
namespace Ibe200.Database
{
    public interface IMessageEvents
    {
        void OnError(int errorCode, string description);
        void OnStatus(int code, string message, int subCode, string detail, bool isFinal);
        void OnCertificate(string connectionId, int index, byte[] certEncoded, string subject, string issuer, string status, bool[] accept);
        void OnLog(string connectionId, int logLevel, string message);
    }
}
