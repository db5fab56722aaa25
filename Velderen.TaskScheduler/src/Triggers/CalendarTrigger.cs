/*
 * Computes a calendar trigger's next firing time in ticks by combining the base TimeTrigger
 * calculation with a Schedule that decides which days qualify. It builds the day of the given time
 * at StartBoundary's clock time; if the schedule excludes that day, it returns the schedule's next
 * time directly. Otherwise it asks the base calculation with yesterday's and today's anchors and
 * keeps the nearer positive result, falling back to the schedule's next time, and -1 means no
 * further run.
 */
using System;
using System.Xml;

using Velderen.TaskScheduler.Exceptions;
using Velderen.TaskScheduler.Schedules;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Velderen.TaskScheduler.Triggers
{
	[Serializable()]
	[XmlType(TypeName = "calendarTriggerType"
		, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public class CalendarTrigger : TimeTrigger
	{
		private Schedule schedule;

		protected override long CalcNextTriggerTime(long ticks, DateTime startBoundary)
		{
			long triggerTime = -1;
			DateTime ctime = new DateTime(ticks);
			// The date comes from ticks and the time of day from the StartBoundary property, so at
			// 15:20 with a StartBoundary at 08:30 this is 08:30 on the same day.
			DateTime atTime = new DateTime(ctime.Year, ctime.Month, ctime.Day,
				StartBoundary.Hour, StartBoundary.Minute, StartBoundary.Second, StartBoundary.Millisecond);

			//This is the value that we need to enable the task to be run at the start boundary
			if (!Schedule.TimeMatchSchedule(startBoundary, atTime))
			{
				return Schedule.GetNextTimeBySchedule(startBoundary, atTime);
			}
			try
			{
				long yesterdayTriggerTime = base.CalcNextTriggerTime(ctime.Ticks, atTime.AddDays(-1));
				long todayTriggerTime = base.CalcNextTriggerTime(ctime.Ticks, atTime);

				// Yesterday's run is kept only when it exists and today has none or it comes sooner
				// than today's, which covers repeats that carry over past midnight into today.
				if (yesterdayTriggerTime > 0 && (todayTriggerTime < 0 || yesterdayTriggerTime - ctime.Ticks < todayTriggerTime - ctime.Ticks))
					triggerTime = yesterdayTriggerTime;
				else
					triggerTime = todayTriggerTime;

				// Calculate next time considering the schedule
				if (triggerTime == -1)
				{
					triggerTime = Schedule.GetNextTimeBySchedule(startBoundary, atTime);

					// A schedule time beyond EndBoundary is turned into -1 by the catch below, as
					// is any OutOfBoundaryException from the base calculation.
					if (EndBoundarySpecified && triggerTime > EndBoundary.Ticks)
						throw new OutOfBoundaryException();
				}
			}
			catch (OutOfBoundaryException)
			{
				triggerTime = -1;
			}

			return triggerTime;
		}

		#region Properties

		/// <summary>
		/// The XML element name decides which of the four Schedule subclasses is deserialized into
		/// this property.
		/// </summary>
		[XmlElement(typeof(DailySchedule), ElementName = "ScheduleByDay"
			, IsNullable = false, Form = XmlSchemaForm.Qualified
			, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		[XmlElement(typeof(WeeklySchedule), ElementName = "ScheduleByWeek"
			, IsNullable = false, Form = XmlSchemaForm.Qualified
			, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		[XmlElement(typeof(MonthlySchedule), ElementName = "ScheduleByMonth"
			, IsNullable = false, Form = XmlSchemaForm.Qualified
			, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		[XmlElement(typeof(MonthlyDayOfWeekSchedule), ElementName = "ScheduleByMonthDayOfWeek"
			, IsNullable = false, Form = XmlSchemaForm.Qualified
			, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public Schedule
		Schedule
		{
			get
			{
				return schedule;
			}
			set
			{
				schedule = value;
			}
		}

		#endregion
	}
}
