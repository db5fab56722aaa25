/*
 * Typed collection of monitoring providers, filled by Monitoring from configuration.
 */
using Velderen.Common.Providers;

namespace Velderen.Monitor.Model.Provider
{
    public class MonitoringProviderCollection : GenericProviderCollection<MonitoringProvider>
    { }
}
