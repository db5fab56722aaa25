using System;
using System.Diagnostics;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using Velderen.Monitor.Common;
using Velderen.Monitor.Common.Remoting;
using Velderen.Monitor.Tests;
using Xunit;

namespace MonitorServer.Tests
{
    public class MonitorServerTests
    {
        [Fact]
        public void ServerHandsAnAgentsEventToItsPackage()
        {
            int port = MonitorProcess.FreePort();
            using (MonitorProcess server = MonitorProcess.Server(port))
            {
                server.Start();

                // Port 0 lets the system pick a free port for this client channel, which the tcp
                // URL below needs in order to build a proxy.
                TcpChannel channel = new TcpChannel(0);
                ChannelServices.RegisterChannel(channel, false);
                try
                {
                    IRemoteServer remote = (IRemoteServer)Activator.GetObject(typeof(IRemoteServer), "tcp://127.0.0.1:" + port + "/RemoteServer");
                    // Ping first, so a server that is not listening yet fails here rather than
                    // inside EventArrived.
                    Assert.NotEmpty(remote.Ping());
                    MonitorEventEntry entry = new MonitorEventEntry("disk");
                    entry.Message = "disk C almost full";
                    entry.Severity = TraceEventType.Warning;
                    remote.EventArrived(entry);
                }
                finally
                {
                    // Unregistered in finally, since registering a second channel under the same
                    // default name in this process would throw.
                    ChannelServices.UnregisterChannel(channel);
                }

                // The trace line reads source, event type, id and message: "Agents", Warning, 0,
                // then the entry's message.
                Assert.Equal("Agents Warning: 0 : disk C almost full", server.WaitFor(l => l.StartsWith("Agents")));
                // The server role: the recipients of an event are looked up in the node-state database.
                server.WaitFor(l => l.Contains("SqlException"));
            }
        }
    }
}
