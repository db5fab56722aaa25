namespace Velderen.TaskScheduler.Actions
{
	public enum ActionStatus
	{
		/// <summary>
		/// First member, so it is the default of an unset ActionStatus field.
		/// </summary>
		Executing,
		Completed,
		Error
	}
}
