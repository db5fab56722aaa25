using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Velderen.Communications.Tests
{
    /// <summary>
    /// Starts the directory stand-in (stubs/DirectoryWS) on 127.0.0.1 with a data file, as the README does.
    /// </summary>
    public sealed class DirectoryStandIn : IDisposable
    {
        /// <summary>
        /// A template: the braced names are filled per instance in the constructor. NODE2 is
        /// reached only through NORTH, a group nested in SHOPS. The monitoring configuration sits
        /// on NODE1 and on SHOPS. REMOTE names one binding per protocol for its inbox.
        /// </summary>
        public const string Data = @"<DirectoryData xmlns=""http://velderen.it/dicom/DirectoryWS"">
  <Nodes>
    <Node>
      <Node><Id>6f1c2d3e-0000-4000-8000-000000000001</Id><Name>NODE1</Name><HostName>localhost</HostName><IPAddress>127.0.0.1</IPAddress><DefaultEndpoint>inbox</DefaultEndpoint></Node>
      <Endpoints>
        <DtoEndpoint><Name>inbox</Name><DefaultProtocol>filesystem</DefaultProtocol><Bindings>
          <DtoBinding><Protocol>filesystem</Protocol><Address>{INBOX}</Address><WrapMessage>true</WrapMessage><Retry>1</Retry><PacketSize>65536</PacketSize><FileAction>None</FileAction>
            <ConfigData><DtoConfigData><Name>filter</Name><Value>*</Value></DtoConfigData></ConfigData></DtoBinding>
        </Bindings></DtoEndpoint>
        <DtoEndpoint><Name>packets</Name><DefaultProtocol>filesystem</DefaultProtocol><Bindings>
          <DtoBinding><Protocol>filesystem</Protocol><Address>{PACKETS}</Address><WrapMessage>true</WrapMessage><Compression>true</Compression><Retry>1</Retry><PacketSize>1000</PacketSize><FileAction>None</FileAction>
            <ConfigData><DtoConfigData><Name>filter</Name><Value>*</Value></DtoConfigData></ConfigData></DtoBinding>
        </Bindings></DtoEndpoint>
      </Endpoints>
      <Configurations><Configuration Key=""monitoring""><monitoring xmlns="""" level=""node"" /></Configuration></Configurations>
    </Node>
    <Node>
      <Node><Id>6f1c2d3e-0000-4000-8000-000000000002</Id><Name>NODE2</Name><HostName>localhost</HostName><IPAddress>127.0.0.1</IPAddress></Node>
    </Node>
    <Node>
      <Node><Id>6f1c2d3e-0000-4000-8000-000000000003</Id><Name>REMOTE</Name><HostName>localhost</HostName><IPAddress>127.0.0.1</IPAddress><Port>{REMOTINGPORT}</Port><DefaultEndpoint>DicomMessaging</DefaultEndpoint></Node>
      <Endpoints>
        <DtoEndpoint><Name>DicomMessaging</Name><DefaultProtocol>remoting</DefaultProtocol><Bindings>
          <DtoBinding><Protocol>remoting</Protocol><Address>127.0.0.1</Address><WrapMessage>true</WrapMessage><Retry>1</Retry><FileAction>None</FileAction></DtoBinding>
        </Bindings></DtoEndpoint>
        <DtoEndpoint><Name>inbox</Name><DefaultProtocol>ftp</DefaultProtocol><Bindings>
          <DtoBinding><Protocol>ftp</Protocol><Port>{FTPPORT}</Port><UserName>{USER}</UserName><Password>{PASSWORD}</Password><UploadPath>{FTP}</UploadPath><Retry>1</Retry><FileAction>Overwrite</FileAction></DtoBinding>
          <DtoBinding><Protocol>sftp</Protocol><Port>{SSHPORT}</Port><UserName>{USER}</UserName><Password>{PASSWORD}</Password><UploadPath>{SFTP}</UploadPath><Retry>1</Retry><FileAction>Overwrite</FileAction></DtoBinding>
          <DtoBinding><Protocol>http</Protocol><Address>http://127.0.0.1:{HTTPPORT}/upload/</Address><Retry>1</Retry><FileAction>None</FileAction></DtoBinding>
          <DtoBinding><Protocol>webapi</Protocol><UploadPath>{WEBAPIIN}</UploadPath><Retry>1</Retry><FileAction>Overwrite</FileAction></DtoBinding>
        </Bindings></DtoEndpoint>
      </Endpoints>
    </Node>
  </Nodes>
  <Groups>
    <Group Name=""SHOPS""><Member>NODE1</Member><Member>NORTH</Member>
      <Configurations><Configuration Key=""monitoring""><monitoring xmlns="""" level=""group"" /></Configuration></Configurations></Group>
    <Group Name=""NORTH""><Member>NODE2</Member></Group>
  </Groups>
  <DataFlows>
    <DtoDataFlow><FlowID>0b7c1a52-0000-4000-8000-0000000000f1</FlowID><Name>hashed</Name><SenderID>6f1c2d3e-0000-4000-8000-000000000001</SenderID><RecipientID>6f1c2d3e-0000-4000-8000-000000000003</RecipientID><VerifyFileHash>true</VerifyFileHash></DtoDataFlow>
  </DataFlows>
</DirectoryData>";

        private readonly Process _process;

        /// <summary>
        /// Under the test host (unlike in a program with its own exe config) Mono reads this assembly's
        /// App.config only until the first SOAP client is made, which puts System.Web's configuration in place, and
        /// its settings provider reads the host's file. So the settings are given here, and the sections
        /// (MessageHandlers, Directory) are read before the first SOAP client is made.
        /// </summary>
        static DirectoryStandIn()
        {
            // Written before anything reads them: this process acts as NODE1. The default service
            // URL uses port 18085, which only an instance built with that port answers.
            Properties.Settings.Default["NodeName"] = "NODE1";
            Properties.Settings.Default["it_velderen_dicom_DirectoryWS_DirectoryWS"] = "http://127.0.0.1:18085/DirectoryWS/Service.asmx";
            // Creating and disposing one handler reads the handler and directory sections now,
            // before any SOAP client exists.
            MessageHandlerFactory.Create(new Binding(null, "filesystem")).Dispose();
            Assert.NotNull(Velderen.Communications.Directory.Directory.Provider);
            // The appSettings of the web configuration now in place can be written on Mono: the AES key for node passwords.
            if (System.Configuration.ConfigurationManager.AppSettings[Velderen.Datum.Encryption.AES_256.KeySetting] == null)
                System.Configuration.ConfigurationManager.AppSettings.Set(Velderen.Datum.Encryption.AES_256.KeySetting, "q7B0yqVn1mZ0b6cGJxkq3f7mWcZl2r0dJm9y1Wn4C8E=");
        }

        public string Folder { get; private set; }
        public string Url { get; private set; }

        /// <summary>Ports and folders of the servers that the node REMOTE names (see LocalServers).</summary>
        public readonly int FtpPort = LocalServers.FreePort(), SshPort = LocalServers.FreePort(),
            HttpPort = LocalServers.FreePort(), WebApiPort = LocalServers.FreePort(), RemotingPort = LocalServers.FreePort();
        public string FtpFolder { get { return Path.Combine(Folder, "ftp"); } }
        public string SftpFolder { get { return Path.Combine(Folder, "sftp"); } }
        public string DataFile { get { return Path.Combine(Folder, "directory.xml"); } }

        public DirectoryStandIn(int port = 0)
        {
            // A new folder per instance, so instances never share data or inbox files.
            Folder = Path.Combine(Path.GetTempPath(), "dirws-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(Path.Combine(Folder, "inbox"));
            System.IO.Directory.CreateDirectory(Path.Combine(Folder, "packets"));
            // Every braced name must be replaced here. Replace does nothing for a name it does not
            // find, so that name stays in the data file as written.
            File.WriteAllText(DataFile, Data.Replace("{INBOX}", Path.Combine(Folder, "inbox")).Replace("{PACKETS}", Path.Combine(Folder, "packets"))
                .Replace("{FTP}", FtpFolder).Replace("{SFTP}", SftpFolder).Replace("{WEBAPIIN}", Path.Combine(Folder, "webapi-in"))
                .Replace("{USER}", LocalServers.User).Replace("{PASSWORD}", LocalServers.Password)
                .Replace("{FTPPORT}", FtpPort.ToString()).Replace("{SSHPORT}", SshPort.ToString())
                .Replace("{HTTPPORT}", HttpPort.ToString()).Replace("{REMOTINGPORT}", RemotingPort.ToString()));

            // 0 picks a free port, and Url follows whichever port is used.
            if (port == 0) port = LocalServers.FreePort();
            Url = string.Format("http://127.0.0.1:{0}/DirectoryWS/Service.asmx", port);
            _process = LocalServers.StartStandIn("DirectoryServer.exe", string.Format("--port {0} --data \"{1}\"", port, DataFile), port);
        }

        public void Dispose()
        {
            LocalServers.Stop(_process);
        }
    }
}
