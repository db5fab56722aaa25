using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Velderen.LORVENIA.Windows.AgentService.Configuration.Nodes;
using Xunit;

namespace Velderen.LORVENIA.Windows.AgentService.Configuration.Tests
{
    /// <summary>
    /// Each test opens one page of the package as the Configurator does, checks it shows the file's
    /// value, applies an edit and checks it reached that file and no other.
    /// </summary>
    public class PackageTests : IClassFixture<AgentInstall>
    {
        const string Settings = "/configuration/applicationSettings/{0}/setting[@name='{1}']/value";
        /// <summary>
        /// One install is shared by all tests of the class. Each test edits a different value, so
        /// the shown values hold in any order.
        /// </summary>
        readonly AgentInstall install;

        public PackageTests(AgentInstall install)
        {
            this.install = install;
        }

        [Fact]
        public void DicomPage_WritesTheNodeNameToAgentConfig()
        {
            Apply<DicomConfigurationNode>("txtNodeName", "NODE01", "NODE02", install.AgentConfigPath);

            Assert.Equal("NODE02", Read(install.AgentConfigPath,
                string.Format(Settings, "Velderen.Communications.Properties.Settings", "NodeName")));
        }

        [Fact]
        public void RemotingPage_WritesTheAgentChannelPortToRemotingConfig()
        {
            Apply<RemotingConfigurationNode>("txtPort", "1971", "1975", install.RemotingConfigPath);

            Assert.Equal("1975", Read(install.RemotingConfigPath, "//channels/channel[@ref='tcp']/@port"));
            // The checkout client channel that the package adds keeps its own port.
            Assert.Equal("0", Read(install.RemotingConfigPath, "//channels/channel[@name='remoteService']/@port"));
        }

        [Fact]
        public void ServicePage_WritesTheWebServerPortToServiceConfig()
        {
            Apply<ServiceConfigurationNode>("txtWebServerPort", "8076", "8090", install.ServiceConfigPath);

            Assert.Equal("8090", Read(install.ServiceConfigPath, "/ServiceConfig/WebServer/Port"));
            Assert.Equal("LocalSystem", Read(install.ServiceConfigPath, "/ServiceConfig/ServiceAccount/AccountName"));
        }

        [Fact]
        public void CasseOnlinePage_WritesThePointOfSaleToTheAddedSection()
        {
            // The installed Agent.exe.config has no CasseOnline section, so 07001 comes from the
            // section the package adds.
            Apply<CasseOnlineConfigurationNode>("txtPdvId", "07001", "07002", install.AgentConfigPath);

            Assert.Equal("07002", Read(install.AgentConfigPath,
                string.Format(Settings, "Velderen.CasseOnline.TargetCOL.Properties.Settings", "Target_pdvid")));
        }

        [Fact]
        public void FrontOfficePage_ReplacesTheSection()
        {
            // Uses "\n" because Apply compares the box text after turning "\r\n" into "\n".
            string shown = "<FrontOffice folder=\"in\">\n  <provider name=\"files\" />\n</FrontOffice>";
            Apply<FrontOfficeConfigurationNode>("txtSectionXml", shown, shown.Replace("\"in\"", "\"out\""), install.AgentConfigPath);

            Assert.Equal("out", Read(install.AgentConfigPath, "/configuration/FrontOffice/@folder"));
            Assert.Equal("files", Read(install.AgentConfigPath, "/configuration/FrontOffice/provider/@name"));
        }

        void Apply<T>(string box, string shown, string value, string savedFile) where T : SettingsPageNode
        {
            Package package = new Package();
            // Holds only while the map lists the installed components.
            Assert.True(package.CanBeConfigured);
            T page = package.RootNode.ChildNodes.OfType<T>().Single();
            page.Initialize();
            TextBox textBox = (TextBox)page.Controls.Find(box, true).Single();
            // Line endings are normalized so the expected text does not depend on how the box
            // breaks lines.
            Assert.Equal(shown, textBox.Text.Replace("\r\n", "\n"));
            Assert.False(page.IsDirty);

            // The other files' bytes are taken before the edit; after Save they must match byte
            // for byte.
            Dictionary<string, byte[]> others = new[] { install.AgentConfigPath, install.RemotingConfigPath, install.ServiceConfigPath }
                .Where(f => f != savedFile).ToDictionary(f => f, File.ReadAllBytes);
            textBox.Text = value;
            Assert.True(page.IsDirty);
            page.Save();

            Assert.False(page.IsDirty);
            foreach (KeyValuePair<string, byte[]> other in others)
                Assert.Equal(other.Value, File.ReadAllBytes(other.Key));
        }

        static string Read(string file, string xpath)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            // When the path matches nothing, SelectSingleNode returns null and the test fails
            // here.
            return doc.SelectSingleNode(xpath).InnerText;
        }
    }
}
