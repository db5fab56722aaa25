/*
 * Error, warning and leveled log callbacks, each carrying a numeric code or level.
 */
namespace Ibe200.Database
{
    public interface IDiagnosticEvents
    {
        void OnError(int errorCode, string description);
        void OnWarning(int code, string message);
        void OnLog(int logLevel, string message, string logType);
    }
}
