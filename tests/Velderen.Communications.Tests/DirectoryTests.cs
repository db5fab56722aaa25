using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml;
using Velderen.Communications.Directory;
using Xunit;

namespace Velderen.Communications.Tests
{
    public class DirectoryTests
    {
        [Fact]
        public void WSDirectoryProvider_ReadsNodeDescendantsAndConfigurations_AndFallsBackToLocalCopyWhenServerIsDown()
        {
            DirectoryStandIn server = new DirectoryStandIn();
            WSDirectoryProvider provider = new WSDirectoryProvider();
            // The provider keeps a copy of a fetched node in "localfile" and answers from it when
            // the server cannot be reached.
            provider.Initialize("ws", new NameValueCollection { { "WSUrl", server.Url }, { "localfile", Path.Combine(server.Folder, "Node.xml") } });

            Node node;
            try
            {
                node = provider.GetNode("NODE1");
                // Endpoints keep the order of the data file.
                Assert.Equal(new[] { "inbox", "packets" }, node.EndPoints.Select(e => e.Name));
                Assert.Equal("filesystem", node.DefaultEndpoint.DefaultBinding.Protocol);
                Assert.Equal("*", node.DefaultEndpoint.DefaultBinding.ConfigData["filter"]);

                // NODE2 comes only through the nested group NORTH. Sorted, because this order is
                // not fixed.
                Assert.Equal(new[] { "NODE1", "NODE2" }, provider.GetDescendantNodes("SHOPS").Select(n => n.Name).OrderBy(n => n));

                XmlNode[] configurations = provider.GetAllConfigurations("monitoring");
                // The node's own configuration comes first, then the group's.
                Assert.Equal(new[] { "node", "group" }, configurations.Select(c => c.Attributes["level"].Value));
            }
            finally
            {
                // Stopping the server here means the calls below can only be answered from the
                // local copy.
                server.Dispose();
            }

            Node cached = provider.GetNode("NODE1");
            Assert.Equal(node.Id, cached.Id);
            // The cached node keeps the filled inbox path, not the braced name.
            Assert.Equal(Path.Combine(server.Folder, "inbox"), cached.DefaultEndpoint.DefaultBinding.Address);
            // The local copy holds this node only: another node is not answered with it.
            Assert.Null(provider.GetNode("NODE2"));
        }
    }
}
