using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Velderen.Monitor.Common
{
    /// <summary>
    /// The stored state of one monitored property of a node (a NodeStates row). Sent to the
    /// monitor server by remoting, so it is serializable; formatted for notifications like a log
    /// entry.
    /// </summary>
    [Serializable]
    public class NodeStateEntry : LogEntry
    {
        /// <summary>
        /// The row's LogID.
        /// </summary>
        public int Id { get; set; }

        public Guid ItemId { get; set; }

        public DateTime Timestamp { get; set; }

        public string Category { get; set; }

        /// <summary>
        /// Severity as stored, the name of a TraceEventType.
        /// </summary>
        public new string Severity { get; set; }

        public string MainPropertyName { get; set; }

        public object Instance { get; set; }

        public object MainPropertyValue { get; set; }

        public string DefaultValue { get; set; }

        /// <summary>
        /// The event data of the state, as text (see EventData).
        /// </summary>
        public string StateObject { get; set; }

        public string RuleScript { get; set; }

        public string Description { get; set; }

        public Guid CorrelatedId { get; set; }

        public string Tag { get; set; }

        public bool Alerted { get; set; }

        /// <summary>
        /// The event the state was made from.
        /// </summary>
        public MonitorEventEntry EventEntry { get; set; }

        public DateTime? TimesOutTime { get; set; }

        /// <summary>
        /// StateObject read back as event data, with each value of the type it was stored with
        /// (dates stay DateTime, flags stay bool). Null when there is no state object or it can't
        /// be read. Setting it stores the data in StateObject.
        /// </summary>
        public EventData.EventData EventData
        {
            get
            {
                if (string.IsNullOrEmpty(StateObject)) return null;
                try
                {
                    using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(StateObject)))
                    {
                        return new BinaryFormatter().Deserialize(stream) as EventData.EventData;
                    }
                }
                catch (FormatException)
                {
                    return null;
                }
                catch (SerializationException)
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    StateObject = null;
                    return;
                }
                using (MemoryStream stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, value);
                    StateObject = Convert.ToBase64String(stream.ToArray());
                }
            }
        }
    }
}
