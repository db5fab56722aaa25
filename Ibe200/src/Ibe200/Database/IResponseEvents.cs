/*
 * Callbacks built on IBaseEvents for lifecycle, errors, logs, protocol trail, status, and command
 * events that pair a commandId and command text with an int reply code and reply text. Only
 * OnReply adds an accept array the handler can set. The message callbacks report parts, headers,
 * info and per-recipient status.
 */
namespace Ibe200.Database
{
    public interface IResponseEvents : IBaseEvents
    {
        void OnConnected(int statusCode, string description);
        void OnConnectionStatus(string connectionEvent, int statusCode, string description);
        void OnDisconnected(int statusCode, string description);
        void OnError(int errorCode, string description);
        void OnCommandResponse(int commandId, string command, int replyCode, string reply);
        void OnCommandCompleted(int commandId, string command, int replyCode, string reply);
        void OnLog(int logLevel, string message, string logType);
        void OnReply(int commandId, string command, int replyCode, string reply, bool[] accept);
        void OnPITrail(int direction, string message);
        void OnStatus(int statusCode, string description);
        void OnMessagePart(int index, string name, int size, string contentType, string encoding, byte[] data);
        void OnMessageHeader(string messageId, string field, string value);
        void OnMessageInfo(string messageId, string subject, string from, string date, string flags);
        void OnRecipientStatus(string messageId, string recipient, string status, int code, string description);
    }
}
