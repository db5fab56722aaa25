/*
 * Holds the configuration package's static state: the agent's XML configuration document and the
 * MonitorConfiguration read from it, shared by every Package instance and by the nodes. Requesting
 * RootNode calls Initialize, which loads the file at the installer-reported path once and reads
 * the settings from it. Nodes later push edited values back and call SaveMonitorConfiguration,
 * which writes them into the same document and saves it to the same path.
 */
using System;
using System.Configuration;
using System.IO;
using Velderen.Windows.Installer;
using System.Xml;

using Velderen.Configuration;

using Velderen.Monitor.Windows.Agent.Configuration.Nodes;
using Velderen.Monitor.Windows.Agent.Configuration.Modules;

namespace Velderen.Monitor.Windows.Agent.Configuration
{
    public sealed class Package : IConfigurationPackage
    {
        #region private Members

            static bool initialized = false;
            static XmlDocument monitorAgentConfig = new XmlDocument();
            static MonitorConfiguration monitorConfiguration = null;
        #endregion

        #region public Properties

            public bool CanBeConfigured
            {
                get
                {
                    // Configuration is offered only when the installer-reported path points to an
                    // existing file.
                    if (File.Exists(AgentConfigPath))
                    {
                        return true;
                    }
                    return false;
                }
            }
            public String Name
            {
                get { return "DATUM Monitor Agent"; }
            }

            public IConfigurationNode RootNode
            {
                get
                {	
                    Initialize();
                    return new RootNode();
                }
            }

            internal static string AgentConfigPath
            {
                get
                {
                    String shareComponenetGuid = "{0554D9D9-3F55-459E-94BE-25FA702F2E78}";
                    String shareComponentUpgradeCode = "{C1359B99-ECFA-4115-AF03-72CCDD9EF14E}";

                    // The path is looked up through the installer on every access rather than
                    // cached.
                    return InstallerUtil.GetComponentPathByUpgradeCode(shareComponentUpgradeCode, shareComponenetGuid);
                }
            }

            internal static MonitorConfiguration MonitorConfiguration
            {
                get
                {
                    return monitorConfiguration;
                }
            }

            internal static bool HasMonitorConfiguration
            {
                get
                {
                    return (MonitorConfiguration != null);
                }
            }


        #endregion

        #region Methods

            public static void Initialize()
            {
                // If Load throws, initialized stays false and monitorConfiguration stays null, so
                // a later call tries again.
                if (!initialized)
                {
                    InitializeDocuments();

                    monitorConfiguration = new MonitorConfiguration();
                    monitorConfiguration.ReadConfiguration(monitorAgentConfig);


                    initialized = true;
                }
            }
            private static void InitializeDocuments()
            {
                monitorAgentConfig.Load(AgentConfigPath);
            }

            internal static void SaveMonitorConfiguration()
            {
                // Expects Initialize to have loaded the document first; without a configuration
                // object, the document is still saved, only without new values.
                if (HasMonitorConfiguration)
                    MonitorConfiguration.WriteConfig(monitorAgentConfig);
                
                monitorAgentConfig.Save(AgentConfigPath);
            }

        #endregion

    }
}
