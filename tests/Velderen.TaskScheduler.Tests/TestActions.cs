using System;
using System.Collections.Concurrent;
using System.Threading;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;

namespace Velderen.TaskScheduler.Tests
{
    /// <summary>
    /// Test action: counts its starts and ends per task, echoes "Text" as "Echo", and sleeps
    /// "SleepMs" milliseconds.
    /// </summary>
    [ActionType(Id = "Echo", Name = "Echo text")]
    public class EchoAction : IActionHandler
    {
        /// <summary>
        /// Static and never cleared, so tallies from every test and every service thread land here;
        /// only distinct task names keep them apart.
        /// </summary>
        public static readonly ConcurrentDictionary<string, int> Started = new ConcurrentDictionary<string, int>();
        public static readonly ConcurrentDictionary<string, int> Ended = new ConcurrentDictionary<string, int>();

        [ActionProperty]
        public string Text { get; set; }

        [ActionProperty]
        public string SleepMs { get; set; }

        [ActionSubscription]
        public string[] Addresses { get; set; }

        public void FireAction(ActionContext context)
        {
            // DatumTaskName must be set; a null key makes AddOrUpdate throw.
            string task = (string)context.Properties["DatumTaskName"];
            Started.AddOrUpdate(task, 1, (k, v) => v + 1);
            context.Properties["Echo"] = context.Properties["Text"];
            context.Properties["Subscription"] = context.Subscription;
            // SleepMs arrives as a string; a non-numeric value makes int.Parse throw.
            if (context.Properties["SleepMs"] != null)
                Thread.Sleep(int.Parse((string)context.Properties["SleepMs"]));
            // A run cut off during the sleep never gets here; the StopExisting case relies on this
            // to see three starts and one end.
            Ended.AddOrUpdate(task, 1, (k, v) => v + 1);
        }

        public static int Count(ConcurrentDictionary<string, int> counts, string task)
        {
            int n;
            // A task that never ran counts as 0.
            return counts.TryGetValue(task, out n) ? n : 0;
        }

        public static bool WaitFor(Func<bool> condition, int timeoutMs)
        {
            // Polls every 50 ms; even a zero timeout checks the condition once.
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
