namespace Velderen.TaskScheduler.ThreadPool
{
	/// <summary>
	/// Base of the items run by a WorkQueue; Perform does the work on a pool thread.
	/// </summary>
	public abstract class WorkItem : IWorkItem
	{
		private volatile WorkItemState state = WorkItemState.Created;

		public WorkItemState State
		{
			get { return state; }
			set { state = value; }
		}

		public abstract void Perform();
	}
}
