/*
 * Scheduler action that fetches the package configuration with Monitoring.GetPackage and loads it
 * into the Dashboard singleton. The ActionContext it receives is not read.
 */
using Velderen.Monitor.Common;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;
using Velderen.Monitor.Model.Provider;

namespace Velderen.Monitor.Model.Actions
{
    [ActionType(
        Id = "RetreivePackageFromDirectory",
        Name = "Retreive package config from Directory"
    )]
    public class PackageUpdateAction : IActionHandler
    {
        #region IActionHandler Members

        public void FireAction(ActionContext context)
        {
			MonitorConfig config= Monitoring.GetPackage();
                
                Dashboard.Instance.LoadPackage(config);
        }

        #endregion
    }
}
