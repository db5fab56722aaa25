/*
 * Loads a service config file and compares its stored account name with the account the installed
 * Windows service actually runs under. When the two differ and overwriting is allowed, it replaces
 * the stored account and clears the password. The file is always saved back to the same path.
 */
using Velderen.LORVENIA.Common.Utility;
using System.Xml.Linq;

namespace Velderen.LORVENIA.CommonConfigUpdater
{
    public class UpdaterServiceConfig
    {
        public static void UpdateServiceConfig(string serviceName, string serviceConfigPath, bool canBeOverwrite = true)
        {
            // load configuration from disk
            XDocument xDoc = XDocument.Load(serviceConfigPath);

            string userInServiceConfig = Helper.GetAccountNamePropertyFromServiceConfig(xDoc);
            // If no service with this name exists, this is an empty string. That differs from any
            // stored name, so the stored account name is overwritten with empty.
            string executionUserName = Helper.GetWindowsServiceExecutionUserName(serviceName);
            Helper.CreateOrUpdateServiceAccountInServiceConfig(xDoc, userInServiceConfig, executionUserName, canBeOverwrite);

            // Saving happens even when nothing changed; the missing ServiceAccount elements may
            // still have been added.
            ServiceConfig.SaveConfigOnFile(xDoc, serviceConfigPath);
        }
    }
}
