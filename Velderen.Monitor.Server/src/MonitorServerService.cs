using System;
using System.Configuration;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.ServiceProcess;
using Velderen.Monitor.Model;

namespace Velderen.Monitor.Server
{
    /// <summary>
    /// The Monitor Server: the dashboard with the server's package (its RemoteEventSources take the agents'
    /// events), and RemoteServer published over remoting as the config file's system.runtime.remoting says.
    /// </summary>
    public class MonitorServerService : ServiceBase
    {
        public MonitorServerService()
        {
            ServiceName = "DATUMMonitorServer";
        }

        protected override void OnStart(string[] args)
        {
            StartServer();
        }

        protected override void OnStop()
        {
            StopServer();
        }

        public void StartServer()
        {
            // A service starts in the system folder; the package file is the server's.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            string package = ConfigurationManager.AppSettings["MonitorPackage"];
            if (!string.IsNullOrEmpty(package))
                Dashboard.Instance.LoadPackage(Path.GetFullPath(package));

            // Published once the package is loaded: a stopped dashboard refuses the agents' events.
            RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
        }

        public void StopServer()
        {
            foreach (IChannel channel in ChannelServices.RegisteredChannels)
                ChannelServices.UnregisterChannel(channel);
            Dashboard.Instance.Dispose();
        }
    }
}
