using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;
using System.Xml;
using Velderen.Common.Providers;
using Velderen.Communications.DirectoryWS;

namespace Velderen.Communications.Directory
{
    /// <summary>
    /// Static entry point to the directory: loads the providers of the "Directory" section on first
    /// use and delegates to the default one. Without the section, a WSDirectoryProvider on the
    /// it_velderen_dicom_DirectoryWS_DirectoryWS setting is used.
    /// </summary>
    public static class Directory
    {
        public const string SectionName = "Directory";

        private static DirectoryProvider _provider = null;
        private static object _lock = new object();

        public static DirectoryProvider Provider
        {
            get { LoadProviders(); return _provider; }
        }

        /// <summary>
        /// The name this machine has in the directory; the machine name when none is configured.
        /// </summary>
        public static string NodeName
        {
            get
            {
                string nodeName = Properties.Settings.Default.NodeName;
                return string.IsNullOrEmpty(nodeName) ? Environment.MachineName : nodeName;
            }
        }

        public static Node GetNode(string nodeIdOrName, string datumId = null)
        {
            return Provider.GetNode(nodeIdOrName, datumId);
        }

        public static Node[] GetDescendantNodes(string parentGroup)
        {
            return Provider.GetDescendantNodes(parentGroup);
        }

        public static XmlNode GetConfiguration(string configkey, bool inherit)
        {
            return Provider.GetConfiguration(configkey, inherit);
        }

        public static XmlNode[] GetAllConfigurations(string configkey)
        {
            return Provider.GetAllConfigurations(configkey);
        }

        public static bool UpdateNodeStatus(NodeStatus nodeStatus)
        {
            return Provider.UpdateNodeStatus(nodeStatus);
        }

        public static bool IsNodeParticipantInFlow(string nodeIdOrName, Guid flowId)
        {
            return Provider.IsNodeParticipantInFlow(nodeIdOrName, flowId);
        }

        public static As2Configuration GetAs2Configuration()
        {
            return Provider.GetAs2Configuration();
        }

        public static DtoParameter GetParameter(string code)
        {
            return Provider.GetParameter(code);
        }

        private static void LoadProviders()
        {
            if (_provider == null)
            {
                lock (_lock)
                {
                    if (_provider == null)
                    {
                        ProviderSection section = ConfigurationManager.GetSection(SectionName) as ProviderSection;
                        if (section == null)
                        {
                            WSDirectoryProvider ws = new WSDirectoryProvider();
                            ws.Initialize(null, new NameValueCollection());
                            _provider = ws;
                            return;
                        }
                        DirectoryProviderCollection providers = new DirectoryProviderCollection();
                        providers.Instantiate(section.Providers);
                        _provider = providers[section.DefaultProvider];
                        if (_provider == null)
                            throw new ProviderException("Unable to load default DirectoryProvider");
                    }
                }
            }
        }
    }

    /// <summary>
    /// The registered directory providers, by name.
    /// </summary>
    public class DirectoryProviderCollection : GenericProviderCollection<DirectoryProvider>
    {
    }

    /// <summary>
    /// Directory lookups for task actions, replaceable in tests.
    /// </summary>
    public interface IDirectoryProxy
    {
        DtoParameter GetParameter(string code);
    }

    public class DirectoryProxy : IDirectoryProxy
    {
        public DtoParameter GetParameter(string code)
        {
            return Directory.GetParameter(code);
        }
    }
}
