using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using AgentManager.BLL.Models;
using AgentManager.BLL.Tools;
using AgentsDashboard.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AgentManager.BLL.Tests
{
    public class AgentManagerTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own empty sc state
        /// file. VELDEREN_SC_PATH names the sc.exe built beside the tests.
        /// </summary>
        public AgentManagerTests()
        {
            Environment.SetEnvironmentVariable("SC_STATE_FILE", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml"));
            Environment.SetEnvironmentVariable("VELDEREN_SC_PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sc.exe"));
        }

        /// <summary>
        /// A root agent folder "Agent" in a new temporary folder, with the files an installed agent has.
        /// </summary>
        static string NewRootAgent()
        {
            // A random parent keeps each test's root apart. Copies are made beside it as Agent01,
            // Agent02 and so on.
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Agent");
            Directory.CreateDirectory(root);
            File.WriteAllText(Path.Combine(root, "Agent.exe"), "v1");
            // A log file, which a new copy must leave behind.
            File.WriteAllText(Path.Combine(root, "Dicom.Client.20240101.log"), "log");
            // A filled NodeGuid, which a copy is expected to clear.
            File.WriteAllText(Path.Combine(root, "NodeInfoRegistration.json"), @"{ ""NodeGuid"": ""3f2504e0-4f89-11d3-9a0c-0305e82c3301"", ""NodeName"": ""ROOT"" }");
            File.WriteAllText(Path.Combine(root, "Agent.exe.config"),
@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <appSettings>
    <add key=""DeleteOldFilesAction_Override_OlderThan_InDays"" value=""30"" />
  </appSettings>
  <applicationSettings>
    <Velderen.Communications.Properties.Settings>
      <setting name=""it_velderen_dicom_DirectoryWS_DirectoryWS"" serializeAs=""String""><value>http://127.0.0.1/DirectoryWS.asmx</value></setting>
      <setting name=""NodeName"" serializeAs=""String""><value>ROOT</value></setting>
      <setting name=""DicomServer"" serializeAs=""String""><value>127.0.0.1</value></setting>
      <setting name=""DicomEndpoint"" serializeAs=""String""><value>root</value></setting>
    </Velderen.Communications.Properties.Settings>
  </applicationSettings>
</configuration>");
            File.WriteAllText(Path.Combine(root, "service.config"),
@"<?xml version=""1.0"" encoding=""utf-8""?>
<ServiceConfig type=""Velderen.LORVENIA.Windows.AgentService.ServiceConfig, Agent"">
  <WebServer><StartUp>true</StartUp><Port>8076</Port><VirtualPath>/dicom</VirtualPath><PhysicalPath>Web</PhysicalPath></WebServer>
  <RecoveryOptions>
    <FirstFailureActionType>Restart</FirstFailureActionType>
    <SecondFailureActionType>Restart</SecondFailureActionType>
    <ThirdFailureActionType>Reboot</ThirdFailureActionType>
    <ResetCountAfterDays>2</ResetCountAfterDays>
    <RestartAfterMinutes>5</RestartAfterMinutes>
  </RecoveryOptions>
  <ServiceAccount><AccountName></AccountName><Password></Password><IsPasswordEncrypted></IsPasswordEncrypted></ServiceAccount>
</ServiceConfig>");
            File.WriteAllText(Path.Combine(root, "remoting.config"),
@"<configuration><system.runtime.remoting><application><channels><channel ref=""tcp"" port=""1971"" /></channels></application></system.runtime.remoting></configuration>");
            return root;
        }

        static JObject ReadNodeInfoRegistration(string agentPath)
        {
            return JObject.Parse(File.ReadAllText(NodeInfoRegistrationManager.GetNodeInfoRegistrationPath(agentPath)));
        }

        [Fact]
        public void NewAgentCopiesTheRootBesideItWithItsOwnPortsAndRegistration()
        {
            string root = NewRootAgent();

            AgentInfo agent = Duplicator.NewAgent(root);

            string copy = root + "01";
            Assert.Equal("Agent01", agent.Header);
            Assert.Equal(copy, agent.PathInstallation);
            Assert.Equal(1, agent.Index);
            Assert.True(File.Exists(Path.Combine(copy, "Agent.exe")));
            Assert.False(File.Exists(Path.Combine(copy, "Dicom.Client.20240101.log")));
            // This is the root's remoting port plus the index: 1971 + 1 = 1972 for Agent01, and
            // 1973 for Agent02.
            Assert.Equal(1972, ConfigurationInfoManager.GetNodeRemotingFile(copy).Port);
            // The copy's web server port is expected to be 0, not the root's 8076.
            Assert.Equal(0, ConfigurationInfoManager.GetServiceConfigFromFile(Path.Combine(copy, "service.config")).port);
            // The copy starts with an empty NodeName while the root keeps ROOT.
            Assert.Equal("", ConfigurationInfoManager.GetNodeConfigurationFile(copy).NodeName);
            Assert.Equal("ROOT", ConfigurationInfoManager.GetNodeConfigurationFile(root).NodeName);
            JObject registration = ReadNodeInfoRegistration(copy);
            Assert.Equal("", (string)registration["NodeGuid"]);
            Assert.Empty(registration["FoldersIn"]);

            // the next copy takes the next free number and port
            Assert.Equal(2, Duplicator.NewAgent(root).Index);
            Assert.Equal(1973, ConfigurationInfoManager.GetNodeRemotingFile(root + "02").Port);

            // Folder types go into the file as numbers, which 018 reads (Models/NodeInfoRegistration.cs:
            // FoldersIn/FoldersOut of Type, ClientFolder, StandardFolder) as FeFolderType: In_Standard 0,
            // Out_Notification 1, Out_Export 2, In_NoSdi 3. Folders of a disabled feature are dropped.
            var foldersIn = new List<(string type, string clientFolder, string standardFolder)>
            {
                ("In_Standard", "/data/in", "/data/std"), ("In_NoSdi", "/data/nosdi", "/data/x"), ("In_ErpPack", "/data/erp", "")
            };
            var foldersOut = new List<(string type, string clientFolder, string standardFolder)>
            {
                ("Out_Export", "/data/export", ""), ("Out_Notification", "/data/notification", "")
            };
            Assert.True(NodeInfoRegistrationManager.SaveInOutFolders(copy, true, foldersIn, foldersOut, true, false, false, false, false, false, false));

            registration = ReadNodeInfoRegistration(copy);
            // In_ErpPack is dropped and the rest keep the order given: In_Standard 0, then
            // In_NoSdi 3.
            Assert.Equal(new[] { 0, 3 }, registration["FoldersIn"].Select(f => (int)f["Type"]));
            Assert.Equal("/data/std", (string)registration["FoldersIn"][0]["StandardFolder"]);
            // The standard folder "/data/x" given for In_NoSdi is expected back empty.
            Assert.Equal("", (string)registration["FoldersIn"][1]["StandardFolder"]);
            // Out folders keep the order given, Out_Export 2 before Out_Notification 1, and are
            // not sorted by number.
            Assert.Equal(new[] { 2, 1 }, registration["FoldersOut"].Select(f => (int)f["Type"]));
            Assert.Equal("/data/notification", (string)registration["FoldersOut"][1]["ClientFolder"]);
        }

        [Fact]
        public async Task UpdateAgentRefreshesACopyFromTheRootKeepingItsOwnConfiguration()
        {
            string root = NewRootAgent();
            string copy = Duplicator.NewAgent(root).PathInstallation;
            ConfigurationInfoManager.UpdateNodeConfigurationFile(copy, new NodeConfigurationFileModel() { NodeName = "COPY" });
            XDocument copyService = XDocument.Load(Path.Combine(copy, "service.config"));
            // The copy's recovery options are blanked, so only the update can fill them from the
            // root.
            foreach (XElement option in copyService.Root.Element("RecoveryOptions").Elements())
                option.Value = "";
            copyService.Save(Path.Combine(copy, "service.config"));
            // the agent service is installed with recovery options
            Assert.True(await WindowsServiceManager.RegisterService("DATUMAgent", Path.Combine(root, "Agent.exe"), "DATUM Agent", "", "", "", "Restart", "Restart", "Reboot", 2, 5));
            File.WriteAllText(Path.Combine(root, "Agent.exe"), "v2");
            File.WriteAllText(Path.Combine(root, "Velderen.New.dll"), "new");

            Duplicator.UpdateAgent(root, copy);

            Assert.Equal("v2", File.ReadAllText(Path.Combine(copy, "Agent.exe")));
            Assert.True(File.Exists(Path.Combine(copy, "Velderen.New.dll")));
            Assert.Equal("COPY", ConfigurationInfoManager.GetNodeConfigurationFile(copy).NodeName);
            // This is still the copy's own 1972, not the root's 1971.
            Assert.Equal(1972, ConfigurationInfoManager.GetNodeRemotingFile(copy).Port);
            Assert.Equal("", (string)ReadNodeInfoRegistration(copy)["NodeGuid"]);
            // 007 upgraded the copy's Agent.exe.config
            Assert.NotNull(XDocument.Load(Path.Combine(copy, "Agent.exe.config")).Root.Element("MessageHandlers"));
            // the copy's empty recovery options were taken from the root
            RecoveryOptionModel recovery = ConfigurationInfoManager.GetServiceConfigFromFile(Path.Combine(copy, "service.config")).recoveryOption;
            Assert.Equal("Reboot", recovery.ThirdFailureActionType);
            Assert.Equal(2, recovery.ResetCountAfterDays);
            Assert.Equal(5, recovery.RestartAfterMinutes);
        }

        [Fact]
        public void ReadsAndWritesTheNodeConfigurationFiles()
        {
            string dir = NewRootAgent();
            string serviceConfig = Path.Combine(dir, "service.config");

            ConfigurationInfoManager.UpdateNodeConfigurationFile(dir, new NodeConfigurationFileModel() { DirectoryWS = "http://127.0.0.1:8080/DirectoryWS.asmx", NodeName = "NODE01", DicomServer = "127.0.0.1", DicomEndPoint = "node01" });
            NodeConfigurationFileModel configuration = ConfigurationInfoManager.GetNodeConfigurationFile(dir);
            Assert.Equal("http://127.0.0.1:8080/DirectoryWS.asmx", configuration.DirectoryWS);
            Assert.Equal("NODE01", configuration.NodeName);
            Assert.Equal("node01", configuration.DicomEndPoint);
            Assert.Equal(30, configuration.DeleteOldFilesAction_Override_OlderThan_InDays);
            // a disabled override keeps the key with an empty value, read back as "not set"
            Assert.True(ConfigurationInfoManager.UpdateNodeConfigurationFile_OverrideOlderThan(dir, false, 10));
            // int.MinValue marks "not set". The 10 passed along with false is not read back.
            Assert.Equal(int.MinValue, ConfigurationInfoManager.GetNodeConfigurationFile(dir).DeleteOldFilesAction_Override_OlderThan_InDays);

            Assert.True(ConfigurationInfoManager.UpdateNodeServiceFileUsernameAndPassword(dir, @".\agent", "S3cret!"));
            ConfigurationInfoManager.UpdateNodeServiceFile(dir, new NodeServiceFileModel() { port = 8090 });
            XElement account = XDocument.Load(serviceConfig).Root.Element("ServiceAccount");
            // The password is stored encrypted and flagged, yet it is read back in clear below.
            Assert.NotEqual("S3cret!", account.Element("Password").Value);
            Assert.Equal("true", account.Element("IsPasswordEncrypted").Value);
            NodeServiceFileModel service = ConfigurationInfoManager.GetServiceConfigFromFile(serviceConfig);
            Assert.Equal(8090, service.port);
            Assert.Equal(@".\agent", service.accountName);
            Assert.Equal("S3cret!", service.password);
            Assert.Equal("Restart", service.recoveryOption.SecondFailureActionType);

            ConfigurationInfoManager.UpdateNodeRemotingFile(dir, new NodeRemotingFileModel() { Port = 1980 });
            Assert.Equal(1980, ConfigurationInfoManager.GetNodeRemotingFile(dir).Port);

            // an unreadable file gives null; the error is only logged
            Assert.Null(ConfigurationInfoManager.GetServiceConfigFromFile(Path.Combine(dir, "missing.config")));
        }

        [Fact]
        public async Task RegistersConfiguresAndRemovesAServiceThroughSc()
        {
            string state = Environment.GetEnvironmentVariable("SC_STATE_FILE");

            Assert.True(await WindowsServiceManager.RegisterService("DATUMAgent01", "/opt/agent/Agent01/Agent.exe", "DATUM Agent 01", "Agent copy 01", @".\agent", "S3cret!", "Restart", "Restart", "Reboot", 1, 2));
            // "Automatic" is expected to reach the state file as sc's start type auto.
            Assert.True(await WindowsServiceManager.UpdateStartType("DATUMAgent01", "Automatic"));

            XElement service = XDocument.Load(state).Root.Element("Service");
            Assert.Equal("/opt/agent/Agent01/Agent.exe", (string)service.Attribute("BinaryPath"));
            // The account given through obj= is kept, but sc does not store the password given
            // with it.
            Assert.Equal(@".\agent", (string)service.Attribute("StartName"));
            Assert.Equal("auto", (string)service.Attribute("StartType"));
            // The last two registration arguments are days and minutes. 1 day gives a reset of
            // 86400 seconds, and 2 minutes gives restart delays of 120000 ms, while the Reboot
            // action keeps delay 0.
            Assert.Equal("86400", (string)service.Element("Failure").Attribute("Reset"));
            Assert.Equal(new[] { "RESTART 120000", "RESTART 120000", "REBOOT 0" },
                service.Element("Failure").Elements("Action").Select(a => (string)a.Attribute("Type") + " " + (string)a.Attribute("Delay")));
            Assert.Equal("DATUM Agent 01", await WindowsServiceManager.GetDisplayName("DATUMAgent01"));
            Assert.Equal("Agent copy 01", await WindowsServiceManager.GetDescription("DATUMAgent01"));
            // the start type is read through WMI, which Mono lacks: the error is logged and null returned
            Assert.Null(WindowsServiceManager.CheckStartTypeService("DATUMAgent01"));
            // a second registration under the same name fails
            Assert.False(await WindowsServiceManager.RegisterService("DATUMAgent01", "/opt/other/Agent.exe", "Other", "", "", "", "Restart", "Restart", "Reboot", 1, 2));

            Assert.True(await WindowsServiceManager.UnRegisterService("DATUMAgent01"));
            Assert.Empty(XDocument.Load(state).Root.Elements("Service"));
            // Deleting again fails, because sc reports 1060 for a service that no longer exists.
            Assert.False(await WindowsServiceManager.UnRegisterService("DATUMAgent01"));
        }

        [Fact]
        public void DescribesThisMachine()
        {
            Assert.Equal(Environment.MachineName, (string)JObject.Parse(InfoPCManager.GetMachineInfo())["MachineName"]);

            JArray all = JArray.Parse(InfoPCManager.GetNetworkInterfaceInfo());
            // The test machine is assumed to have a loopback interface.
            Assert.Contains(all, n => (string)n["NetworkInterfaceType"] == "Loopback");
            JArray ethernet = JArray.Parse(InfoPCManager.GetNetworkInterfaceInfo_Up_Ethernet());
            // The Up-Ethernet list must hold exactly those interfaces of the full list that are
            // both Up and Ethernet.
            Assert.Equal(all.Count(n => (string)n["OperationalStatus"] == "Up" && (string)n["NetworkInterfaceType"] == "Ethernet"), ethernet.Count);
            Assert.All(ethernet, n => Assert.Equal("Up", (string)n["OperationalStatus"]));
        }
    }
}
