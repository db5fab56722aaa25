using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Velderen.Monitor.Common.Logging.Formatters
{
    /// <summary>
    /// Writes a node state change (mail and SMS text) from a template. Besides the tokens of
    /// every entry it knows, for a NodeStateEntry, {severity} (the stored one), {category},
    /// {description}, {mainProperty}, {value}, {instance}, {tag}, {stateTime} or
    /// {stateTime(format)} and {property(name)} (a value of the state's event data).
    /// </summary>
    public class MonitorStateFormatter : TemplateFormatter
    {
        public MonitorStateFormatter(string template)
            : base(template)
        {
        }

        protected override bool TryGetValue(LogEntry log, string name, string argument, out object value)
        {
            value = null;
            NodeStateEntry state = log as NodeStateEntry;
            if (state == null) return false;

            switch (name)
            {
                case "severity": value = state.Severity; return true;
                case "category": value = state.Category; return true;
                case "description": value = state.Description; return true;
                case "mainproperty": value = state.MainPropertyName; return true;
                case "value": value = state.MainPropertyValue; return true;
                case "instance": value = state.Instance; return true;
                case "tag": value = state.Tag; return true;
                case "statetime":
                    value = string.IsNullOrEmpty(argument) ? state.Timestamp.ToString() : state.Timestamp.ToString(argument);
                    return true;
                case "property": value = GetDataValue(state.EventData, argument); return true;
            }
            return false;
        }
    }
}
