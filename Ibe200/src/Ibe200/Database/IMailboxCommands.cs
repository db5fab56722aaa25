/*
 * Challenge, response and progress callbacks on top of the protocol sink and base events; the
 * response array carries the handler's reply back.
 */
namespace Ibe200.Database
{
    public interface IMailboxCommands : IProtocolEventSink, IBaseEvents
    {
        void OnChallenge(string mechanism, string challenge, string[] response);
        void OnResponse(string response);
        void OnProgress(long bytesTransferred, int percentDone);
    }
}
