namespace Velderen.LORVENIA.Windows.AgentService.Configuration.Nodes
{
    /// <summary>
    /// Editor page for Package.CasseOnlineConfiguration (Agent.exe.config), listed only when the
    /// checkout component is installed.
    /// </summary>
    public class CasseOnlineConfigurationNode : SettingsPageNode
    {
        /// <summary>
        /// The first argument of each AddSetting is the setting key, the second the label shown.
        /// Each getter and setter reads Package.CasseOnlineConfiguration at call time, so the page
        /// shows whatever object Package holds.
        /// </summary>
        public CasseOnlineConfigurationNode()
            : base("CasseOnline Configuration")
        {
            // Values stay strings. The chunk sizes below are not checked as numbers here.
            AddSetting("ServiceUrl", "TOL service:", () => Package.CasseOnlineConfiguration.ServiceUrl, v => Package.CasseOnlineConfiguration.ServiceUrl = v);
            AddSetting("PdvId", "Point of sale id:", () => Package.CasseOnlineConfiguration.PdvId, v => Package.CasseOnlineConfiguration.PdvId = v);
            AddSetting("DataFolder", "Data folder:", () => Package.CasseOnlineConfiguration.DataFolder, v => Package.CasseOnlineConfiguration.DataFolder = v);
            AddSetting("ChunkSize", "Chunk size:", () => Package.CasseOnlineConfiguration.ChunkSize, v => Package.CasseOnlineConfiguration.ChunkSize = v);
            AddSetting("PromoProviderUrl", "Promo provider:", () => Package.CasseOnlineConfiguration.PromoProviderUrl, v => Package.CasseOnlineConfiguration.PromoProviderUrl = v);
            AddSetting("PremiProviderUrl", "Premi provider:", () => Package.CasseOnlineConfiguration.PremiProviderUrl, v => Package.CasseOnlineConfiguration.PremiProviderUrl = v);
            AddSetting("SellOutChunkSize", "Sell-out chunk size:", () => Package.CasseOnlineConfiguration.SellOutChunkSize, v => Package.CasseOnlineConfiguration.SellOutChunkSize = v);
            AddSetting("RepoScontriniUrl", "Receipts repository:", () => Package.CasseOnlineConfiguration.RepoScontriniUrl, v => Package.CasseOnlineConfiguration.RepoScontriniUrl = v);
            AddSetting("AlternateRepoScontriniUrl", "Alternate receipts repository:", () => Package.CasseOnlineConfiguration.AlternateRepoScontriniUrl, v => Package.CasseOnlineConfiguration.AlternateRepoScontriniUrl = v);
        }

        /// <summary>
        /// Same condition RootNode uses to list this page.
        /// </summary>
        protected override bool HasSettings
        {
            get { return Package.HasCasseOnlineConfiguration; }
        }

        protected override void SaveSettings()
        {
            Package.SaveDicomConfiguration();
        }
    }
}
