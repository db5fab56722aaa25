using System.Collections;
using System.Collections.Generic;
using System.IO;
using Velderen.TaskScheduler;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Providers;
using Velderen.TaskScheduler.Tasks;
using Xunit;

namespace Velderen.Common.LogParser.Tests
{
    /// <summary>
    /// A point-of-sale task as the scheduler runs it: it takes its settings from its task file.
    /// </summary>
    public class PdvCheckTask : MonitorPdvTask
    {
        /// <summary>
        /// Fills the properties from the task file's action settings, then records them joined by
        /// "|" so the test can compare them as one string.
        /// </summary>
        public override void FireAction(ActionContext context)
        {
            FillProperties(this, context);
            // Join calls ToString on each value, so a bool property comes out as "True" or
            // "False".
            context.Properties["Filled"] = string.Join("|", UrlMonitorPdv, SQL_Istanza, SQL_Database, SQL_Username, SQL_Password, SQL_LeggiParametriDaConfig);
        }
    }

    public class MonitorPdvTaskTests
    {
        const string TaskFile =
@"<?xml version=""1.0"" encoding=""utf-8""?>
<ArrayOfTask>
  <Task version=""1.2"">
    <RegistrationInfo xmlns=""http://schemas.microsoft.com/windows/2004/02/mit/task""><Name>PdvCheck</Name></RegistrationInfo>
    <Actions xmlns=""http://schemas.microsoft.com/windows/2004/02/mit/task"">
      <ManagedHandler id=""a1""><Name>PdvCheck</Name>
        <TypeName>Velderen.Common.LogParser.Tests.PdvCheckTask, Velderen.Common.LogParser.Tests</TypeName>
        <Properties>
          <Value name=""UrlMonitorPdv"">http://127.0.0.1:8080/pdv</Value>
          <Value name=""SQL_Istanza"">127.0.0.1\SQLEXPRESS</Value>
          <Value name=""SQL_Database"">Casse</Value>
          <Value name=""SQL_Username"">monitor</Value>
          <Value name=""SQL_Password"">secret</Value>
          <Value name=""SQL_LeggiParametriDaConfig"">true</Value>
        </Properties>
      </ManagedHandler>
    </Actions>
  </Task>
</ArrayOfTask>";

        [Fact]
        public void FillPropertiesTakesTheActionSettingsOfTheTaskFile()
        {
            // A new file name on each run, so runs never share a task file.
            var provider = new XmlTaskServiceProvider { FileName = Path.Combine(Path.GetTempPath(), "pdv-tasks-" + System.Guid.NewGuid().ToString("N") + ".xml") };
            File.WriteAllText(provider.FileName, TaskFile);
            var service = new TaskService();
            service.Start();
            try
            {
                // Tasks are registered after Start and initialized only once all are registered.
                foreach (Task task in provider.LoadTasks())
                    service.RegisterTask(task);
                service.InitializeNewTasks();

                // The task is found by the Name in RegistrationInfo. The action type is created
                // from TypeName, which must stay the assembly-qualified name of PdvCheckTask.
                Hashtable result = service.RunTaskSynch("PdvCheck", new Hashtable(), 10);

                // A null "Exception" entry means the action ran without throwing.
                Assert.Null(result["Exception"]);
                // The file's "true" comes back as "True", so FillProperties converted it to a
                // bool.
                Assert.Equal(@"http://127.0.0.1:8080/pdv|127.0.0.1\SQLEXPRESS|Casse|monitor|secret|True", result["Filled"]);
            }
            finally
            {
                service.Stop();
                File.Delete(provider.FileName);
            }
        }
    }
}
