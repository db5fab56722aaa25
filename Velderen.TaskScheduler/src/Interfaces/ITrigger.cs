using Velderen.TaskScheduler.Tasks;

namespace Velderen.TaskScheduler.Interfaces
{
	/// <summary>
	/// A trigger set up by Task.Initialize before the task is scheduled.
	/// </summary>
	public interface ITrigger
	{
		void Initialize(long ticks, Task task);
	}
}
