/*
 * XML-serializable settings for watching one event log, on the local machine or on the named
 * Machine. GetEventSource checks that the log exists, opens an EventLog for it, and builds an
 * EventLogSource carrying this configuration's shared settings plus that log as its watcher. Any
 * failure is logged and yields null rather than an exception.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

using Velderen.Common.Logging;

namespace Velderen.Monitor.Model.Events
{
    [Serializable]
    public class EventLogSourceConfiguration : EventSourceConfiguration
    {
        private string source;
        private string machine;

        [XmlElement]
        public string Machine
        {
            get { return machine; }
            set { machine = value; }
        }

        [XmlElement]
        public string Source
        {
            get { return source; }
            set { source = value; }
        }

        public override IEventSource GetEventSource()
        {
            EventLogSource s = null;
            try
            {
                bool logExists = false;
                // The EventLog is created before the existence check; MachineName is changed only
                // when Machine is given, otherwise the log stays local.
                EventLog el = new EventLog(Source);
                if (!string.IsNullOrEmpty(Machine))
                {
                    logExists = EventLog.Exists(Source, Machine);
                    el.MachineName = Machine;
                }
                else
                {
                    logExists = EventLog.Exists(Source);
                }
                if (!logExists)
                {
                    // This exception is caught below, so callers see a null source and a logged
                    // warning, not a throw.
                    throw new ApplicationException(string.Format("Log {0} does not exists on {1}",
                                                                 source,
                                                                 string.IsNullOrEmpty(Machine) ? "local" : Machine));
                }
                    s = new EventLogSource(Source);
                    s.Id = this.Id;
                    s.ActionRules = this.ActionRules;
                    s.Enabled = this.Enabled;
                    // The watcher must be injected here, because EventLogSource.Start does nothing
                    // without it.
                    s.EventWatcher = el;
                    s.Severity = this.Severity;
                    s.Description = this.Description;
                    s.Tag = this.Tag;
            }
            catch (Exception ex)
            {
                Logger.WriteWarning(string.Format("Cannot configure Event {0}, Log Source {1}.", Id, Source));
                Logger.WriteError(ex);
                s = null;
            }
            return s;
        }
    }
}
