/*
 * Static entry point that loads the configured monitoring providers from the "Monitoring"
 * configuration section the first time they are needed, then delegates GetPackage to the default
 * provider. LoadProviders uses double-checked locking on _lock, so the section is read and
 * providers built at most once. The same step sets EnableOfflineEvents from the section. Assigning
 * Provider directly beforehand makes LoadProviders skip the configuration read altogether.
 */
using System;
using System.Configuration.Provider;
using System.Web.Configuration;

using Velderen.Common.Logging;

namespace Velderen.Monitor.Model.Provider
{
    public class Monitoring
    {
        private static MonitoringProvider _provider = null;
        private static bool enableOfflineEvents = false;
        private static object _lock = new object();
        private static MonitoringProviderCollection _providers = null;

        public static MonitoringProvider Provider
        {
            get {
                return _provider;
  }
            set { _provider = value; }
        }

        public static MonitoringProviderCollection Providers
        {
            get {
                return _providers;
  }
            set { _providers = value; }
        }

        public static bool EnableOfflineEvents
        {
            get { return enableOfflineEvents; }
            set { enableOfflineEvents = value; }
        }

        public static MonitorConfig GetPackage()
        {
            // Providers must be loaded before use, because _provider is null until then.
            LoadProviders();
            return _provider.GetPackage();
        }

        private static void LoadProviders()
        {
            // The outer check avoids taking the lock once loaded; the inner one stops a second
            // thread from loading again after waiting on the lock.
            if (_provider == null)
            {
                lock (_lock)
                {
                    if (_provider == null)
                    {
                        // Get a reference to the <monitoring> section
                        MonitoringProviderSection section =
                            (MonitoringProviderSection) WebConfigurationManager.GetSection("Monitoring");

                        // This replaces any value set earlier through EnableOfflineEvents.
                        // Convert.ToBoolean accepts "true" or "false" in any case and throws on
                        // other text.
                        enableOfflineEvents = Convert.ToBoolean(section.StoreOfflineEvents);

                        // Load registered providers and point _provider to the default provider
                        _providers = new MonitoringProviderCollection();
                        ProvidersHelper.InstantiateProviders(section.Providers, _providers,
                                                             typeof (MonitoringProvider));
                        // Looks the provider up by the section's DefaultProvider name; an
                        // unregistered name gives null, which is rejected below.
                        _provider = _providers[section.DefaultProvider];

                        if (_provider == null)
                            throw new ProviderException(
                                "Unable to load default MonitoringProvider");
                    }
                }
            }
        }
    }
}
