/*
 * Describes a schedule that runs on chosen weekdays every so many weeks, in the XML shape
 * XmlSerializer reads and writes. TimeMatchSchedule decides whether a moment qualifies, counting
 * weeks from the start boundary. The two-argument next-time search steps forward a day at a time
 * until that test passes. The one-argument search instead finds the next chosen weekday and pushes
 * it on by the extra weeks. An interval that was never set counts as every week.
 */
using System;
using System.Xml.Serialization;

using Velderen.TaskScheduler.Enumerations;

namespace Velderen.TaskScheduler.Schedules
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "weeklyScheduleType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
    public class WeeklySchedule : Schedule
    {
        /// <summary>
        /// Kept in the range 1 to 52 by the property setter; it is 0 only while it has never been
        /// assigned.
        /// </summary>
        private byte weeksInterval;

        private bool weeksIntervalSpecified;

        private DaysOfWeekType daysOfWeek;

        /// <summary>
        /// The weekday is checked first. Then whole elapsed weeks must be a multiple of
        /// WeeksInterval, so the seven days from the start are week 0 together. From a Monday start,
        /// the next week's Tuesday is 8 days, which is week 1 and does not match interval 2.
        /// .Days drops the time of day.
        /// </summary>
        protected internal override bool TimeMatchSchedule(DateTime startBoundary, DateTime now)
        {
            if (!DaysOfWeekUtility.IsMatch(now.DayOfWeek, this.DaysOfWeek.DaysOfWeek))
                return false;

            int week = (now - startBoundary).Days / 7;
            // The field is 0 until WeeksInterval is assigned; an unset interval means every week.
            if (!WeeksIntervalSpecified || 0 == WeeksInterval)
                return true;
            return 0 == week % WeeksInterval;
        }

        /// <summary>
        /// Returns the first time a whole number of days after now that TimeMatchSchedule accepts.
        /// </summary>
        protected internal override long GetNextTimeBySchedule(DateTime startBoundary, DateTime now)
        {
            // An unset or zero interval is searched as one week.
            int weeks = WeeksIntervalSpecified && WeeksInterval > 0 ? WeeksInterval : 1;
            // The window spans one interval plus a week, enough to cross a skipped week: interval
            // 2 searches 21 days ahead.
            for (int day = 1; day <= 7 * (weeks + 1); day++)
            {
                DateTime next = now.AddDays(day);
                if (TimeMatchSchedule(startBoundary, next))
                    return next.Ticks;
            }
            return -1;
        }

        protected internal override long GetNextTimeBySchedule(DateTime now)
        {
            bool found = false;
            for (int day = 1; day <= 7; day++)
            {
                // Finds the first selected weekday within the next seven days, keeping now's time
                // of day.
                if (DaysOfWeekUtility.IsMatch(now.AddDays(day).DayOfWeek, this.DaysOfWeek.DaysOfWeek))
                {
                    now = now.AddDays(day);
                    found = true;
                    break;
                }
            }
            if (!found)
                return -1;
            if (!WeeksIntervalSpecified)
                return now.Ticks;
            // Pushes the found day on by the remaining weeks: interval 3 with a Tuesday two days
            // ahead gives 2 + 14 = 16 days. Unlike the two-argument search, this does not count
            // from a start boundary.
            return now.AddDays(7 * (this.WeeksInterval - 1)).Ticks;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "WeeksInterval", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "unsignedByte", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public byte WeeksInterval
        {
            get
            {
                return this.weeksInterval;
            }
            set
            {
                // Values outside 1 to 52 are refused. A valid value also sets the Specified flag,
                // which XmlSerializer reads to decide whether WeeksInterval is written.
                if(1 > value || value > 52)
                    throw new System.ArgumentOutOfRangeException("value is not a valid weeks interval");
                this.weeksInterval = value;
                this.weeksIntervalSpecified = true;
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool WeeksIntervalSpecified
        {
            get
            {
                return this.weeksIntervalSpecified;
            }
            set
            {
                this.weeksIntervalSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Type = typeof(DaysOfWeekType), ElementName = "DaysOfWeek", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public DaysOfWeekType DaysOfWeek
        {
            get
            {
                // Created on first read so TimeMatchSchedule can reach the weekday set without a
                // null check.
                if (this.daysOfWeek == null)
                    this.daysOfWeek = new DaysOfWeekType();
                return this.daysOfWeek;
            }
            set
            {
                this.daysOfWeek = value;
            }
        }
        public override int GetHashCode()
        {
            return weeksInterval.GetHashCode() ^ (daysOfWeek == null ? 0 : daysOfWeek.GetHashCode());
        }
        public override bool Equals(object obj)
        {
            return this.Equals(obj as WeeklySchedule);
        }
        public bool Equals(WeeklySchedule schedule)
        {
            if (null == schedule)
                return false;
            // Two schedules are equal when their intervals match and their hash codes, which
            // include the weekday set, agree.
            return this.weeksInterval == schedule.weeksInterval && this.GetHashCode().Equals(schedule.GetHashCode());
        }
        public static bool operator ==(WeeklySchedule schedule1, WeeklySchedule schedule2)
        {
            // Casting to object keeps the null test from calling this operator again.
            if ((object)schedule1 == null)
            {
                return (object)schedule2 == null;
            }
            return schedule1.Equals(schedule2);
        }
        public static bool operator !=(WeeklySchedule schedule1, WeeklySchedule schedule2)
        {
            return !(schedule1 == schedule2);
        }
    }
}
