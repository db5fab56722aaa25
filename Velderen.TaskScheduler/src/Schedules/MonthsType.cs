using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

using Velderen.TaskScheduler.Enumerations;

namespace Velderen.TaskScheduler.Schedules
{
	/// <summary>
	/// The Months element: one empty child element (January, February ...) per selected month.
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "monthsType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public class MonthsType
	{
		private MonthsOfYear monthsOfYear;

		[XmlIgnore]
		public MonthsOfYear MonthsOfYear
		{
			get { return monthsOfYear; }
			set { monthsOfYear = value; }
		}

		[XmlAnyElement]
		public XmlElement[] Months
		{
			get
			{
				XmlDocument document = new XmlDocument();
				List<XmlElement> elements = new List<XmlElement>();
				// Month m maps to bit m - 1, so March is 1 << 2 = 4, and the elements come out in
				// calendar order.
				for (int month = 1; month <= 12; month++)
				{
					MonthsOfYear flag = (MonthsOfYear)(1 << (month - 1));
					if ((monthsOfYear & flag) == flag)
						elements.Add(document.CreateElement(flag.ToString(), "http://schemas.microsoft.com/windows/2004/02/mit/task"));
				}
				return elements.ToArray();
			}
			set
			{
				// Cleared first, so a null array means no months.
				monthsOfYear = 0;
				if (value == null)
					return;
				foreach (XmlElement element in value)
				{
					// Enum.Parse throws ArgumentException for an unknown month name.
					monthsOfYear |= (MonthsOfYear)Enum.Parse(typeof(MonthsOfYear), element.LocalName);
				}
			}
		}

		public override int GetHashCode()
		{
			return monthsOfYear.GetHashCode();
		}

		/// <summary>
		/// Equal when the flags are equal, matching GetHashCode.
		/// </summary>
		public override bool Equals(object obj)
		{
			MonthsType other = obj as MonthsType;
			return other != null && other.monthsOfYear == monthsOfYear;
		}
	}
}
