/*
 * Top of the agent's configuration tree: it always lists a service node and lists the settings
 * page only when Package loaded a configuration.
 */
using System;
using System.Collections.Generic;
using Velderen.Configuration;
using System.Drawing;

namespace Velderen.Monitor.Windows.Agent.Configuration.Nodes
{
    public class RootNode : ViewlessNodeBase
    {
        public RootNode()
        {
            DisplayText = "DATUM Monitor Agent Configuration";

            // Removing ".config" leads to the program file, for example Agent.exe.config becomes
            // Agent.exe, and that file's icon is scaled to 16 by 16.
            DisplayImage = new System.Drawing.Icon(System.Drawing.Icon.ExtractAssociatedIcon(Package.AgentConfigPath.Replace(".config", "")), new Size(16, 16)).ToBitmap();
           
        }

        public override IEnumerable<IConfigurationNode> ChildNodes
        {      
            get
            {			
                yield return new ServiceNode("DATUM Monitor Agent Service", "DATUMMonitorAgent");

                if (Package.HasMonitorConfiguration)
                    yield return new MonitorConfigurationNode();
            }
        }
    }
}
