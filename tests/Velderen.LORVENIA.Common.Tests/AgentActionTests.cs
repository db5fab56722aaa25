using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Velderen.Communications;
using Velderen.Communications.Properties;
using Velderen.Datum.Encryption;
using Xunit;
using static Velderen.LORVENIA.Common.Tests.TaskHost;

namespace Velderen.LORVENIA.Common.Tests
{
    /// <summary>
    /// Scripts, processes, the agent's own tasks, events and telnet.
    /// </summary>
    public class AgentActionTests : HostTest
    {
        [Fact]
        public void ExecuteScriptActionRunsThePythonScriptOnTheTaskContext()
        {
            string script = "|Greeting|hello|\ncontext.Properties['Answer'] = context.Properties['Greeting'] + ' ' + context.Properties['DatumTaskName']";

            Hashtable result = RunOne(Dir, TaskFile1("ExecuteScriptAction", "Script", script), "T");

            Assert.Null(result["Exception"]);
            Assert.Equal("hello", result["Greeting"]);
            Assert.Equal("hello T", result["Answer"]);
            Assert.True(result.ContainsKey("output"));
        }

        [Fact]
        public void ExecuteProcessActionRunsTheProgramInItsFolder()
        {
            string job = Touch("jobs/job.sh", "#!/bin/sh\npwd > ../pwd.txt\n");
            Process.Start("chmod", "+x " + job).WaitForExit();

            RunOne(Dir, TaskFile1("ExecuteProcessAction", "ProcessName", job), "T");

            Assert.Equal(In("jobs"), File.ReadAllText(In("pwd.txt")).Trim());
        }

        [Fact]
        public void ExecuteProcessWithSchedulerActionCreatesTheScheduledTaskAndRunsIt()
        {
            string output = In("ran.txt");

            Hashtable result = RunOne(Dir, TaskFile1("ExecuteProcessWithSchedulerAction", "ProcessName", "/bin/sh",
                "Arguments", "-c \"pwd > " + output + "\"", "RunningPath", Dir, "ScheduledTaskName", "Nightly",
                "DeleteAndCreate", "true", "ExecuteImmediate", "true"), "T");

            Assert.Null(result["Exception"]);
            Assert.True(SpinWait.SpinUntil(() => File.Exists(output) && File.ReadAllText(output).Trim() == Dir, 10000));
        }

        [Fact]
        public void TestTimeOutActionHoldsTheTaskUntilTheCallerTimesOut()
        {
            var results = Run(Dir, TaskFile(
                Task("Short", Action("TestTimeOutAction", "TimeInSeconds", "1")),
                Task("Long", Action("TestTimeOutAction", "TimeInSeconds", "5"))), null, 3, "Short", "Long");

            Assert.Null(results["Short"]["Exception"]);
            Assert.StartsWith("System.TimeoutException", (string)results["Long"]["Exception"]);
        }

        [Fact]
        public void RemoveInitializationTaskActionRemovesTheInitializationTask()
        {
            Run(Dir, TaskFile(
                Task("InfrastructureConfigurationTask", Action("RemoveInitializationTaskAction")),
                Task("Other", Action("TestTimeOutAction"))), null, 30, "&InfrastructureConfigurationTask");

            Assert.Equal(new[] { "Other" }, RegisteredTasks(Dir));
        }

        [Fact]
        public void GenerateWMIEventActionFiresTheEventIntoTheLog()
        {
            Hashtable result = RunOne(Dir, TaskFile1("GenerateWMIEventAction", "Message", "disk almost full", "Tag", "disk", "SeverityLevel", "Warning"), "T");

            Assert.Null(result["Exception"]);
            string log = File.ReadAllText(In("agent.log"));
            Assert.Contains("WMI event", log);
            Assert.Contains("Message: disk almost full", log);
            Assert.Contains("Tag: disk", log);
        }

        [Fact]
        public void WebApiDownloadServiceStoppedDuringACheckStartsNoOtherUntilStartedAgain()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var authority = new HttpListener();
            authority.Prefixes.Add(url + "/");
            authority.Start();
            Settings.Default["NodePassword"] = AES_256.EncryptString("node1-secret");
            Settings.Default["AuthorityIdentityServerUrl"] = url;
            Settings.Default["WebApiProtocolTimeoutMillisec"] = 300;
            WebApiDownloadService.Configure(new Node { Name = "NODE1" });
            try
            {
                WebApiDownloadService.Instance.Start();
                HttpListenerContext tokenRequest = authority.GetContext();
                WebApiDownloadService.Instance.Stop();
                tokenRequest.Response.StatusCode = 500;
                tokenRequest.Response.Close();

                var next = authority.GetContextAsync();
                Assert.False(next.Wait(2000));
                WebApiDownloadService.Instance.Start();
                Assert.True(next.Wait(5000));
            }
            finally
            {
                WebApiDownloadService.Instance.Stop();
                authority.Close();
            }
        }

        [Fact]
        public void ExecuteRemoteTelnetActionLogsInAndCollectsTheReplies()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string seen = null;
            var server = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream()))
                using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true })
                {
                    writer.Write("login: ");
                    string user = reader.ReadLine();
                    writer.Write("password: ");
                    string password = reader.ReadLine();
                    writer.Write("welcome " + user + "\r\n$ ");
                    seen = user + "/" + password;
                    string command;
                    while ((command = reader.ReadLine()) != null)
                        writer.Write("ran " + command + "\r\n$ ");
                }
            });
            server.Start();

            Hashtable result = RunOne(Dir, TaskFile1("ExecuteRemoteTelnetAction", "Hostname", "127.0.0.1",
                "Port", ((IPEndPoint)listener.LocalEndpoint).Port.ToString(), "User", "agent", "Password", "secret",
                "Timeout", "5", "Commands", "uptime\ndf -h"), "T");
            listener.Stop();

            string output = (string)result["output"];
            Assert.Equal("agent/secret", seen);
            Assert.Contains("welcome agent", output);
            Assert.Contains("ran uptime", output);
            Assert.Contains("ran df -h", output);
        }

        [Fact]
        public void ExecuteRemoteTelnetActionWaitsTheTimeoutForASlowReply()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var server = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream()))
                using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true })
                {
                    writer.Write("login: ");
                    reader.ReadLine();
                    writer.Write("$ ");
                    reader.ReadLine();
                    Thread.Sleep(2000);
                    writer.Write("report ready\r\n$ ");
                    reader.ReadLine();
                }
            });
            server.Start();

            Hashtable result = RunOne(Dir, TaskFile1("ExecuteRemoteTelnetAction", "Hostname", "127.0.0.1",
                "Port", ((IPEndPoint)listener.LocalEndpoint).Port.ToString(), "User", "agent",
                "Timeout", "10", "Commands", "report"), "T");
            listener.Stop();

            Assert.Contains("report ready", (string)result["output"]);
        }
    }
}
