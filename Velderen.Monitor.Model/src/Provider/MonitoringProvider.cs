/*
 * Base type for monitoring providers; GetPackage returns the monitoring configuration package.
 */
using System.Configuration.Provider;

namespace Velderen.Monitor.Model.Provider
{
    public abstract class MonitoringProvider: ProviderBase
    {
        public abstract MonitorConfig GetPackage();
    }
}
