using System.Configuration;
using System.Configuration.Provider;

namespace Velderen.TaskScheduler.Providers
{
	/// <summary>
	/// Loads the task providers of the "TaskService" configuration section on first use and hands
	/// out the default one.
	/// </summary>
	public static class TaskProviderUtil
	{
		public const string SectionName = "TaskService";

		private static TaskServiceProvider provider;
		private static object syncObject = new object();

		/// <summary>
		/// Each read goes through LoadProviders. After a successful load, that is one null check.
		/// </summary>
		public static TaskServiceProvider Provider
		{
			get
			{
				LoadProviders();
				return provider;
			}
		}

		private static void LoadProviders()
		{
			// Double-checked: the outer test skips the lock once loaded, and the inner test stops
			// a second thread from loading again.
			if (provider == null)
			{
				lock (syncObject)
				{
					if (provider == null)
					{
						// GetSection returns null when the section is absent from the config file.
						TaskServiceProviderSection section = (TaskServiceProviderSection)ConfigurationManager.GetSection(SectionName);
						if (section == null)
							throw new ProviderException("Missing " + SectionName + " configuration section");

						TaskServiceProviderCollection providers = new TaskServiceProviderCollection();
						providers.Instantiate(section.Providers);
						// If the default name matches no provider, provider stays null and the
						// exception below is thrown. The next call then tries the whole load
						// again.
						provider = providers[section.DefaultProvider];

						if (provider == null)
							throw new ProviderException("Unable to load default TaskServiceProvider");
					}
				}
			}
		}
	}
}
