/*
 * Refreshes the node endpoints held by the CommunicationService singleton when the scheduler fires
 * this action; any exception is logged and swallowed, so FireAction itself does not throw.
 */
using System;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Reflection;
using Velderen.TaskScheduler.Interfaces;
using Velderen.Communications;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "UpdatesEndpoints", Name = "Update node endpoints")]
    public class CommunicationUpdateAction : IActionHandler
    {
        public void FireAction(ActionContext context)
        {
            try
            {
                CommunicationService.Instance.Refresh();
            }
            catch (Exception ex)
            {
                Velderen.Common.Logging.Logger.WriteError("An exception occurred while executing [Update node endpoints] action:", ex);

            }
        }
    }
}
