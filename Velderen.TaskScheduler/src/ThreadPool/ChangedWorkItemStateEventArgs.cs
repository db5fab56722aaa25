using System;

namespace Velderen.TaskScheduler.ThreadPool
{
	public delegate void ChangedWorkItemStateEventHandler(object sender, ChangedWorkItemStateEventArgs e);

	/// <summary>
	/// Raised after a work item has moved from PreviousState to its current State.
	/// </summary>
	public class ChangedWorkItemStateEventArgs : EventArgs
	{
		private IWorkItem workItem;
		private WorkItemState previousState;

		public ChangedWorkItemStateEventArgs(IWorkItem workItem, WorkItemState previousState)
		{
			this.workItem = workItem;
			this.previousState = previousState;
		}

		public IWorkItem WorkItem
		{
			get { return workItem; }
		}

		public WorkItemState PreviousState
		{
			get { return previousState; }
		}
	}
}
