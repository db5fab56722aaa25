/*
 * Declares a status notifier, two internal interfaces that return BigDecimalText nodes and, in
 * namespace Core, a matcher that tests a FilePath against a request string.
 */
namespace Ibe200.Database
{
    public interface IMessageHandler
    {
        void NotifyCode(int code, string text);
        void NotifyNamedCode(string name, int code, string text);
        void NotifyMessage(int code, string message);
        void NotifyWarning(int code, string message);
        void NotifyStatus(int status);
    }
    interface IConnectionContext : IAsyncResourceHandle, IByteSource, IStatusReporter
    {
        BigDecimalText CreateSession();
    }
    interface INodeSource
    {
        BigDecimalText GetHeaderNode();
        BigDecimalText GetBodyNode();
        BigDecimalText GetTrailerNode();
    }
}

namespace Core
{
    interface IRequestMatcher
    {
        bool MatchRequest(FilePath path, string request);
    }
}
