using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Velderen.Communications.Tests
{
    /// <summary>
    /// Starts the directory stand-in (stubs/DirectoryWS) on 127.0.0.1 with a data file, as the README does.
    /// </summary>
    public sealed class DirectoryStandIn : IDisposable
    {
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
  </Nodes>
  <Groups>
    <Group Name=""SHOPS""><Member>NODE1</Member><Member>NORTH</Member>
      <Configurations><Configuration Key=""monitoring""><monitoring xmlns="""" level=""group"" /></Configuration></Configurations></Group>
    <Group Name=""NORTH""><Member>NODE2</Member></Group>
  </Groups>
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
            Properties.Settings.Default["NodeName"] = "NODE1";
            Properties.Settings.Default["it_velderen_dicom_DirectoryWS_DirectoryWS"] = "http://127.0.0.1:18085/DirectoryWS/Service.asmx";
            MessageHandlerFactory.Create(new Binding(null, "filesystem")).Dispose();
            Assert.NotNull(Velderen.Communications.Directory.Directory.Provider);
        }

        public string Folder { get; private set; }
        public string Url { get; private set; }

        public DirectoryStandIn(int port = 0)
        {
            Folder = Path.Combine(Path.GetTempPath(), "dirws-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(Path.Combine(Folder, "inbox"));
            System.IO.Directory.CreateDirectory(Path.Combine(Folder, "packets"));
            string data = Path.Combine(Folder, "directory.xml");
            File.WriteAllText(data, Data.Replace("{INBOX}", Path.Combine(Folder, "inbox")).Replace("{PACKETS}", Path.Combine(Folder, "packets")));

            if (port == 0)
            {
                TcpListener free = new TcpListener(System.Net.IPAddress.Loopback, 0);
                free.Start();
                port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
            }
            Url = string.Format("http://127.0.0.1:{0}/DirectoryWS/Service.asmx", port);

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DirectoryServer.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo start = new ProcessStartInfo(mono ? "mono" : exe,
                (mono ? "\"" + exe + "\" " : "") + string.Format("--port {0} --data \"{1}\"", port, data))
            { UseShellExecute = false, RedirectStandardOutput = true };
            _process = Process.Start(start);

            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (TcpClient probe = new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            Dispose();
            throw new InvalidOperationException("Directory stand-in did not start");
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
                _process.WaitForExit();
            }
        }
    }
}
