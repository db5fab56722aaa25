using System;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Velderen.Monitor.Common
{
    /// <summary>
    /// An event raised by a monitoring source: a log entry with the source's id, tag and event
    /// data. Sent to the monitor server by remoting and kept in the offline queue, so it is
    /// serializable.
    /// </summary>
    [Serializable]
    public class MonitorEventEntry : LogEntry
    {
        public MonitorEventEntry()
        {
            EventType = MonitorEventType.Info;
        }

        public MonitorEventEntry(string id)
            : this()
        {
            Id = id;
        }

        /// <summary>
        /// Id of the event source that raised the event.
        /// </summary>
        public string Id { get; set; }

        public string Tag { get; set; }

        /// <summary>
        /// The event's data, usually an EventData.
        /// </summary>
        public object TargetObject { get; set; }

        public Guid CorrelatedId { get; set; }

        public MonitorEventType EventType { get; set; }

        public string Entity { get; set; }

        public string Source { get; set; }

        /// <summary>
        /// Set once a notification for the event has been sent.
        /// </summary>
        public bool Alerted { get; set; }
    }
}
