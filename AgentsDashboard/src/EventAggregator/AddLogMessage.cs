/*
 * One log entry's message type, text and timestamp, sent through the event aggregator.
 */
using AgentManager.BLL.Tools;
using System;

namespace AgentsDashboard.EventAggregator
{
    public class AddLogMessage
    {
        public TypeMessage Type { get; set; }
        public string Message { get; set; }

        public DateTime Date { get; set; }
    }
}
