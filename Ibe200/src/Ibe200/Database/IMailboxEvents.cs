/*
 * Extends IMailEvents with challenge, untagged-response, progress, namespace, message-entry and
 * mailbox-count callbacks; OnChallenge's response array is the writable one.
 */
namespace Ibe200.Database
{
    public interface IMailboxEvents : IMailEvents, IBaseEvents
    {
        void OnChallenge(string mechanism, string challenge, string[] response);
        void OnUntaggedResponse(string response);
        void OnProgress(long bytesTransferred, int percentDone);
        void OnMailboxNamespace(string prefix, string delimiter);
        void OnMessageEntry(string messageId, string name, string value);
        void OnMailboxStatus(string mailbox, int count);
    }
}
