using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Velderen.Communications.Properties;
using Velderen.Datum.Encryption;
using Xunit;

namespace Velderen.Communications.Tests
{
    [Collection("Directory")]
    public class WebApiTests
    {
        private readonly ConfiguredDirectory _directory;

        public WebApiTests(ConfiguredDirectory directory)
        {
            _directory = directory;
        }

        [Fact]
        public void SendFileWebApi_ThenWebApiBinding_MarksTheFileForTheNodeThatDownloadsIt()
        {
            int port = _directory.Server.WebApiPort;
            string url = "http://127.0.0.1:" + port, store = Path.Combine(_directory.Server.Folder, "webapi");
            Settings.Default["AuthorityIdentityServerUrl"] = url;
            Settings.Default["WebApiProtocolServerUrl"] = url;
            Settings.Default["NodePassword"] = AES_256.EncryptString("node1-secret");
            byte[] content = FtpTests.BinaryContent();
            string file = Path.Combine(_directory.Server.Folder, "webapi-out.bin");
            File.WriteAllBytes(file, content);
            Guid remoteId = new Guid("6f1c2d3e-0000-4000-8000-000000000003");

            using (Process server = LocalServers.StartStandIn("WebApiServer.exe", string.Format("--port {0} --store \"{1}\" --directory \"{2}\"", port, store, _directory.Server.Url), port))
            {
                try
                {
                    // NODE1 posts the file with its node token (018's web API send actions).
                    DicomAddress address = new DicomAddress("REMOTE", "inbox", "webapi");
                    new MessagingManager(MessagingManager.GetLocalNode(), address.EndPoint, address.Protocol).SendFileWebApi(address, file, "report.bin", null,
                        "0b7c1a52-0000-4000-8000-0000000000f1", Guid.NewGuid(), url, "NODE1", Settings.Default.NodePassword, url, string.Empty);

                    // The kept copy goes on to REMOTE through its webapi binding (a send of 018's DicomHandleFileAction).
                    string kept = System.IO.Directory.GetFiles(store).Single();
                    new MessagingManager().SendFile(address, kept, "report.bin");

                    // REMOTE downloads it as the agent's web API download service does.
                    WebClient client = WebApiTools.GetWebClientWithToken(WebApiTools.GetTokenInfo(WebApiTools.TypeToken.Download, url).Access_Token);
                    string[] marked = JsonConvert.DeserializeObject<string[]>(client.DownloadString(url + "/api/Files/Marked/List/" + remoteId + "/10"));
                    JObject entry = JObject.Parse(client.DownloadString(url + "/api/Files/Marked/" + marked.Single()));
                    Assert.Equal("report.bin", (string)entry["FileName"]);
                    Assert.Equal(Path.Combine(_directory.Server.Folder, "webapi-in"), (string)entry["UploadPath"]);
                    Assert.Equal(content, client.DownloadData(url + "/api/Files/Marked/" + marked.Single() + "/Download"));
                }
                finally
                {
                    LocalServers.Stop(server);
                }
            }
        }
    }
}
