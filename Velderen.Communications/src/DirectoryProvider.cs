/*
 * Defines the abstract contract for a directory provider in the .NET provider model through
 * ProviderBase. Subclasses supply lookups of nodes and groups, XML configuration sections, data
 * flows, AS2 settings and parameters, plus node status updates and install campaigns.
 */
using System;
using System.Xml;
using System.Configuration.Provider;
using Velderen.Communications.Directory;
using Velderen.Communications.DirectoryWS;
using Velderen.Common;

namespace Velderen.Communications
{
    public abstract class DirectoryProvider : ProviderBase
    {
        #region Fields
        private bool enabled;
        #endregion

        #region Abstract Properties
        
        public abstract string ApplicationName { get; set; }

        #endregion

        #region Abstract Methods
        /// <summary>
        /// The datum identifier defaults to null, so callers can look up a node by id or name
        /// alone.
        /// </summary>
        public abstract Node GetNode(string nodeIdOrName, string datumId = null);
        public abstract Node[] GetNodes(string parentGroup);
        public abstract string[] GetItemAliases(string parentGroup);
        public abstract XmlNode GetConfiguration(string configkey, bool inherit);
        public abstract XmlNode[] GetAllConfigurations(string configkey);
        public abstract XmlNode[] GetAllConfigurations(string configKey, string directoryUrl, string nodeName);
        public abstract DataFlow GetDataFlowById(Guid flowID);
        public abstract bool UpdateNodeStatus(NodeStatus nodeStatus);
        public abstract bool IsNodeParticipantInFlow(string nodeIdOrName, Guid flowId);

        public abstract Node[] GetDescendantNodes(string parentGroup);

        public abstract string[] GetNodeParentGroups(string nodeName);

        public abstract As2Configuration GetAs2Configuration();

        public abstract DtoParameter GetParameter(string code);
        public abstract int CreateInstallCampaign(string installerFile, string group);
        #endregion

        #region Public Properties
        /// <summary>
        /// This only stores the flag, and nothing in this class reads it, so the effect of
        /// disabling a provider depends on callers or subclasses.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }
        #endregion
    }
}
