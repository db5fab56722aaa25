using System;
using System.Collections;
using System.Text.RegularExpressions;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;

namespace Velderen.Monitor.Common.Logging.Formatters
{
    /// <summary>
    /// Fills a text template with values of a log entry. A token is {name} or {name(argument)};
    /// a token the formatter doesn't know is left as it is. An empty template gives empty text.
    /// Tokens known for every entry: {message}, {title}, {severity}, {machine}, {timestamp} or
    /// {timestamp(format)}, {appDomain}, {processName}, {eventid}, {category}, {keyvalue(name)}
    /// (an extended property), {newline}, {tab}.
    /// </summary>
    public abstract class TemplateFormatter : ILogFormatter
    {
        private static readonly Regex tokenPattern = new Regex(@"\{(\w+)(?:\(([^)]*)\))?\}", RegexOptions.Compiled);

        private readonly string template;

        protected TemplateFormatter(string template)
        {
            this.template = template;
        }

        public string Format(LogEntry log)
        {
            if (string.IsNullOrEmpty(template) || log == null) return string.Empty;

            return tokenPattern.Replace(template, match =>
            {
                string name = match.Groups[1].Value.ToLowerInvariant();
                string argument = match.Groups[2].Success ? match.Groups[2].Value : null;
                object value;
                if (!TryGetValue(log, name, argument, out value) && !TryGetCommonValue(log, name, argument, out value))
                    return match.Value;
                return value == null ? string.Empty : value.ToString();
            });
        }

        /// <summary>
        /// Gives the value of a token that belongs to the kind of entry this formatter writes.
        /// </summary>
        protected abstract bool TryGetValue(LogEntry log, string name, string argument, out object value);

        /// <summary>
        /// The value named by argument in the event data, null when it isn't there.
        /// </summary>
        protected static object GetDataValue(IDictionary data, string argument)
        {
            return data != null && argument != null ? data[argument] : null;
        }

        private static bool TryGetCommonValue(LogEntry log, string name, string argument, out object value)
        {
            value = null;
            switch (name)
            {
                case "message": value = log.Message; return true;
                case "title": value = log.Title; return true;
                case "severity": value = log.Severity; return true;
                case "machine": value = log.MachineName; return true;
                case "timestamp":
                    value = string.IsNullOrEmpty(argument) ? log.TimeStamp.ToString() : log.TimeStamp.ToString(argument);
                    return true;
                case "appdomain": value = log.AppDomainName; return true;
                case "processname": value = log.ProcessName; return true;
                case "eventid": value = log.EventId; return true;
                case "category": value = log.Categories == null ? null : string.Join(", ", log.Categories); return true;
                case "keyvalue":
                    object property;
                    if (log.ExtendedProperties != null && argument != null && log.ExtendedProperties.TryGetValue(argument, out property))
                        value = property;
                    return true;
                case "newline": value = Environment.NewLine; return true;
                case "tab": value = "\t"; return true;
            }
            return false;
        }
    }
}
