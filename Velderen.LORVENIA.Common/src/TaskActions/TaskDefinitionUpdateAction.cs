/*
 * Reloads task definitions from the configured task provider, hands them to the running service,
 * and reports how many tasks were configured, with their names.
 */
using Velderen.Common.Instrumentation;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Providers;
using Velderen.TaskScheduler.Reflection;
using System.Text;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "RetreiveTasksFromDirectory", Name = "Retrieve tasks configuration from Directory")]
    public class TaskDefinitionUpdateAction : IActionHandler
    {
        public void FireAction(ActionContext context)
        {
            // ConfigureTasks receives the list even when the provider returns null; only the event
            // is skipped then.
            var tasks = TaskProviderUtil.Provider.LoadTasks();
            DicomService.Instance.ConfigureTasks(tasks);
            StringBuilder sb = new StringBuilder();
            if (tasks != null)
            {
                tasks.ForEach(t => sb.AppendLine(t.Name));
                InstrumentationUtils.FireManagementInstrumentation(new ServiceEvent($"Agent configured {tasks.Count} tasks.\r\n{sb}"));
            }
        }
    }
}
