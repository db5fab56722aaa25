namespace Velderen.LORVENIA.Windows.AgentService.Configuration.Nodes
{
    /// <summary>
    /// Editor page for Package.ServiceConfiguration (service.config).
    /// </summary>
    public class ServiceConfigurationNode : SettingsPageNode
    {
        /// <summary>
        /// Values are edited as plain strings. A "true/false" label is only a hint, and any text is
        /// accepted.
        /// </summary>
        public ServiceConfigurationNode()
            : base("Service Configuration")
        {
            AddSetting("WebServerStartUp", "Web server start (true/false):", () => Package.ServiceConfiguration.WebServerStartUp, v => Package.ServiceConfiguration.WebServerStartUp = v);
            AddSetting("WebServerPort", "Web server port:", () => Package.ServiceConfiguration.WebServerPort, v => Package.ServiceConfiguration.WebServerPort = v);
            AddSetting("WebServerVirtualPath", "Web server virtual path:", () => Package.ServiceConfiguration.WebServerVirtualPath, v => Package.ServiceConfiguration.WebServerVirtualPath = v);
            AddSetting("WebServerPhysicalPath", "Web server physical path:", () => Package.ServiceConfiguration.WebServerPhysicalPath, v => Package.ServiceConfiguration.WebServerPhysicalPath = v);
            // Milliseconds, as the label says; nothing here converts or limits it.
            AddSetting("RefreshInterval", "Refresh interval (ms):", () => Package.ServiceConfiguration.RefreshInterval, v => Package.ServiceConfiguration.RefreshInterval = v);
        }

        /// <summary>
        /// Same condition RootNode uses to list this page.
        /// </summary>
        protected override bool HasSettings
        {
            get { return Package.HasServiceConfiguration; }
        }

        protected override void SaveSettings()
        {
            Package.SaveServiceConfiguration();
        }
    }
}
