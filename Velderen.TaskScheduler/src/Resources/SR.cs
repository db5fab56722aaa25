namespace Velderen.TaskScheduler.Resources
{
	/// <summary>
	/// Messages of the task scheduler's exceptions.
	/// </summary>
	internal static class SR
	{
		/// <summary>
		/// The state name is placed in the message as given.
		/// </summary>
		internal static string TS_StateStartException(string state)
		{
			return string.Format("The task scheduler cannot be started in state {0}.", state);
		}

		internal static string TS_RegisterTaskException
		{
			get { return "Tasks cannot be registered while the task scheduler is stopped."; }
		}

		internal static string TS_InvalidTaskName
		{
			get { return "A task without a name cannot be registered."; }
		}

		internal static string TS_TaskExistsException(string taskName)
		{
			return string.Format("A task named [{0}] is already registered.", taskName);
		}

		internal static string TS_InitializeTasksException(string state)
		{
			return string.Format("New tasks cannot be initialized in state {0}.", state);
		}
	}
}
