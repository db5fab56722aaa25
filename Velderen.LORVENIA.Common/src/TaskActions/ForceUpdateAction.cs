/*
 * Asks an updater service, reached through .NET Remoting at a fixed local TCP address, to run an
 * update with the task's properties. No exception is caught here, so a failing call propagates to
 * the caller of FireAction.
 */
using System;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Reflection;
using Velderen.TaskScheduler.Interfaces;
using System.Net.Sockets;

namespace Velderen.LORVENIA.Common.TaskActions

{
    [ActionType(Id = "ForceUpdateAction", Name = "Force update action")]
    public class ForceUpdateAction : IActionHandler
    {
        public void FireAction(ActionContext context)
        {
            var updater = (IUpdaterService)Activator.GetObject(typeof(IUpdaterService), "tcp://localhost:1985/UpdaterInterface");


            updater.RunUpdate(context.Properties);
        }
    }
}
