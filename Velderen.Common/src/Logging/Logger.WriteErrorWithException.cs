using System;
using System.Diagnostics;

namespace Velderen.Common.Logging
{
    public static partial class Logger
    {
        /// <summary>
        /// Logs an error with its exception: formatted into the message when it has a placeholder
        /// ("... {0}"), appended after it otherwise ("Cannot load tasks.").
        /// </summary>
        public static void WriteError(string message, Exception ex)
        {
            string text = Format(message, new object[] { ex });
            Write(TraceEventType.Error, text == message ? message + Environment.NewLine + ex : text);
        }
    }
}
