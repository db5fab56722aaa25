/*
 * Tests whether a date falls in a given week of its month, counting weeks as seven-day blocks from
 * day 1, with a Last flag for the final seven days. Dates from three months are checked.
 */
using System;
using MbUnit.Framework;

namespace Velderen.TaskScheduler.Enumerations
{
	internal static class WeeksOfMonthUtility
	{
		internal static bool IsMatch(DateTime time, WeeksOfMonth weeksOfMonth)
		{
			// Rounds Day / 7 up: days 1–7 give week 1, 8–14 week 2, 15–21 week 3, 22–28 week 4 and
			// 29–31 week 5. For example, day 30 gives 4 with remainder 2, so week 5.
			int week = time.Day/7;
			if (time.Day%7 > 0)
				week++;

			// Week 5 gives bit 16, the highest bit this can produce.
			short weekBit = (short) (1 << (week - 1));
			// True when the date seven days later is in another month, meaning the date is within
			// the month's last seven days. April 28, 2008 qualifies, since a week later is May 5.
			bool lastDay = (time.AddDays(7).Month != time.Month);

			// Last matches any of the last 7 days, whether alone or combined with other weeks.
			if ((weeksOfMonth & WeeksOfMonth.Last) == WeeksOfMonth.Last && lastDay)
				return true;

			// Otherwise the week's bit must already be in the set, so a date in week 5 matches
			// only through Last or through bit 16.
			return ((short) weeksOfMonth == (weekBit | (short) weeksOfMonth));
		}

	}

}

namespace Velderen.TaskScheduler.Enumerations.UnitTests
{
	[TestFixture]
	public sealed class WeeksOfMonthsTests
	{
		[Test]
		public void Test01()
		{
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 4, 1), WeeksOfMonth.First), "First week test failed.");
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 4, 2), WeeksOfMonth.First), "First week test failed.");
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 4, 3), WeeksOfMonth.First), "First week test failed.");
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 4, 4), WeeksOfMonth.First), "First week test failed.");
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 4, 5), WeeksOfMonth.First), "First week test failed.");

			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 4, 8), WeeksOfMonth.Second), "Second week test failed.");
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 4, 12), WeeksOfMonth.Second), "Second week test failed.");
			// Day 14 divides by 7 evenly, so it stays in week 2 instead of being rounded up to
			// week 3.
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 4, 14), WeeksOfMonth.Second), "Second week test failed.");

			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 4, 15), WeeksOfMonth.Third), "Third week test failed.");
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 4, 19), WeeksOfMonth.Third), "Third week test failed.");
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 4, 21), WeeksOfMonth.Third), "Third week test failed.");

			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 4, 22), WeeksOfMonth.Fourth), "Fourth week test failed.");
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 4, 26), WeeksOfMonth.Fourth), "Fourth week test failed.");
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 4, 28), WeeksOfMonth.Fourth), "Fourth week test failed.");

			// Days 29 and 30 of April 2008 are week 5 and also within its last seven days, so Last
			// matches them through the early return.
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 4, 29), WeeksOfMonth.Last), "Last week test failed.");
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 4, 30), WeeksOfMonth.Last), "Last week test failed.");
		}

		[Test]
		public void Test02()
		{
			// Checks the first day of each seven-day block, with day 29 as the start of week 5.
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 6, 1), WeeksOfMonth.First), "First week test failed.");
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 6, 8), WeeksOfMonth.Second), "Second week test failed.");
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 6, 15), WeeksOfMonth.Third), "Third week test failed.");
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 6, 22), WeeksOfMonth.Fourth), "Fourth week test failed.");
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 6, 29), WeeksOfMonth.Last), "Last week test failed.");
		}

		[Test]
		public void Test03()
		{
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 11, 1), WeeksOfMonth.First), "First week test failed.");
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 11, 8), WeeksOfMonth.Second), "Second week test failed.");
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 11, 15), WeeksOfMonth.Third), "Third week test failed.");
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 11, 22), WeeksOfMonth.Fourth), "Fourth week test failed.");
			// November 30, 2008 is week 5, and a week later falls in December, so Last matches.
			Assert.IsTrue(WeeksOfMonthUtility.IsMatch(new DateTime(2008, 11, 30), WeeksOfMonth.Last), "Last week test failed.");
		}
	}
}
