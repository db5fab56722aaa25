using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using MySqlConnector;
using Velderen.Communications;
using Velderen.Communications.Tests;
using Velderen.LORVENIA.Common;
using Xunit;
using static Velderen.LORVENIA.Common.ServerTests.AgentNode;

namespace Velderen.LORVENIA.Common.ServerTests
{
    /// <summary>
    /// A MariaDB server of its own (data folder made here, free port on 127.0.0.1) holding DicomDB made from
    /// the schema file the way the README says, with the user the agent's connection string names.
    /// </summary>
    public sealed class DicomDbServer : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "dicomdb-" + Guid.NewGuid().ToString("N"));
        public readonly int Port = LocalServers.FreePort();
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
    /// The agent (023) as an AgentNode, with DicomDB on its own MariaDB and the task file of these tests; its
    /// directory (where nothing listens) is on a free port. Tasks are run on it over remoting as another program would.
    /// </summary>
    public sealed class AgentFixture : IDisposable
    {
        public readonly DicomDbServer Db = new DicomDbServer();
        readonly string root = Path.Combine(Path.GetTempPath(), "datum-agent-" + Guid.NewGuid().ToString("N"));
        readonly AgentNode agent;

        public AgentFixture()
        {
            agent = new AgentNode(root, "NODE1");
            agent.Start(LocalServers.FreePort(), null, TaskFile(
                Task("CleanOldTransfers", null, null, "CleanOldTransfersAction", "OlderThan", "5"),
                Task("CleanCompletedTransfers", null, null, "CleanCompletedTransfersAction", "OlderThan", "5"),
                Task("CleanOldTasks", null, null, "CleanOldTasksAction", "OlderThan", "5"),
                Task("CleanOldLogs", null, null, "CleanOldLogsLittleInformation", "OlderThan", "5"),
                Task("CompleteTransfers", null, null, "ExecuteQueryAction", "ProviderName", "MySqlConnector",
                    "ConnectionString", Db.ConnectionString, "QueryFromFile", "complete-transfers.sql"),
                Task("ExportLog", null, null, "CreateCSVQueryAction", "ProviderName", "MySqlConnector", "ConnectionString", Db.ConnectionString,
                    "Query", "SELECT LogId, Severity, Message FROM Log ORDER BY LogId", "FileName", "log_[date].csv", "Delimiter", ";"),
                Task("ForceUpdate", null, null, "ForceUpdateAction"),
                Task("UpdateAgent", null, null, "UpdateAgentAction", "Timeout", "1")),
                "Port=3306", "Port=" + Db.Port);
        }

        public IDicomService Proxy => agent.Proxy;

        public Hashtable Run(string task, Hashtable props = null) => agent.Run(task, props);

        public string In(params string[] parts) => agent.In(parts);

        public void Dispose()
        {
            agent.Dispose();
            Db.Dispose();
            try { Directory.Delete(root, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("agent")]
    public class AgentCollection : ICollectionFixture<AgentFixture>
    {
    }
}
