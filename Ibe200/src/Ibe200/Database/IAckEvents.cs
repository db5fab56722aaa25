/*
 * Acknowledgment and progress callbacks keyed by message id; accept carries the handler's answer
 * back to the caller.
 */
namespace Ibe200.Database
{
    public interface IAckEvents
    {
        void OnAcknowledgment(string messageId, int code, int subCode, string description, bool[] accept);
        void OnProgress(string messageId, long bytesTransferred, int percentDone);
    }
}
