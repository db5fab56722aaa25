using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Velderen.Communications;
using Velderen.Communications.Tests;
using Xunit;
using static Velderen.LORVENIA.Common.ServerTests.AgentNode;

namespace Velderen.LORVENIA.Common.ServerTests
{
    /// <summary>
    /// The directory stand-in and the Web API stand-in (files API, identity server, REST files service and
    /// administrative API) on free ports of 127.0.0.1, and an agent of its own for node NODE1 with the Web API
    /// protocol on (a node password, the download service polling every second) and the tasks of these tests.
    /// </summary>
    public sealed class WebApiFixture : IDisposable
    {
        /// <summary>
        /// Node1 must equal the id DirectoryData builds for NODE1: the fixed prefix plus "1" gives
        /// ...000000000001.
        /// </summary>
        public const string Node1 = "6f1c2d3e-0000-4000-8000-000000000001", FlowId = "0b7c1a52-0000-4000-8000-0000000000f1", License = "LIC-0001";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "datum-webapi-" + Guid.NewGuid().ToString("N"));
        public readonly string Api;
        public readonly Node Node;
        readonly List<Process> processes = new List<Process>();
        readonly StringBuilder output = new StringBuilder();
        readonly HttpClient http = new HttpClient();

        public WebApiFixture()
        {
            string agentFolder = Directory.CreateDirectory(Path.Combine(Folder, "agent")).FullName;
            // The agent runs from its own copy of the test binaries, so editing its config files
            // affects no other agent.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(file, Path.Combine(agentFolder, Path.GetFileName(file)));
            Node = new Node { Name = "NODE1", IPAddress = "127.0.0.1", Port = LocalServers.FreePort() };
            int directoryPort = LocalServers.FreePort(), apiPort = LocalServers.FreePort();
            Api = "http://127.0.0.1:" + apiPort;
            string directory = "http://127.0.0.1:" + directoryPort + "/DirectoryWS/Service.asmx";

            File.WriteAllText(Path.Combine(Folder, "directory.xml"), DirectoryData());
            // The license's client carries VAT number 01234567890, which the CheckVAT test
            // compares against the invoice seller's IdCodice.
            File.WriteAllText(Path.Combine(Folder, "clients.json"), JsonConvert.SerializeObject(new[]
                { new { LicenseCode = License, PartitaIva = "01234567890", CodiceFiscale = "01234567890" } }));
            // Both servers must accept connections before the agent starts, since its config
            // points at them.
            StandIn("DirectoryServer.exe", "--port " + directoryPort + " --data \"" + Path.Combine(Folder, "directory.xml") + "\"", directoryPort);
            StandIn("WebApiServer.exe", "--port " + apiPort + " --store \"" + Path.Combine(Folder, "store") + "\" --directory " + directory
                + " --clients \"" + Path.Combine(Folder, "clients.json") + "\"", apiPort);

            // A fresh 32-byte key gives AES-256. The same key goes into appSettings and encrypts
            // the node password, so the two must stay together.
            byte[] key = new byte[32];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create()) random.GetBytes(key);
            Replace("remoting.config", "port=\"1971\"", "port=\"" + Node.Port + "\"");
            Replace("Agent.exe.config", "http://127.0.0.1:8085/DirectoryWS/Service.asmx", directory);
            Replace("Agent.exe.config", "</configSections>", "</configSections>\n  <appSettings><add key=\"AES256Key\" value=\"" + Convert.ToBase64String(key) + "\" /></appSettings>");
            Replace("Agent.exe.config", "<Velderen.Communications.Properties.Settings>", "<Velderen.Communications.Properties.Settings>"
                + Setting("NodePassword", Encrypt("node1-secret", key)) + Setting("AuthorityIdentityServerUrl", Api) + Setting("WebApiProtocolServerUrl", Api)
                + Setting("WebApiProtocolEnabled", "True") + Setting("WebApiProtocolTimeoutMillisec", "1000"));
            // Out_Export maps to the export folder, where RestGetFiles saves files.
            // Out_Notification maps to notifications, where the CheckVAT report is expected.
            File.WriteAllText(In("NodeInfoRegistration.json"), JsonConvert.SerializeObject(new
            {
                NodeGuid = Node1, NodeName = "NODE1", NodeLicense = License,
                FoldersOut = new[] { new { Type = "Out_Notification", ClientFolder = In("notifications") }, new { Type = "Out_Export", ClientFolder = In("export") } }
            }));
            Directory.CreateDirectory(In("notifications"));
            Directory.CreateDirectory(In("export"));
            // NODE9 has no entry in the directory data, so sends to it are expected to fail. The
            // HandleFiles and AtomicSendPartly tests rely on that to leave files unprocessed.
            File.WriteAllText(In("tasks.xml"), TaskFile(
                Task("SendViaPattern", FlowId, null, "SendFilesViaPatternWebapiAction", "Folder", In("pattern"), "Filter", "*.txt",
                    "RecipientPattern", "^([A-Z0-9]+)_", "Endpoint", "webin"),
                Task("HandleFiles", FlowId, Subscription("NODE2", "NODE9"), "DicomHandleFileWebapiAction", "Folder", In("handle"), "Filter", "*"),
                Task("AtomicSend", FlowId, Subscription("NODE2"), "AtomicSendFileWebapiAction", "Folder", In("atomic"), "Filter", "*.txt",
                    "NumFilesAtOnce", "2", "BackupFolder", "sent", "MoveAction", "Move"),
                Task("AtomicSendPartly", FlowId, Subscription("NODE2", "NODE9"), "AtomicSendFileWebapiAction", "Folder", In("atomic-partly"),
                    "Filter", "*.txt", "NumFilesAtOnce", "1", "BackupFolder", "sent", "MoveAction", "Move"),
                Task("RestCall", null, null, "RestCallAction", "Url", Api + "/api/Files/" + NodeKey, "Method", "POST",
                    "Payload", JsonConvert.SerializeObject(new { Filename = "price-list.csv", Type = "Out_Export", Content = Convert.ToBase64String(Encoding.UTF8.GetBytes("a;1")) })),
                Task("RestGetFiles", null, null, "RestCallActionGetFiles", "Url", Api),
                Task("CheckVAT", null, null, "FeDrarimexCheckVATNumberAction", "KoFolder", In("ko"))));

            // The --debug flag makes mono print file and line numbers in stack traces, which end
            // up in Output.
            Start("mono", "--debug Agent.exe --console", agentFolder, true);
            Assert.True(SpinWait.SpinUntil(() => Output.Contains("DATUM Agent started"), 60000), "the agent did not start:\n" + Output);
        }

        /// <summary>The node's name as the REST files service takes it: base64, escaped for the URL.</summary>
        public static string NodeKey => Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes("NODE1")));

        public string Output { get { lock (output) return output.ToString(); } }

        public string In(params string[] parts)
        {
            return Path.Combine(new[] { Folder, "agent" }.Concat(parts).ToArray());
        }

        public Hashtable Run(string task, Hashtable props = null)
        {
            // A null props becomes an empty table, so tasks never receive null.
            return RuntimeService.RunTaskSynch(Node, task, props ?? new Hashtable(), 60);
        }

        /// <summary>A client token of the identity stand-in.</summary>
        string Token()
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "grant_type", "client_credentials" }, { "client_id", "tests" } });
            return (string)JObject.Parse(http.PostAsync(Api + "/connect/token", form).Result.Content.ReadAsStringAsync().Result)["access_token"];
        }

        public JToken Call(HttpMethod method, string path, HttpContent content = null)
        {
            var request = new HttpRequestMessage(method, Api + path) { Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token());
            HttpResponseMessage response = http.SendAsync(request).Result;
            string body = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, method + " " + path + ": " + body);
            return JToken.Parse(body);
        }

        /// <summary>
        /// A file posted by sender to the files API and then marked for the recipient's endpoint, as the central
        /// side does for a node that downloads through the Web API protocol: the entry.
        /// </summary>
        public JObject Feed(string sender, string recipient, string endpoint, string name, string text)
        {
            var form = new MultipartFormDataContent
            {
                { new ByteArrayContent(Encoding.UTF8.GetBytes(text)), "Body", name },
                { new StringContent(name), "FileName" }, { new StringContent(sender), "Sender" },
                { new StringContent(recipient), "Recipient.NodeName" }, { new StringContent(endpoint), "Recipient.EndPoint" },
                { new StringContent("webapi"), "Recipient.Protocol" }
            };
            var entry = (JObject)Call(HttpMethod.Post, "/api/Files/PostFile", form);
            // Posting only stores the file. Marking it for the recipient returns the entry whose
            // EntryId and StateId the download tests poll.
            return (JObject)Call(HttpMethod.Post, "/api/Files/LocalPath/Change/" + entry["FileId"] + "/" + recipient);
        }

        /// <summary>
        /// The files posted since the last call (kept by the files API as {FileId}.dat until marked), marked for
        /// the node: their entries, oldest first.
        /// </summary>
        public JObject[] Posted(string node)
        {
            // Every stored .dat file is marked for the given node, whoever it was sent to. Entries
            // are sorted by ArrivedWhen because the file listing has no defined order.
            return Directory.GetFiles(Path.Combine(Folder, "store"), "*.dat")
                .Select(f => (JObject)Call(HttpMethod.Post, "/api/Files/LocalPath/Change/" + Path.GetFileNameWithoutExtension(f) + "/" + node))
                .OrderBy(e => (DateTime)e["ArrivedWhen"]).ToArray();
        }

        public string Download(JObject entry)
        {
            // The status is not checked here; an error body simply fails the content comparison in
            // the test.
            var request = new HttpRequestMessage(HttpMethod.Get, Api + "/api/Files/Marked/" + entry["EntryId"] + "/Download");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token());
            return http.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Adds a file for NODE1 to the REST files service.</summary>
        public void AddRestFile(string name, string type, byte[] content, bool decompress)
        {
            string json = JsonConvert.SerializeObject(new { Filename = name, Type = type, DecompressArchive = decompress, Content = Convert.ToBase64String(content) });
            Assert.True(http.PostAsync(Api + "/api/Files/" + NodeKey, new StringContent(json, Encoding.UTF8, "application/json")).Result.IsSuccessStatusCode);
        }

        public JArray RestFiles()
        {
            // NodeKey for NODE1 is base64 "Tk9ERTE=", escaped to "Tk9ERTE%3D" so the '=' survives
            // in the path.
            return JArray.Parse(http.GetStringAsync(Api + "/api/Files/" + NodeKey).Result);
        }

        string DirectoryData()
        {
            Func<string, string, string, string> webapi = (endpoint, upload, fileAction) => "<DtoEndpoint><Name>" + endpoint + "</Name><DefaultProtocol>webapi</DefaultProtocol><Bindings>"
                + "<DtoBinding><Protocol>webapi</Protocol><UploadPath>" + upload + "</UploadPath><Retry>1</Retry><FileAction>" + fileAction + "</FileAction></DtoBinding></Bindings></DtoEndpoint>";
            Func<string, string, string, string> node = (id, name, endpoints) => "<Node><Node><Id>6f1c2d3e-0000-4000-8000-00000000000" + id + "</Id><Name>" + name
                + "</Name><HostName>localhost</HostName><IPAddress>127.0.0.1</IPAddress><Port>" + Node.Port + "</Port><DefaultEndpoint>"
                + (name == "NODE1" ? "DicomMessaging" : "webin") + "</DefaultEndpoint></Node><Endpoints>" + endpoints + "</Endpoints></Node>";
            // The connection JSON is XML-escaped because it is stored as text inside a parameter's
            // Value element.
            string connection = JsonConvert.SerializeObject(new
            {
                ServerTokenUriPath = Api + "/auth/token", UrlWebApi = Api, Username = "node1", Password = "admin-secret",
                ClientId = "datum.agent", ClientSecret = "agent-secret", Scope = "administrative.api"
            });
            // NODE1's webin binding is the only one with FileAction Rename; NODE2 and NODE3 use
            // Overwrite.
            return "<DirectoryData xmlns=\"http://velderen.it/dicom/DirectoryWS\"><Nodes>"
                + node("1", "NODE1", "<DtoEndpoint><Name>DicomMessaging</Name><DefaultProtocol>remoting</DefaultProtocol><Bindings><DtoBinding><Protocol>remoting</Protocol>"
                    + "<Address>127.0.0.1</Address><WrapMessage>true</WrapMessage><Retry>1</Retry><FileAction>None</FileAction></DtoBinding></Bindings></DtoEndpoint>"
                    + webapi("webin", In("webin"), "Rename"))
                + node("2", "NODE2", webapi("webin", Path.Combine(Folder, "node2"), "Overwrite"))
                + node("3", "NODE3", webapi("webin", Path.Combine(Folder, "node3"), "Overwrite"))
                + "</Nodes><DataFlows><DtoDataFlow><FlowID>" + FlowId + "</FlowID><Name>invoices</Name><SenderID>" + Node1 + "</SenderID>"
                + "<RecipientID>6f1c2d3e-0000-4000-8000-000000000002</RecipientID><VerifyFileHash>true</VerifyFileHash></DtoDataFlow></DataFlows>"
                + "<Parameters><DtoParameter><Id>1</Id><Code>ObApiConnectionConfig</Code><Value>" + SecurityElement.Escape(connection) + "</Value></DtoParameter></Parameters>"
                + "</DirectoryData>";
        }

        /// <summary>The node password as the agent keeps it: AES-256-CBC with the key of its appSettings, IV first, base64.</summary>
        static string Encrypt(string text, byte[] key)
        {
            // The IV is random for each call and stored in front of the ciphertext. "node1-secret"
            // is 12 bytes, padded to one 16-byte block, so the result is 16 + 16 = 32 bytes, or 44
            // base64 characters.
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        static string Setting(string name, string value)
        {
            // Escaping keeps any value, such as a URL with '&', valid inside the config XML.
            return "<setting name=\"" + name + "\" serializeAs=\"String\"><value>" + SecurityElement.Escape(value) + "</value></setting>";
        }

        static string Subscription(params string[] nodes)
        {
            return "<ArrayOfDicomAddress>" + string.Concat(nodes.Select(n => "<DicomAddress><NodeName>" + n + "</NodeName><EndPoint>webin</EndPoint><Protocol>webapi</Protocol></DicomAddress>"))
                + "</ArrayOfDicomAddress>";
        }

        void Replace(string file, string text, string by)
        {
            string path = In(file);
            string content = File.ReadAllText(path);
            // Failing when the text is absent stops a changed shipped config from going unedited,
            // for example the agent keeping port 1971.
            Assert.Contains(text, content);
            File.WriteAllText(path, content.Replace(text, by));
        }

        void StandIn(string exe, string arguments, int port)
        {
            Start("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + arguments, Folder, false);
            Assert.True(SpinWait.SpinUntil(() =>
            {
                // A successful connect means the server is listening. SocketException means it is
                // not listening yet, and the wait retries for up to 30 s.
                try { using (new TcpClient("127.0.0.1", port)) return true; }
                catch (SocketException) { return false; }
            }, 30000), exe + " did not start:\n" + Output);
        }

        Process Start(string program, string arguments, string folder, bool input)
        {
            var process = Process.Start(new ProcessStartInfo(program, arguments)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = input,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Data is null at end of stream and is skipped. Both streams of every process share
            // one buffer and its lock, since the events arrive on other threads.
            DataReceivedEventHandler log = (sender, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            process.OutputDataReceived += log;
            process.ErrorDataReceived += log;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            processes.Add(process);
            return process;
        }

        public void Dispose()
        {
            // The agent must be the last process started, because only it has standard input
            // redirected. It gets an empty line and 30 s to exit, and anything still running is
            // then killed.
            Process agent = processes.Last();
            agent.StandardInput.WriteLine();
            agent.WaitForExit(30000);
            foreach (Process process in processes)
            {
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit(10000);
                }
                process.Dispose();
            }
            http.Dispose();
            // A file still held open must not fail the teardown of the whole collection.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("webapi")]
    public class WebApiCollection : ICollectionFixture<WebApiFixture>
    {
    }

    /// <summary>
    /// 018's Web API and REST jobs, run in the agent against the Web API and directory stand-ins.
    /// </summary>
    [Collection("webapi")]
    public class WebApiActionsTests
    {
        const string Invoice = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<p:FatturaElettronica versione=""FPR12"" xmlns:p=""http://ivaservizi.agenziaentrate.gov.it/docs/xsd/fatture/v1.2"">
  <FatturaElettronicaHeader>
    <DatiTrasmissione><IdTrasmittente><IdPaese>IT</IdPaese><IdCodice>01234567890</IdCodice></IdTrasmittente>
      <ProgressivoInvio>00001</ProgressivoInvio><FormatoTrasmissione>FPR12</FormatoTrasmissione><CodiceDestinatario>ABC1234</CodiceDestinatario></DatiTrasmissione>
    <CedentePrestatore><DatiAnagrafici><IdFiscaleIVA><IdPaese>IT</IdPaese><IdCodice>{PIVA}</IdCodice></IdFiscaleIVA>
      <Anagrafica><Denominazione>Venditore SRL</Denominazione></Anagrafica><RegimeFiscale>RF01</RegimeFiscale></DatiAnagrafici></CedentePrestatore>
    <CessionarioCommittente><DatiAnagrafici><CodiceFiscale>RSSMRA80A01H501U</CodiceFiscale>
      <Anagrafica><Denominazione>Cliente SPA</Denominazione></Anagrafica></DatiAnagrafici></CessionarioCommittente>
  </FatturaElettronicaHeader>
  <FatturaElettronicaBody>
    <DatiGenerali><DatiGeneraliDocumento><TipoDocumento>TD01</TipoDocumento><Divisa>EUR</Divisa><Data>2021-03-15</Data><Numero>FT-1</Numero></DatiGeneraliDocumento></DatiGenerali>
  </FatturaElettronicaBody>
</p:FatturaElettronica>";

        readonly WebApiFixture api;

        public WebApiActionsTests(WebApiFixture api)
        {
            this.api = api;
        }

        string Touch(string relative, string text)
        {
            string path = api.In(relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void DownloadServiceSavesAMarkedFileBesideOneOfTheSameNameAndCompletesIt()
        {
            Touch("webin/report.txt", "old");

            JObject entry = api.Feed("NODE2", "NODE1", "webin", "report.txt", "new");

            // The poll waits until StateId leaves 1, and then 2 is expected for a file saved
            // beside the existing one.
            Assert.True(SpinWait.SpinUntil(() => (int)api.Call(HttpMethod.Get, "/api/Files/Marked/" + entry["EntryId"])["StateId"] != 1, 20000), api.Output);
            Assert.Equal(2, (int)api.Call(HttpMethod.Get, "/api/Files/Marked/" + entry["EntryId"])["StateId"]);
            Assert.Equal("old", File.ReadAllText(api.In("webin", "report.txt")));
            // The existing report.txt is kept and the new content is saved as report.000.
            Assert.Equal("new", File.ReadAllText(api.In("webin", "report.000")));
        }

        [Fact]
        public void DownloadServiceReportsAFileItCannotSaveAsErroneous()
        {
            JObject entry = api.Feed("NODE2", "NODE1", "webin", "../escape.txt", "x");

            Assert.True(SpinWait.SpinUntil(() => (int)api.Call(HttpMethod.Get, "/api/Files/Marked/" + entry["EntryId"])["StateId"] != 1, 20000), api.Output);
            // A name with "../" must end in StateId 3 without writing a file one level above
            // webin.
            Assert.Equal(3, (int)api.Call(HttpMethod.Get, "/api/Files/Marked/" + entry["EntryId"])["StateId"]);
            Assert.False(File.Exists(api.In("escape.txt")));
        }

        [Fact]
        public void SendFilesViaPatternWebapiActionSendsEachFileToTheNodeItsNameNamesWhenThatNodeIsInTheFlow()
        {
            // The pattern ^([A-Z0-9]+)_ yields NODE2 and NODE3. Only NODE2 is the flow's
            // recipient, so NODE3_orders.txt must stay where it is.
            string toNode2 = Touch("pattern/NODE2_orders.txt", "orders"), toNode3 = Touch("pattern/NODE3_orders.txt", "other");

            Hashtable result = api.Run("SendViaPattern");

            Assert.Null(result["Exception"]);
            Assert.Equal(new[] { toNode2 }, result["FileNames"]);
            JObject sent = Assert.Single(api.Posted("NODE2"));
            Assert.Equal("NODE2_orders.txt", (string)sent["FileName"]);
            Assert.Equal("webin", (string)sent["RecipientEndPoint"]);
            Assert.Equal("orders", api.Download(sent));
            Assert.True(File.Exists(toNode3));
        }

        [Fact]
        public void DicomHandleFileWebapiActionSendsToEachSubscribedNodeAndListsTheFilesThatFailed()
        {
            string file = Touch("handle/invoice.xml", "<x/>");

            Hashtable result = api.Run("HandleFiles");

            Assert.Equal(new[] { file }, result["FileNames"]);
            Assert.Equal(new[] { file }, result["NotProcessedFileNames"]);
            // NODE2 receives the file while NODE9 cannot, so the same file is also listed as not
            // processed.
            JObject sent = Assert.Single(api.Posted("NODE2"));
            Assert.Equal("invoice.xml", (string)sent["FileName"]);
            Assert.Equal(WebApiFixture.FlowId, (string)sent["FlowId"]);
            Assert.NotNull((Guid?)sent["FlowInstanceId"]);
        }

        [Fact]
        public void AtomicSendFileWebapiActionSendsTheOldestFirstAndMovesEachBatchAway()
        {
            string[] files = new[] { "c.txt", "a.txt", "b.txt" }.Select((name, i) =>
            {
                string path = Touch("atomic/" + name, name);
                // Subtracting 10 minutes from i makes c the oldest (-10), then a (-9), then b
                // (-8), so oldest-first differs from alphabetical order.
                File.SetLastWriteTime(path, DateTime.Now.AddMinutes(i - 10));
                return path;
            }).ToArray();

            Hashtable result = api.Run("AtomicSend");

            Assert.Equal(files, result["FileNames"]);
            // With NumFilesAtOnce 2, the three files go as c and a, then b, yet the server still
            // receives them in that order.
            Assert.Equal(new[] { "c.txt", "a.txt", "b.txt" }, api.Posted("NODE2").Select(e => (string)e["FileName"]));
            Assert.Empty(Directory.GetFiles(api.In("atomic")));
            // The names are sorted because GetFiles returns them in no defined order.
            Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, Directory.GetFiles(api.In("atomic", "sent")).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void AtomicSendFileWebapiActionKeepsAFileThatNotEverySubscribedNodeReceived()
        {
            string file = Touch("atomic-partly/d.txt", "d");

            Hashtable result = api.Run("AtomicSendPartly");

            // NODE9 receives nothing, so the file stays in place and no backup folder is made,
            // although NODE2 has its copy.
            Assert.Equal(new[] { file }, result["NotProcessedFileNames"]);
            Assert.Single(api.Posted("NODE2"));
            Assert.True(File.Exists(file));
            Assert.False(Directory.Exists(api.In("atomic-partly", "sent")));
        }

        [Fact]
        public void RestCallActionPostsItsPayload()
        {
            api.Run("RestCall");

            JToken added = api.RestFiles().Single(f => (string)f["Filename"] == "price-list.csv");
            Assert.Equal("Out_Export", (string)added["Type"]);
        }

        [Fact]
        public void RestCallActionGetFilesSavesAndUnzipsTheFilesOfTheirTypeFolderAndDeletesThemOnTheServer()
        {
            var zip = new MemoryStream();
            using (var archive = new ZipOutputStream(zip))
            {
                archive.PutNextEntry(new ZipEntry("inside.txt"));
                // 6 is the byte length of "zipped". Disposing the archive writes its end records
                // before ToArray, which still works on the closed stream.
                archive.Write(Encoding.UTF8.GetBytes("zipped"), 0, 6);
            }
            api.AddRestFile("plain.txt", "Out_Export", Encoding.UTF8.GetBytes("plain"), false);
            // The lower-case type checks that "out_export" still maps to the Out_Export folder,
            // with DecompressArchive set to unpack it.
            api.AddRestFile("pack.zip", "out_export", zip.ToArray(), true);

            api.Run("RestGetFiles");

            Assert.Equal("plain", File.ReadAllText(api.In("export", "plain.txt")));
            Assert.Equal("zipped", File.ReadAllText(api.In("export", "inside.txt")));
            Assert.False(File.Exists(api.In("export", "pack.zip")));
            // Both files must be deleted on the server once saved.
            Assert.Empty(api.RestFiles());
        }

        [Fact]
        public void CheckVATNumberActionKeepsTheInvoicesOfTheLicencesClientAndZipsAndReportsTheOthers()
        {
            // Only the seller's IdCodice differs, and only the first invoice's matches the license
            // client's VAT number.
            string own = Touch("vat/IT01_own.xml", Invoice.Replace("{PIVA}", "01234567890"));
            string other = Touch("vat/IT01_other.xml", Invoice.Replace("{PIVA}", "09876543210"));

            // The task takes its input files from the FileNames property, not from a folder.
            Hashtable result = api.Run("CheckVAT", new Hashtable { { "FileNames", new[] { own, other } } });

            Assert.Equal(new[] { own }, result["FileNames"]);
            // The rejected invoice is packed alone into one zip in KoFolder, and its original is
            // removed.
            string package = Assert.Single(Directory.GetFiles(api.In("ko"), "invoiceCompliantWithVATNumberKO_*.zip"));
            using (var archive = new ZipFile(package))
                Assert.Equal("IT01_other.xml", Assert.Single(archive.Cast<ZipEntry>()).Name);
            Assert.False(File.Exists(other));
            Assert.Single(Directory.GetFiles(api.In("notifications"), "*.xml"));
        }
    }
}
