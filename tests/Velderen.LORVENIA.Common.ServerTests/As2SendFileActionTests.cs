using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using nsoftware.IPWorksEDI;
using Velderen.Communications;
using Velderen.Communications.Tests;
using Xunit;

namespace Velderen.LORVENIA.Common.ServerTests
{
    /// <summary>
    /// An AS2 partner on 127.0.0.1 (021's As2receiver behind an HttpListener, answering with its receipt), the
    /// directory stand-in naming it as the AS2 listener, and NODE1 with a task of As2SendFileAction.
    /// </summary>
    public sealed class As2Fixture : IDisposable
    {
        /// <summary>
        /// Each fixture instance gets its own folder under the temp path, so runs never share agent
        /// files or directory data.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "datum-as2-" + Guid.NewGuid().ToString("N"));
        public readonly int DirectoryPort = LocalServers.FreePort();
        public readonly AgentNode Node;
        /// <summary>
        /// HttpListener only accepts prefixes that end in "/". The same URL goes into the directory
        /// data, so the agent posts to exactly this prefix.
        /// </summary>
        public readonly string ListenerUrl = "http://127.0.0.1:" + LocalServers.FreePort() + "/as2/";
        public string ReceivedFrom, ReceivedPayload, ReceivedMessageHeader;
        public Exception ReceiveError;
        readonly HttpListener listener = new HttpListener();
        readonly Process directory;

        public As2Fixture()
        {
            // The partner listens before NODE1 starts, so it can answer the agent's first post.
            listener.Prefixes.Add(ListenerUrl);
            listener.Start();
            // A background thread, so a thread still blocked in GetContext does not keep the test
            // process alive.
            new Thread(Serve) { IsBackground = true }.Start();

            Node = new AgentNode(Folder, "NODE1");
            string data = Path.Combine(Folder, "directory.xml");
            Directory.CreateDirectory(Folder);
            File.WriteAllText(data, "<DirectoryData xmlns=\"http://velderen.it/dicom/DirectoryWS\"><Nodes><Node><Node><Id>" + Node.Id
                + "</Id><Name>NODE1</Name><HostName>localhost</HostName><IPAddress>127.0.0.1</IPAddress><Port>" + Node.Port
                + "</Port></Node></Node></Nodes><As2Configuration><ListenerUrl>" + ListenerUrl + "</ListenerUrl><ListenerTo>VelderenAS2</ListenerTo>"
                + "</As2Configuration></DirectoryData>");
            directory = LocalServers.StartStandIn("DirectoryServer.exe", "--port " + DirectoryPort + " --data \"" + data + "\"", DirectoryPort);
            string subscription = "<ArrayOfDicomAddress><DicomAddress><NodeName>PARTNER</NodeName><EndPoint>As2</EndPoint><Protocol>as2</Protocol></DicomAddress></ArrayOfDicomAddress>";
            // The subscription names PARTNER on endpoint As2 with protocol as2; the test expects
            // that triple back in the Message header as "PARTNER, As2, as2".
            Node.Start(DirectoryPort, null, AgentNode.TaskFile(AgentNode.Task("SendAs2", null, subscription, "As2SendFileAction")));
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext throws once Dispose stops the listener; returning then ends this
                    // thread.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // As2receiver takes the request headers as one string, so they are rebuilt here as
                // "Name: value" lines joined by CRLF.
                StringBuilder headers = new StringBuilder();
                foreach (string name in context.Request.Headers.AllKeys)
                    headers.Append(name).Append(": ").Append(context.Request.Headers[name]).Append("\r\n");
                MemoryStream body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                As2receiver receiver = new As2receiver();
                receiver.RequestHeadersString = headers.ToString();
                receiver.RequestB = body.ToArray();
                // An exception on this thread would never reach the test, so it is kept in
                // ReceiveError, which the test asserts is null.
                try
                {
                    receiver.ParseRequest();
                    ReceivedFrom = receiver.AS2From;
                    ReceivedPayload = Encoding.ASCII.GetString(receiver.EDIData.Data);
                    ReceivedMessageHeader = context.Request.Headers["Message"];
                }
                catch (Exception ex)
                {
                    ReceiveError = ex;
                }
                // A receipt is built and sent even after a failed parse, so the agent's post
                // always gets a response instead of waiting.
                receiver.CreateMDNReceipt("", "", "");
                // Line endings are normalised before splitting, so CRLF and LF headers both work.
                // Only Content-Type is copied into the response; lines without a name before the
                // colon are skipped.
                foreach (string line in receiver.MDNReceipt.Headers.Replace("\r\n", "\n").Split('\n'))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0 && line.Substring(0, colon).Trim().Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        context.Response.ContentType = line.Substring(colon + 1).Trim();
                }
                byte[] content = receiver.MDNReceipt.ContentB;
                // HttpListener needs the length set before the first write, otherwise it sends the
                // body chunked.
                context.Response.ContentLength64 = content.Length;
                context.Response.OutputStream.Write(content, 0, content.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // The agent is stopped before the folder holding its copy is deleted.
            Node.Dispose();
            LocalServers.Stop(directory);
            listener.Stop();
            listener.Close();
            // Files still locked at this point are left in the temp folder rather than failing the
            // run.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// As2SendFileAction in the agent posts the files of its folder to the AS2 partner the directory names.
    /// </summary>
    public class As2SendFileActionTests : IClassFixture<As2Fixture>
    {
        readonly As2Fixture as2;

        public As2SendFileActionTests(As2Fixture as2)
        {
            this.as2 = as2;
        }

        [Fact]
        public void As2SendFileActionPostsTheFolderFilesToThePartner()
        {
            string outbox = as2.Node.In("as2-out");
            Directory.CreateDirectory(outbox);
            string file = Path.Combine(outbox, "order.edi");
            File.WriteAllText(file, "UNA:+.? 'UNB+UNOA:3+NODE1+PARTNER+200101:1000+1'UNZ+0+1'");

            // A fresh FlowId on every run. Only files matching "*.edi" in the outbox are posted.
            Hashtable result = as2.Node.Run("SendAs2", new Hashtable { { "FlowId", Guid.NewGuid().ToString() }, { "Folder", outbox }, { "Filter", "*.edi" } });

            Assert.Null(as2.ReceiveError);
            Assert.Equal("Velderen.As2.Client", as2.ReceivedFrom);
            Assert.Equal(File.ReadAllText(file), as2.ReceivedPayload);
            // The Message header is JSON carrying the file name and the recipient.
            Assert.Contains("\"FileName\":\"order.edi\"", as2.ReceivedMessageHeader);
            Assert.Contains("\"Recipient\":\"PARTNER, As2, as2\"", as2.ReceivedMessageHeader);
            // The recipient is written as one "node, endpoint, protocol" string, yet it still
            // reads back as a DicomAddress with its Protocol.
            Assert.Equal("as2", JObject.Parse(as2.ReceivedMessageHeader)["Recipient"].ToObject<DicomAddress>().Protocol);
            // FileNames holds full paths, so the path of the sent file is expected here, not just
            // its name.
            Assert.Equal(new[] { file }, (string[])result["FileNames"]);
            Assert.Empty((string[])result["NotProcessedFileNames"]);
        }
    }
}
