// Stand-in for Enterprise Library Logging's formatter contract (not served).
namespace Microsoft.Practices.EnterpriseLibrary.Logging.Formatters
{
    /// <summary>
    /// Turns a log entry into text.
    /// </summary>
    public interface ILogFormatter
    {
        string Format(LogEntry log);
    }
}
