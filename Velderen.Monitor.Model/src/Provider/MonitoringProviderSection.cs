/*
 * Provider configuration section that adds the storeOfflineEvents attribute, which Monitoring
 * converts to a bool when it loads providers.
 */
using System.Configuration;

using Velderen.Common.Providers;

namespace Velderen.Monitor.Model.Provider
{
    public class MonitoringProviderSection : ProviderSection
    {
        [ConfigurationProperty("storeOfflineEvents", DefaultValue = "false")]
        public virtual string StoreOfflineEvents
        {
            // Kept as text with default "false"; the conversion to bool happens only when it is
            // read.
            get { return (string) base["storeOfflineEvents"]; }
            set { base["storeOfflineEvents"] = value; }
        }
    }
}
