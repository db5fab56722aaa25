namespace Velderen.LORVENIA.Windows.AgentService.Configuration.Nodes
{
    /// <summary>
    /// Editor page for Package.RemotingConfiguration (remoting.config).
    /// </summary>
    public class RemotingConfigurationNode : SettingsPageNode
    {
        public RemotingConfigurationNode()
            : base("Remoting Configuration")
        {
            // The port is kept as a string. No range check is done here.
            AddSetting("Port", "Remoting port:", () => Package.RemotingConfiguration.Port, v => Package.RemotingConfiguration.Port = v);
        }

        /// <summary>
        /// Same condition RootNode uses to list this page.
        /// </summary>
        protected override bool HasSettings
        {
            get { return Package.HasRemotingConfiguration; }
        }

        protected override void SaveSettings()
        {
            Package.SaveRemotingConfiguration();
        }
    }
}
