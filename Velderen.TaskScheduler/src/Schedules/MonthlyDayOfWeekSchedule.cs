/*
 * Describes a schedule that runs on chosen weekdays in chosen weeks of chosen months, in the XML
 * shape XmlSerializer reads and writes. The weeks are held as a flags value. That value is
 * converted to and from a list of week names through a fixed table the constructor fills. Weekdays
 * and months live in DaysOfWeekType and MonthsType objects, which their getters create on first
 * read. The matching test and the forward scan for the next run apply the same three filters:
 * month, week of month and weekday. Neither uses the start boundary.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Velderen.TaskScheduler.Enumerations;

namespace Velderen.TaskScheduler.Schedules
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "monthlyDayOfWeekScheduleType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
    public class MonthlyDayOfWeekSchedule : Schedule
    {
        /// <summary>
        /// Maps each single week flag to its text in the XML Weeks list. It is filled once by the
        /// constructor and read by both sides of WeeksOfMonthArray.
        /// </summary>
        private Dictionary<WeeksOfMonth, string> weeksOfMonthDictionary;
        
        /// <summary>
        /// A flags value: several weeks can be set at once, and each is tested with a bitwise AND.
        /// </summary>
        private WeeksOfMonth weeksOfMonth;

        private DaysOfWeekType daysOfWeek;

        private MonthsType months;

        protected internal override bool TimeMatchSchedule(DateTime startBoundary, DateTime now)
        {
            // The month filter is checked first, then both the week-of-month test and the weekday
            // test must pass; startBoundary plays no part.
            if (!MonthsOfYearUtility.IsMatch(now, this.Months.MonthsOfYear))
                return false; // doesn't match constraint on 'month' value
            
            //
            // check whether 'WeekOfMonth fits the current day/time
            //
            bool dayMatch = WeeksOfMonthUtility.IsMatch(now, this.WeeksOfMonth);

            dayMatch &= DaysOfWeekUtility.IsMatch(now.DayOfWeek, this.DaysOfWeek.DaysOfWeek);

            return dayMatch;
        }

        protected internal override long GetNextTimeBySchedule(DateTime startBoundary, DateTime now)
        {
            // The start boundary is dropped, so the next run depends only on now.
            return GetNextTimeBySchedule(now);
        }

        /// <summary>
        /// Scans forward one day at a time for at most twelve months, starting the day after now.
        /// Returns -1 when nothing in that span matches.
        /// </summary>
        protected internal override long GetNextTimeBySchedule(DateTime now)
        {
            for (int monthIndex = 0; monthIndex < 12; monthIndex++)
            {
                // The first pass covers now's own month, starting from now's date. Later passes
                // move to the first day of each following month: now 17 March gives 17 April,
                // rewound by 16 days to 1 April. Every candidate keeps now's time of day.
                DateTime monthDateTime = now.AddMonths(monthIndex);
                if (monthIndex > 0)
                    monthDateTime = monthDateTime.AddDays(-monthDateTime.Day + 1);

                // The month filter is judged on the month's first scanned date, so a rejected
                // month is skipped whole.
                if (!MonthsOfYearUtility.IsMatch(monthDateTime, this.Months.MonthsOfYear))
                    continue; // doesn't match constraint on 'month' value

                int maxDays = 0;
                if (now.Year == monthDateTime.Year && now.Month ==  monthDateTime.Month)
                {
                    // In now's month only the remaining days are walked: now 17 March gives 31 -
                    // 17 = 14, and the inclusive loop below visits 17 to 31.
                    maxDays = (DateTime.DaysInMonth(monthDateTime.Year, monthDateTime.Month)) - monthDateTime.Day;
                }
                else
                {
                    maxDays = (DateTime.DaysInMonth(monthDateTime.Year, monthDateTime.Month));
                }

                for (int day = 0; day <= maxDays; day++)
                {
                    // The strict later-than test drops now itself, so the earliest possible result
                    // is the next day at now's time of day.
                    if (monthDateTime > now && WeeksOfMonthUtility.IsMatch(monthDateTime, this.WeeksOfMonth))
                    {
                        // 'WeekOfMonth' constraint is matched
                        if (DaysOfWeekUtility.IsMatch(monthDateTime.DayOfWeek, this.DaysOfWeek.DaysOfWeek))
                        {
                            // 'DayOfWeek' constraint is matched
                            return monthDateTime.Ticks;
                        }
                    }
                    monthDateTime = monthDateTime.AddDays(1);
                }
            }
            return -1;
        }

        public MonthlyDayOfWeekSchedule()
        {
            // Five entries, one per WeeksOfMonth flag, with Last spelled out rather than numbered.
            this.weeksOfMonthDictionary = new Dictionary<WeeksOfMonth, string>(5);
            this.weeksOfMonthDictionary.Add(WeeksOfMonth.First, "1");
            this.weeksOfMonthDictionary.Add(WeeksOfMonth.Second, "2");
            this.weeksOfMonthDictionary.Add(WeeksOfMonth.Third, "3");
            this.weeksOfMonthDictionary.Add(WeeksOfMonth.Fourth, "4");
            this.weeksOfMonthDictionary.Add(WeeksOfMonth.Last, "Last");
        }

        [System.Xml.Serialization.XmlIgnore]
        public WeeksOfMonth WeeksOfMonth
        {
            get
            {
                return this.weeksOfMonth;
            }
            set
            {
                this.weeksOfMonth = value;
            }
        }

        [System.Xml.Serialization.XmlArrayAttribute(ElementName = "Weeks", Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        [System.Xml.Serialization.XmlArrayItemAttribute(ElementName = "Week", Type = typeof(string), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public string[] WeeksOfMonthArray 
        {
            get
            {
                List<string> weeksOfMonthList = new List<string>();
                foreach (KeyValuePair<WeeksOfMonth, string> keyValuePair in this.weeksOfMonthDictionary)
                {
                    // A week is listed when all bits of its flag are set in WeeksOfMonth.
                    if (keyValuePair.Key == (keyValuePair.Key & this.WeeksOfMonth))
                        weeksOfMonthList.Add(keyValuePair.Value);
                }
                return weeksOfMonthList.ToArray();
            }
            set
            {
                short weekValue = 0;
                // A null array makes the List constructor throw. Names outside the table are
                // ignored; if none is known, the setter throws instead of storing an empty value.
                List<string> weekList = new List<string>(value);
                foreach (KeyValuePair<WeeksOfMonth, string> keyValuePair in this.weeksOfMonthDictionary)
                {
                    if (weekList.Contains(keyValuePair.Value))
                        weekValue |= ((short)keyValuePair.Key);
                }
                if (weekValue == 0)
                    throw new System.ArgumentOutOfRangeException("value is not a valid week of month");

                // from short to enum
                this.WeeksOfMonth = (WeeksOfMonth)(weekValue);
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Type = typeof(DaysOfWeekType), ElementName = "DaysOfWeek", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public DaysOfWeekType DaysOfWeek
        {
            get
            {
                // Created on first read so callers such as TimeMatchSchedule can dereference it
                // without a null check. Assigning null just brings this back on the next read.
                if (this.daysOfWeek == null)
                    this.daysOfWeek = new DaysOfWeekType();
                return this.daysOfWeek;
            }
            set
            {
                this.daysOfWeek = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Type = typeof(MonthsType), ElementName = "Months", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public MonthsType Months
        {
            get
            {
                if (this.months == null)
                    this.months = new MonthsType();
                return this.months;
            }
            set
            {
                this.months = value;
            }
        }
        public override int GetHashCode()
        {
            // Reads the fields rather than the properties, so a null part adds 0 and hashing never
            // creates an empty object.
            return weeksOfMonth.GetHashCode() ^ (daysOfWeek == null ? 0 : daysOfWeek.GetHashCode()) ^ (months == null ? 0 : months.GetHashCode());
        }
        public override bool Equals(object obj)
        {
            return this.Equals(obj as MonthlyDayOfWeekSchedule);
        }
        /// <summary>
        /// The cast sends null through operator==, which ends in a reference check, so there is no
        /// recursion. Equality then compares hash codes, weeks of month and days of week.
        /// </summary>
        public bool Equals(MonthlyDayOfWeekSchedule schedule)
        {
            if (null == schedule)
                return false;
            return this.GetHashCode().Equals(schedule.GetHashCode())
                && this.WeeksOfMonth == schedule.WeeksOfMonth
                && this.DaysOfWeek.DaysOfWeek.Equals(schedule.DaysOfWeek.DaysOfWeek);
        }
        public static bool operator ==(MonthlyDayOfWeekSchedule schedule1, MonthlyDayOfWeekSchedule schedule2)
        {
            // Casting to object keeps the null test from calling this operator again.
            if ((object)schedule1 == null)
            {
                return (object)schedule2 == null;
            }
            return schedule1.Equals(schedule2);
        }
        public static bool operator !=(MonthlyDayOfWeekSchedule schedule1, MonthlyDayOfWeekSchedule schedule2)
        {
            return !(schedule1 == schedule2);
        }
    }
}
