namespace Velderen.LORVENIA.Windows.AgentService.Configuration.Nodes
{
    /// <summary>
    /// Editor page for Package.DicomConfiguration (Agent.exe.config).
    /// </summary>
    public class DicomConfigurationNode : SettingsPageNode
    {
        /// <summary>
        /// The getters and setters go through Package.DicomConfiguration on every call. The key
        /// "DirectoryAddress" edits the DirectoryUrl property.
        /// </summary>
        public DicomConfigurationNode()
            : base("Dicom Configuration")
        {
            AddSetting("DirectoryAddress", "Directory address:", () => Package.DicomConfiguration.DirectoryUrl, v => Package.DicomConfiguration.DirectoryUrl = v);
            AddSetting("NodeName", "Node name:", () => Package.DicomConfiguration.NodeName, v => Package.DicomConfiguration.NodeName = v);
            AddSetting("DicomServer", "Dicom server:", () => Package.DicomConfiguration.DicomServer, v => Package.DicomConfiguration.DicomServer = v);
            AddSetting("DicomEndpoint", "Dicom endpoint:", () => Package.DicomConfiguration.DicomEndpoint, v => Package.DicomConfiguration.DicomEndpoint = v);
        }

        /// <summary>
        /// Same condition RootNode uses to list this page.
        /// </summary>
        protected override bool HasSettings
        {
            get { return Package.HasDicomConfiguration; }
        }

        protected override void SaveSettings()
        {
            Package.SaveDicomConfiguration();
        }
    }
}
