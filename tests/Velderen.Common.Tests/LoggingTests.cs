using System.Diagnostics;
using System.IO;
using System.Linq;
using Velderen.Common.Instrumentation;
using Velderen.Common.Logging;
using Xunit;

namespace Velderen.Common.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// App.config adds the listener "testLog"; log lines and (on Mono) WMI events reach it.
        /// </summary>
        [Fact]
        public void LinesAndEventsReachTheConfiguredListener()
        {
            var listener = (TextWriterTraceListener)Trace.Listeners["testLog"];
            Assert.NotNull(listener);
            var writer = new StringWriter();
            lock (listener) // the lock the logger writes under, so no other test's line opens the log file meanwhile
                listener.Writer = writer;

            Logger.WriteWarning("Disk {0} almost full", "D:");
            var failure = new CommunicationEvent { CommDirection = CommunicationDirection.Outbound, Filename = "a.xml" };
            InstrumentationUtils.FireManagementInstrumentation(new CommunicationErrorEvent(failure, "upload failed", "detail"));

            string[] lines = writer.ToString().Split('\n');
            Assert.Contains(lines, l => l.Contains("Warning") && l.Contains("Disk D: almost full"));
            Assert.Contains(lines, l => l.Contains("Error") && l.Contains("CommunicationErrorEvent"));
            Assert.Contains(lines, l => l.Contains("Filename: a.xml"));
        }
    }
}
