using System;
using System.Collections.Generic;
using Velderen.Configuration;
using System.Drawing;

namespace Velderen.LORVENIA.Windows.AgentService.Configuration.Nodes
{
    public class RootNode : ViewlessNodeBase
    {
        public RootNode()
        {
            DisplayText = "DATUM Agent Configuration";

            // The icon comes from the agent's executable: Agent.exe.config gives Agent.exe.
            DisplayImage = new System.Drawing.Icon(System.Drawing.Icon.ExtractAssociatedIcon(Package.AgentConfigPath.Replace(".config", "")), new Size(16, 16)).ToBitmap();
        }

        /// <summary>
        /// Every enumeration builds new node instances. The order of the yields is the order the
        /// pages appear in.
        /// </summary>
        public override IEnumerable<IConfigurationNode> ChildNodes
        {
            get
            {
                // The service node is always listed; each settings page only when Package read
                // its settings.
                yield return new ServiceNode("DATUM Agent Service", "DATUMAgent");

                if (Package.HasDicomConfiguration)
                    yield return new DicomConfigurationNode();
                if (Package.HasWebApiProtocolConfiguration)
                    yield return new WebApiProtocolConfigurationNode();
                if (Package.HasRemotingConfiguration)
                    yield return new RemotingConfigurationNode();
                if (Package.HasServiceConfiguration)
                    yield return new ServiceConfigurationNode();
                if (Package.HasCasseOnlineConfiguration)
                    yield return new CasseOnlineConfigurationNode();
                if (Package.HasFrontOfficeConfiguration)
                    yield return new FrontOfficeConfigurationNode();
            }
        }
    }
}
