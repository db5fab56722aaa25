/*
 * Pairs an info text with an integer index as one message object.
 */
using AgentsDashboard.Tools;
using System;

namespace AgentsDashboard.EventAggregator
{
    public class ChangeInfoAgentMessage
    {
        public string Info { get; set; }
        public int Index { get; set; }
    }
}
