namespace Velderen.TaskScheduler.ThreadPool
{
	/// <summary>
	/// Life of a work item. The values index the scheduler's statistics, one slot each; Failing and
	/// Failed name the same slot.
	/// </summary>
	public enum WorkItemState
	{
		Created,
		Scheduled,
		Queued,
		Running,
		Failing,
		Failed = Failing,
		Completed
	}
}
