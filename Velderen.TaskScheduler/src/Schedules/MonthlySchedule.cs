/*
 * Describes a schedule that runs on chosen days of the month in chosen months, in the XML shape
 * XmlSerializer reads and writes. The days are kept as a flags value. DaysOfMonthArray turns that
 * value into and out of a list of day names through a table the constructor fills. Months live in
 * a MonthsType that the getter creates on first read. The matching test and the forward search
 * both ask DaysOfMonthUtility and MonthsOfYearUtility about a date; neither uses the start
 * boundary.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Velderen.TaskScheduler.Enumerations;

namespace Velderen.TaskScheduler.Schedules
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "monthlyScheduleType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
    public class MonthlySchedule : Schedule
    {
        private MonthsType months;

        /// <summary>
        /// A flags value, so several days, including Last, can be selected together.
        /// </summary>
        private DaysOfMonth daysOfMonth;

        /// <summary>
        /// Maps each single day flag to its text in the XML DaysOfMonth list: 32 entries, days 1 to
        /// 31 plus Last.
        /// </summary>
        private Dictionary<DaysOfMonth, string> daysOfMonthDictionary;

        protected internal override bool TimeMatchSchedule(DateTime startBoundary, DateTime now)
        {
            // A date runs only when its month is selected and DaysOfMonthUtility accepts its day;
            // startBoundary is not consulted.
            if (!MonthsOfYearUtility.IsMatch(now, this.Months.MonthsOfYear))
                return false; // doesn't match constraint on 'month' value

            return DaysOfMonthUtility.IsMatch(now, this.DaysOfMonth);
        }

        protected internal override long GetNextTimeBySchedule(DateTime startBoundary, DateTime now)
        {
            // The start boundary is dropped, so the next run depends only on now.
            return GetNextTimeBySchedule(now);
        }

        /// <summary>
        /// The earliest date after now whose day and month are both selected. Now's time of day is
        /// kept. Returns -1 when there is none.
        /// </summary>
        protected internal override long GetNextTimeBySchedule(DateTime now)
        {
            bool found = false;
            // Starting at 1 means now's own day is never returned. The span is eight years of days,
            // since a selected 29 February can lie that far ahead.
            for (int day = 1; day <= 366 * 8; day++)
            {
                // Each step tests now plus a whole number of days, so the result keeps now's time
                // of day. With only day 31 selected in every month, now 30 April 09:00 first
                // matches at day 31, which is 31 May 09:00.
                if (DaysOfMonthUtility.IsMatch(now.AddDays(day), DaysOfMonth)
                    && MonthsOfYearUtility.IsMatch(now.AddDays(day), Months.MonthsOfYear))
                {
                    // now is rebound to the match so the shared return below can use it.
                    now = now.AddDays(day);
                    found = true;
                    break;
                }
            }
            // -1 is the no-match result, as in the other schedules' scan methods.
            return found ? now.Ticks : -1;
        }

        public MonthlySchedule()
        {
            this.daysOfMonthDictionary = new Dictionary<DaysOfMonth, string>(32);

            this.daysOfMonthDictionary[DaysOfMonth.Day1]  = "1";
            this.daysOfMonthDictionary[DaysOfMonth.Day2]  = "2";
            this.daysOfMonthDictionary[DaysOfMonth.Day3]  = "3";
            this.daysOfMonthDictionary[DaysOfMonth.Day4]  = "4";
            this.daysOfMonthDictionary[DaysOfMonth.Day5]  = "5";
            this.daysOfMonthDictionary[DaysOfMonth.Day6]  = "6";
            this.daysOfMonthDictionary[DaysOfMonth.Day7]  = "7";
            this.daysOfMonthDictionary[DaysOfMonth.Day8]  = "8";
            this.daysOfMonthDictionary[DaysOfMonth.Day9]  = "9";
            this.daysOfMonthDictionary[DaysOfMonth.Day10] = "10";
            this.daysOfMonthDictionary[DaysOfMonth.Day11] = "11";
            this.daysOfMonthDictionary[DaysOfMonth.Day12] = "12";
            this.daysOfMonthDictionary[DaysOfMonth.Day13] = "13";
            this.daysOfMonthDictionary[DaysOfMonth.Day14] = "14";
            this.daysOfMonthDictionary[DaysOfMonth.Day15] = "15";
            this.daysOfMonthDictionary[DaysOfMonth.Day16] = "16";
            this.daysOfMonthDictionary[DaysOfMonth.Day17] = "17";
            this.daysOfMonthDictionary[DaysOfMonth.Day18] = "18";
            this.daysOfMonthDictionary[DaysOfMonth.Day19] = "19";
            this.daysOfMonthDictionary[DaysOfMonth.Day20] = "20";
            this.daysOfMonthDictionary[DaysOfMonth.Day21] = "21";
            this.daysOfMonthDictionary[DaysOfMonth.Day22] = "22";
            this.daysOfMonthDictionary[DaysOfMonth.Day23] = "23";
            this.daysOfMonthDictionary[DaysOfMonth.Day24] = "24";
            this.daysOfMonthDictionary[DaysOfMonth.Day25] = "25";
            this.daysOfMonthDictionary[DaysOfMonth.Day26] = "26";
            this.daysOfMonthDictionary[DaysOfMonth.Day27] = "27";
            this.daysOfMonthDictionary[DaysOfMonth.Day28] = "28";
            this.daysOfMonthDictionary[DaysOfMonth.Day29] = "29";
            this.daysOfMonthDictionary[DaysOfMonth.Day30] = "30";
            this.daysOfMonthDictionary[DaysOfMonth.Day31] = "31";
            // Last carries its own flag and text, separate from day 31.
            this.daysOfMonthDictionary[DaysOfMonth.Last]  = "Last";
        }

        [System.Xml.Serialization.XmlIgnore]
        public DaysOfMonth DaysOfMonth
        {
            get
            {
                return this.daysOfMonth;
            }
            set
            {
                this.daysOfMonth = value;
            }
        }

        [System.Xml.Serialization.XmlArrayAttribute(ElementName = "DaysOfMonth", Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        [System.Xml.Serialization.XmlArrayItemAttribute(ElementName = "Day", Type = typeof(string), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public string[] DaysOfMonthArray
        {
            get
            {
                List<string> daysOfMonthList = new List<string>();
                foreach (KeyValuePair<DaysOfMonth, string> keyValuePair in this.daysOfMonthDictionary)
                {
                    // A day is listed when all bits of its flag are set in DaysOfMonth.
                    if (keyValuePair.Key == (keyValuePair.Key & this.DaysOfMonth))
                        daysOfMonthList.Add(keyValuePair.Value);
                }
                return daysOfMonthList.ToArray();
            }
            set
            {
                // Accumulated as a long, so the flags are combined at 64-bit width before the cast
                // back to DaysOfMonth.
                long dayValue = 0;
                // A null array makes the List constructor throw. Unknown names are ignored; if no
                // name is known, the setter throws rather than store an empty selection.
                List<string> dayList = new List<string>(value);
                foreach (KeyValuePair<DaysOfMonth, string> keyValuePair in this.daysOfMonthDictionary)
                {
                    if (dayList.Contains(keyValuePair.Value))
                        dayValue |= ((long)keyValuePair.Key);
                }
                if (dayValue == 0)
                    throw new System.ArgumentOutOfRangeException("value is not a valid day of month");

                // from long to enum
                this.DaysOfMonth = (DaysOfMonth)(dayValue);
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Type = typeof(MonthsType), ElementName = "Months", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public MonthsType Months
        {
            get
            {
                // Created on first read so the matching code can reach MonthsOfYear without a null
                // check. Assigning null brings this back on the next read.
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
            // Reads the fields, so a null months adds 0 and hashing never creates a MonthsType.
            return (months == null ? 0 : months.GetHashCode()) ^ daysOfMonth.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            return this.Equals(obj as MonthlySchedule);
        }
        /// <summary>
        /// The cast sends null through operator==, which ends in a reference check. Equality then
        /// compares hash codes, days of month and months of year.
        /// </summary>
        public bool Equals(MonthlySchedule schedule)
        {
            if (null == schedule)
                return false;
            return this.GetHashCode().Equals(schedule.GetHashCode())
                && this.DaysOfMonth == schedule.DaysOfMonth
                && this.Months.MonthsOfYear.Equals(schedule.Months.MonthsOfYear);
        }
        public static bool operator ==(MonthlySchedule schedule1, MonthlySchedule schedule2)
        {
            // Casting to object keeps the null test from calling this operator again.
            if ((object)schedule1 == null)
            {
                return (object)schedule2 == null;
            }
            return schedule1.Equals(schedule2);
        }
        public static bool operator !=(MonthlySchedule schedule1, MonthlySchedule schedule2)
        {
            return !(schedule1 == schedule2);
        }
    }
}
