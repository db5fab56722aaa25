using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

using Velderen.TaskScheduler.Enumerations;

namespace Velderen.TaskScheduler.Schedules
{
	/// <summary>
	/// The DaysOfWeek element: one empty child element (Monday, Friday ...) per selected day.
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "daysOfWeekType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public class DaysOfWeekType
	{
		/// <summary>
		/// Sunday-first order fixes the order of the child elements written out.
		/// </summary>
		private static readonly DaysOfWeek[] days = new DaysOfWeek[] {
			DaysOfWeek.Sunday, DaysOfWeek.Monday, DaysOfWeek.Tuesday, DaysOfWeek.Wednesday,
			DaysOfWeek.Thursday, DaysOfWeek.Friday, DaysOfWeek.Saturday };

		private DaysOfWeek daysOfWeek;

		[XmlIgnore]
		public DaysOfWeek DaysOfWeek
		{
			get { return daysOfWeek; }
			set { daysOfWeek = value; }
		}

		/// <summary>
		/// The serializer hands every unmatched child element to this setter, and it writes this
		/// array back as raw elements.
		/// </summary>
		[XmlAnyElement]
		public XmlElement[] Days
		{
			get
			{
				XmlDocument document = new XmlDocument();
				List<XmlElement> elements = new List<XmlElement>();
				foreach (DaysOfWeek day in days)
				{
					// A day is written only when its whole flag is set.
					if ((daysOfWeek & day) == day)
						elements.Add(document.CreateElement(day.ToString(), "http://schemas.microsoft.com/windows/2004/02/mit/task"));
				}
				return elements.ToArray();
			}
			set
			{
				// Cleared first, so a null array or an empty element means no days rather than the
				// previous value.
				daysOfWeek = 0;
				if (value == null)
					return;
				foreach (XmlElement element in value)
				{
					// Enum.Parse throws ArgumentException for an element name that is no
					// DaysOfWeek member.
					daysOfWeek |= (DaysOfWeek)Enum.Parse(typeof(DaysOfWeek), element.LocalName);
				}
			}
		}

		public override int GetHashCode()
		{
			return daysOfWeek.GetHashCode();
		}

		/// <summary>
		/// Equal when the flags are equal, matching GetHashCode.
		/// </summary>
		public override bool Equals(object obj)
		{
			DaysOfWeekType other = obj as DaysOfWeekType;
			return other != null && other.daysOfWeek == daysOfWeek;
		}
	}
}
