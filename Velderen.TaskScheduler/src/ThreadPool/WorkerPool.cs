using System;
using System.Collections.Generic;
using System.Threading;

namespace Velderen.TaskScheduler.ThreadPool
{
	/// <summary>
	/// The threads of a WorkQueue: one dedicated thread per running item, so a single item can be
	/// stopped with Thread.Abort.
	/// </summary>
	public class WorkerPool
	{
		private readonly WorkQueue queue;
		private readonly Dictionary<IWorkItem, Thread> threads = new Dictionary<IWorkItem, Thread>();

		internal WorkerPool(WorkQueue queue)
		{
			this.queue = queue;
		}

		internal void Start(IWorkItem workItem)
		{
			Thread thread = new Thread(delegate () { Run(workItem); });
			thread.IsBackground = true;
			lock (threads)
			{
				threads[workItem] = thread;
			}
			thread.Start();
		}

		/// <summary>
		/// Aborts the thread of a running item; an item that is not running is left alone.
		/// </summary>
		public void StopWorker(IWorkItem workItem)
		{
			Thread thread;
			lock (threads)
			{
				threads.TryGetValue(workItem, out thread);
			}
			if (thread != null && thread != Thread.CurrentThread)
				thread.Abort();
		}

		private void Run(IWorkItem workItem)
		{
			try
			{
				queue.ChangeState(workItem, WorkItemState.Running);
				workItem.Perform();
				queue.ChangeState(workItem, WorkItemState.Completed);
			}
			catch (ThreadAbortException)
			{
				queue.ChangeState(workItem, WorkItemState.Failed);
				Thread.ResetAbort();
			}
			catch (Exception exception)
			{
				queue.OnWorkerException(exception);
				queue.ChangeState(workItem, WorkItemState.Failed);
			}
			finally
			{
				lock (threads)
				{
					threads.Remove(workItem);
				}
				queue.WorkerDone();
			}
		}
	}
}
