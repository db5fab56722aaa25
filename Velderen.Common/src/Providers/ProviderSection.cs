using System.Configuration;

namespace Velderen.Common.Providers
{
    /// <summary>
    /// A configuration section holding a &lt;providers&gt; list and the name of the default one.
    /// </summary>
    public class ProviderSection : ConfigurationSection
    {
        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        {
            get { return (ProviderSettingsCollection)base["providers"]; }
        }

        [ConfigurationProperty("defaultProvider")]
        public string DefaultProvider
        {
            get { return (string)base["defaultProvider"]; }
            set { base["defaultProvider"] = value; }
        }
    }
}
