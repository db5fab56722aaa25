using System.Collections.Generic;
using System.IO;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Enumerations;
using Velderen.TaskScheduler.Providers;
using Velderen.TaskScheduler.Schedules;
using Velderen.TaskScheduler.Tasks;
using Velderen.TaskScheduler.Triggers;
using Xunit;

namespace Velderen.TaskScheduler.Tests
{
    public class XmlTaskServiceProviderTests
    {
        /// <summary>
        /// Only the children of Task are in the Task Scheduler namespace; Task carries the flow
        /// attributes, and Subscription holds escaped XML as text.
        /// </summary>
        const string TaskFile =
@"<?xml version=""1.0"" encoding=""utf-8""?>
<ArrayOfTask>
  <Task version=""1.2"" FlowId=""flow-1"" FlowName=""Demo"">
    <RegistrationInfo xmlns=""http://schemas.microsoft.com/windows/2004/02/mit/task""><Name>CleanTemp</Name></RegistrationInfo>
    <Triggers xmlns=""http://schemas.microsoft.com/windows/2004/02/mit/task"">
      <TimeTrigger id=""t1""><StartBoundary>2024-01-01T08:00:00</StartBoundary>
        <Repetition><Interval>PT10M</Interval></Repetition></TimeTrigger>
      <CalendarTrigger id=""c1""><StartBoundary>2024-01-01T02:30:00</StartBoundary>
        <ScheduleByWeek><WeeksInterval>1</WeeksInterval><DaysOfWeek><Monday /><Friday /></DaysOfWeek></ScheduleByWeek>
      </CalendarTrigger>
    </Triggers>
    <Settings xmlns=""http://schemas.microsoft.com/windows/2004/02/mit/task"">
      <MultipleInstancesPolicy>StopExisting</MultipleInstancesPolicy><ExecutionTimeLimit>PT1H</ExecutionTimeLimit></Settings>
    <Actions xmlns=""http://schemas.microsoft.com/windows/2004/02/mit/task"">
      <ManagedHandler id=""a1""><Name>Echo</Name>
        <TypeName>Velderen.TaskScheduler.Tests.EchoAction, Velderen.TaskScheduler.Tests</TypeName>
        <Properties><Value name=""Text"">hello</Value><Value name=""SleepMs"">10</Value></Properties>
        <Subscription>&lt;ArrayOfString /&gt;</Subscription>
      </ManagedHandler>
    </Actions>
  </Task>
</ArrayOfTask>";

        [Fact]
        public void TaskFileIsReadAndWrittenBack()
        {
            // Initialize (as TaskProviderUtil calls it) rebases filePath on the entry assembly's
            // folder, and a test host has no entry assembly: the file is named directly here.
            var provider = new XmlTaskServiceProvider { FileName = Path.Combine(Path.GetTempPath(), "velderen-tasks.xml") };
            File.WriteAllText(provider.FileName, TaskFile);

            List<Task> tasks = provider.LoadTasks();

            Task task = Assert.Single(tasks);
            Assert.Equal("CleanTemp", task.Name);
            Assert.Equal("flow-1", task.FlowId);
            Assert.Equal(MultipleInstancesPolicy.StopExisting, task.MultipleInstancesPolicy);
            // PT10M is an ISO 8601 duration of ten minutes.
            Assert.Equal(System.TimeSpan.FromMinutes(10), Assert.IsType<TimeTrigger>(task.Triggers.Triggers[0]).Repetition.Interval);
            var weekly = Assert.IsType<WeeklySchedule>(Assert.IsType<CalendarTrigger>(task.Triggers.Triggers[1]).Schedule);
            Assert.Equal(DaysOfWeek.Monday | DaysOfWeek.Friday, weekly.DaysOfWeek.DaysOfWeek);
            var action = Assert.IsType<ManagedHandlerDefinition>(Assert.Single(task.Actions.Actions));
            Assert.Equal("hello", action.Properties["Text"]);
            // The escaped text comes back unescaped.
            Assert.Equal("<ArrayOfString />", action.Subscription);

            // Captured before saving; an equal XmlText after saving and reloading shows that the
            // round trip loses nothing.
            string xml = task.XmlText;
            provider.SaveTasks(tasks);
            Assert.Equal(xml, Assert.Single(provider.LoadTasks()).XmlText);
        }
    }
}
