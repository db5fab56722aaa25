using System;

namespace Velderen.TaskScheduler.Actions
{
	/// <summary>
	/// Outcome of one action run by a TaskWorker.
	/// </summary>
	public class ActionResult
	{
		/// <summary>
		/// Filled in by the worker as the action runs.
		/// </summary>
		private ActionBase action;
		/// <summary>
		/// Starts as Executing, the zero value of ActionStatus, until SetActionStatus is called.
		/// </summary>
		private ActionStatus status;
		/// <summary>
		/// Null unless SetException was called.
		/// </summary>
		private Exception exception;

		public ActionResult(ActionBase action)
		{
			this.action = action;
		}

		public ActionBase Action
		{
			get { return action; }
		}

		public ActionStatus Status
		{
			get { return status; }
		}

		public Exception Exception
		{
			get { return exception; }
		}

		public void SetActionStatus(ActionStatus status)
		{
			this.status = status;
		}

		public void SetException(Exception exception)
		{
			this.exception = exception;
		}
	}
}
