using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration.Provider;

using Velderen.TaskScheduler.Tasks;

namespace Velderen.TaskScheduler.Providers
{
	/// <summary>
	/// Source of the task definitions a scheduler runs (a file, the central directory ...).
	/// </summary>
	public abstract class TaskServiceProvider : ProviderBase
	{
		private bool enabled = true;
		private string fileName;
		private int maxRunningTasks = 25;

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		/// <summary>
		/// How many tasks may run at once (the scheduler's pool size); "maxRunningTasks" in the
		/// configuration.
		/// </summary>
		public int MaxRunningTasks
		{
			get { return maxRunningTasks; }
			set { maxRunningTasks = value; }
		}

		public override void Initialize(string name, NameValueCollection config)
		{
			base.Initialize(name, config);

			if (config != null)
			{
				if (!String.IsNullOrEmpty(config["maxRunningTasks"]))
					MaxRunningTasks = Int32.Parse(config["maxRunningTasks"]);
				config.Remove("maxRunningTasks");
			}
		}

		public abstract List<Task> LoadTasks();

		public abstract List<Task> LoadTasks(bool overrideTasks);

		public abstract void SaveTasks(List<Task> tasks);
	}
}
