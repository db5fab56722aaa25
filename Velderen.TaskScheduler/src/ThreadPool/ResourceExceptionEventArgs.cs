using System;

namespace Velderen.TaskScheduler.ThreadPool
{
	public delegate void ResourceExceptionEventHandler(object sender, ResourceExceptionEventArgs e);

	/// <summary>
	/// Raised when a work item's Perform throws.
	/// </summary>
	public class ResourceExceptionEventArgs : EventArgs
	{
		private Exception exception;

		public ResourceExceptionEventArgs(Exception exception)
		{
			this.exception = exception;
		}

		public Exception Exception
		{
			get { return exception; }
		}
	}
}
