// Stand-in for the MbUnit test framework (not served): the attributes and asserts that the first
// commit's tests in Velderen.TaskScheduler/src/Enumerations use. A runner finds [TestFixture]
// classes, calls their [Test] methods, and a failed assert throws AssertionException.
using System;

namespace MbUnit.Framework
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class TestFixtureAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public class TestAttribute : Attribute
	{
	}

	public class AssertionException : Exception
	{
		public AssertionException(string message)
			: base(message)
		{
		}
	}

	public static class Assert
	{
		public static void IsTrue(bool condition, string message)
		{
			if (!condition)
				throw new AssertionException(message);
		}

		public static void IsFalse(bool condition, string message)
		{
			if (condition)
				throw new AssertionException(message);
		}
	}
}
