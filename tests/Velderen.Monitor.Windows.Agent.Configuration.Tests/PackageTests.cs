using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Velderen.Configuration;
using Velderen.Monitor.Windows.Agent.Configuration.Nodes;
using Xunit;

namespace Velderen.Monitor.Windows.Agent.Configuration.Tests
{
    /// <summary>
    /// One install is shared by every test here, so they all edit the same config file; a test must
    /// not assume values that another test may already have saved.
    /// </summary>
    public class PackageTests : IClassFixture<MonitorAgentInstall>
    {
        readonly MonitorAgentInstall install;

        public PackageTests(MonitorAgentInstall install)
        {
            this.install = install;
        }

        [Fact]
        public void Apply_WritesTheChangedSettingToTheAgentConfig()
        {
            MonitorConfigurationNode page = OpenPage();
            // Read before saving, to show that Save changes NodeName and nothing else in the
            // section.
            string directoryUrl = ReadSetting("it_velderen_dicom_DirectoryWS_DirectoryWS");

            NodeNameBox(page).Text = "MONITOR02";
            Assert.True(page.IsDirty);
            page.Save();

            Assert.False(page.IsDirty);
            Assert.Equal("MONITOR02", ReadSetting("NodeName"));
            Assert.Equal(directoryUrl, ReadSetting("it_velderen_dicom_DirectoryWS_DirectoryWS"));
            XmlDocument doc = new XmlDocument();
            doc.Load(install.ConfigPath);
            // The remoting section lies outside applicationSettings; this checks that Save keeps
            // the rest of the file.
            Assert.Equal("tcp://127.0.0.1:1980/RemoteServer",
                doc.SelectSingleNode("//client/wellknown/@url").Value);
        }

        [Fact]
        public void ResetPage_RestoresTheFileValuesAndClearsDirty()
        {
            MonitorConfigurationNode page = OpenPage();
            // Read from the file rather than taken as MONITOR01, since the Apply test may already
            // have saved MONITOR02.
            string nodeName = ReadSetting("NodeName");

            NodeNameBox(page).Text = "CHANGED";
            Assert.True(page.IsDirty);
            page.Reset();

            Assert.False(page.IsDirty);
            Assert.Equal(nodeName, NodeNameBox(page).Text);
            Assert.Equal(nodeName, ReadSetting("NodeName"));
        }

        [Fact]
        public void PackageNotInstalled_CannotBeConfigured()
        {
            // Restored in finally, or the later tests in this class would find nothing installed.
            install.UseMap(install.EmptyMap);
            try
            {
                Assert.False(new Package().CanBeConfigured);
            }
            finally
            {
                install.UseMap(install.InstalledMap);
            }
        }

        MonitorConfigurationNode OpenPage()
        {
            Package package = new Package();
            Assert.True(package.CanBeConfigured);
            // Single throws unless the root has exactly one MonitorConfigurationNode.
            MonitorConfigurationNode page = package.RootNode.ChildNodes.OfType<MonitorConfigurationNode>().Single();
            page.Initialize();
            return page;
        }

        static TextBox NodeNameBox(Control page)
        {
            // The true argument searches nested child controls as well.
            return (TextBox)page.Controls.Find("txtNodeName", true).Single();
        }

        string ReadSetting(string name)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(install.ConfigPath);
            // The name goes into the XPath unescaped, so it must not contain an apostrophe.
            return doc.SelectSingleNode(string.Format(
                "/configuration/applicationSettings/Velderen.Communications.Properties.Settings/setting[@name='{0}']/value", name)).InnerText;
        }
    }
}
