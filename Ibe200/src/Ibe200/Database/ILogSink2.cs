/*
 * Internal error and leveled log callbacks; each log also carries a type string and an int source.
 */
namespace Ibe200.Database
{
    internal interface ILogSink2
    {
        void OnError(int errorCode, string description);
        void OnLog(int logLevel, string message, string logType, int source);
    }
}
