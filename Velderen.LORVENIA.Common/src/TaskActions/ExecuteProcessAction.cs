/*
 * Starts an external program named in the context properties and, unless told otherwise, waits a
 * bounded time for it to exit. FireAction reads ProcessName, Arguments, WaitForExit and TimeOut,
 * removes those four keys from the shared properties, and starts the process with its working
 * directory set to the program's folder.
 */
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Reflection;
using Velderen.TaskScheduler.Interfaces;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "ExecuteProcessActionAction", Name = "Execute Process")]
    public class ExecuteProcessAction: IActionHandler
    {

        [ActionProperty]
        public string ProcessName
        {
            get;
            set;
        }

        [ActionProperty]
        public string Arguments
        {
            get;
            set;
        }

        [ActionProperty]
        public bool WaitForExit
        {
            get;
            set;
        }

        [ActionProperty]
        public int TimeOut
        {
            get;
            set;
        }
        

        public void FireAction(ActionContext context)
        {

            // Absent or null properties keep the values already on the instance.
            if (context.Properties.ContainsKey("ProcessName") && context.Properties["ProcessName"] != null)
                ProcessName = context.Properties["ProcessName"].ToString();

            if (context.Properties.ContainsKey("Arguments") && context.Properties["Arguments"] != null)
                Arguments = context.Properties["Arguments"].ToString();

            // Defaults are to wait, for up to 30 seconds; a non-empty value that does not parse
            // becomes false or 0 through TryParse.
            var waitForExit = true;
            if (context.Properties.ContainsKey("WaitForExit") && !string.IsNullOrEmpty((string)context.Properties["WaitForExit"]))
                bool.TryParse((string)context.Properties["WaitForExit"],out waitForExit);

            var timeOut = 30;
            if (context.Properties.ContainsKey("TimeOut") && !string.IsNullOrEmpty((string)context.Properties["TimeOut"]))
                int.TryParse((string)context.Properties["TimeOut"],out timeOut);

            context.Properties.Remove("ProcessName");
            context.Properties.Remove("Arguments");
            context.Properties.Remove("WaitForExit");
            context.Properties.Remove("TimeOut");


            var startInfo = new ProcessStartInfo(ProcessName,Arguments);
            // For a bare program name, GetDirectoryName returns an empty string and the process
            // starts in the current directory.
            startInfo.WorkingDirectory=Path.GetDirectoryName(ProcessName);

            var process=System.Diagnostics.Process.Start(startInfo);

            if (waitForExit)
            {
                // TimeOut is in seconds, so 30 waits up to 30000 ms. WaitForExit just returns once
                // that time is up; it does not stop the process.
                process.WaitForExit(timeOut * 1000);
            }
        }
    }
}
