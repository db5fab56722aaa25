using Velderen.Common.Providers;

namespace Velderen.TaskScheduler.Providers
{
	/// <summary>
	/// Typed collection that TaskProviderUtil fills from the section's provider settings.
	/// </summary>
	public class TaskServiceProviderCollection : GenericProviderCollection<TaskServiceProvider>
	{
	}
}
