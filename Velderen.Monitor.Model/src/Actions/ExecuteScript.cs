/*
 * Runs the configured Script through ScriptingManager.ExecuteStringOrFile in a new scope per
 * event, with the event exposed as EventEntry. A script error is logged and reported as false, but
 * an error while creating the scope is not caught here.
 */
using Velderen.Common.Logging;
using System;
using Velderen.Monitor.Common;
using Velderen.Scripting;
using IronPython.Runtime;
using Microsoft.Scripting.Hosting;


namespace Velderen.Monitor.Model.Actions
{
    public class ExecuteScript : Action
    {
        string _script;
        public string Script
        {
            get { return _script; }
            set { _script = value; }
        }

        public override bool Execute(MonitorEventEntry args)
        {
            var scope = ScriptingManager.Engine.CreateScope();

            scope.SetVariable("EventEntry", args);

            try
            {
                ScriptingManager.ExecuteStringOrFile(Script, scope);
            }
            catch (Exception ex)
            {
                Logger.WriteError("Error Executing ExecutingScript Action:\r\n{0}", ex.ToString());
                return false;
            }

            return true;
        }

    }
}
