using System;
using System.Xml.Serialization;

namespace Velderen.TaskScheduler.Schedules
{
	/// <summary>
	/// Calendar rule of a CalendarTrigger: which days match, and the next matching time.
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "scheduleType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public abstract class Schedule
	{
		/// <summary>
		/// True when now falls on a day of the schedule counted from startBoundary.
		/// </summary>
		protected internal abstract bool TimeMatchSchedule(DateTime startBoundary, DateTime now);

		/// <summary>
		/// Next time of the schedule after a run at now.
		/// </summary>
		protected internal abstract long GetNextTimeBySchedule(DateTime now);

		/// <summary>
		/// Next time of the schedule after now, counted from startBoundary.
		/// </summary>
		protected internal abstract long GetNextTimeBySchedule(DateTime startBoundary, DateTime now);
	}
}
