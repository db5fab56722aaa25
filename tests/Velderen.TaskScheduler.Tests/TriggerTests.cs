using System;
using Velderen.TaskScheduler.Enumerations;
using Velderen.TaskScheduler.Schedules;
using Velderen.TaskScheduler.Tasks;
using Velderen.TaskScheduler.Triggers;
using Xunit;

namespace Velderen.TaskScheduler.Tests
{
    public class TriggerTests
    {
        // Monday 1 January 2024, 08:00
        static readonly DateTime Start = new DateTime(2024, 1, 1, 8, 0, 0);

        static DateTime? Next(TimeTrigger trigger, DateTime now)
        {
            long ticks = trigger.CalcNextTriggerTime(now.Ticks);
            return ticks < 0 ? (DateTime?)null : new DateTime(ticks);
        }

        static CalendarTrigger Calendar(Schedule schedule)
        {
            return new CalendarTrigger { StartBoundary = Start, Schedule = schedule };
        }

        [Fact]
        public void TimeTriggerFiresAtStartThenEachIntervalWithinDurationAndEndBoundary()
        {
            var trigger = new TimeTrigger
            {
                StartBoundary = Start,
                Repetition = new RepetitionPattern { Interval = TimeSpan.FromMinutes(30), Duration = TimeSpan.FromHours(2) }
            };
            Assert.Equal(Start, Next(trigger, Start.AddHours(-1)));
            Assert.Equal(Start.AddMinutes(30), Next(trigger, Start.AddMinutes(10)));
            Assert.Null(Next(trigger, Start.AddMinutes(95)));

            trigger.EndBoundary = Start.AddHours(1);
            Assert.Equal(Start.AddHours(1), Next(trigger, Start.AddMinutes(40)));
            Assert.Null(Next(trigger, Start.AddMinutes(61)));
        }

        [Fact]
        public void EachCalendarScheduleGivesTheNextRunTime()
        {
            var daily = Calendar(new DailySchedule { DaysInterval = 1 });
            Assert.Equal(new DateTime(2024, 1, 4, 8, 0, 0), Next(daily, new DateTime(2024, 1, 4, 7, 0, 0)));
            Assert.Equal(new DateTime(2024, 1, 5, 8, 0, 0), Next(daily, new DateTime(2024, 1, 4, 9, 0, 0)));

            // every other day: 1, 3, 5 January ...
            var everyOtherDay = Calendar(new DailySchedule { DaysInterval = 2 });
            Assert.Equal(new DateTime(2024, 1, 5, 8, 0, 0), Next(everyOtherDay, new DateTime(2024, 1, 4, 7, 0, 0)));
            Assert.Equal(new DateTime(2024, 1, 5, 8, 0, 0), Next(everyOtherDay, new DateTime(2024, 1, 3, 8, 0, 1)));

            var weekly = new WeeklySchedule { WeeksInterval = 1 };
            weekly.DaysOfWeek.DaysOfWeek = DaysOfWeek.Monday | DaysOfWeek.Friday;
            Assert.Equal(new DateTime(2024, 1, 5, 8, 0, 0), Next(Calendar(weekly), new DateTime(2024, 1, 2, 10, 0, 0)));
            Assert.Equal(new DateTime(2024, 1, 8, 8, 0, 0), Next(Calendar(weekly), new DateTime(2024, 1, 5, 8, 0, 1)));

            var monthly = new MonthlySchedule { DaysOfMonth = DaysOfMonth.Day15 };
            monthly.Months.MonthsOfYear = MonthsOfYear.AllMonths;
            Assert.Equal(new DateTime(2024, 2, 15, 8, 0, 0), Next(Calendar(monthly), new DateTime(2024, 1, 20, 10, 0, 0)));
            Assert.Equal(new DateTime(2024, 2, 15, 8, 0, 0), Next(Calendar(monthly), new DateTime(2024, 1, 15, 8, 0, 1)));

            // first Monday of each month: 1 January, 5 February 2024
            var firstMonday = new MonthlyDayOfWeekSchedule { WeeksOfMonth = WeeksOfMonth.First };
            firstMonday.DaysOfWeek.DaysOfWeek = DaysOfWeek.Monday;
            firstMonday.Months.MonthsOfYear = MonthsOfYear.AllMonths;
            Assert.Equal(new DateTime(2024, 2, 5, 8, 0, 0), Next(Calendar(firstMonday), new DateTime(2024, 1, 10, 10, 0, 0)));
            Assert.Equal(new DateTime(2024, 2, 5, 8, 0, 0), Next(Calendar(firstMonday), new DateTime(2024, 1, 1, 8, 0, 1)));
        }

        [Fact]
        public void CalendarSchedulesFindTheNextSelectedDayBeyondTheCurrentMonthAndWeek()
        {
            // the 31st of each month: none in February, so 31 March
            var lastOfMonth = new MonthlySchedule { DaysOfMonth = DaysOfMonth.Day31 };
            lastOfMonth.Months.MonthsOfYear = MonthsOfYear.AllMonths;
            Assert.Equal(new DateTime(2024, 3, 31, 8, 0, 0), Next(Calendar(lastOfMonth), new DateTime(2024, 2, 1, 10, 0, 0)));

            // every other week, Monday and Friday: 1 and 5, 15 and 19 January
            var everyOtherWeek = new WeeklySchedule { WeeksInterval = 2 };
            everyOtherWeek.DaysOfWeek.DaysOfWeek = DaysOfWeek.Monday | DaysOfWeek.Friday;
            Assert.Equal(new DateTime(2024, 1, 5, 8, 0, 0), Next(Calendar(everyOtherWeek), new DateTime(2024, 1, 1, 8, 0, 1)));
            Assert.Equal(new DateTime(2024, 1, 15, 8, 0, 0), Next(Calendar(everyOtherWeek), new DateTime(2024, 1, 9, 10, 0, 0)));

            // first and last Friday: 2 and 23 February 2024
            var firstAndLastFriday = new MonthlyDayOfWeekSchedule { WeeksOfMonth = WeeksOfMonth.First | WeeksOfMonth.Last };
            firstAndLastFriday.DaysOfWeek.DaysOfWeek = DaysOfWeek.Friday;
            firstAndLastFriday.Months.MonthsOfYear = MonthsOfYear.AllMonths;
            Assert.Equal(new DateTime(2024, 2, 23, 8, 0, 0), Next(Calendar(firstAndLastFriday), new DateTime(2024, 2, 2, 8, 0, 1)));
        }
    }
}
