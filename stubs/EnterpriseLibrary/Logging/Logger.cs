// Stand-in for Enterprise Library Logging's static Logger (not served): it hands each entry to the
// System.Diagnostics trace listeners, so the program's <system.diagnostics> configuration decides
// where the lines go (as EntLib's own configuration would have).
using System.Diagnostics;
using System.Linq;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public static class Logger
    {
        /// <summary>
        /// Category used when an entry names none.
        /// </summary>
        public const string DefaultCategory = "General";

        public static void Write(object message, string category)
        {
            LogEntry entry = new LogEntry();
            entry.Message = message == null ? string.Empty : message.ToString();
            entry.Categories.Add(category);
            Write(entry);
        }

        /// <summary>
        /// Traces the entry once, with its first category as the source name, through every
        /// listener of System.Diagnostics.Trace whose filter accepts it.
        /// </summary>
        public static void Write(LogEntry log)
        {
            string source = log.Categories != null && log.Categories.Count > 0 ? log.Categories.First() : DefaultCategory;
            string text = log.ToString();
            TraceEventCache cache = new TraceEventCache();
            foreach (TraceListener listener in Trace.Listeners)
            {
                if (listener.Filter != null && !listener.Filter.ShouldTrace(cache, source, log.Severity, log.EventId, text, null, null, null))
                    continue;
                lock (listener)
                {
                    listener.TraceEvent(cache, source, log.Severity, log.EventId, text);
                    if (Trace.AutoFlush) listener.Flush();
                }
            }
        }
    }
}
