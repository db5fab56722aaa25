using Velderen.TaskScheduler.Actions;

namespace Velderen.TaskScheduler.Interfaces
{
	/// <summary>
	/// An action run by a task: TaskWorker creates the handler named by a ManagedHandler and calls
	/// FireAction with the action's context.
	/// </summary>
	public interface IActionHandler
	{
		void FireAction(ActionContext context);
	}
}
