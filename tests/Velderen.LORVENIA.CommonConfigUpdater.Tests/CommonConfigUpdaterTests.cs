using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Velderen.LORVENIA.CommonConfigUpdater.Tests
{
    public class CommonConfigUpdaterTests
    {
        /// <summary>
        /// assemblyBinding declares a default namespace, so its elements must be looked up with it,
        /// while runtime has none.
        /// </summary>
        static readonly XNamespace Asm = "urn:schemas-microsoft-com:asm.v1";

        [Fact]
        public void UpgradesADispatcherConfigOnce()
        {
            XDocument xDoc = XDocument.Parse(
@"<configuration>
  <runtime><assemblyBinding xmlns=""urn:schemas-microsoft-com:asm.v1"">
    <dependentAssembly>
      <assemblyIdentity name=""System.Buffers"" publicKeyToken=""cc7b13ffcd2ddd51"" culture=""neutral"" />
      <bindingRedirect oldVersion=""0.0.0.0-4.0.2.0"" newVersion=""4.0.2.0"" />
    </dependentAssembly>
  </assemblyBinding></runtime>
  <MessageHandlers><add key=""ftp"" value=""Old.FtpHandler, Old"" /></MessageHandlers>
</configuration>");

            var updater = new Dispatcher_2_4_0();
            updater.UpdateConfig(xDoc);
            string once = xDoc.ToString();
            // Applying the update a second time must not change the document.
            updater.UpdateConfig(xDoc);

            Assert.Equal(once, xDoc.ToString());
            XElement binding = xDoc.Root.Element("runtime").Element(Asm + "assemblyBinding");
            Assert.Equal("EnterpriseLibrary", (string)binding.Elements().First().Attribute("privatePath"));
            Assert.Equal(6, binding.Elements(Asm + "dependentAssembly").Count());
            Assert.Equal("4.0.3.0", (string)binding.Descendants(Asm + "bindingRedirect").First().Attribute("newVersion"));
            var handlers = xDoc.Root.Element("MessageHandlers").Elements("add").ToDictionary(a => (string)a.Attribute("key"), a => (string)a.Attribute("value"));
            // The existing ftp handler is rewritten in place, not duplicated, for nine handlers in
            // all.
            Assert.Equal(9, handlers.Count);
            Assert.Equal("Velderen.Communications.FtpMessageHandler, Velderen.Communications", handlers["ftp"]);
        }

        [Fact]
        public void InstallsAServiceThroughTheScCommand()
        {
            string state = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            // Services created through sc.exe are recorded in this state file, which the asserts
            // read back.
            Environment.SetEnvironmentVariable("SC_STATE_FILE", state);
            Environment.SetEnvironmentVariable("VELDEREN_SC_PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sc.exe"));

            // The quotes in the display name must survive the command line unchanged.
            ResultProcess result = ServiceManager.InstallServiceCA("DATUMAgent", @"C:\Program Files\Velderen\Agent\Agent.exe", "DATUM \"Agent\"", "Transfers files", "auto", "", "");

            Assert.Equal(0, result.exitCode);
            // A successful install writes nothing to StandardOutput.
            Assert.Equal("", result.StandardOutput);
            XElement service = XDocument.Load(state).Root.Element("Service");
            Assert.Equal("DATUMAgent", (string)service.Attribute("Name"));
            Assert.Equal(@"C:\Program Files\Velderen\Agent\Agent.exe", (string)service.Attribute("BinaryPath"));
            Assert.Equal("DATUM \"Agent\"", (string)service.Attribute("DisplayName"));
            Assert.Equal("auto", (string)service.Attribute("StartType"));
            Assert.Equal("Transfers files", (string)service.Attribute("Description"));

            // A second install with the same name fails and leaves the recorded service,
            // description included, untouched.
            result = ServiceManager.InstallServiceCA("DATUMAgent", "/opt/agent/Agent.exe", "DATUM Agent", "other", "auto", "", "");
            Assert.NotEqual(0, result.exitCode);
            Assert.Equal("The specified service already exists.", result.StandardOutput);
            Assert.Equal("Transfers files", (string)XDocument.Load(state).Root.Element("Service").Attribute("Description"));
        }
    }
}
