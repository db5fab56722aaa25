using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;

namespace Velderen.Monitor.Tests
{
    /// <summary>
    /// A monitor program installed in a folder of its own (a copy of its build output, with the config file
    /// and package the test gives) and run with mono in the console, as a user starts it by hand.
    /// </summary>
    public sealed class MonitorProcess : IDisposable
    {
        /// <summary>
        /// Output handlers add to this list from other threads, so every access takes the lock.
        /// </summary>
        private readonly List<string> lines = new List<string>();
        private readonly string exe;
        private Process process;

        public string Folder { get; private set; }

        /// <param name="part">The part's folder, e.g. Velderen.Monitor.Server.</param>
        /// <param name="exe">The program, e.g. MonitorServer.exe.</param>
        /// <param name="editConfig">Changes to the shipped config file.</param>
        /// <param name="package">The package file (monitor.xml).</param>
        public MonitorProcess(string part, string exe, Action<XmlDocument> editConfig, string package)
        {
            this.exe = exe;
            // tests/<name>/bin/<Configuration>/net48/
            DirectoryInfo output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string configuration = output.Parent.Name;
            string built = Path.Combine(output.Parent.Parent.Parent.Parent.Parent.FullName, part, "bin", configuration, "net48");

            // A new Guid for each instance keeps parallel or left-over runs out of each other's
            // folders.
            Folder = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(exe) + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // Only top-level files are copied; subfolders of the build output are not.
            foreach (string file in Directory.GetFiles(built))
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));

            XmlDocument config = new XmlDocument();
            // The config file must be in the build output, or Load throws.
            config.Load(Path.Combine(Folder, exe + ".config"));
            editConfig(config);
            config.Save(Path.Combine(Folder, exe + ".config"));
            File.WriteAllText(Path.Combine(Folder, "monitor.xml"), package);
        }

        public void Start()
        {
            // Clearing the list stops WaitFor after a restart from matching lines printed by the
            // previous run.
            lock (lines) lines.Clear();
            ProcessStartInfo info = new ProcessStartInfo("mono", exe + " --console")
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            process = Process.Start(info);
            // No events arrive before BeginOutputReadLine, so attaching the handlers after Start
            // loses no lines.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Startup under mono gets 60 seconds, twice the usual wait.
            WaitFor(l => l.Contains("started. Press Enter to stop."), 60);
        }

        /// <summary>
        /// Enter, as a user stops it.
        /// </summary>
        public void Stop()
        {
            if (process == null) return;
            process.StandardInput.WriteLine();
            // The process gets 30 seconds to exit after Enter, then it is killed.
            if (!process.WaitForExit(30000))
                process.Kill();
            // The untimed wait lets the async output handlers finish, so no line arrives after
            // Stop returns.
            process.WaitForExit();
            process.Dispose();
            // Setting the field to null makes a second Stop, including the one from Dispose, do
            // nothing.
            process = null;
        }

        public List<string> Lines(Func<string, bool> test)
        {
            lock (lines) return lines.Where(test).ToList();
        }

        public string WaitFor(Func<string, bool> test, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                string line = Lines(test).FirstOrDefault();
                if (line != null) return line;
                Thread.Sleep(200);
            }
            // Only the last 40 lines go into the message, to keep it readable.
            lock (lines) throw new TimeoutException(exe + " printed no such line:\n" + string.Join("\n", lines.Skip(Math.Max(0, lines.Count - 40))));
        }

        public void Dispose()
        {
            Stop();
            // A folder that still has files in use is left behind. Other exceptions propagate.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a port. It is released before returning, so another
            // process can still take it before the server binds.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The Monitor Server on the port, with a package that logs every agent event in the category Agents.
        /// </summary>
        public static MonitorProcess Server(int port)
        {
            // The XPath must match the remoting channel's port attribute, or Value is set on null
            // and throws. Id ".*" makes the rule apply to every agent.
            return new MonitorProcess("Velderen.Monitor.Server", "MonitorServer.exe",
                config => config.SelectSingleNode("//system.runtime.remoting//channel/@port").Value = port.ToString(),
                @"<MonitorConfig xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""><SourceConfigurations>
  <SourceConfiguration xsi:type=""RemoteEventSourceConfiguration"" Enabled=""true""><Id>.*</Id>
    <ActionRules><ActionRule><Actions><Action xsi:type=""LogAction""><Categories><Category>Agents</Category></Categories></Action></Actions></ActionRule></ActionRules>
  </SourceConfiguration>
</SourceConfigurations></MonitorConfig>");
        }
    }
}
