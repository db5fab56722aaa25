/*
 * Removes the scheduled task registered as InfrastructureConfigurationTask from the DicomService
 * singleton's task service each time it fires, and reads nothing from the context.
 */
using System.Xml.Serialization;

using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "RemoveInitTask", Name = "Remove initialization task")]
    public class RemoveInitializationTaskAction : IActionHandler
    {
        public void FireAction(ActionContext context)
        {
            DicomService.Instance.TaskService.RemoveTask("InfrastructureConfigurationTask");
        }
    }
}
