/*
 * Header, binary-part and error callbacks; headers and binary parts are identified by a message id
 * plus a part id.
 */
namespace Ibe200.Database
{
    public interface IBasicEvents
    {
        void OnHeaderAdded(string messageId, string partId, string field, string value);
        void OnBinaryPartAdded(string messageId, string partId, string contentType, byte[] data);
        void ReportError(int errorCode, string description);
    }
}
