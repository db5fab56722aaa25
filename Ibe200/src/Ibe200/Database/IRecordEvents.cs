/*
 * Extends IBasicEvents with one callback that reports protocol, cipher suite and three status
 * flags.
 */
namespace Ibe200.Database
{
    public interface IRecordEvents : IBasicEvents
    {
        void OnSecureSessionInfo(string protocol, string cipherSuite, bool isResumed, bool isCertificateValid, bool isEncrypted);
    }
}
