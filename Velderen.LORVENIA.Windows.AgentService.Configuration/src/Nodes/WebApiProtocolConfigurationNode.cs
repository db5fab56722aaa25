namespace Velderen.LORVENIA.Windows.AgentService.Configuration.Nodes
{
    /// <summary>
    /// Editor page for Package.WebApiProtocolConfiguration (Agent.exe.config).
    /// </summary>
    public class WebApiProtocolConfigurationNode : SettingsPageNode
    {
        /// <summary>
        /// Every value is a string. Timeout, the two maxima and Enabled are neither parsed nor
        /// validated on this page.
        /// </summary>
        public WebApiProtocolConfigurationNode()
            : base("Web API Protocol")
        {
            AddSetting("RegisterIdentityServerUrl", "Register identity server:", () => Package.WebApiProtocolConfiguration.RegisterIdentityServerUrl, v => Package.WebApiProtocolConfiguration.RegisterIdentityServerUrl = v);
            AddSetting("AuthorityIdentityServerUrl", "Authority identity server:", () => Package.WebApiProtocolConfiguration.AuthorityIdentityServerUrl, v => Package.WebApiProtocolConfiguration.AuthorityIdentityServerUrl = v);
            AddSetting("ServerUrl", "Web API server:", () => Package.WebApiProtocolConfiguration.ServerUrl, v => Package.WebApiProtocolConfiguration.ServerUrl = v);
            AddSetting("TimeoutMillisec", "Timeout (ms):", () => Package.WebApiProtocolConfiguration.TimeoutMillisec, v => Package.WebApiProtocolConfiguration.TimeoutMillisec = v);
            AddSetting("MaxConcurrentDownloads", "Max concurrent downloads:", () => Package.WebApiProtocolConfiguration.MaxConcurrentDownloads, v => Package.WebApiProtocolConfiguration.MaxConcurrentDownloads = v);
            AddSetting("MaxGettingFiles", "Max getting files:", () => Package.WebApiProtocolConfiguration.MaxGettingFiles, v => Package.WebApiProtocolConfiguration.MaxGettingFiles = v);
            // The label asks for True/False, but the text is stored as typed.
            AddSetting("Enabled", "Enabled (True/False):", () => Package.WebApiProtocolConfiguration.Enabled, v => Package.WebApiProtocolConfiguration.Enabled = v);
        }

        /// <summary>
        /// Same condition RootNode uses to list this page.
        /// </summary>
        protected override bool HasSettings
        {
            get { return Package.HasWebApiProtocolConfiguration; }
        }

        protected override void SaveSettings()
        {
            Package.SaveDicomConfiguration();
        }
    }
}
