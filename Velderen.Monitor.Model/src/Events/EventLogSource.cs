/*
 * Relays Windows event log entries to the dashboard as MonitorEventEntry objects. The EventLog to
 * watch is injected through the internal EventWatcher setter, which EventLogSourceConfiguration
 * does. Start subscribes to EntryWritten and turns on event raising. Stop turns raising off,
 * unsubscribes, closes the log and drops it. Both do nothing while no watcher is set, so the
 * setter must run before Start. Each written entry becomes an entry with severity mapped from the
 * entry type, plus a flat EventData copy of the log entry's fields.
 */
using System.Diagnostics;
using System.Xml.Serialization;

using Velderen.Common.Logging;

using Velderen.Communications.Directory;

using Velderen.Monitor.Common;
using Velderen.Monitor.Common.Utilities;

namespace Velderen.Monitor.Model.Events
{
    public class EventLogSource : EventSource
    {
        private string source;
        private EventLog eventWatcher = null;

        /// <summary>
        /// Only this constructor sets Id; the other leaves Id empty and source is left null here.
        /// </summary>
        public EventLogSource()
        {
            Id = "EventLog";
        }

        /// <summary>
        /// The source name is used only to label AppDomainName on each event.
        /// </summary>
        public EventLogSource(string source)
        {
            this.source = source;
        }

        public override void Start()
        {
            // Without an injected EventLog there is nothing to subscribe to, so Start is a no-op.
            if (eventWatcher == null) return;

            eventWatcher.EntryWritten += OnEventArrived;
            eventWatcher.EnableRaisingEvents = true;

            Logger.WriteInfo(string.Format("Started watcher for {0} event.", id));
        }

        public override void Stop()
        {
            if (eventWatcher == null) return;

            eventWatcher.EnableRaisingEvents = false;
            eventWatcher.EntryWritten -= OnEventArrived;
            eventWatcher.Close();
            // After Stop the watcher is gone, so a later Start does nothing until EventWatcher is
            // set again.
            eventWatcher = null;

            Logger.WriteInfo(string.Format("Stopped watcher for {0} event.", id));
        }

        internal EventLog EventWatcher
        {
            set { eventWatcher = value; }
        }


        private void OnEventArrived(object sender, EntryWrittenEventArgs e)
        {
            MonitorEventEntry eventEntry = new MonitorEventEntry(this.id);

            eventEntry.TimeStamp = e.Entry.TimeGenerated;
            eventEntry.MachineName = e.Entry.MachineName;
            eventEntry.Message = e.Entry.Message;
            eventEntry.Title = TextHelper.Coalesce(this.description, this.id);

            // Success audits count as Information and failure audits as Error; any entry type not
            // listed falls back to Verbose.
            switch (e.Entry.EntryType)
            {
                case EventLogEntryType.Information:
                    eventEntry.Severity = TraceEventType.Information;
                    break;
                case EventLogEntryType.SuccessAudit:
                    eventEntry.Severity = TraceEventType.Information;
                    break;
                case EventLogEntryType.FailureAudit:
                    eventEntry.Severity = TraceEventType.Error;
                    break;
                case EventLogEntryType.Warning:
                    eventEntry.Severity = TraceEventType.Warning;
                    break;
                case EventLogEntryType.Error:
                    eventEntry.Severity = TraceEventType.Error;
  break;
                default:
                    eventEntry.Severity = TraceEventType.Verbose;
                    break;
            }

            // Labels the event with the log name, e.g. source "Application" gives "EventLog -
            // Application".
            eventEntry.AppDomainName = "EventLog - " + source;
            eventEntry.EventType = MonitorEventType.Info;
            eventEntry.TargetObject = GetEventData(e.Entry);
            eventEntry.ProcessName = e.Entry.Source;
            // This overwrites the machine name taken from the entry above with the result of
            // Coalesce over Directory.NodeName and that name.
            eventEntry.MachineName = TextHelper.Coalesce(Directory.NodeName, eventEntry.MachineName);

            eventEntry.Source = e.Entry.Source;

            Dashboard.Instance.OnEventArrived(eventEntry, this);
        }

        /// <summary>
        /// Builds the payload by hand from named EventLogEntry members rather than through
        /// EventHelper's reflection; EntryType is stored as its text.
        /// </summary>
        private Velderen.Monitor.Common.EventData.EventData GetEventData(EventLogEntry eventLogEntry)
        {
            Velderen.Monitor.Common.EventData.EventData ed = new Common.EventData.EventData();
            ed.Add("Category", eventLogEntry.Category); 
            ed.Add("CategoryNumber", eventLogEntry.CategoryNumber); 
            ed.Add("Data", eventLogEntry.Data); 
            ed.Add("EntryType", eventLogEntry.EntryType.ToString()); 
            ed.Add("EventID", eventLogEntry.InstanceId); 
            ed.Add("InstanceId", eventLogEntry.InstanceId); 
            ed.Add("MachineName", eventLogEntry.MachineName); 
            ed.Add("Message", eventLogEntry.Message); 
            ed.Add("ReplacementStrings", eventLogEntry.ReplacementStrings); 
            ed.Add("Source", eventLogEntry.Source); 
            ed.Add("TimeGenerated", eventLogEntry.TimeGenerated); 
            ed.Add("TimeWritten", eventLogEntry.TimeWritten); 
            ed.Add("UserName", eventLogEntry.UserName); 
            return ed;
        }
    }
}
