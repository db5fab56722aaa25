/*
 * Exposes the agent's installed configuration files as a configuration package. The paths come
 * from installer lookups by product and component code. On the first read of RootNode, Initialize
 * loads the agent, remoting and service XML files into static documents, may add missing sections,
 * and has each settings object read its part. Those objects are shared through the internal static
 * properties. The Save methods write the objects back into the same documents and save each one to
 * its path, so Initialize must run before any save.
 */
using System;
using System.Xml;
using Velderen.Configuration;
using Velderen.LORVENIA.Windows.AgentService.Configuration.Nodes;
using Velderen.Windows.Installer;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Net.NetworkInformation;

namespace Velderen.LORVENIA.Windows.AgentService.Configuration
{
    public sealed class Package : IConfigurationPackage
    {
        public Package()
        {
        }

        public IConfigurationNode RootNode
        {
            get
            {
                // Initialize does its work only on the first read. Later reads reuse the loaded
                // state but still return a new RootNode each time.
                Initialize();

                return new RootNode();
            }
        }

        public bool CanBeConfigured
        {
            // Checks only the agent and remoting files. The service file is not tested here, even
            // though Initialize loads it as well.
            get { return File.Exists(RemotingConfigPath) && File.Exists(AgentConfigPath); }
        }

        /// <summary>
        /// Static, so it is shared by every Package instance and the documents load once per
        /// process. If Initialize throws before the end, this stays false and the next access runs
        /// it again.
        /// </summary>
        static bool initialized = false;
        /// <summary>
        /// Backing documents for the agent, remoting and service files. Each settings object reads
        /// from and writes into one of them, and the Save methods persist them to disk.
        /// </summary>
        static XmlDocument agentConfig = new XmlDocument();
        static XmlDocument remotingConfig = new XmlDocument();
        static XmlDocument serviceConfig = new XmlDocument();

        /// <summary>
        /// All of these are null until Initialize runs. The TOL and front office objects stay null
        /// afterwards when the CasseOnline component file does not exist, which the Has properties
        /// report.
        /// </summary>
        static RemotingConfiguration remotingConfiguration = null;
        static DicomConfiguration dicomConfiguration = null;
        static TOLConfiguration casseOnlineConfiguration = null;
        static FrontOfficeFileProviderConfiguration frontOfficeConfiguration = null;
        static DicomServiceConfiguration serviceConfiguration = null;
        static WebApiProtocolConfiguration webApiProtocolConfiguration = null;

        private static void Initialize()
        {
            if (!initialized)
            {
                // A non-empty component path turns on section merging. The File.Exists check below
                // is separate, so a path to a missing file still merges the sections but creates
                // neither of those two objects.
                bool fullConfiguration = !String.IsNullOrEmpty(CasseOnlinePath);


                // Initialize documents and eventually shapen configuration 
                InitializeDocuments(fullConfiguration);
                // Initialize Remoting Configuration
                remotingConfiguration = new RemotingConfiguration();
                // InitializeDocuments must come first, because every ReadConfiguration call below
                // reads from the documents it loads.
                remotingConfiguration.ReadConfiguration(remotingConfig);
                // Inizializza le impostazioni di dicom
                dicomConfiguration = new DicomConfiguration();
                // The Dicom, WebApi, TOL and front office objects all read the same agentConfig
                // document, so they later write back into it together.
                dicomConfiguration.ReadConfiguration(agentConfig);
                // Inizializza le impostazioni del servizio
                serviceConfiguration = new DicomServiceConfiguration();
                serviceConfiguration.ReadConfiguration(serviceConfig);
                // nuove impostazioni per WebAPI.
                webApiProtocolConfiguration = new WebApiProtocolConfiguration();
                webApiProtocolConfiguration.ReadConfiguration(agentConfig);

                // Only when the component file really exists are the TOL and front office objects
                // created; the sections they read were merged above.
                if (File.Exists(CasseOnlinePath))
                {
                    casseOnlineConfiguration = new TOLConfiguration();
                    casseOnlineConfiguration.ReadConfiguration(agentConfig);

                    // Front Office
                    frontOfficeConfiguration = new FrontOfficeFileProviderConfiguration();
                    frontOfficeConfiguration.ReadConfiguration(agentConfig);
                }

                initialized = true;
            }
        }

        public string Name
        {
            get { return "DATUM Agent"; }
        }


        /// <summary>
        /// Percorso componente Casse
        /// </summary>
        static string CasseOnlinePath
        {
            get
            {
                // The product code is the same in every path property and only the component code
                // differs. The path is looked up again on every access and is not cached.
                string casseOnlineProduct = "{8DFBEC27-3507-4518-A4B0-9E6B119A41ED}";
                string casseOnlineComponent = "{BA06FBAB-C523-4337-ADEC-30D9526FDB7A}";

                return InstallerUtil.GetComponentPathByUpgradeCode(casseOnlineProduct, casseOnlineComponent);
            }
        }


        /// <summary>
        /// Percorso configurazione Agent
        /// </summary>
        internal static string AgentConfigPath
        {
            get
            {
                string productCode = "{8DFBEC27-3507-4518-A4B0-9E6B119A41ED}";
                string componentCode = "{F4B7E6C8-B172-49ED-831F-304156F4E691}";

                return InstallerUtil.GetComponentPathByUpgradeCode(productCode, componentCode);
            }
        }

        static string RemotingConfigPath
        {
            get
            {
                string productCode = "{8DFBEC27-3507-4518-A4B0-9E6B119A41ED}";
                string componentCode = "{04F1D34F-2F22-491B-8938-3CAF0023DCAB}";

                return InstallerUtil.GetComponentPathByUpgradeCode(productCode, componentCode);
            }
        }

        static string ServiceConfigPath
        {
            get
            {
                string productCode = "{8DFBEC27-3507-4518-A4B0-9E6B119A41ED}";
                string componentCode = "{f154fabf-8ad7-4e96-905c-cb4298315040}";

                return InstallerUtil.GetComponentPathByUpgradeCode(productCode, componentCode);
            }
        }


        /// <summary>
        /// Loads the agent, remoting and service files in that order. When fullConfiguration is
        /// true it adds any missing CasseOnline and remoting fragments to the in-memory documents
        /// only; they reach disk when the matching Save method runs.
        /// </summary>
        static void InitializeDocuments(bool fullConfiguration)
        {
            agentConfig.Load(AgentConfigPath);
            if (fullConfiguration)
            {
                // The configSections element must already exist in the agent file, because this
                // lookup result is used without a null check.
                XmlNode configSectionNode = agentConfig.SelectSingleNode("/configuration/configSections");

                // configSections
                // FrontOffice
                if (agentConfig.SelectSingleNode("/configuration/configSections/section[@name='FrontOffice']") == null)
                {
                    // Appending to InnerXml re-parses the child content with the fragment at the
                    // end. The existence test above keeps repeated runs from adding a second copy.
                    configSectionNode.InnerXml += ConfigFrontOffice();
                }
                // CasseOnline
                if (agentConfig.SelectSingleNode("/configuration/configSections/sectionGroup[@name='applicationSettings']/section[@name='Velderen.CasseOnline.TargetCOL.Properties.Settings']") == null)
                {
                    // The applicationSettings sectionGroup must already be declared, because its
                    // lookup result is used directly.
                    XmlNode appSectionNode = configSectionNode.SelectSingleNode("sectionGroup[@name='applicationSettings']");
                    appSectionNode.InnerXml += CasseOnlineConfigSection();
                }

                // settings
                // CasseOnline
                if (agentConfig.SelectSingleNode("/configuration/applicationSettings/Velderen.CasseOnline.TargetCOL.Properties.Settings") == null)
                {
                    // Adds the settings block with its default values only when the whole element
                    // is missing. A file that already has it keeps its existing values untouched.
                    XmlNode appSectionNode = agentConfig.SelectSingleNode("/configuration/applicationSettings");
                    appSectionNode.InnerXml += CasseOnlinePropertiesSettings();
                }
            }

            // Loaded even when fullConfiguration is false. In that case the remoting content is
            // read exactly as it is on disk.
            remotingConfig.Load(RemotingConfigPath);
            if (fullConfiguration)
            {
                if (remotingConfig.SelectSingleNode("/configuration/system.runtime.remoting/application/channels/channel[@name='remoteService']") == null)
                {
                    // Adds the channel named remoteService only if no channel with that name
                    // exists. The channels element itself must already be present.
                    XmlNode remotingChannelNode = remotingConfig.SelectSingleNode("/configuration/system.runtime.remoting/application/channels");
                    remotingChannelNode.InnerXml += RemotingChannelClientProvider();
                }

                if (remotingConfig.SelectSingleNode("/configuration/system.runtime.remoting/application/client") == null)
                {
                    // Adds a client block under application only when none exists. An existing
                    // client element is left as it is.
                    XmlNode remotingChannelNode = remotingConfig.SelectSingleNode("/configuration/system.runtime.remoting/application");
                    remotingChannelNode.InnerXml += RemotingClientService();
                }
            }

            // The service file is loaded without changes in every case.
            serviceConfig.Load(ServiceConfigPath);
        }

        static string ConfigFrontOffice()
        {
            // Leading and trailing line breaks only shape the layout when the fragment is appended
            // to InnerXml; the XML they hold is the same either way.
            return @"
    <section name=""FrontOffice"" type=""Velderen.CasseOnline.TargetCOL.FrontOfficeProviderSection, Velderen.CasseOnline.TargetCOL"" />
";
        }

        static string CasseOnlineConfigSection()
        {
            return @"
      <section name=""Velderen.CasseOnline.TargetCOL.Properties.Settings"" type=""System.Configuration.ClientSettingsSection, System, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"" requirePermission=""false"" />
";
        }

        static string CasseOnlinePropertiesSettings()
        {
            // Default values applied only when the settings element is missing.
            return @"
    <Velderen.CasseOnline.TargetCOL.Properties.Settings>
      <setting name=""TargetCOL_TOLWS_Service"" serializeAs=""String"">
        <value>http://10.50.0.35/CasseOnLine/Service.asmx</value>
      </setting>
      <setting name=""Target_pdvid"" serializeAs=""String"">
        <value>07001</value>
      </setting>
      <setting name=""TargetDataFolder"" serializeAs=""String"">
        <value></value>
      </setting>
      <setting name=""ChunkSize"" serializeAs=""String"">
        <value>100</value>
      </setting>
      <setting name=""PromoProviderUrl"" serializeAs=""String"">
        <value>http://10.50.0.35:80/SCM_COL_Casse_ORA/promoprovider.rem</value>
      </setting>
      <setting name=""PremiProviderUrl"" serializeAs=""String"">
        <value>http://10.50.0.35:80/SCM_COL_Casse_ORA/premiprovider.rem</value>
      </setting>
    <setting name=""SellOutChunkSize"" serializeAs=""String"">
          <value>100</value>
      </setting>
      <setting name=""RepoScontriniUrl"" serializeAs=""String"">
          <value>http://10.50.0.35:80/SCM_COL_Casse_ORA/reposcontrini.rem</value>
      </setting>      
    <setting name=""AlternateRepoScontriniUrl"" serializeAs=""String"">
          <value>http://10.50.0.35:80/SCM_COL_Casse_ORA/targetreposcontrini.rem</value>
      </setting>
    </Velderen.CasseOnline.TargetCOL.Properties.Settings>";
        }

        static string RemotingChannelClientProvider()
        {
            return @"
        <channel ref=""http"" useDefaultCredentials=""true"" port=""0"" name=""remoteService"">
          <clientProviders>
            <formatter ref=""binary"" />
            <provider type=""Velderen.CasseOnline.RemotingSinks.CompressionClientSinkProvider, Velderen.CasseOnline.RemotingSinks"" />
          </clientProviders>
        </channel>
";
        }

        static string RemotingClientService()
        {
            return @"
      <client>
        <wellknown url=""http://10.50.0.35:80/TOLCasseOnLine/TOLService.rem"" type=""it.velderen.mow.CasseOnLine.Remote.COLRemoteInterface, it.velderen.mow.CasseOnLine.Remote"" />
      </client>
";
        }

        internal static RemotingConfiguration RemotingConfiguration
        {
            get { return remotingConfiguration; }
        }

        /// <summary>
        /// Each Has property only reports whether the matching object is non-null. Before
        /// Initialize all of them are false.
        /// </summary>
        internal static bool HasRemotingConfiguration
        {
            get { return RemotingConfiguration != null; }
        }

        internal static DicomConfiguration DicomConfiguration
        {
            get { return dicomConfiguration; }
        }
        internal static bool HasDicomConfiguration
        {
            get { return DicomConfiguration != null; }
        }

        internal static TOLConfiguration CasseOnlineConfiguration
        {
            get { return casseOnlineConfiguration; }
        }
        internal static bool HasCasseOnlineConfiguration
        {
            get { return CasseOnlineConfiguration != null; }
        }

        internal static FrontOfficeFileProviderConfiguration FrontOfficeConfiguration
        {
            get { return frontOfficeConfiguration; }
        }
        internal static bool HasFrontOfficeConfiguration
        {
            get { return FrontOfficeConfiguration != null; }
        }

        internal static DicomServiceConfiguration ServiceConfiguration
        {
            get { return serviceConfiguration; }
        }
        internal static bool HasServiceConfiguration
        {
            get { return ServiceConfiguration != null; }
        }
        internal static WebApiProtocolConfiguration WebApiProtocolConfiguration
        {
            get { return webApiProtocolConfiguration; }
        }

        internal static bool HasWebApiProtocolConfiguration
        {
            get { return WebApiProtocolConfiguration != null; }
        }

        /// <summary>
        /// Writes every object that reads agentConfig, not only the Dicom one. It also persists any
        /// sections merged in InitializeDocuments, because they live in the same document.
        /// </summary>
        internal static void SaveDicomConfiguration()
        {
            if (HasDicomConfiguration)
                DicomConfiguration.WriteConfig(agentConfig);
            if (HasCasseOnlineConfiguration)
                CasseOnlineConfiguration.WriteConfig(agentConfig);
            if (HasFrontOfficeConfiguration)
                FrontOfficeConfiguration.WriteConfig(agentConfig);
            if (HasWebApiProtocolConfiguration)
                webApiProtocolConfiguration.WriteConfig(agentConfig);

            // The document is saved even when none of the objects above exist, so any merged
            // fragments still reach disk.
            agentConfig.Save(AgentConfigPath);
        }

        internal static void SaveRemotingConfiguration()
        {
            // The remoting object has a method named WriteConfiguration, while the other objects
            // use WriteConfig.
            if (HasRemotingConfiguration)
                RemotingConfiguration.WriteConfiguration(remotingConfig);
            // Saved whether or not the remoting object exists, which also writes any channel or
            // client fragments added during InitializeDocuments.
            remotingConfig.Save(RemotingConfigPath);
        }

        internal static void SaveServiceConfiguration()
        {
            if (HasServiceConfiguration)
                ServiceConfiguration.WriteConfig(serviceConfig);
            // The service document was loaded without changes, so only what WriteConfig updated
            // differs from the file as it was read.
            serviceConfig.Save(ServiceConfigPath);
        }
    }
}
