using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using Velderen.Communications;
using Velderen.Communications.DirectoryWS;
using Velderen.Communications.Tests;
using Xunit;
using static Velderen.LORVENIA.Common.ServerTests.AgentNode;

namespace Velderen.LORVENIA.Common.ServerTests
{
    /// <summary>
    /// vsftpd on 127.0.0.1 for FTPGetAction; its port and folder are fixed before the agents' task file is written.
    /// </summary>
    public sealed class FtpFixture : IDisposable
    {
        /// <summary>
        /// These are static so NodesFixture can put the same port and folder into NODE1's task
        /// file. The server itself runs only while an instance exists.
        /// </summary>
        public static readonly int Port = LocalServers.FreePort();
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "velderen-ftp-" + Guid.NewGuid().ToString("N"), "root");
        readonly FtpServer server = new FtpServer(Port, Root);

        public void Dispose()
        {
            server.Dispose();
            // The parent of Root is this run's own folder, so it is deleted whole.
            try { Directory.Delete(Path.GetDirectoryName(Root), true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// OpenSSH's sshd on 127.0.0.1 for SFTPGetAction and SFTPUploadAction.
    /// </summary>
    public sealed class SshFixture : IDisposable
    {
        /// <summary>
        /// Static for the same reason as FtpFixture: NODE1's task file reads them.
        /// </summary>
        public static readonly int Port = LocalServers.FreePort();
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "velderen-sftp-" + Guid.NewGuid().ToString("N"), "root");
        readonly SshServer server = new SshServer(Port, Root);

        public void Dispose()
        {
            server.Dispose();
            try { Directory.Delete(Path.GetDirectoryName(Root), true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// One agent (023) in a folder of its own, copied from the agent built beside these tests, with its own node
    /// name, remoting port and task provider. Tasks are run on it over remoting as another program would.
    /// </summary>
    public sealed class AgentNode : IDisposable
    {
        public readonly string Name;
        public readonly Guid Id = Guid.NewGuid();
        public readonly int Port = LocalServers.FreePort();
        public readonly string Folder;
        Process agent;

        public AgentNode(string root, string name)
        {
            Name = name;
            Folder = Path.Combine(root, name);
        }

        public Node Node => new Node { Name = Name, IPAddress = "127.0.0.1", Port = Port };

        public IDicomService Proxy => RuntimeService.GetNodeProxy(Node);

        public string In(params string[] parts)
        {
            return Path.Combine(new[] { Folder }.Concat(parts).ToArray());
        }

        /// <summary>
        /// Copies the agent, points its config at this node and the directory, makes the further changes to its
        /// config given as text/replacement pairs, and starts it.
        /// </summary>
        public void Start(int directoryPort, string provider, string tasks, params string[] configReplacements)
        {
            Directory.CreateDirectory(Folder);
            // Every file built beside the tests is copied. File.Copy does not overwrite, so Start
            // can run only once per folder.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(file, In(Path.GetFileName(file)));
            // Each Replace asserts its text is present, so a change to the shipped configs fails
            // here, not later in a test.
            Replace("remoting.config", "port=\"1971\"", "port=\"" + Port + "\"");
            Replace("Agent.exe.config", "<value>NODE1</value>", "<value>" + Name + "</value>");
            Replace("Agent.exe.config", "127.0.0.1:8085", "127.0.0.1:" + directoryPort);
            // Replace turns CRLF into LF first, so this pattern with "\n" matches either kind of
            // file.
            if (provider != null)
                Replace("Agent.exe.config", "<TaskService defaultProvider=\"Xml\">\n    <providers>",
                    "<TaskService defaultProvider=\"DatumTasks\">\n    <providers>\n      " + provider);
            // The replacements come as text/replacement pairs; an odd count runs past the end of
            // the array.
            for (int i = 0; i < configReplacements.Length; i += 2)
                Replace("Agent.exe.config", configReplacements[i], configReplacements[i + 1]);
            if (tasks != null)
                File.WriteAllText(In("tasks.xml"), tasks);

            // Standard input is redirected because Dispose stops the console agent by writing a
            // line to it.
            agent = Process.Start(new ProcessStartInfo("mono", "--debug Agent.exe --console")
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            var started = new ManualResetEvent(false);
            // Start waits for the agent's own start line, not just for the process to exist.
            agent.OutputDataReceived += (sender, e) => { if (e.Data != null && e.Data.StartsWith("DATUM Agent started")) started.Set(); };
            agent.BeginOutputReadLine();
            // Standard error is read as well, so a full pipe can never block the agent.
            agent.BeginErrorReadLine();
            Assert.True(started.WaitOne(60000), Name + " did not start");
        }

        /// <summary>
        /// Runs the task on the agent and returns the properties it hands back.
        /// </summary>
        public Hashtable Run(string task, Hashtable props = null)
        {
            // A null props becomes an empty Hashtable.
            return RuntimeService.RunTaskSynch(Node, task, props ?? new Hashtable(), 60);
        }

        /// <summary>
        /// A task file holding the tasks.
        /// </summary>
        public static string TaskFile(params string[] tasks)
        {
            return "<ArrayOfTask xmlns=\"\">" + string.Concat(tasks) + "</ArrayOfTask>";
        }

        /// <summary>
        /// A task of one ManagedHandler naming the action by its assembly-qualified type, with name/value pairs as
        /// its properties, and the flow and subscription when given.
        /// </summary>
        public static string Task(string name, string flow, string subscription, string type, params string[] properties)
        {
            const string ns = " xmlns=\"http://schemas.microsoft.com/windows/2004/02/mit/task\"";
            string values = "";
            // Values go through SecurityElement.Escape, but property names are inserted as given.
            for (int i = 0; i < properties.Length; i += 2)
                values += "<Value name=\"" + properties[i] + "\">" + SecurityElement.Escape(properties[i + 1]) + "</Value>";
            // FlowId is written only when a flow is given. The type name serves as the handler id,
            // its Name, and the class in Velderen.LORVENIA.Common.TaskActions.
            return "<Task version=\"1.2\"" + (flow == null ? "" : " FlowId=\"" + flow + "\"") + "><RegistrationInfo" + ns + "><Name>" + name
                + "</Name></RegistrationInfo><Actions" + ns + "><ManagedHandler id=\"" + type + "\"><Name>" + type + "</Name>"
                + "<TypeName>Velderen.LORVENIA.Common.TaskActions." + type + ", Velderen.LORVENIA.Common</TypeName>"
                + (subscription == null ? "" : "<Subscription>" + SecurityElement.Escape(subscription) + "</Subscription>")
                + "<Properties>" + values + "</Properties></ManagedHandler></Actions></Task>";
        }

        void Replace(string file, string text, string by)
        {
            string path = In(file);
            // The file is written back with LF line endings after the replacement.
            string content = File.ReadAllText(path).Replace("\r\n", "\n");
            Assert.Contains(text, content);
            File.WriteAllText(path, content.Replace(text, by));
        }

        public void Dispose()
        {
            // agent is null when Start never got as far as the process.
            if (agent == null)
                return;
            // A blank line on standard input ends the console agent. After 30 seconds it is
            // killed.
            agent.StandardInput.WriteLine();
            if (!agent.WaitForExit(30000))
                agent.Kill();
            agent.Dispose();
        }
    }

    /// <summary>
    /// Two agents on this machine, NODE1 and NODE2, and the directory stand-in with a data file naming them and
    /// NODE3 (known to the directory, no agent behind its port). The flow Flow goes from NODE1 to NODE2. NODE1
    /// runs the tasks of its task file (the sending actions, DicomPing and the FTP/SFTP actions); NODE2 takes its
    /// tasks from the directory through WSTaskServiceProvider and receives into its endpoint's upload folder.
    /// </summary>
    public sealed class NodesFixture : IDisposable
    {
        public static readonly string Flow = Guid.NewGuid().ToString();
        public const string DefaultUpload = "inbox";
        public const string DefaultTask = "ArchiveInbox";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "datum-nodes-" + Guid.NewGuid().ToString("N"));
        public readonly int DirectoryPort = LocalServers.FreePort();
        public readonly AgentNode Node1, Node2;
        public readonly Guid Node3Id = Guid.NewGuid();
        readonly int node3Port = LocalServers.FreePort();
        Process directory;

        public NodesFixture()
        {
            Node1 = new AgentNode(Folder, "NODE1");
            Node2 = new AgentNode(Folder, "NODE2");
            // The directory has to answer before either agent starts, since both read it at
            // start-up.
            StartDirectory(DefaultUpload, DefaultTask);
            Node1.Start(DirectoryPort, null, TaskFile(
                Task("SendByPattern", Flow, null, "SendFilesViaPatternAction", "Folder", Node1.In("pattern"), "Filter", "*.txt",
                    "RecipientPattern", "^([A-Z0-9]+)_", "Endpoint", "DicomMessaging"),
                Task("SendToSubscribers", Flow, Subscription(Node2.Name), "DicomHandleFileAction"),
                Task("SendEnvelopes", Flow, null, "HostAdapterAction", "Folder", Node1.In("host"), "Filter", "*",
                    "DataFilePrefix", "DAT_", "EnvelopeFilePrefix", "ENV_", "AddressPrefix", "ADDR:", "Endpoint", "DicomMessaging",
                    "SendWithEnvelope", "true"),
                Task("PingNodes", null, null, "DicomPing", "DicomItem", "ALL", "UseDicomPing", "true"),
                Task("FtpGet", null, null, "FTPGetAction", "Hostname", "127.0.0.1", "Port", FtpFixture.Port.ToString(),
                    "Username", LocalServers.User, "Password", LocalServers.Password, "InPath", FtpFixture.Root,
                    "OutPath", Node1.In("ftp"), "FileName", "*.xml", "Sposta", "true", "MovePath", "done/"),
                Task("FtpGetPlain", null, null, "FTPGetAction", "Hostname", "127.0.0.1", "Port", FtpFixture.Port.ToString(),
                    "Username", LocalServers.User, "Password", LocalServers.Password, "InPath", FtpFixture.Root,
                    "OutPath", Node1.In("ftp-plain"), "FileName", "*.csv", "RenameWithOverwrite", "false"),
                Task("SftpGet", null, null, "SFTPGetAction", "Hostname", "127.0.0.1", "Port", SshFixture.Port.ToString(),
                    "Username", LocalServers.User, "TipoAutenticazione", "Password", "Password", LocalServers.Password,
                    "InPath", SshFixture.Root, "OutPath", Node1.In("sftp"), "FileName", "*.xml", "Sposta", "true", "MovePath", "done"),
                Task("SftpUpload", null, null, "SFTPUploadAction", "Hostname", "127.0.0.1", "Port", SshFixture.Port.ToString(),
                    "Username", LocalServers.User, "TipoAutenticazione", "Password", "Password", LocalServers.Password,
                    "LocalPath", Node1.In("sftp-out"), "RemotePath", Path.Combine(SshFixture.Root, "up"), "LocalMask", "*.xml",
                    "Sposta", "true", "MovePath", Node1.In("sftp-sent"))));
            // NODE2 gets no task file. Its WSTaskServiceProvider, named DatumTasks, takes its
            // tasks from the DatumTasks configuration the directory holds for it.
            Node2.Start(DirectoryPort,
                "<add name=\"DatumTasks\" type=\"Velderen.LORVENIA.Common.Providers.WSTaskServiceProvider, Velderen.LORVENIA.Common\" maxRunningTasks=\"10\" />",
                null);
        }

        /// <summary>
        /// The directory stand-in on its port, with NODE2's upload folder and the name of NODE2's task as given.
        /// </summary>
        public void StartDirectory(string node2Upload, string node2Task)
        {
            string data = Path.Combine(Folder, "directory.xml");
            Directory.CreateDirectory(Folder);
            File.WriteAllText(data, "<DirectoryData xmlns=\"http://velderen.it/dicom/DirectoryWS\"><Nodes>"
                + DirectoryNode(Node1.Name, Node1.Id, Node1.Port, DefaultUpload, null)
                + DirectoryNode(Node2.Name, Node2.Id, Node2.Port, node2Upload,
                    "<Configuration Key=\"DatumTasks\">" + TaskFile(Task(node2Task, null, null, "MoveFileAction", "TrashDir", "archive")) + "</Configuration>")
                + DirectoryNode("NODE3", Node3Id, node3Port, DefaultUpload, null)
                + "</Nodes><Groups><Group Name=\"ALL\"><Member>NODE1</Member><Member>NODE2</Member><Member>NODE3</Member></Group></Groups>"
                + "<DataFlows><DtoDataFlow><FlowID>" + Flow + "</FlowID><Name>to NODE2</Name><SenderID>" + Node1.Id + "</SenderID><RecipientID>"
                + Node2.Id + "</RecipientID><VerifyFileHash>true</VerifyFileHash></DtoDataFlow></DataFlows></DirectoryData>");
            directory = LocalServers.StartStandIn("DirectoryServer.exe", "--port " + DirectoryPort + " --data \"" + data + "\"", DirectoryPort);
        }

        public void StopDirectory()
        {
            LocalServers.Stop(directory);
        }

        /// <summary>
        /// Stops the directory stand-in and starts it again with other data for NODE2.
        /// </summary>
        public void RestartDirectory(string node2Upload, string node2Task)
        {
            StopDirectory();
            StartDirectory(node2Upload, node2Task);
        }

        /// <summary>
        /// What the directory stand-in holds for a node now (its status among it).
        /// </summary>
        public DtoNode InDirectory(string name)
        {
            return new Service { Url = "http://127.0.0.1:" + DirectoryPort + "/DirectoryWS/Service.asmx" }.GetNode(name);
        }

        static string DirectoryNode(string name, Guid id, int port, string upload, string configurations)
        {
            return "<Node><Node><Id>" + id + "</Id><Name>" + name + "</Name><HostName>localhost</HostName><IPAddress>127.0.0.1</IPAddress><Port>"
                + port + "</Port><DefaultEndpoint>DicomMessaging</DefaultEndpoint></Node><Endpoints><DtoEndpoint><Name>DicomMessaging</Name>"
                + "<DefaultProtocol>remoting</DefaultProtocol><Bindings><DtoBinding><Protocol>remoting</Protocol><Address>127.0.0.1</Address>"
                + "<WrapMessage>true</WrapMessage><Retry>3</Retry><Delay>2</Delay><PacketSize>32768</PacketSize><UploadPath>" + upload
                + "</UploadPath><FileAction>Safe</FileAction></DtoBinding></Bindings></DtoEndpoint></Endpoints>"
                + (configurations == null ? "" : "<Configurations>" + configurations + "</Configurations>") + "</Node>";
        }

        static string Subscription(string node)
        {
            return "<ArrayOfDicomAddress><DicomAddress><NodeName>" + node + "</NodeName><EndPoint>DicomMessaging</EndPoint></DicomAddress></ArrayOfDicomAddress>";
        }

        public void Dispose()
        {
            // The agents stop before the directory and before their folder is deleted.
            Node1.Dispose();
            Node2.Dispose();
            StopDirectory();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// One NodesFixture, and so one pair of agents, is shared by every class in the "nodes"
    /// collection.
    /// </summary>
    [CollectionDefinition("nodes")]
    public class NodesCollection : ICollectionFixture<NodesFixture>
    {
    }

    /// <summary>
    /// Writes a file (and its folder) with the given text.
    /// </summary>
    static class Files
    {
        public static string Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }
    }

    /// <summary>
    /// FTPGetAction in NODE1 against vsftpd.
    /// </summary>
    [Collection("nodes")]
    public class FtpActionTests : IClassFixture<FtpFixture>
    {
        readonly NodesFixture nodes;

        /// <summary>
        /// Taking the FtpFixture makes xUnit create it, so the FTP server runs for these tests.
        /// </summary>
        public FtpActionTests(NodesFixture nodes, FtpFixture ftp)
        {
            this.nodes = nodes;
        }

        [Fact]
        public void FTPGetActionDownloadsTheMatchingFilesOverAnOlderCopyAndMovesThemIntoMovePath()
        {
            // The remote move target must exist before the run.
            LocalServers.UserFolder(Path.Combine(FtpFixture.Root, "done"));
            Files.Write(Path.Combine(FtpFixture.Root, "order.xml"), "order 2");
            Files.Write(Path.Combine(FtpFixture.Root, "note.txt"), "not asked for");
            // An older local copy is written first, so the test can check that the download
            // replaces it.
            string local = Files.Write(nodes.Node1.In("ftp", "order.xml"), "order 1");

            Hashtable result = nodes.Node1.Run("FtpGet");

            Assert.Null(result["Exception"]);
            Assert.Equal(new[] { local }, (string[])result["FileNames"]);
            Assert.Equal("order 2", File.ReadAllText(local));
            Assert.Equal(new[] { "order.xml" }, Directory.GetFiles(nodes.Node1.In("ftp")).Select(Path.GetFileName));
            Assert.Equal("order 2", File.ReadAllText(Path.Combine(FtpFixture.Root, "done", "order.xml")));
            // The downloaded file has left the FTP root; the file the filter skips stays where it
            // was.
            Assert.Equal(new[] { "note.txt" }, Directory.GetFiles(FtpFixture.Root).Select(Path.GetFileName));
        }

        [Fact]
        public void FTPGetActionWithoutOverwriteOrAppendRenamesTheDownloadToItsName()
        {
            Files.Write(Path.Combine(FtpFixture.Root, "prices.csv"), "prices");
            string local = nodes.Node1.In("ftp-plain", "prices.csv");
            // Only the local folder exists beforehand; no file is in it yet.
            Directory.CreateDirectory(Path.GetDirectoryName(local));

            Hashtable result = nodes.Node1.Run("FtpGetPlain");

            Assert.Equal(new[] { local }, (string[])result["FileNames"]);
            Assert.Equal(new[] { "prices.csv" }, Directory.GetFiles(nodes.Node1.In("ftp-plain")).Select(Path.GetFileName));
            Assert.Equal("prices", File.ReadAllText(local));
        }
    }

    /// <summary>
    /// SFTPGetAction and SFTPUploadAction in NODE1 against OpenSSH's SFTP server.
    /// </summary>
    [Collection("nodes")]
    public class SftpActionTests : IClassFixture<SshFixture>
    {
        readonly NodesFixture nodes;

        public SftpActionTests(NodesFixture nodes, SshFixture ssh)
        {
            this.nodes = nodes;
        }

        [Fact]
        public void SFTPGetActionDownloadsBesideAnExistingFileAndMovesTheRemoteOneIntoMovePath()
        {
            // The remote move target must exist before the run.
            LocalServers.UserFolder(Path.Combine(SshFixture.Root, "done"));
            Files.Write(Path.Combine(SshFixture.Root, "invoice.xml"), "invoice 2");
            Files.Write(Path.Combine(SshFixture.Root, "note.txt"), "not asked for");
            string local = Files.Write(nodes.Node1.In("sftp", "invoice.xml"), "invoice 1");

            Hashtable result = nodes.Node1.Run("SftpGet");

            Assert.Null(result["Exception"]);
            Assert.Equal("invoice 1", File.ReadAllText(local));
            // Unlike FTPGetAction, an existing local file is kept. The download is written under
            // the same base name with the extension ".000".
            Assert.Equal("invoice 2", File.ReadAllText(nodes.Node1.In("sftp", "invoice.000")));
            Assert.Equal("invoice 2", File.ReadAllText(Path.Combine(SshFixture.Root, "done", "invoice.xml")));
            Assert.Equal(new[] { "note.txt" }, Directory.GetFiles(SshFixture.Root).Select(Path.GetFileName));
        }

        [Fact]
        public void SFTPUploadActionUploadsBesideAnExistingRemoteFileAndMovesTheOriginalIntoMovePath()
        {
            string up = LocalServers.UserFolder(Path.Combine(SshFixture.Root, "up"));
            Files.Write(Path.Combine(up, "batch.xml"), "batch 1");
            Files.Write(nodes.Node1.In("sftp-out", "batch.xml"), "batch 2");
            Files.Write(nodes.Node1.In("sftp-out", "batch.tmp"), "not matched");

            Hashtable result = nodes.Node1.Run("SftpUpload");

            Assert.Null(result["Exception"]);
            Assert.Equal("batch 1", File.ReadAllText(Path.Combine(up, "batch.xml")));
            // An existing remote file is kept, and the upload lands beside it as "batch.000".
            Assert.Equal("batch 2", File.ReadAllText(Path.Combine(up, "batch.000")));
            Assert.Equal("batch 2", File.ReadAllText(nodes.Node1.In("sftp-sent", "batch.xml")));
            // The uploaded file moves to sftp-sent; the file outside LocalMask stays.
            Assert.Equal(new[] { "batch.tmp" }, Directory.GetFiles(nodes.Node1.In("sftp-out")).Select(Path.GetFileName));
        }
    }

    /// <summary>
    /// The node-to-node actions: NODE1 sends to NODE2 over remoting, the directory stand-in says who is who.
    /// </summary>
    [Collection("nodes")]
    public class NodeActionTests
    {
        readonly NodesFixture nodes;

        public NodeActionTests(NodesFixture nodes)
        {
            this.nodes = nodes;
        }

        /// <summary>
        /// Returns null when nothing with that name arrived in NODE2's upload folder.
        /// </summary>
        string Received(string name, string upload = NodesFixture.DefaultUpload)
        {
            string path = nodes.Node2.In(upload, name);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        [Fact]
        public void SendFilesViaPatternActionSendsEachFileToTheNodeItsNameNamesWhenThatNodeIsInTheFlow()
        {
            string toNode2 = Files.Write(nodes.Node1.In("pattern", "NODE2_order.txt"), "for NODE2");
            Files.Write(nodes.Node1.In("pattern", "NODE3_order.txt"), "NODE3 is not in the flow");
            // Three cases: NODE2 is in the flow, NODE3 is not, and this name matches no recipient.
            Files.Write(nodes.Node1.In("pattern", "order.txt"), "no recipient");

            Hashtable result = nodes.Node1.Run("SendByPattern");

            Assert.Null(result["Exception"]);
            Assert.Equal(new[] { toNode2 }, (string[])result["FileNames"]);
            Assert.Equal("for NODE2", Received("NODE2_order.txt"));
            Assert.Null(Received("NODE3_order.txt"));
            Assert.Null(Received("order.txt"));
        }

        [Fact]
        public void DicomHandleFileActionSendsTheFilesOfTheContextToTheSubscribedNodes()
        {
            string file = Files.Write(nodes.Node1.In("outbox", "report.txt"), "report");
            string gone = nodes.Node1.In("outbox", "gone.txt");

            // gone.txt does not exist. It is dropped from FileNames and still not listed under
            // NotProcessedFileNames.
            Hashtable result = nodes.Node1.Run("SendToSubscribers", new Hashtable { { "FileNames", new[] { file, gone } } });

            Assert.Null(result["Exception"]);
            Assert.Equal(new[] { file }, (string[])result["FileNames"]);
            Assert.Empty((string[])result["NotProcessedFileNames"]);
            Assert.Equal("report", Received("report.txt"));
        }

        [Fact]
        public void HostAdapterActionSendsDataAndEnvelopeToTheNodeTheEnvelopeNames()
        {
            string data = Files.Write(nodes.Node1.In("host", "DAT_1.txt"), "data 1");
            // The envelope's first line, after "ADDR:", names the recipient. The second pair names
            // NODE3, which is outside the flow, so its data never arrives.
            string envelope = Files.Write(nodes.Node1.In("host", "ENV_1.txt"), "ADDR:NODE2\nmore");
            Files.Write(nodes.Node1.In("host", "DAT_2.txt"), "data 2");
            Files.Write(nodes.Node1.In("host", "ENV_2.txt"), "ADDR:NODE3");

            Hashtable result = nodes.Node1.Run("SendEnvelopes");

            Assert.Null(result["Exception"]);
            // FileNames lists the data file before its envelope.
            Assert.Equal(new[] { data, envelope }, (string[])result["FileNames"]);
            Assert.Equal("data 1", Received("DAT_1.txt"));
            Assert.Equal("ADDR:NODE2\nmore", Received("ENV_1.txt"));
            Assert.Null(Received("DAT_2.txt"));
        }

        [Fact]
        public void DicomPingReportsToTheDirectoryWhichNodesOfTheGroupAnswer()
        {
            Hashtable result = nodes.Node1.Run("PingNodes");

            Assert.Null(result["Exception"]);
            Assert.True(nodes.InDirectory("NODE1").NodeStatus.DicomStatus);
            Assert.True(nodes.InDirectory("NODE2").NodeStatus.DicomStatus);
            // NODE3 is in the directory, but nothing answers on its port.
            Assert.False(nodes.InDirectory("NODE3").NodeStatus.DicomStatus);
        }

        [Fact]
        public void TaskDefinitionUpdateActionTakesTheTasksTheDirectoryNowHoldsAndKeepsACopy()
        {
            Assert.Contains(NodesFixture.DefaultTask, nodes.Node2.Proxy.GetTasks().Select(t => t.TaskId));
            try
            {
                // The directory now names a different task for NODE2, and reloading the provider
                // must pick it up.
                nodes.RestartDirectory(NodesFixture.DefaultUpload, "ArchiveReceived");

                Hashtable result = nodes.Node2.Run(DicomService.PROVIDER_LOAD_TASK_NAME);

                Assert.Null(result["Exception"]);
                var tasks = nodes.Node2.Proxy.GetTasks().Select(t => t.TaskId).ToList();
                Assert.Contains("ArchiveReceived", tasks);
                Assert.DoesNotContain(NodesFixture.DefaultTask, tasks);
                // The provider keeps what it loaded in DatumTasks.xml in the agent's folder.
                Assert.Contains("ArchiveReceived", File.ReadAllText(nodes.Node2.In("DatumTasks.xml")));
            }
            finally
            {
                // The default directory data and tasks are restored, so the other tests in the
                // collection still find ArchiveInbox.
                nodes.RestartDirectory(NodesFixture.DefaultUpload, NodesFixture.DefaultTask);
                nodes.Node2.Run(DicomService.PROVIDER_LOAD_TASK_NAME);
            }
        }

        [Fact]
        public void WSTaskServiceProviderFallsBackOnItsLocalCopyWithoutTheDirectory()
        {
            string copy = nodes.Node2.In("DatumTasks.xml");
            string saved = File.ReadAllText(copy);
            try
            {
                // With the directory down, the reload can only read the local copy, which is
                // edited here to prove that.
                nodes.StopDirectory();
                File.WriteAllText(copy, saved.Replace(NodesFixture.DefaultTask, "ArchiveOffline"));

                nodes.Node2.Run(DicomService.PROVIDER_LOAD_TASK_NAME);

                Assert.Contains("ArchiveOffline", nodes.Node2.Proxy.GetTasks().Select(t => t.TaskId));
            }
            finally
            {
                // The directory is started again and the tasks reloaded for the tests that follow.
                nodes.StartDirectory(NodesFixture.DefaultUpload, NodesFixture.DefaultTask);
                nodes.Node2.Run(DicomService.PROVIDER_LOAD_TASK_NAME);
            }
        }

        [Fact]
        public void CommunicationUpdateActionReopensTheEndpointsAsTheDirectoryNowDescribesThem()
        {
            string file = Files.Write(nodes.Node1.In("refresh", "moved.txt"), "to the new folder");
            try
            {
                nodes.RestartDirectory("received", NodesFixture.DefaultTask);

                // NODE2 must reopen its endpoint before NODE1 sends, or the file lands in the old
                // upload folder.
                Hashtable refresh = nodes.Node2.Run(DicomService.COMMUNICATION_REFRESH_CONFIG_TASK_NAME);
                nodes.Node1.Run("SendToSubscribers", new Hashtable { { "FileNames", new[] { file } } });

                Assert.Null(refresh["Exception"]);
                Assert.Equal("to the new folder", Received("moved.txt", "received"));
                Assert.Null(Received("moved.txt"));
            }
            finally
            {
                // The upload folder goes back to the default, and NODE2 reopens its endpoint for
                // the tests that follow.
                nodes.RestartDirectory(NodesFixture.DefaultUpload, NodesFixture.DefaultTask);
                nodes.Node2.Run(DicomService.COMMUNICATION_REFRESH_CONFIG_TASK_NAME);
            }
        }
    }
}
