using System;
using System.Collections.Generic;
using System.Reflection;
using MbUnit.Framework;
using Velderen.TaskScheduler;
using Xunit;

namespace Velderen.TaskScheduler.Tests
{
    /// <summary>
    /// Runs the first commit's MbUnit tests (the [TestFixture] classes built into the library).
    /// </summary>
    public class FirstCommitTests
    {
        /// <summary>
        /// Yields names rather than Type or MethodInfo, so xUnit can serialize each case and list
        /// it as its own test. Only public [Test] methods of [TestFixture] types are picked.
        /// </summary>
        public static IEnumerable<object[]> MbUnitTests()
        {
            foreach (Type type in typeof(TaskService).Assembly.GetTypes())
            {
                if (!type.IsDefined(typeof(TestFixtureAttribute), false))
                    continue;
                foreach (MethodInfo method in type.GetMethods())
                {
                    if (method.IsDefined(typeof(TestAttribute), false))
                        yield return new object[] { type.Name, method.Name };
                }
            }
        }

        [Theory]
        [MemberData(nameof(MbUnitTests))]
        public void MbUnitTestPasses(string fixture, string test)
        {
            // Array.Find takes the first type with this simple name, so fixture names must be
            // unique in the assembly.
            Type type = Array.Find(typeof(TaskService).Assembly.GetTypes(), t => t.Name == fixture);
            try
            {
                // Only the test method runs, on a new instance; no other fixture method is called.
                type.GetMethod(test).Invoke(Activator.CreateInstance(type), null);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the inner exception, so the failure reports the MbUnit assertion rather
                // than the reflection wrapper.
                throw e.InnerException;
            }
        }
    }
}
