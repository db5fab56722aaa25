using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Velderen.Monitor.Common.Logging.Formatters
{
    /// <summary>
    /// Writes an event (mail and SMS text) from a template. Besides the tokens of every entry it
    /// knows, for a MonitorEventEntry, {id}, {tag}, {eventType}, {entity}, {source} and
    /// {property(name)} (a value of the event data).
    /// </summary>
    public class MonitorEventFormatter : TemplateFormatter
    {
        public MonitorEventFormatter(string template)
            : base(template)
        {
        }

        protected override bool TryGetValue(LogEntry log, string name, string argument, out object value)
        {
            value = null;
            MonitorEventEntry entry = log as MonitorEventEntry;
            if (entry == null) return false;
            switch (name)
            {
                case "id": value = entry.Id; return true;
                case "tag": value = entry.Tag; return true;
                case "eventtype": value = entry.EventType; return true;
                case "entity": value = entry.Entity; return true;
                case "source": value = entry.Source; return true;
                case "property": value = GetDataValue(entry.TargetObject as System.Collections.IDictionary, argument); return true;
            }
            return false;
        }
    }
}
