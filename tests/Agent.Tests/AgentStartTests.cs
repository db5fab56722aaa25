using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Velderen.Communications;
using Velderen.LORVENIA.Common;
using Xunit;

namespace Velderen.LORVENIA.Windows.AgentService.Tests
{
    public class AgentStartTests
    {
        [Fact]
        public void TheAgentComesUpAndRunsATaskForARemoteCaller()
        {
            // The agent's files, as built beside this test, in a folder of its own; its remoting port and
            // the directory's (where nothing listens) are free ports.
            string dir = Path.Combine(Path.GetTempPath(), "datum-agent-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            int port = FreePort();
            // The search strings must match the shipped config text exactly. When they don't,
            // Replace changes nothing and the agent keeps ports 1971 and 8085.
            Replace(Path.Combine(dir, "remoting.config"), "port=\"1971\"", "port=\"" + port + "\"");
            Replace(Path.Combine(dir, "Agent.exe.config"), "127.0.0.1:8085", "127.0.0.1:" + FreePort());
            string report = Path.Combine(dir, "inbox", "report.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(report));
            File.WriteAllText(report, "report");

            var start = new ProcessStartInfo("mono", "--debug Agent.exe --console")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process agent = Process.Start(start))
            {
                var started = new ManualResetEvent(false);
                // The handler is attached before BeginOutputReadLine, so the start line cannot
                // arrive before anyone is listening.
                agent.OutputDataReceived += (sender, e) => { if (e.Data != null && e.Data.StartsWith("DATUM Agent started")) started.Set(); };
                agent.BeginOutputReadLine();
                // Stderr is drained too, so a full error pipe cannot stall the agent.
                agent.BeginErrorReadLine();
                try
                {
                    Assert.True(started.WaitOne(60000), "the agent did not start");

                    var node = new Node { Name = "NODE1", IPAddress = "127.0.0.1", Port = port };
                    // Task ids are sorted, so the check does not depend on the order the agent
                    // lists them in.
                    Assert.Equal(new[] { "ArchiveInbox", "CommunicationRefreshTask", "DicomProviderLoadTasks", "PingNodes" },
                        RuntimeService.GetNodeProxy(node).GetTasks().Select(t => t.TaskId).OrderBy(n => n));
                    Hashtable result = RuntimeService.RunTaskSynch(node, "ArchiveInbox", new Hashtable { { "FileNames", new[] { report } } }, 30);

                    string archived = Path.Combine(dir, "inbox", "archive", "report.txt");
                    Assert.Equal(new[] { archived }, (string[])result["FileNames"]);
                    Assert.Equal("report", File.ReadAllText(archived));
                }
                finally
                {
                    // An empty line on standard input stops the console agent, and a clean stop
                    // must end with exit code 0.
                    agent.StandardInput.WriteLine();
                    Assert.True(agent.WaitForExit(30000), "the agent did not stop");
                }
                Assert.Equal(0, agent.ExitCode);
            }
            Directory.Delete(dir, true);
        }

        static void Replace(string file, string text, string by)
        {
            File.WriteAllText(file, File.ReadAllText(file).Replace(text, by));
        }

        static int FreePort()
        {
            // Port 0 lets the system pick a free port. Stopping the listener releases it for the
            // agent.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
