using System;
using System.Diagnostics;

using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Velderen.Common.Logging
{
    /// <summary>
    /// Writes log lines through the Enterprise Library logger, which hands them to the
    /// System.Diagnostics trace listeners, so each program's configuration decides where they go.
    /// Messages with arguments are formatted with string.Format.
    /// </summary>
    public static partial class Logger
    {
        public static void Write(LogEntry log)
        {
            Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(log);
        }

        public static void Write(object message)
        {
            Write(TraceEventType.Information, message == null ? string.Empty : message.ToString());
        }

        public static void Write(string message, params object[] args)
        {
            Write(TraceEventType.Information, Format(message, args));
        }

        public static void WriteInfo(string message, params object[] args)
        {
            Write(TraceEventType.Information, Format(message, args));
        }

        public static void WriteWarning(string message, params object[] args)
        {
            Write(TraceEventType.Warning, Format(message, args));
        }

        public static void WriteError(string message, params object[] args)
        {
            Write(TraceEventType.Error, Format(message, args));
        }

        public static void WriteError(Exception ex)
        {
            Write(TraceEventType.Error, ex == null ? string.Empty : ex.ToString());
        }

        public static void WriteError(Exception ex, string message, params object[] args)
        {
            Write(TraceEventType.Error, Format(message, args) + Environment.NewLine + ex);
        }

        private static string Format(string message, object[] args)
        {
            if (args == null || args.Length == 0)
                return message;
            try
            {
                return string.Format(message, args);
            }
            catch (FormatException)
            {
                // A line whose placeholders do not match its arguments is still written.
                return message + " " + string.Join(" ", args);
            }
        }

        private static void Write(TraceEventType severity, string message)
        {
            LogEntry log = new LogEntry();
            log.Message = message;
            log.Severity = severity;
            log.Categories.Add(Microsoft.Practices.EnterpriseLibrary.Logging.Logger.DefaultCategory);
            Write(log);
        }
    }
}
