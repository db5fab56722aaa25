/*
 * Tests whether a date's month is in a month flag set. It checks each month on its own, against
 * the all-months set, and against a set holding a different month.
 */
using System;
using MbUnit.Framework;
namespace Velderen.TaskScheduler.Enumerations
{
	/// <summary>
	/// Holds the matching helper for MonthsOfYear values and keeps no state.
	/// </summary>
	internal static class MonthsOfYearUtility
	{
		/// <summary>
		/// Only the date's Month is read; year, day and time of day play no part, so any day in the
		/// month gives the same answer.
		/// </summary>
		internal static bool IsMatch(DateTime time, MonthsOfYear monthsOfYear)
		{
			// January maps to bit 1 and December to 1 << 11, which is 2048. For example, a June
			// date gives 1 << 5 = 32.
			int result = 1 << (time.Month - 1);
			// Narrowing both values to short keeps all twelve month bits, since the highest is
			// 2048. Masking leaves the month's bit only when the flag set contains it, so extra
			// months in the set do not stop a match.
			return (result == ((short) result & (short) monthsOfYear));
		}
	}
}

namespace Velderen.TaskScheduler.Enumerations.UnitTests
{
	[TestFixture]
	public sealed class MonthsOfYearTests
	{
		/// <summary>
		/// Every test uses the first day of a month in 2042, since only the month takes part in the
		/// check. Each month must match its own single-month value.
		/// </summary>
		[Test]
		public void Test01()
		{
			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 1, 1), MonthsOfYear.January),
				"January month test failed.");

			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 2, 1), MonthsOfYear.February),
				"February month test failed.");

			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 3, 1), MonthsOfYear.March),
				"March month test failed.");

			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 4, 1), MonthsOfYear.April),
				"April month test failed.");

			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 5, 1), MonthsOfYear.May),
				"May month test failed.");

			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 6, 1), MonthsOfYear.June),
				"June month test failed.");

			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 7, 1), MonthsOfYear.July),
				"July month test failed.");

			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 8, 1), MonthsOfYear.August),
				"August month test failed.");

			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 9, 1), MonthsOfYear.September),
				"September month test failed.");

			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 10, 1), MonthsOfYear.October),
				"October month test failed.");

			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 11, 1), MonthsOfYear.November),
				"November month test failed.");

			// December gives the highest bit the helper produces, 2048, so this case also covers
			// the widest shift.
			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 12, 1), MonthsOfYear.December),
				"December month test failed.");
		}

		/// <summary>
		/// Every month must match AllMonths, which for this check means it holds all twelve month
		/// bits.
		/// </summary>
		[Test]
		public void Test02()
		{
			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 1, 1), MonthsOfYear.AllMonths),
				"January month test failed.");

			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 2, 1), MonthsOfYear.AllMonths),
				"February month test failed.");

			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 3, 1), MonthsOfYear.AllMonths),
				"March month test failed.");

			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 4, 1), MonthsOfYear.AllMonths),
				"April month test failed.");

			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 5, 1), MonthsOfYear.AllMonths),
				"May month test failed.");

			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 6, 1), MonthsOfYear.AllMonths),
				"June month test failed.");

			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 7, 1), MonthsOfYear.AllMonths),
				"July month test failed.");

			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 8, 1), MonthsOfYear.AllMonths),
				"August month test failed.");

			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 9, 1), MonthsOfYear.AllMonths),
				"September month test failed.");

			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 10, 1), MonthsOfYear.AllMonths),
				"October month test failed.");

			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 11, 1), MonthsOfYear.AllMonths),
				"November month test failed.");

			Assert.IsTrue(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 12, 1), MonthsOfYear.AllMonths),
				"December month test failed.");
		}

		/// <summary>
		/// A month must not match a set holding only another month: January is tried against
		/// February, and the other eleven months against January.
		/// </summary>
		[Test]
		public void Test03()
		{
			// Uses February as the other month here because January would match itself.
			Assert.IsFalse(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 1, 1), MonthsOfYear.February),
				"January month test failed.");

			// From here on, each month from February to December is checked against January alone,
			// whose bit is 1.
			Assert.IsFalse(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 2, 1), MonthsOfYear.January),
				"February month test failed.");

			Assert.IsFalse(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 3, 1), MonthsOfYear.January),
				"March month test failed.");

			Assert.IsFalse(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 4, 1), MonthsOfYear.January),
				"April month test failed.");

			Assert.IsFalse(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 5, 1), MonthsOfYear.January),
				"May month test failed.");

			Assert.IsFalse(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 6, 1), MonthsOfYear.January),
				"June month test failed.");

			Assert.IsFalse(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 7, 1), MonthsOfYear.January),
				"July month test failed.");

			Assert.IsFalse(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 8, 1), MonthsOfYear.January),
				"August month test failed.");

			Assert.IsFalse(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 9, 1), MonthsOfYear.January),
				"September month test failed.");

			Assert.IsFalse(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 10, 1), MonthsOfYear.January),
				"October month test failed.");

			Assert.IsFalse(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 11, 1), MonthsOfYear.January),
				"November month test failed.");

			Assert.IsFalse(
				MonthsOfYearUtility.IsMatch(new DateTime(2042, 12, 1), MonthsOfYear.January),
				"December month test failed.");
		}
	}
}
