using Velderen.Common.Providers;

namespace Velderen.TaskScheduler.Providers
{
	/// <summary>
	/// The "TaskService" configuration section: the task providers and the default one.
	/// </summary>
	public class TaskServiceProviderSection : ProviderSection
	{
	}
}
