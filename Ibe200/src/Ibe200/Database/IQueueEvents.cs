/*
 * Error, message and status callbacks; each non-error callback names its queue.
 */
namespace Ibe200.Database
{
    public interface IQueueEvents
    {
        void OnError(int errorCode, string description);
        void OnMessage(string queueName, string messageId, string body);
        void OnStatus(string queueName, string status);
    }
}
