/*
 * Tests whether a date falls on a day chosen in a day-of-month flag set, including a flag for the
 * month's last day, and checks this across the months of one year.
 */
using System;
using MbUnit.Framework;
namespace Velderen.TaskScheduler.Enumerations
{
	/// <summary>
	/// <see cref="DaysOfMonthUtility"/> class contains helper methods for <see cref="DaysOfMonth"/> enumeration.
	/// </summary>
	internal static class DaysOfMonthUtility
	{
		internal static bool IsMatch(DateTime time, DaysOfMonth daysOfMonth)
		{
			// Day 1 maps to bit 1, day 2 to bit 2 and day 31 to 1 << 30. The comparison on the
			// next line is true when OR-ing that bit in leaves the set unchanged, that is, when
			// the bit is already there.
			long dayBit	= (1 << (time.Day - 1));
			bool result	= ((long) daysOfMonth == (dayBit | (long) daysOfMonth)); 

			// last day of the month matching
			if ((daysOfMonth & DaysOfMonth.Last) == DaysOfMonth.Last)
				result |= (time.Day == DateTime.DaysInMonth(time.Year, time.Month));

			return result;
		}
	}
}

namespace Velderen.TaskScheduler.Enumerations.UnitTests
{
	[TestFixture]
	public sealed class DaysOfMonthTests
	{
		[Test]
		public void Test01()
		{
			for (int month = 1; month < 12; month++) 
			{
				for (int day = 1; day <= DateTime.DaysInMonth(2042, month); day++) 
				{
					Assert.IsTrue(
						DaysOfMonthUtility.IsMatch(new DateTime(2042, month, day), (DaysOfMonth) ((long) (1 << (day - 1)))),
						String.Format("Test failed for {0}/{1} (day/month).", day, month));

					Assert.IsTrue(
						DaysOfMonthUtility.IsMatch(new DateTime(2042, month, day), DaysOfMonth.EveryDay),
						String.Format("Test failed for {0}/{1} (day/month).", day, month));
				}

				// Taking the first of the month, adding one month and stepping back a day gives
				// that month's last day, e.g. 2042-02-28.
				DateTime lastDayOfTheMonth = new DateTime(2042, month, 1);
				lastDayOfTheMonth = lastDayOfTheMonth.AddMonths(1);

				Assert.IsTrue(
					DaysOfMonthUtility.IsMatch(lastDayOfTheMonth.AddDays(-1), DaysOfMonth.Last),
					String.Format("Test failed for last day of month {0}.", month));
			}
		}

		/// <summary>
		/// Checks that Last alone matches no day before the month's final one.
		/// </summary>
		[Test]
		public void Test02()
		{
			for (int month = 1; month < 12; month++) 
			{
				for (int day = 1; day < DateTime.DaysInMonth(2042, month); day++) 
				{
					Assert.IsFalse(
						DaysOfMonthUtility.IsMatch(new DateTime(2042, month, day), DaysOfMonth.Last),
						String.Format("Test failed for {0}/{1} (day/month).", day, month));
				}
			}
		}
	}
}
