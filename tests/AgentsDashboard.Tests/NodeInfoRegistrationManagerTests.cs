using System.Collections.Generic;
using System.IO;
using System.Linq;
using AgentsDashboard.Tools;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AgentsDashboard.Tests
{
    public class NodeInfoRegistrationManagerTests
    {
        [Fact]
        public void WritesFoldersAndNodeIdentityAsTheAgentReadsThem()
        {
            // A fresh random folder for each run, so a NodeInfoRegistration.json left behind by an
            // earlier run cannot satisfy the asserts.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);

            NodeInfoRegistrationManager.SaveNodeGuidName(dir, "3f2504e0-4f89-11d3-9a0c-0305e82c3301", "NODE01");
            Assert.True(NodeInfoRegistrationManager.SaveInOutFolders(dir,
                new List<(string, string, string)> { ("Export", "/data/in", "/data/std") },
                new List<(string, string, string)> { ("export", "/data/export", ""), ("notification", "/data/notification", ""), ("Export", "/data/other", "") }));

            // 018 reads the types as FeFolderType numbers: In_Standard 0, Out_Notification 1, Out_Export 2.
            // Input folders are always standard; output types match lower-case names only.
            JObject json = JObject.Parse(File.ReadAllText(Path.Combine(dir, "NodeInfoRegistration.json")));
            // The input folder named "Export" still comes out as 0.
            Assert.Equal(new[] { 0 }, json["FoldersIn"].Select(f => (int)f["Type"]));
            // Here "export" gives 2 and "notification" gives 1. The capitalised "Export" falls
            // back to 0, the same as an input folder.
            Assert.Equal(new[] { 2, 1, 0 }, json["FoldersOut"].Select(f => (int)f["Type"]));
            Assert.Equal("NODE01", (string)json["NodeName"]);
            Assert.Equal("0", (string)json["PartitaIva"]);
        }
    }
}
