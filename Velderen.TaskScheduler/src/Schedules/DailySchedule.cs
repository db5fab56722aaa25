/*
 * Describes a schedule that repeats every DaysInterval days, in the XML shape XmlSerializer reads
 * and writes. It answers two questions for its Schedule base: whether a moment falls on a
 * scheduled day counted from a start boundary, and when the next run is. Both answers count
 * elapsed days rounded up. Equality and hashing rest on DaysInterval alone.
 */
using System;
using System.Xml.Serialization;

namespace Velderen.TaskScheduler.Schedules
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "dailyScheduleType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
    public class DailySchedule : Schedule
    {
        private uint daysInterval;

        private bool daysIntervalSpecified;

        protected internal override bool TimeMatchSchedule(DateTime startBoundary, DateTime now)
        {
            // Elapsed days are rounded up: from Monday 08:00 to Wednesday 10:00, 2.08 becomes 3,
            // which matches interval 3. A DaysInterval of 0 gives a NaN remainder, so nothing
            // matches.
            return 0 == Math.Ceiling((now - startBoundary).TotalDays) % this.DaysInterval;
        }

        protected internal override long GetNextTimeBySchedule(DateTime now)
        {
            return now.AddDays(this.DaysInterval).Ticks;
        }

        protected internal override long GetNextTimeBySchedule(DateTime startBoundary, DateTime now)
        {
            // Adds the days left to the next multiple: with interval 3 and 1.5 days elapsed, 1.5
            // rounds up to 2, 2 % 3 = 2, so 1 day is added. On an exact multiple a whole interval
            // is added.
            return now.AddDays(this.DaysInterval - Math.Ceiling((now - startBoundary).TotalDays) % this.DaysInterval).Ticks;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "DaysInterval", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "unsignedInt", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public uint DaysInterval
        {
            get
            {
                return this.daysInterval;
            }
            set
            {
                this.daysInterval = value;
                // Assigning a value also sets the Specified flag, which XmlSerializer reads to
                // decide whether DaysInterval is written.
                this.daysIntervalSpecified = true;
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool DaysIntervalSpecified
        {
            get
            {
                return this.daysIntervalSpecified;
            }
            set
            {
                this.daysIntervalSpecified = value;
            }
        }
        public override int GetHashCode()
        {
            return this.daysInterval.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            return this.Equals(obj as DailySchedule);
        }
        public bool Equals(DailySchedule schedule)
        {
            if (null == schedule)
                return false;
            // Equality rests only on the hash codes, which come from DaysInterval alone.
            return this.GetHashCode().Equals(schedule.GetHashCode());
        }
        public static bool operator ==(DailySchedule schedule1, DailySchedule schedule2)
        {
            // Casting to object keeps the null test from calling this operator again.
            if ((object)schedule1 == null)
            {
                return (object)schedule2 == null;
            }
            return schedule1.Equals(schedule2);
        }
        public static bool operator !=(DailySchedule schedule1, DailySchedule schedule2)
        {
            return !(schedule1 == schedule2);
        }
    }
}
