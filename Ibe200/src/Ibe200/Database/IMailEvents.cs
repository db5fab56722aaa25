/*
 * Mailbox and message callbacks built on IBaseEvents: connection status, headers, access lists,
 * mailbox lists, message info and parts, protocol trail, transfer progress, errors and idle info.
 * FireIdleInfo's cancel array is the handler's only way to answer back. Unlike most transfer
 * callbacks in this namespace, FireTransfer passes its text as a string, not a byte array.
 */
namespace Ibe200.Database
{
    public interface IMailEvents : IBaseEvents
    {
        void FireConnectionStatus(string connectionEvent, int statusCode, string description);
        void FireHeader(string field, string value);
        void FireMailboxACL(string mailbox, string user, string rights);
        void FireMailboxList(string mailbox, string separator, string flags);
        void FireMessageInfo(string messageId, string subject, string messageDate, string from, string flags, long size);
        void FireMessagePart(string partId, long size, string contentType, string filename, string contentEncoding, string parameters, string multipartMode, string contentId, string contentDisposition);
        void FirePITrail(int direction, string message);
        void FireStartTransfer(int direction);
        void FireTransfer(int direction, long bytesTransferred, int percentDone, string text);
        void FireEndTransfer(int direction);
        void FireError(int errorCode, string description);
        void FireIdleInfo(string message, bool[] cancel);
    }
}
