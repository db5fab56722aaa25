using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Threading;
using MySqlConnector;
using Velderen.Communications;
using Velderen.LORVENIA.Common;
using Xunit;

namespace Velderen.LORVENIA.Common.ServerTests
{
    /// <summary>
    /// A MariaDB server of its own (data folder made here, free port on 127.0.0.1) holding DicomDB made from
    /// the schema file the way the README says, with the user the agent's connection string names.
    /// </summary>
    public sealed class DicomDbServer : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "dicomdb-" + Guid.NewGuid().ToString("N"));
        public readonly int Port = AgentFixture.FreePort();
        readonly Process server;

        public string ConnectionString => "Server=127.0.0.1;Port=" + Port + ";Database=DicomDB;User ID=dicom;Password=dicom";

        string Socket => Path.Combine(Folder, "mysqld.sock");

        public DicomDbServer()
        {
            string data = Path.Combine(Folder, "data");
            Directory.CreateDirectory(data);
            string user = Environment.UserName;
            Run("mariadb-install-db", "--no-defaults --datadir=" + data + " --user=" + user + " --skip-test-db", null);
            server = Process.Start(new ProcessStartInfo(File.Exists("/usr/sbin/mariadbd") ? "/usr/sbin/mariadbd" : "mariadbd",
                "--no-defaults --datadir=" + data + " --user=" + user + " --bind-address=127.0.0.1 --port=" + Port
                + " --socket=" + Socket + " --pid-file=" + Path.Combine(Folder, "mysqld.pid") + " --log-error=" + Path.Combine(Folder, "error.log"))
            { UseShellExecute = false });
            Assert.True(SpinWait.SpinUntil(() => File.Exists(Socket) && Accepts(Port), 60000), "MariaDB did not start");
            Run("mariadb", "--no-defaults --socket=" + Socket + " -u " + user, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DicomDB.sql")));
            Run("mariadb", "--no-defaults --socket=" + Socket + " -u " + user,
                "CREATE USER 'dicom'@'127.0.0.1' IDENTIFIED BY 'dicom'; GRANT ALL ON DicomDB.* TO 'dicom'@'127.0.0.1';");
        }

        /// <summary>
        /// Empties the tables, so that each test sees only its own rows.
        /// </summary>
        public void Clear()
        {
            foreach (string table in new[] { "FlowInstances", "Transfers", "Tasks", "Log" })
                Execute("TRUNCATE TABLE " + table);
        }

        public void Execute(string sql, params object[] values)
        {
            using (var connection = new MySqlConnection(ConnectionString))
            using (MySqlCommand command = Command(connection, sql, values))
                command.ExecuteNonQuery();
        }

        /// <summary>
        /// The first column of every row, as text.
        /// </summary>
        public List<string> Column(string sql, params object[] values)
        {
            var column = new List<string>();
            using (var connection = new MySqlConnection(ConnectionString))
            using (MySqlCommand command = Command(connection, sql, values))
            using (MySqlDataReader reader = command.ExecuteReader())
                while (reader.Read())
                    column.Add(Convert.ToString(reader.GetValue(0)));
            return column;
        }

        /// <summary>
        /// A command on an open connection with the values bound to @p0, @p1 ...
        /// </summary>
        static MySqlCommand Command(MySqlConnection connection, string sql, object[] values)
        {
            connection.Open();
            var command = new MySqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i]);
            return command;
        }

        static bool Accepts(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        static void Run(string program, string arguments, string input)
        {
            var start = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                if (input != null)
                    process.StandardInput.Write(input);
                process.StandardInput.Close();
                Assert.True(process.WaitForExit(120000), program + " did not end");
                Assert.True(process.ExitCode == 0, program + " failed: " + error.Result + output.Result);
            }
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit(30000);
            server.Dispose();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// The agent (023) as built beside these tests, in a folder of its own, with DicomDB on its own MariaDB and
    /// the task file of these tests; its remoting port is a free one and its directory (where nothing listens)
    /// another. Tasks are run on it over remoting as another program would.
    /// </summary>
    public sealed class AgentFixture : IDisposable
    {
        public readonly DicomDbServer Db = new DicomDbServer();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "datum-agent-" + Guid.NewGuid().ToString("N"));
        public readonly Node Node;
        readonly Process agent;

        public AgentFixture()
        {
            Directory.CreateDirectory(Folder);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            Node = new Node { Name = "NODE1", IPAddress = "127.0.0.1", Port = FreePort() };
            Replace("remoting.config", "port=\"1971\"", "port=\"" + Node.Port + "\"");
            Replace("Agent.exe.config", "127.0.0.1:8085", "127.0.0.1:" + FreePort());
            Replace("Agent.exe.config", "Port=3306", "Port=" + Db.Port);
            File.WriteAllText(Path.Combine(Folder, "tasks.xml"), TaskFile(
                Task("CleanOldTransfers", Action("CleanOldTransfersAction", "OlderThan", "5")),
                Task("CleanCompletedTransfers", Action("CleanCompletedTransfersAction", "OlderThan", "5")),
                Task("CleanOldTasks", Action("CleanOldTasksAction", "OlderThan", "5")),
                Task("CleanOldLogs", Action("CleanOldLogsLittleInformation", "OlderThan", "5")),
                Task("CompleteTransfers", Action("ExecuteQueryAction", "ProviderName", "MySqlConnector",
                    "ConnectionString", Db.ConnectionString, "QueryFromFile", "complete-transfers.sql")),
                Task("ExportLog", Action("CreateCSVQueryAction", "ProviderName", "MySqlConnector", "ConnectionString", Db.ConnectionString,
                    "Query", "SELECT LogId, Severity, Message FROM Log ORDER BY LogId", "FileName", "log_[date].csv", "Delimiter", ";")),
                Task("ForceUpdate", Action("ForceUpdateAction")),
                Task("UpdateAgent", Action("UpdateAgentAction", "Timeout", "1"))));

            agent = Process.Start(new ProcessStartInfo("mono", "--debug Agent.exe --console")
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            var started = new ManualResetEvent(false);
            agent.OutputDataReceived += (sender, e) => { if (e.Data != null && e.Data.StartsWith("DATUM Agent started")) started.Set(); };
            agent.BeginOutputReadLine();
            agent.BeginErrorReadLine();
            Assert.True(started.WaitOne(60000), "the agent did not start");
        }

        public IDicomService Proxy => RuntimeService.GetNodeProxy(Node);

        /// <summary>
        /// Runs the task on the agent and returns the properties it hands back.
        /// </summary>
        public Hashtable Run(string task, Hashtable props = null)
        {
            return RuntimeService.RunTaskSynch(Node, task, props ?? new Hashtable(), 60);
        }

        public string In(params string[] parts)
        {
            return Path.Combine(new[] { Folder }.Concat(parts).ToArray());
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        void Replace(string file, string text, string by)
        {
            string path = Path.Combine(Folder, file);
            File.WriteAllText(path, File.ReadAllText(path).Replace(text, by));
        }

        static string TaskFile(params string[] tasks)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ArrayOfTask>\n" + string.Concat(tasks) + "</ArrayOfTask>";
        }

        static string Task(string name, string action)
        {
            const string ns = " xmlns=\"http://schemas.microsoft.com/windows/2004/02/mit/task\"";
            return "<Task version=\"1.2\"><RegistrationInfo" + ns + "><Name>" + name + "</Name></RegistrationInfo>"
                + "<Actions" + ns + ">" + action + "</Actions></Task>\n";
        }

        /// <summary>
        /// A ManagedHandler naming the action by its assembly-qualified type, with name/value pairs as its properties.
        /// </summary>
        static string Action(string type, params string[] properties)
        {
            string values = "";
            for (int i = 0; i < properties.Length; i += 2)
                values += "<Value name=\"" + properties[i] + "\">" + SecurityElement.Escape(properties[i + 1]) + "</Value>";
            return "<ManagedHandler id=\"" + type + "\"><Name>" + type + "</Name>"
                + "<TypeName>Velderen.LORVENIA.Common.TaskActions." + type + ", Velderen.LORVENIA.Common</TypeName>"
                + "<Properties>" + values + "</Properties></ManagedHandler>";
        }

        public void Dispose()
        {
            agent.StandardInput.WriteLine();
            if (!agent.WaitForExit(30000))
                agent.Kill();
            agent.Dispose();
            Db.Dispose();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("agent")]
    public class AgentCollection : ICollectionFixture<AgentFixture>
    {
    }
}
