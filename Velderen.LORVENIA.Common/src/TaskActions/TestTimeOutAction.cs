/*
 * Test action that blocks its thread for a configured number of seconds, logging when it starts
 * and finishes.
 */
using Velderen.Common.Logging;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;
using System;
using System.Threading;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "TestTimeOutAction", Name = "Test di Timeout action")]
    public class TestTimeOutAction : IActionHandler
    {
        [ActionProperty]
        public int TimeInSeconds { get; set; }

        public void FireAction(ActionContext context)
        {
            Logger.WriteInfo(string.Format("TestTimeOutAction - Starting Idle TimeOut Action at {0} ", DateTime.Now));

            // A missing or null context value keeps the current TimeInSeconds; a non-numeric one
            // throws FormatException.
            if (context.Properties.ContainsKey("TimeInSeconds") && context.Properties["TimeInSeconds"] != null){
                TimeInSeconds = int.Parse(context.Properties["TimeInSeconds"].ToString());
            }
            Logger.WriteInfo(string.Format("TestTimeOutAction - We waiting for {0} seconds ", TimeInSeconds.ToString()));
            
            // Sleeps one second per iteration. A zero or negative TimeInSeconds returns at once,
            // and 90 waits about 90 seconds.
            for (int i = 0; i < TimeInSeconds; i++)
            {
                Thread.Sleep(1000);
            }
            Logger.WriteInfo(string.Format("TestTimeOutAction - Finish Idle TimeOut Action at {0}", DateTime.Now));
        }
    }
}
