/*
 * Adds challenge, response and progress callbacks to ISendEvents; response is a writable array.
 */
namespace Ibe200.Database
{
    public interface ISendCommands : ISendEvents, IBaseEvents
    {
        void OnChallenge(string mechanism, string challenge, string[] response);
        void OnResponse(string response);
        void OnProgress(long bytesTransferred, int percentDone);
    }
}
