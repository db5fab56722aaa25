using System;
using System.Collections.Generic;

namespace Velderen.TaskScheduler.ThreadPool
{
	/// <summary>
	/// Runs added work items in order, at most ConcurrentLimit at a time, each on its own thread of
	/// the WorkerPool. Items move Created, Queued, Running, then Completed or Failed.
	/// </summary>
	public class WorkQueue
	{
		private readonly object syncObject = new object();
		private readonly Queue<IWorkItem> pending = new Queue<IWorkItem>();
		private readonly WorkerPool workerPool;
		private int concurrentLimit = 25;
		private int running;
		private bool paused;

		public event ResourceExceptionEventHandler WorkerException;
		public event ChangedWorkItemStateEventHandler ChangedWorkItemState;

		public WorkQueue()
		{
			workerPool = new WorkerPool(this);
		}

		public int ConcurrentLimit
		{
			get { return concurrentLimit; }
			set { concurrentLimit = value; }
		}

		public WorkerPool WorkerPool
		{
			get { return workerPool; }
		}

		public void Add(IWorkItem workItem)
		{
			ChangeState(workItem, WorkItemState.Queued);
			lock (syncObject)
			{
				pending.Enqueue(workItem);
			}
			StartPending();
		}

		/// <summary>
		/// Starts no further items; running ones go on to their end.
		/// </summary>
		public void Pause()
		{
			lock (syncObject)
			{
				paused = true;
			}
		}

		internal void StartPending()
		{
			while (true)
			{
				IWorkItem workItem;
				lock (syncObject)
				{
					if (paused || pending.Count == 0 || running >= concurrentLimit)
						return;
					workItem = pending.Dequeue();
					running++;
				}
				workerPool.Start(workItem);
			}
		}

		internal void WorkerDone()
		{
			lock (syncObject)
			{
				running--;
			}
			StartPending();
		}

		internal void ChangeState(IWorkItem workItem, WorkItemState state)
		{
			WorkItemState previousState = workItem.State;
			workItem.State = state;
			ChangedWorkItemStateEventHandler handler = ChangedWorkItemState;
			if (handler != null)
				handler(this, new ChangedWorkItemStateEventArgs(workItem, previousState));
		}

		internal void OnWorkerException(Exception exception)
		{
			ResourceExceptionEventHandler handler = WorkerException;
			if (handler != null)
				handler(this, new ResourceExceptionEventArgs(exception));
		}
	}
}
