// Stand-in for Enterprise Library Logging's LogEntry (not served): the members the repo uses.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    /// <summary>
    /// One log line with its categories, severity and extra properties.
    /// </summary>
    [Serializable]
    public class LogEntry
    {
        public LogEntry()
        {
            Message = string.Empty;
            Title = string.Empty;
            Categories = new List<string>();
            Severity = TraceEventType.Information;
            TimeStamp = DateTime.UtcNow;
            MachineName = Environment.MachineName;
            AppDomainName = AppDomain.CurrentDomain.FriendlyName;
            ProcessName = Process.GetCurrentProcess().ProcessName;
            ExtendedProperties = new Dictionary<string, object>();
        }

        public string Message { get; set; }
        public string Title { get; set; }
        public ICollection<string> Categories { get; set; }
        public TraceEventType Severity { get; set; }
        public int EventId { get; set; }
        public DateTime TimeStamp { get; set; }
        public string MachineName { get; set; }
        public string AppDomainName { get; set; }
        public string ProcessName { get; set; }
        public IDictionary<string, object> ExtendedProperties { get; set; }

        /// <summary>
        /// The message followed by each extended property as "name: value".
        /// </summary>
        public override string ToString()
        {
            var text = new System.Text.StringBuilder(Message);
            foreach (KeyValuePair<string, object> property in ExtendedProperties)
                text.AppendFormat(" | {0}: {1}", property.Key, property.Value);
            return text.ToString();
        }
    }
}
