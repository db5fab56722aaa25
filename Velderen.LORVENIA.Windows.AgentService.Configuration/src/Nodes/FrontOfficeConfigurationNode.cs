namespace Velderen.LORVENIA.Windows.AgentService.Configuration.Nodes
{
    /// <summary>
    /// Editor page for Package.FrontOfficeConfiguration (Agent.exe.config): the FrontOffice section
    /// as XML text. Listed only when the checkout component is installed.
    /// </summary>
    public class FrontOfficeConfigurationNode : SettingsPageNode
    {
        public FrontOfficeConfigurationNode()
            : base("Front Office Configuration")
        {
            AddSetting("SectionXml", "FrontOffice section:", () => Package.FrontOfficeConfiguration.SectionXml, v => Package.FrontOfficeConfiguration.SectionXml = v, 15);
        }

        protected override bool HasSettings
        {
            get { return Package.HasFrontOfficeConfiguration; }
        }

        protected override void SaveSettings()
        {
            Package.SaveDicomConfiguration();
        }
    }
}
