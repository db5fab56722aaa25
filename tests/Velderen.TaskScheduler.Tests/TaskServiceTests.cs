using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using System.Threading;
using Velderen.TaskScheduler.Enumerations;
using Velderen.TaskScheduler.Tasks;
using Velderen.TaskScheduler.Triggers;
using Xunit;

namespace Velderen.TaskScheduler.Tests
{
    public class TaskServiceTests
    {
        static Task NewEchoTask(TaskService service, string name, string sleepMs)
        {
            Task task = service.NewTask(name);
            task.AddAction(new EchoAction { Text = "hello", SleepMs = sleepMs });
            return task;
        }

        [Fact]
        public void ManagedHandlerActionRunsOnItsScheduleAndOnDemand()
        {
            var service = new TaskService();
            service.Start();
            try
            {
                Task scheduled = NewEchoTask(service, "scheduled", null);
                scheduled.AddTrigger(new TimeTrigger
                {
                    StartBoundary = DateTime.Now.AddSeconds(1),
                    Repetition = new RepetitionPattern { Interval = TimeSpan.FromSeconds(1) }
                });
                service.NewTask("on-demand").AddAction(new EchoAction { Text = "hello", Addresses = new[] { "a", "b" } });
                service.InitializeNewTasks();

                Assert.True(EchoAction.WaitFor(() => EchoAction.Count(EchoAction.Ended, "scheduled") >= 2, 10000));

                service.RunTask("on-demand", null);
                // the run counts as running until its worker reports Completed, a little after the action ends
                Assert.True(EchoAction.WaitFor(() => EchoAction.Count(EchoAction.Ended, "on-demand") == 1 && service.WorkItemsRunning == 0, 5000));

                Hashtable result = service.RunTaskSynch("on-demand", new Hashtable { { "Caller", "test" } }, 10);
                Assert.Equal("hello", result["Echo"]);
                Assert.Equal("test", result["Caller"]);
                Assert.Equal("on-demand", result["DatumTaskName"]);
                Assert.Null(result["Exception"]);
                var addresses = new XmlSerializer(typeof(string[])).Deserialize(new StringReader((string)result["Subscription"]));
                Assert.Equal(new[] { "a", "b" }, addresses);
            }
            finally
            {
                service.Stop();
            }
        }

        [Fact]
        public void ARestartRunsEachTaskAtItsTriggersNextTime()
        {
            var service = new TaskService();
            service.Start();
            try
            {
                NewEchoTask(service, "soon", null).AddTrigger(new TimeTrigger { StartBoundary = DateTime.Now.AddSeconds(2) });
                NewEchoTask(service, "in-an-hour", null).AddTrigger(new TimeTrigger { StartBoundary = DateTime.Now.AddHours(1) });
                service.InitializeNewTasks();
                service.Stop();
                service.Start();

                Assert.True(EchoAction.WaitFor(() => EchoAction.Count(EchoAction.Ended, "soon") == 1, 5000));
                Assert.False(EchoAction.WaitFor(() => EchoAction.Count(EchoAction.Started, "in-an-hour") > 0, 1000));
            }
            finally
            {
                service.Stop();
            }
        }

        [Fact]
        public void TheTimeoutCheckPassesOverTasksBeforeStartAndTasksRemovedWhileRunning()
        {
            var service = new TaskService();
            MethodInfo check = typeof(TaskService).GetMethod("_checkTimoutableTasks", BindingFlags.NonPublic | BindingFlags.Instance);
            service.AddTimoutAbleTask("not-started");
            check.Invoke(service, new object[] { null });

            service.Start();
            try
            {
                NewEchoTask(service, "removed", "2000").MultipleInstancesPolicy = MultipleInstancesPolicy.IgnoreNewWithTimeOut;
                service.RunTask("removed");
                Assert.True(EchoAction.WaitFor(() => EchoAction.Count(EchoAction.Started, "removed") == 1, 5000));
                service.RunTask("removed");
                service.RemoveTask("removed");
                check.Invoke(service, new object[] { null });
            }
            finally
            {
                service.Stop();
            }
        }

        [Fact]
        public void RunTaskSynchWaitsForTheTaskOrTimesOut()
        {
            var service = new TaskService();
            service.Start();
            try
            {
                NewEchoTask(service, "slow", "3000");
                NewEchoTask(service, "short", "300");

                Hashtable result = service.RunTaskSynch("slow", new Hashtable(), 1);
                Assert.IsType<TimeoutException>(result["Exception"]);
                Assert.Equal(0, EchoAction.Count(EchoAction.Ended, "slow"));

                service.RunTaskSynch("short", 10);
                Assert.Equal(1, EchoAction.Count(EchoAction.Ended, "short"));
            }
            finally
            {
                service.Stop();
            }
        }

        [Theory]
        [InlineData(MultipleInstancesPolicy.IgnoreNew, 1, 1)]
        [InlineData(MultipleInstancesPolicy.IgnoreNewWithTimeOut, 1, 1)]
        [InlineData(MultipleInstancesPolicy.StopExisting, 3, 1)]
        [InlineData(MultipleInstancesPolicy.Parallel, 3, 3)]
        public void MultipleInstancesPolicyDecidesOverlappingRuns(MultipleInstancesPolicy policy, int started, int ended)
        {
            string name = "policy-" + policy;
            var service = new TaskService();
            service.Start();
            try
            {
                NewEchoTask(service, name, "1500").MultipleInstancesPolicy = policy;

                service.RunTask(name);
                Assert.True(EchoAction.WaitFor(() => EchoAction.Count(EchoAction.Started, name) == 1, 5000));
                for (int i = 0; i < 2; i++)
                {
                    service.RunTask(name);
                    Thread.Sleep(300);
                }
                Assert.True(EchoAction.WaitFor(() => EchoAction.Count(EchoAction.Ended, name) == ended, 5000));
                Thread.Sleep(1000);

                Assert.Equal(started, EchoAction.Count(EchoAction.Started, name));
                Assert.Equal(ended, EchoAction.Count(EchoAction.Ended, name));
            }
            finally
            {
                service.Stop();
            }
        }
    }
}
