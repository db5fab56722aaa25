using System;
using System.Xml;
using Velderen.Configuration;

namespace Velderen.LORVENIA.Windows.AgentService.Configuration
{
    /// <summary>
    /// The checkout (CasseOnline) settings of Agent.exe.config, in the
    /// Velderen.CasseOnline.TargetCOL.Properties.Settings section that Package adds when missing.
    /// </summary>
    public class TOLConfiguration
    {
        const string SettingXPath = @"/configuration/applicationSettings/Velderen.CasseOnline.TargetCOL.Properties.Settings/setting[@name='{0}']";

        IProperty serviceUrl;
        IProperty pdvId;
        IProperty dataFolder;
        IProperty chunkSize;
        IProperty promoProviderUrl;
        IProperty premiProviderUrl;
        IProperty sellOutChunkSize;
        IProperty repoScontriniUrl;
        IProperty alternateRepoScontriniUrl;

        /// <summary>
        /// The names in the file differ from the property names. ServiceUrl is
        /// "TargetCOL_TOLWS_Service", PdvId is "Target_pdvid" and DataFolder is "TargetDataFolder".
        /// Renaming a property leaves the file key unchanged, and changing a key string points it
        /// at another setting.
        /// </summary>
        public TOLConfiguration()
        {
            serviceUrl = new ConfigProperty("TargetCOL_TOLWS_Service", SettingXPath);
            pdvId = new ConfigProperty("Target_pdvid", SettingXPath);
            dataFolder = new ConfigProperty("TargetDataFolder", SettingXPath);
            chunkSize = new ConfigProperty("ChunkSize", SettingXPath);
            promoProviderUrl = new ConfigProperty("PromoProviderUrl", SettingXPath);
            premiProviderUrl = new ConfigProperty("PremiProviderUrl", SettingXPath);
            sellOutChunkSize = new ConfigProperty("SellOutChunkSize", SettingXPath);
            repoScontriniUrl = new ConfigProperty("RepoScontriniUrl", SettingXPath);
            alternateRepoScontriniUrl = new ConfigProperty("AlternateRepoScontriniUrl", SettingXPath);
        }

        /// <summary>
        /// A new setting needs a field, a constructor entry, a line here and a line in WriteConfig.
        /// A setting missing from either method is silently not loaded or not saved.
        /// </summary>
        public void ReadConfiguration(XmlDocument doc)
        {
            serviceUrl.ReadConfig(doc);
            pdvId.ReadConfig(doc);
            dataFolder.ReadConfig(doc);
            chunkSize.ReadConfig(doc);
            promoProviderUrl.ReadConfig(doc);
            premiProviderUrl.ReadConfig(doc);
            sellOutChunkSize.ReadConfig(doc);
            repoScontriniUrl.ReadConfig(doc);
            alternateRepoScontriniUrl.ReadConfig(doc);
        }

        /// <summary>
        /// Writes every setting back, including ones never edited, so values read earlier are
        /// preserved.
        /// </summary>
        public void WriteConfig(XmlDocument doc)
        {
            serviceUrl.WriteConfig(doc);
            pdvId.WriteConfig(doc);
            dataFolder.WriteConfig(doc);
            chunkSize.WriteConfig(doc);
            promoProviderUrl.WriteConfig(doc);
            premiProviderUrl.WriteConfig(doc);
            sellOutChunkSize.WriteConfig(doc);
            repoScontriniUrl.WriteConfig(doc);
            alternateRepoScontriniUrl.WriteConfig(doc);
        }

        public String ServiceUrl
        {
            get { return serviceUrl.Value; }
            set { serviceUrl.Value = value; }
        }

        public String PdvId
        {
            get { return pdvId.Value; }
            set { pdvId.Value = value; }
        }

        public String DataFolder
        {
            get { return dataFolder.Value; }
            set { dataFolder.Value = value; }
        }

        /// <summary>
        /// Kept as text. Nothing here checks that the chunk size is a number.
        /// </summary>
        public String ChunkSize
        {
            get { return chunkSize.Value; }
            set { chunkSize.Value = value; }
        }

        public String PromoProviderUrl
        {
            get { return promoProviderUrl.Value; }
            set { promoProviderUrl.Value = value; }
        }

        public String PremiProviderUrl
        {
            get { return premiProviderUrl.Value; }
            set { premiProviderUrl.Value = value; }
        }

        public String SellOutChunkSize
        {
            get { return sellOutChunkSize.Value; }
            set { sellOutChunkSize.Value = value; }
        }

        public String RepoScontriniUrl
        {
            get { return repoScontriniUrl.Value; }
            set { repoScontriniUrl.Value = value; }
        }

        public String AlternateRepoScontriniUrl
        {
            get { return alternateRepoScontriniUrl.Value; }
            set { alternateRepoScontriniUrl.Value = value; }
        }
    }
}
