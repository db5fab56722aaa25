using System;
using System.Configuration;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.ServiceProcess;
using Velderen.Common.Logging;
using Velderen.Monitor.Model;
using Velderen.Monitor.Model.Actions;

namespace Velderen.Monitor.Agent
{
    /// <summary>
    /// The Monitor Agent: the dashboard with this node's monitoring package, from the package file and from the
    /// Directory (PackageUpdateAction, which the dashboard also runs hourly); SendRemoteAction and
    /// UpdateRemoteStateAction reach the Monitor Server named in the config file's system.runtime.remoting.
    /// </summary>
    public class MonitorAgentService : ServiceBase
    {
        public MonitorAgentService()
        {
            ServiceName = "DATUMMonitorAgent";
        }

        protected override void OnStart(string[] args)
        {
            StartAgent();
        }

        protected override void OnStop()
        {
            StopAgent();
        }

        public void StartAgent()
        {
            // A service starts in the system folder; the package file and the offline queue are the agent's.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);

            string package = ConfigurationManager.AppSettings["MonitorPackage"];
            if (!string.IsNullOrEmpty(package))
                Dashboard.Instance.LoadPackage(Path.GetFullPath(package));
            try
            {
                new PackageUpdateAction().FireAction(null);
            }
            catch (Exception ex)
            {
                // The dashboard's PackageUpdateTask tries again.
                Logger.WriteError(ex, "Package not loaded from the Directory.");
            }
        }

        public void StopAgent()
        {
            Dashboard.Instance.Dispose();
            foreach (IChannel channel in ChannelServices.RegisteredChannels)
                ChannelServices.UnregisterChannel(channel);
        }
    }
}
