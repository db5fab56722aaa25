using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Velderen.LORVENIA.Common.ServerTests
{
    /// <summary>
    /// The updater service (its stand-in on port 1985, the port the action names) and the auto-updater,
    /// from the agent's tasks.
    /// </summary>
    [Collection("agent")]
    public class UpdateActionTests
    {
        readonly AgentFixture agent;

        public UpdateActionTests(AgentFixture agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void ForceUpdateActionHasTheUpdaterServiceFetchTheUpdate()
        {
            string source = Path.Combine(Path.GetTempPath(), "updates-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(source, "lib"));
            File.WriteAllText(Path.Combine(source, "lib", "new.dll"), "v2");
            var output = new StringBuilder();
            var updater = Process.Start(new ProcessStartInfo("mono",
                "UpdaterService.exe --source \"" + source + "\" --target \"" + agent.In("files") + "\"")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // Output events arrive on another thread, so every access to the builder takes its
            // lock.
            updater.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            updater.BeginOutputReadLine();
            Func<string, bool> printed = text => { lock (output) return output.ToString().Contains(text); };
            try
            {
                // The task runs only after the service reports it started, so the request cannot
                // arrive before the service listens.
                Assert.True(SpinWait.SpinUntil(() => printed("Updater service started."), 30000), "the updater service did not start");

                Hashtable result = agent.Run("ForceUpdate");

                Assert.Null(result["Exception"]);
                Assert.Equal("v2", File.ReadAllText(agent.In("files", "lib", "new.dll")));
                // The service's log can lag the task's return, hence a wait of up to 10 s rather
                // than one check.
                Assert.True(SpinWait.SpinUntil(() => printed("Update property DatumTaskName = ForceUpdate"), 10000));
            }
            finally
            {
                // An empty line on standard input is sent to end the updater service. After 10 s
                // it is killed, and only then are its folders deleted.
                updater.StandardInput.WriteLine();
                if (!updater.WaitForExit(10000))
                    updater.Kill();
                Directory.Delete(source, true);
                if (Directory.Exists(agent.In("files")))
                    Directory.Delete(agent.In("files"), true);
            }
        }

        [Fact]
        public void UpdateAgentActionHandsTheWaitingFilesToTheAutoUpdater()
        {
            const string updaterName = "Velderen.LORVENIA.DatumAgentAutoUpdater.exe";
            Directory.CreateDirectory(agent.In("AgentAutoUpdater"));
            // Overwriting lets a rerun on the same agent folder copy the executable again.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, updaterName), agent.In("AgentAutoUpdater", updaterName), true);
            Directory.CreateDirectory(agent.In("files", "lib"));
            File.WriteAllText(agent.In("files", "lib", "patch.txt"), "v2");

            Hashtable result = agent.Run("UpdateAgent");

            Assert.Null(result["Exception"]);
            Assert.Equal("v2", File.ReadAllText(agent.In("lib", "patch.txt")));
            Assert.Empty(Directory.GetFiles(agent.In("files"), "*", SearchOption.AllDirectories));
        }
    }
}
