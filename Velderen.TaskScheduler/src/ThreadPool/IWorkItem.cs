namespace Velderen.TaskScheduler.ThreadPool
{
	/// <summary>
	/// State is read and set from outside; Perform does the work.
	/// </summary>
	public interface IWorkItem
	{
		WorkItemState State { get; set; }

		void Perform();
	}
}
