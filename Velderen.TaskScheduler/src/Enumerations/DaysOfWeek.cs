/*
 * Tests whether a day of the week is in a day-of-week flag set, and checks single days and the
 * every-day, weekday and weekend groupings against it.
 */
using System;
using MbUnit.Framework;
namespace Velderen.TaskScheduler.Enumerations
{
	/// <summary>
	/// <see cref="DaysOfWeekUtility"/> class contains helper methods for <see cref="DaysOfWeek"/> enumeration.
	/// </summary>
	internal static class DaysOfWeekUtility
	{
		/// <summary>
		/// Takes a System.DayOfWeek value rather than a date, so only the day of the week matters.
		/// </summary>
		internal static bool IsMatch(DayOfWeek dayOfWeek, DaysOfWeek daysOfWeek)
		{
			// System.DayOfWeek counts Sunday as 0, so Sunday maps to bit 1, Monday to bit 2 and
			// Saturday to bit 64; Wednesday (3) gives 8.
			int result = 1 << (int) dayOfWeek;
			// Both sides are narrowed to short before masking, which holds every bit up to 64. The
			// masked value equals the day's bit only when that bit is set in the flag set,
			// whatever other days the set also holds.
			return (result == ((short) result & (short) daysOfWeek));
		}
	}
}

namespace Velderen.TaskScheduler.Enumerations.UnitTests
{
	[TestFixture]
	public sealed class DaysOfWeekTests
	{
		/// <summary>
		/// Each day must match a set that names only that day.
		/// </summary>
		[Test]
		public void Test01()
		{
			Assert.IsTrue(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Monday, DaysOfWeek.Monday),
				"Monday test failed.");

			Assert.IsTrue(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Tuesday, DaysOfWeek.Tuesday),
				"Tuesday test failed.");

			Assert.IsTrue(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Wednesday, DaysOfWeek.Wednesday),
				"Wednesday test failed.");

			Assert.IsTrue(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Thursday, DaysOfWeek.Thursday),
				"Thursday test failed.");

			Assert.IsTrue(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Friday, DaysOfWeek.Friday),
				"Friday test failed.");

			Assert.IsTrue(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Saturday, DaysOfWeek.Saturday),
				"Saturday test failed.");

			Assert.IsTrue(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Sunday, DaysOfWeek.Sunday),
				"Sunday test failed.");
		}

		/// <summary>
		/// Every day must match the set built for all seven days.
		/// </summary>
		[Test]
		public void Test02()
		{
			Assert.IsTrue(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Monday, DaysOfWeek.EveryDay),
				"Monday test failed.");

			Assert.IsTrue(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Tuesday, DaysOfWeek.EveryDay),
				"Tuesday test failed.");

			Assert.IsTrue(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Wednesday, DaysOfWeek.EveryDay),
				"Wednesday test failed.");

			Assert.IsTrue(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Thursday, DaysOfWeek.EveryDay),
				"Thursday test failed.");

			Assert.IsTrue(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Friday, DaysOfWeek.EveryDay),
				"Friday test failed.");

			Assert.IsTrue(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Saturday, DaysOfWeek.EveryDay),
				"Saturday test failed.");

			Assert.IsTrue(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Sunday, DaysOfWeek.EveryDay),
				"Sunday test failed.");
		}

		/// <summary>
		/// Monday through Friday must match Weekdays, and Saturday and Sunday must match Weekends.
		/// </summary>
		[Test]
		public void Test03()
		{
			Assert.IsTrue(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Monday, DaysOfWeek.Weekdays),
				"Monday test failed.");

			Assert.IsTrue(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Tuesday, DaysOfWeek.Weekdays),
				"Tuesday test failed.");

			Assert.IsTrue(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Wednesday, DaysOfWeek.Weekdays),
				"Wednesday test failed.");

			Assert.IsTrue(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Thursday, DaysOfWeek.Weekdays),
				"Thursday test failed.");

			Assert.IsTrue(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Friday, DaysOfWeek.Weekdays),
				"Friday test failed.");

			Assert.IsTrue(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Saturday, DaysOfWeek.Weekends),
				"Saturday test failed.");

			Assert.IsTrue(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Sunday, DaysOfWeek.Weekends),
				"Sunday test failed.");
		}

		/// <summary>
		/// The reverse of Test03: weekday names must not match Weekends, and Saturday and Sunday
		/// must not match Weekdays, so the two groupings do not overlap on these days.
		/// </summary>
		[Test]
		public void Test04()
		{
			Assert.IsFalse(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Monday, DaysOfWeek.Weekends),
				"Monday test failed.");

			Assert.IsFalse(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Tuesday, DaysOfWeek.Weekends),
				"Tuesday test failed.");

			Assert.IsFalse(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Wednesday, DaysOfWeek.Weekends),
				"Wednesday test failed.");

			Assert.IsFalse(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Thursday, DaysOfWeek.Weekends),
				"Thursday test failed.");

			Assert.IsFalse(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Friday, DaysOfWeek.Weekends),
				"Friday test failed.");

			Assert.IsFalse(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Saturday, DaysOfWeek.Weekdays),
				"Saturday test failed.");

			Assert.IsFalse(
				DaysOfWeekUtility.IsMatch(DayOfWeek.Sunday, DaysOfWeek.Weekdays),
				"Sunday test failed.");
		}
	}
}
