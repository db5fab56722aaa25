/*
 * Error, authentication-result and log callbacks; none of them can pass a value back.
 */
namespace Ibe200.Database
{
    public interface IAuthEvents
    {
        void OnError(int errorCode, string description);
        void OnAuthenticate(string user, string realm, int result);
        void OnLog(string logType, string message);
    }
}
