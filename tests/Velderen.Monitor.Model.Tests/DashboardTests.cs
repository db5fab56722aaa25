using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Velderen.Monitor.Model.Events;
using Velderen.Monitor.Model.Events.Database;
using Velderen.Monitor.Model.Events.Network;
using Velderen.Monitor.Model.Events.Script;
using Velderen.Monitor.Model.Rules;
using Xunit;

namespace Velderen.Monitor.Model.Tests
{
    /// <summary>
    /// Packages loaded into the dashboard; the dashboard polls each source with Interval 1 every
    /// other second, and the events go through the rules to the actions.
    /// </summary>
    public class DashboardTests
    {
        const string PackageXml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<MonitorConfig xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">
  <SourceConfigurations>
    <SourceConfiguration xsi:type=""ScriptEventSourceConfiguration"" Enabled=""true"">
      <Id>package-script</Id>
      <ActionRules>
        <ActionRule>
          <Actions>
            <Action xsi:type=""LogAction""><Categories><Category>package</Category></Categories></Action>
          </Actions>
        </ActionRule>
      </ActionRules>
      <Interval>1</Interval>
      <Script>from System.Diagnostics import TraceEventType; EventSource.SendEvent('VERSION', 'Package', TraceEventType.Information, {'n': 1})</Script>
    </SourceConfiguration>
  </SourceConfigurations>
</MonitorConfig>";

        [Fact]
        public void PackageFileLoadsStartsItsSourcesAndReloadsWhenEdited()
        {
            LogCapture log = LogCapture.Instance;
            string file = Path.Combine(Path.GetTempPath(), "monitor-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, PackageXml.Replace("VERSION", "v1"));
            try
            {
                Dashboard.Instance.LoadPackage(file);
                log.WaitFor("package", l => l.Item2.StartsWith("v1"));

                File.WriteAllText(file, PackageXml.Replace("VERSION", "v2"));
                log.WaitFor("package", l => l.Item2.StartsWith("v2"));
                Thread.Sleep(2500);
                Assert.StartsWith("v2", log.Lines("package").Last().Item2);
            }
            finally
            {
                Dashboard.Instance.StopEvents();
                File.Delete(file);
            }
        }

        [Fact]
        public void ScriptEventPassingTheRuleReachesTheLogAction()
        {
            LogCapture log = LogCapture.Instance;
            MonitorConfig config = new MonitorConfig();
            config.SourceConfigurations.Add(new ScriptEventSourceConfiguration
            {
                Id = "disks",
                Interval = 1,
                Script = "from System.Diagnostics import TraceEventType\n" +
                         "EventSource.SendEvent('disk C low', 'Disk', TraceEventType.Warning, {'free': 5})\n" +
                         "EventSource.SendEvent('disk D fine', 'Disk', TraceEventType.Warning, {'free': 50})\n",
                ActionRules = Rules.LogTo("disks", new ScriptRule { Expression = "EventData['free'] < 10" })
            });

            Dashboard.Instance.LoadPackage(config);
            try
            {
                Tuple<TraceEventType, string> line = log.WaitFor("disks", l => true);
                Assert.Equal(TraceEventType.Warning, line.Item1);
                Assert.Contains("free: 5", line.Item2);
                Thread.Sleep(2500);
                Assert.True(log.Lines("disks").Count > 1);
                Assert.All(log.Lines("disks"), l => Assert.StartsWith("disk C low", l.Item2));
            }
            finally
            {
                Dashboard.Instance.StopEvents();
            }
        }

        [Fact]
        public void RelaunchCheckChecksAScriptSourceThatIsNotPolled()
        {
            LogCapture log = LogCapture.Instance;
            MonitorConfig config = new MonitorConfig();
            config.SourceConfigurations.Add(new ScriptEventSourceConfiguration
            {
                Id = "relaunched",
                Script = "from System.Diagnostics import TraceEventType; EventSource.SendEvent('checked', 'Script', TraceEventType.Information, {'n': 1})",
                ActionRules = Rules.LogTo("relaunched")
            });

            Dashboard.Instance.LoadPackage(config);
            try
            {
                Dashboard.Instance.RelaunchCheck("relaunched");
                Assert.StartsWith("checked", log.WaitFor("relaunched", l => true, 5).Item2);
            }
            finally
            {
                Dashboard.Instance.StopEvents();
            }
        }

        [Fact]
        public void CounterSourceWithoutConfigurationIsSkippedAndTheOthersStart()
        {
            LogCapture log = LogCapture.Instance;
            MonitorConfig config = new MonitorConfig();
            config.SourceConfigurations.Add(new PcEventSourceConfiguration { Id = "counter", Interval = 1 });
            config.SourceConfigurations.Add(new ScriptEventSourceConfiguration
            {
                Id = "beside-counter",
                Interval = 1,
                Script = "from System.Diagnostics import TraceEventType; EventSource.SendEvent('still running', 'Script', TraceEventType.Information, {'n': 1})",
                ActionRules = Rules.LogTo("beside-counter")
            });

            Dashboard.Instance.LoadPackage(config);
            try
            {
                Assert.StartsWith("still running", log.WaitFor("beside-counter", l => true).Item2);
            }
            finally
            {
                Dashboard.Instance.StopEvents();
            }
        }

        [Fact]
        public void WebCheckReportsAnHttpServerUpThenDown()
        {
            LogCapture log = LogCapture.Instance;
            int port = FreePort();
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            Thread serving = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = server.GetContext();
                        byte[] body = System.Text.Encoding.ASCII.GetBytes("OK");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            });
            serving.IsBackground = true;
            serving.Start();

            MonitorConfig config = new MonitorConfig();
            config.SourceConfigurations.Add(new WebCheckConfiguration
            {
                Id = "web",
                Url = "127.0.0.1",
                Port = port,
                Retries = 1,
                Timeout = 3000,
                Interval = 1,
                ActionRules = Rules.LogTo("web")
            });
            Dashboard.Instance.LoadPackage(config);
            try
            {
                Tuple<TraceEventType, string> up = log.WaitFor("web", l => true);
                Assert.Equal(TraceEventType.Information, up.Item1);
                Assert.StartsWith("Web site is available.", up.Item2);

                server.Close();
                Tuple<TraceEventType, string> down = log.WaitFor("web", l => l.Item1 != TraceEventType.Information);
                Assert.Equal(TraceEventType.Error, down.Item1);
                Assert.StartsWith("Web site cannot be accessed.", down.Item2);
            }
            finally
            {
                Dashboard.Instance.StopEvents();
                server.Close();
            }
        }

        [Fact]
        public void DatabaseQuerySourceSendsEachRowOfALocalSqliteDatabase()
        {
            string file = Path.Combine(Path.GetTempPath(), "monitor-" + Guid.NewGuid().ToString("N") + ".db");
            string connectionString = "Data Source=" + file;
            var factory = System.Data.Common.DbProviderFactories.GetFactory("Mono.Data.Sqlite");
            using (var connection = factory.CreateConnection())
            {
                connection.ConnectionString = connectionString;
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = "CREATE TABLE disks (name TEXT, free INTEGER); INSERT INTO disks VALUES ('C', 5); INSERT INTO disks VALUES ('D', 50);";
                command.ExecuteNonQuery();
            }

            Seen.Clear();
            MonitorConfig config = new MonitorConfig();
            config.SourceConfigurations.Add(new DBQueryEventSourceConfiguration
            {
                Id = "db",
                ProviderName = "Mono.Data.Sqlite",
                ConnectionString = connectionString,
                Query = "SELECT name, free FROM disks ORDER BY name",
                MaxResults = 0,
                // A check is started every Interval + 1 seconds even if the previous one is still
                // running, and two checks of this source at once break each other on its shared
                // command. The first check is slow (its first script action starts the script
                // engine, about 2 s under load), so it is given 6 s before the next one.
                Interval = 5,
                ActionRules = Rules.RecordEventData()
            });
            Dashboard.Instance.LoadPackage(config);
            try
            {
                var rows = Seen.WaitFor(2).Cast<IDictionary>().Take(2).ToList();
                Assert.Equal(new object[] { "C", "D" }, rows.Select(r => r["name"]).ToArray());
                Assert.Equal(5L, Convert.ToInt64(rows[0]["free"]));
                Assert.Equal("DBCheck", rows[0]["EventClass"]);
            }
            finally
            {
                Dashboard.Instance.StopEvents();
                File.Delete(file);
            }
        }

        [Fact]
        public void OracleSourcesArePolledAtTheirConfiguredInterval()
        {
            Assert.Equal(5, new DBEventSourceConfiguration { Interval = 5 }.GetEventSource().Interval);
            Assert.Equal(5, new OracleSpaceMonitorConfiguration { Interval = 5 }.GetEventSource().Interval);
        }

        [Fact]
        public void EventLogSourceTurnsWrittenEntriesIntoEvents()
        {
            string logDir = Path.Combine(Path.GetTempPath(), "monitor-eventlog-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + logDir);
            try
            {
                EventLog.CreateEventSource("MonitorTestSource", "MonitorTestLog");
                LogCapture log = LogCapture.Instance;
                MonitorConfig config = new MonitorConfig();
                config.SourceConfigurations.Add(new EventLogSourceConfiguration
                {
                    Id = "eventlog",
                    Source = "MonitorTestLog",
                    ActionRules = Rules.LogTo("eventlog")
                });
                Dashboard.Instance.LoadPackage(config);
                try
                {
                    EventLog.WriteEntry("MonitorTestSource", "disk failure", EventLogEntryType.Error);
                    Tuple<TraceEventType, string> line = log.WaitFor("eventlog", l => true);
                    Assert.Equal(TraceEventType.Error, line.Item1);
                    Assert.Equal("disk failure", line.Item2);
                }
                finally
                {
                    Dashboard.Instance.StopEvents();
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                Directory.Delete(logDir, true);
            }
        }

        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
