using System;

namespace Velderen.TaskScheduler.Exceptions
{
	/// <summary>
	/// Thrown when a trigger's next time falls after its EndBoundary.
	/// </summary>
	[Serializable]
	public class OutOfBoundaryException : Exception
	{
		public OutOfBoundaryException()
			: base("The next trigger time is after the end boundary.")
		{
		}
	}
}
