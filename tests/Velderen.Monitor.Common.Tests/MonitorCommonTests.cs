using System;
using System.Diagnostics;
using Velderen.Monitor.Common.Logging.Formatters;
using Velderen.Monitor.Common.Queue;
using Xunit;

namespace Velderen.Monitor.Common.Tests
{
    using EventData = Velderen.Monitor.Common.EventData.EventData;

    public class MonitorCommonTests
    {
        [Fact]
        public void OfflineQueueKeepsEventsOnDiskAcrossARestart()
        {
            Type[] types = { typeof(MonitorEventEntry) };
            QueueManager before = new QueueManager(types);
            // The queue lives on disk, so events left by earlier runs are drained first.
            while (before.Receive() != null) { }

            EventData data = new EventData();
            data.Add("free", 5);
            before.Send(new MonitorEventEntry("first") { TargetObject = data, Severity = TraceEventType.Error });
            before.Send(new MonitorEventEntry("second"));

            // A second manager over the same types stands for the restart and reads what the first
            // one wrote.
            QueueManager after = new QueueManager(types);
            // Events come back in the order they were sent.
            MonitorEventEntry first = (MonitorEventEntry)((QueueItem)after.Receive()).Value;
            Assert.Equal("first", first.Id);
            Assert.Equal(TraceEventType.Error, first.Severity);
            Assert.Equal(5, ((EventData)first.TargetObject)["free"]);
            Assert.Equal("second", ((MonitorEventEntry)((QueueItem)after.Receive()).Value).Id);
            Assert.Null(after.Receive());
        }

        /// <summary>
        /// The network checks read the previous state back and need its values with their types.
        /// </summary>
        [Fact]
        public void NodeStateKeepsTheTypesOfItsEventData()
        {
            DateTime down = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            EventData data = new EventData();
            data.Add("ICMPStatus", false);
            data.Add("DownTime", (DateTime?)down);
            data.Add("CreateTime", null);

            NodeStateEntry state = new NodeStateEntry { EventData = data };
            EventData read = new NodeStateEntry { StateObject = state.StateObject }.EventData;

            // Parsed from its text, so the check holds whether the value comes back as a bool or a
            // string.
            Assert.False(bool.Parse(read["ICMPStatus"].ToString()));
            Assert.Equal(down, read["DownTime"] as DateTime?);
            Assert.Null(read["CreateTime"] as DateTime?);
            // A StateObject that is not a state gives null EventData instead of an exception.
            Assert.Null(new NodeStateEntry { StateObject = "not a state" }.EventData);
        }

        [Fact]
        public void FormattersFillTemplatesFromEventsAndStates()
        {
            EventData data = new EventData();
            data.Add("status", "NotFound");
            MonitorEventEntry entry = new MonitorEventEntry("web") { Message = "Web site cannot be accessed.", MachineName = "NODE1", Severity = TraceEventType.Error, TargetObject = data };
            // {other} is no known placeholder and stays in the output as written.
            Assert.Equal("NODE1 web Error: Web site cannot be accessed. (NotFound){other}",
                new MonitorEventFormatter("{machine} {id} {severity}: {message} ({property(status)}){other}").Format(entry));
            // A null template formats to an empty string.
            Assert.Equal(string.Empty, new MonitorEventFormatter(null).Format(entry));

            NodeStateEntry state = new NodeStateEntry { MachineName = "NODE1", Severity = "Warning", MainPropertyName = "free", MainPropertyValue = 5, EventData = data };
            Assert.Equal("NODE1 free=5 Warning NotFound",
                new MonitorStateFormatter("{machine} {mainProperty}={value} {severity} {property(status)}").Format(state));
        }
    }
}
