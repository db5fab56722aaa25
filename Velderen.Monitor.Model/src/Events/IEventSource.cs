using System;
using System.Collections.Generic;
using System.Diagnostics;
using Velderen.Monitor.Model.Actions;

namespace Velderen.Monitor.Model.Events
{
    /// <summary>
    /// A running source of monitoring events, built from its configuration and driven by the
    /// dashboard: started, stopped, and checked every Interval ticks when Interval is positive.
    /// </summary>
    public interface IEventSource
    {
        string Id { get; set; }
        string Description { get; set; }
        string Message { get; set; }
        bool Enabled { get; set; }
        TraceEventType Severity { get; set; }
        Int64 Interval { get; set; }
        string Tag { get; set; }
        List<ActionRule> ActionRules { get; set; }

        void Start();
        void Stop();
        void Check();
    }
}
