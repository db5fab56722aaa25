using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Velderen.Monitor.Common;
using Velderen.Monitor.Model.Actions;
using Velderen.Monitor.Model.Rules;
using Xunit;

// The dashboard is one per process: its tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velderen.Monitor.Model.Tests
{
    /// <summary>
    /// Lines the log actions write, by category (the trace source name).
    /// </summary>
    public sealed class LogCapture : TraceListener
    {
        /// <summary>
        /// One listener for the whole process. Lines are never cleared, so each test uses its own
        /// category.
        /// </summary>
        private static readonly LogCapture instance = new LogCapture();
        private readonly List<Tuple<string, TraceEventType, string>> lines = new List<Tuple<string, TraceEventType, string>>();

        public static LogCapture Instance
        {
            get
            {
                // The lock keeps two first calls from adding the listener twice.
                lock (instance.lines)
                {
                    if (!Trace.Listeners.Contains(instance))
                        Trace.Listeners.Add(instance);
                }
                return instance;
            }
        }

        /// <summary>
        /// Only TraceEvent lines are kept; Write and WriteLine are ignored.
        /// </summary>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            lock (lines) lines.Add(Tuple.Create(source, eventType, message));
        }

        public override void Write(string message) { }
        public override void WriteLine(string message) { }

        public List<Tuple<TraceEventType, string>> Lines(string category)
        {
            // Returns a copy taken under the lock, so callers iterate while actions keep writing.
            lock (lines) return lines.Where(l => l.Item1 == category).Select(l => Tuple.Create(l.Item2, l.Item3)).ToList();
        }

        /// <summary>
        /// Waits until a line of the category satisfies the test.
        /// </summary>
        public Tuple<TraceEventType, string> WaitFor(string category, Func<Tuple<TraceEventType, string>, bool> test, int seconds = 20)
        {
            // Polls every 100 ms and gives up after the given seconds (20 by default). The
            // exception lists the lines seen so far in the category.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                // The earliest matching line wins, including lines written before the call.
                Tuple<TraceEventType, string> line = Lines(category).FirstOrDefault(test);
                if (line != null) return line;
                Thread.Sleep(100);
            }
            throw new TimeoutException("No line in category " + category + "; lines: " + string.Join(" / ", Lines(category).Select(l => l.Item2)));
        }
    }

    /// <summary>
    /// Event data that reaches the ExecuteScript action of a test (the script adds it here).
    /// </summary>
    public static class Seen
    {
        private static readonly List<object> items = new List<object>();

        public static void Add(object item)
        {
            lock (items) items.Add(item);
        }

        public static List<object> WaitFor(int count, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                lock (items)
                {
                    // Returns a copy once at least count items are there; extra items do not fail
                    // the wait.
                    if (items.Count >= count) return new List<object>(items);
                }
                Thread.Sleep(100);
            }
            lock (items) throw new TimeoutException("Seen " + items.Count + " of " + count);
        }

        public static void Clear()
        {
            lock (items) items.Clear();
        }
    }

    public static class Rules
    {
        public static List<ActionRule> LogTo(string category, Rule rule = null)
        {
            LogAction log = new LogAction();
            log.Categories.Add(category);
            ActionRule actionRule = new ActionRule { Rule = rule };
            actionRule.Actions.Add(log);
            return new List<ActionRule> { actionRule };
        }

        public static List<ActionRule> RecordEventData()
        {
            ActionRule actionRule = new ActionRule();
            // The action's script imports Seen from this test assembly and adds the event's
            // TargetObject.
            actionRule.Actions.Add(new ExecuteScript { Script = "from Velderen.Monitor.Model.Tests import Seen; Seen.Add(EventEntry.TargetObject)" });
            return new List<ActionRule> { actionRule };
        }
    }
}
