using System;
using System.Collections;
using System.IO;
using Xunit;

namespace Velderen.LORVENIA.Common.ServerTests
{
    /// <summary>
    /// DicomDB's stored procedures and the query actions, run in the agent against its MariaDB.
    /// </summary>
    [Collection("agent")]
    public class DatabaseActionTests
    {
        readonly AgentFixture agent;
        /// <summary>
        /// Records dated 10 days back must count as past every cleaning period, and records from 1
        /// day back as within it.
        /// </summary>
        readonly DateTime old = DateTime.Now.AddDays(-10);
        readonly DateTime recent = DateTime.Now.AddDays(-1);

        public DatabaseActionTests(AgentFixture agent)
        {
            this.agent = agent;
            // xUnit builds a new instance for each test, so every test starts on cleared tables.
            // The assertions compare whole columns, so this matters.
            agent.Db.Clear();
        }

        DicomDbServer Db => agent.Db;

        static string Id()
        {
            return Guid.NewGuid().ToString();
        }

        string TempFile(string name)
        {
            // Each file is a real file under the agent's tmp folder, so the tests can check
            // whether an action deleted the file behind LocalPath.
            string path = agent.In("tmp", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, name);
            return path;
        }

        void AddFlowInstance(string id, DateTime createdOn)
        {
            // The FlowId is random; no flow record is needed behind an instance.
            Db.Execute("INSERT INTO FlowInstances (FlowInstanceId, FlowId, CreatedOn) VALUES (@p0, @p1, @p2)", id, Id(), createdOn);
        }

        void AddTransfer(string id, string flowInstanceId, string localPath, DateTime startedOn, DateTime? completedOn)
        {
            Db.Execute("INSERT INTO Transfers (TransferId, FlowInstanceId, LocalPath, StartedOn, CompletedOn) VALUES (@p0, @p1, @p2, @p3, @p4)",
                id, flowInstanceId, localPath, startedOn, completedOn);
        }

        void AddLog(string severity, string message, DateTime loggedOn)
        {
            Db.Execute("INSERT INTO Log (LoggedOn, Severity, Message) VALUES (@p0, @p1, @p2)", loggedOn, severity, message);
        }

        [Fact]
        public void CleanOldTransfersActionDeletesOldTransfersWithTheirFilesFlowInstancesAndLogs()
        {
            string oldFlow = Id(), newFlow = Id(), newTransfer = Id();
            string oldFile = TempFile("old.tmp"), newFile = TempFile("new.tmp");
            AddFlowInstance(oldFlow, old);
            AddFlowInstance(newFlow, recent);
            AddTransfer(Id(), oldFlow, oldFile, old, old);
            // The recent transfer is left uncompleted (CompletedOn null).
            AddTransfer(newTransfer, newFlow, newFile, recent, null);
            AddLog("Error", "old", old);
            AddLog("Information", "recent", recent);

            Hashtable result = agent.Run("CleanOldTransfers");

            Assert.Null(result["Exception"]);
            Assert.False(File.Exists(oldFile));
            Assert.True(File.Exists(newFile));
            Assert.Equal(new[] { newTransfer }, Db.Column("SELECT TransferId FROM Transfers"));
            Assert.Equal(new[] { newFlow }, Db.Column("SELECT FlowInstanceId FROM FlowInstances"));
            // Of the two log rows, only the one from 10 days back is removed.
            Assert.Equal(new[] { "recent" }, Db.Column("SELECT Message FROM Log"));
        }

        [Fact]
        public void CleanCompletedTransfersActionKeepsTransfersStillRunningAndTheirFlowInstances()
        {
            string doneFlow = Id(), runningFlow = Id(), running = Id(), doneLately = Id();
            string doneFile = TempFile("done.tmp"), runningFile = TempFile("running.tmp"), lateFile = TempFile("late.tmp");
            AddFlowInstance(doneFlow, old);
            AddFlowInstance(runningFlow, old);
            AddTransfer(Id(), doneFlow, doneFile, old, old);
            AddTransfer(running, runningFlow, runningFile, old, null);
            // This transfer was completed only a day ago, on the same instance as the running one.
            // It stays, and so does runningFlow, while doneFlow goes with its only transfer.
            AddTransfer(doneLately, runningFlow, lateFile, old, recent);

            Hashtable result = agent.Run("CleanCompletedTransfers");

            Assert.Null(result["Exception"]);
            Assert.False(File.Exists(doneFile));
            Assert.True(File.Exists(runningFile));
            Assert.True(File.Exists(lateFile));
            // Sorting by LocalPath puts "late.tmp" before "running.tmp", so doneLately comes
            // first.
            Assert.Equal(new[] { doneLately, running }, Db.Column("SELECT TransferId FROM Transfers ORDER BY LocalPath"));
            Assert.Equal(new[] { runningFlow }, Db.Column("SELECT FlowInstanceId FROM FlowInstances"));
        }

        [Fact]
        public void CleanOldTasksActionDeletesTheTasksOlderThanThePeriod()
        {
            Db.Execute("INSERT INTO Tasks (TaskId, TaskName, CreatedOn) VALUES (@p0, @p1, @p2), (@p3, @p4, @p5)",
                Id(), "old", old, Id(), "recent", recent);

            Hashtable result = agent.Run("CleanOldTasks");

            Assert.Null(result["Exception"]);
            Assert.Equal(new[] { "recent" }, Db.Column("SELECT TaskName FROM Tasks"));
        }

        [Fact]
        public void CleanOldLogsLittleInformationDeletesOnlyOldInformationalRows()
        {
            AddLog("Information", "old information", old);
            AddLog("Verbose", "old detail", old);
            AddLog("Error", "old error", old);
            AddLog("Information", "recent information", recent);

            agent.Run("CleanOldLogs");

            // The old Information and Verbose rows go and the old Error stays. LogId follows
            // insertion order.
            Assert.Equal(new[] { "old error", "recent information" }, Db.Column("SELECT Message FROM Log ORDER BY LogId"));
        }

        [Fact]
        public void GetFlowInstanceIdStartsAnInstanceOfTheFlowForARemoteCaller()
        {
            string flow = Id();

            Guid? instance = agent.Proxy.GetFlowInstanceId(flow);

            Assert.True(instance.HasValue);
            // The column holds the id as text, so the Guid is compared through its string form.
            Assert.Equal(new[] { flow }, Db.Column("SELECT FlowId FROM FlowInstances WHERE FlowInstanceId = @p0", instance.ToString()));
        }

        [Fact]
        public void ExecuteQueryActionRunsTheQueryOfItsFile()
        {
            // Flow and path may be null here; the query only looks at CompletedOn.
            AddTransfer(Id(), null, null, recent, null);
            File.WriteAllText(agent.In("complete-transfers.sql"), "UPDATE Transfers SET CompletedOn = NOW() WHERE CompletedOn IS NULL");

            agent.Run("CompleteTransfers");

            // Column returns text, so the count is compared as "0".
            Assert.Equal(new[] { "0" }, Db.Column("SELECT COUNT(*) FROM Transfers WHERE CompletedOn IS NULL"));
        }

        [Fact]
        public void CreateCSVQueryActionWritesTheRowsWithQuotedTextAndEmptyNulls()
        {
            AddLog("Error", "disk \"C\"\nfull", recent);
            AddLog("Information", null, recent);

            agent.Run("ExportLog");

            // The expected ids 1 and 2 hold only if LogId numbering restarts after Clear. The
            // embedded newline becomes a space, quotes are doubled, and a null Message leaves an
            // empty last field. The file name carries the date as yyMMdd, read after the run.
            Assert.Equal(new[] { "LogId;Severity;Message", "1;\"Error\";\"disk \"\"C\"\" full\"", "2;\"Information\";" },
                File.ReadAllLines(agent.In("log_" + DateTime.Now.ToString("yyMMdd") + ".csv")));
        }
    }
}
