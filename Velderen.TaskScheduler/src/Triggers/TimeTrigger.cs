using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Velderen.TaskScheduler.Exceptions;
using Velderen.TaskScheduler.Interfaces;

namespace Velderen.TaskScheduler.Triggers
{
	/// <summary>
	/// Fires at StartBoundary, then every Repetition.Interval (for Repetition.Duration when it is
	/// set), never after EndBoundary. RandomDelay adds up to that much to each fire time.
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "timeTriggerType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public class TimeTrigger : TriggerBase, ITimeTrigger
	{
		private static Random random = new Random();

		private TimeSpan randomDelay;

		[XmlIgnore]
		public TimeSpan RandomDelay
		{
			get { return randomDelay; }
			set { randomDelay = value; }
		}

		[XmlElement(ElementName = "RandomDelay", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "duration", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public string RandomDelayString
		{
			get { return XmlConvert.ToString(RandomDelay); }
			set { RandomDelay = XmlConvert.ToTimeSpan(value); }
		}

		/// <summary>
		/// The RandomDelay element is written only when there is a delay.
		/// </summary>
		[XmlIgnore]
		public bool RandomDelayStringSpecified
		{
			get { return RandomDelay > TimeSpan.Zero; }
			set { }
		}

		/// <summary>
		/// Next fire time after ticks, or -1 when the trigger is disabled or has no further run.
		/// </summary>
		public long CalcNextTriggerTime(long ticks)
		{
			if (!Enabled)
				return -1;

			try
			{
				long next = CalcNextTriggerTime(ticks, StartBoundary);
				if (next > 0 && RandomDelay > TimeSpan.Zero)
				{
					lock (random)
					{
						next += (long)(random.NextDouble() * RandomDelay.Ticks);
					}
				}
				return next;
			}
			catch (OutOfBoundaryException)
			{
				return -1;
			}
		}

		/// <summary>
		/// The first of startBoundary, startBoundary + n * Interval that comes after ticks; -1 when
		/// there is none (no repetition, or the repetition Duration is over). A time past
		/// EndBoundary throws OutOfBoundaryException.
		/// </summary>
		protected virtual long CalcNextTriggerTime(long ticks, DateTime startBoundary)
		{
			long next = startBoundary.Ticks;

			if (ticks > next)
			{
				if (Repetition == null || Repetition.Interval <= TimeSpan.Zero)
					return -1;

				long interval = Repetition.Interval.Ticks;
				next += ((ticks - next) / interval + 1) * interval;

				if (Repetition.Duration > TimeSpan.Zero && next >= startBoundary.Ticks + Repetition.Duration.Ticks)
					return -1;
			}

			if (EndBoundarySpecified && next > EndBoundary.Ticks)
				throw new OutOfBoundaryException();

			return next;
		}
	}
}
