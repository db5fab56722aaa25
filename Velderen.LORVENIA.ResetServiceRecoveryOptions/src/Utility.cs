/*
 * Moves a Windows service's recovery settings between the live service manager, an XML service
 * configuration file and FailureActionsDto. Live settings are read through ServiceUtil and
 * converted to whole minutes and days. The file path writes a minimal config with default options
 * when the file is absent, then parses its RecoveryOptions element.
 * AddOrUpdateRecoveryOptionsInXDoc writes options into a document, using defaults whenever the
 * live service reports none, where a null DTO or three None action types counts as none.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Xml.Linq;
using Velderen.LORVENIA.Common.Utility;
using Velderen.LORVENIA.ResetServiceRecoveryOptions.Dtos;
using Velderen.LORVENIA.ResetServiceRecoveryOptions.Interface;

namespace Velderen.LORVENIA.ResetServiceRecoveryOptions
{
    public static class Utility
    {
        /// <summary>
        /// Returns null when the lookup gives null, and the default options, not three None values,
        /// when the service has no actions.
        /// </summary>
        public static FailureActionsDto GetServiceRecoveryOptions(string serviceName)
        {
            var failureActions = GetServiceFailureActions(serviceName);
            if (failureActions == null)
            {
                return null;
            }

            // Indexing Actions[0] below needs a non-empty list. With one action [Restart],
            // Min(1,0) and Min(2,0) both give index 0, so all three failures get Restart.
            // ResetPeriodSeconds of 259200 becomes 3 days, and anything under 86400 becomes 0.
            if (failureActions.Actions.Count == 0)
            {
                return GetDefaultFailureActions();
            }

            // The delay comes from the first Restart action anywhere in the list, which need not
            // be the first action.
            var restartAction = failureActions.Actions.Where(x => x.ActionType == ActionType.Restart).FirstOrDefault();
            // With no Restart action the delay is 0. Integer division truncates, so 90000 ms gives
            // 1 minute and 120000 ms gives 2.
            var restartAfterMinutes = restartAction == null ? 0 : restartAction.DelayMilliseconds / 60000;

            // A missing second or third action repeats the last one, as the service manager does
            // for failures beyond the list.
            return new FailureActionsDto()
            {
                FirstFailureActionType = failureActions.Actions[0].ActionType,
                SecondFailureActionType = failureActions.Actions[Math.Min(1, failureActions.Actions.Count - 1)].ActionType,
                ThirdFailureActionType = failureActions.Actions[Math.Min(2, failureActions.Actions.Count - 1)].ActionType,
                ResetCountAfterDays = failureActions.ResetPeriodSeconds / 86400,
                RestartAfterMinutes = restartAfterMinutes
            };
        }

        public static FailureActions GetServiceFailureActions(string serviceName)
        {
            return ServiceUtil.GetFailureActions(Environment.MachineName, serviceName);
        }

        /// <summary>
        /// When the file does not exist, it is created with defaults before reading, so a first
        /// call both writes and reads the file.
        /// </summary>
        public static FailureActionsDto GetRecoveryOptionsFromFile(string serviceConfigPath, string serviceName)
        {
            XDocument xDoc;

            if (!File.Exists(serviceConfigPath))
            {
                xDoc = GetMinimalServiceConfig(serviceName);
                SaveXDocumentInFile(xDoc, serviceConfigPath);
            }

            // Always reloads from disk, so a freshly created file is read the same way as an
            // existing one.
            xDoc = XDocument.Load(serviceConfigPath);
            var failureActionsEl = xDoc.Root.Element("RecoveryOptions");

            // A file without RecoveryOptions yields null rather than defaults.
            if (failureActionsEl == null)
            {
                return null;
            }
            var firstFailureActionTypeValue = Helper.GetNodeValue(xDoc, "RecoveryOptions", "FirstFailureActionType");
            var secondFailureActionTypeValue = Helper.GetNodeValue(xDoc, "RecoveryOptions", "SecondFailureActionType");
            var thirdFailureActionTypeValue = Helper.GetNodeValue(xDoc, "RecoveryOptions", "ThirdFailureActionType");
            var resetCountAfterDaysValue = Helper.GetNodeValue(xDoc, "RecoveryOptions", "ResetCountAfterDays");
            var restartAfterMinutesValue = Helper.GetNodeValue(xDoc, "RecoveryOptions", "RestartAfterMinutes");

            // Null or empty values map to None or 0. Enum.Parse accepts names such as Restart, as
            // written by GetMinimalServiceConfig, or numbers such as 1, and throws on other text.
            // uint.Parse throws on negative or non-numeric text.
            return new FailureActionsDto()
            {
                FirstFailureActionType = string.IsNullOrEmpty(firstFailureActionTypeValue) ? ActionType.None : (ActionType)Enum.Parse(typeof(ActionType), firstFailureActionTypeValue),
                SecondFailureActionType = string.IsNullOrEmpty(secondFailureActionTypeValue) ? ActionType.None : (ActionType)Enum.Parse(typeof(ActionType), Helper.GetNodeValue(xDoc, "RecoveryOptions", "SecondFailureActionType")),
                ThirdFailureActionType = string.IsNullOrEmpty(thirdFailureActionTypeValue) ? ActionType.None : (ActionType)Enum.Parse(typeof(ActionType), Helper.GetNodeValue(xDoc, "RecoveryOptions", "ThirdFailureActionType")),
                ResetCountAfterDays = string.IsNullOrEmpty(resetCountAfterDaysValue) ? 0 : uint.Parse(resetCountAfterDaysValue),
                RestartAfterMinutes = string.IsNullOrEmpty(restartAfterMinutesValue) ? 0 : uint.Parse(restartAfterMinutesValue)
            };
        }

        public static void SaveXDocumentInFile(XDocument xDoc, string filePath)
        {
            ServiceConfig.SaveConfigOnFile(xDoc, filePath);
        }

        /// <summary>
        /// The base config must already contain RecoveryOptions and these five children. Element
        /// returns null for a missing one, and SetValue would then throw.
        /// </summary>
        public static XDocument GetMinimalServiceConfig(string serviceName)
        {
            var minimalServiceConfig = ServiceConfig.GetBaseServiceConfig(serviceName);
            var defaultFailureActions = GetDefaultFailureActions();

            minimalServiceConfig.Root.Element("RecoveryOptions").Element("FirstFailureActionType").SetValue(defaultFailureActions.FirstFailureActionType.ToString());
            minimalServiceConfig.Root.Element("RecoveryOptions").Element("SecondFailureActionType").SetValue(defaultFailureActions.SecondFailureActionType.ToString());
            minimalServiceConfig.Root.Element("RecoveryOptions").Element("ThirdFailureActionType").SetValue(defaultFailureActions.ThirdFailureActionType.ToString());
            minimalServiceConfig.Root.Element("RecoveryOptions").Element("ResetCountAfterDays").SetValue(defaultFailureActions.ResetCountAfterDays.ToString());
            minimalServiceConfig.Root.Element("RecoveryOptions").Element("RestartAfterMinutes").SetValue(defaultFailureActions.RestartAfterMinutes.ToString());

            return minimalServiceConfig;
        }

        public static FailureActionsDto GetDefaultFailureActions()
        {
            var failureActions = new FailureActions();
            return failureActions.GetDefaultRecoveryOptions();
        }

        /// <summary>
        /// The passed options are replaced by defaults whenever the live service has no actions or
        /// its lookup returns null. The service manager is queried on every call.
        /// </summary>
        public static void AddOrUpdateRecoveryOptionsInXDoc(XDocument xDoc, string serviceName, FailureActionsDto fa)
        {
            var recoveryOptionToReset = IsRecoveryOptionToReset(serviceName);
            if (recoveryOptionToReset)
            {
                fa = GetDefaultFailureActions();
            }

            var recoveryOptionsEl = xDoc.Root.Elements("RecoveryOptions").FirstOrDefault();
            var foundRecoveryOption = recoveryOptionsEl != null;

            // A new element is filled before it is attached to the root, while an existing one is
            // updated in place. Only the first RecoveryOptions element is used.
            if (!foundRecoveryOption)
            {
                recoveryOptionsEl = new XElement("RecoveryOptions");
            }
            else
            {
                recoveryOptionsEl = xDoc.Root.Element("RecoveryOptions");
            }

            Helper.CreateOrUpdateRecoveryOptions(recoveryOptionsEl, fa);

            if (!foundRecoveryOption)
            {
                xDoc.Root.Add(recoveryOptionsEl);
            }
        }
        /// <summary>
        /// Checks the live service, so a null lookup result also counts as needing a reset.
        /// </summary>
        public static bool IsRecoveryOptionToReset(string serviceName)
        {
            return IsRecoveryOptionsEmpty(GetServiceRecoveryOptions(serviceName));
        }

        public static bool IsRecoveryOptionToReset(FailureActionsDto serviceRecoveryOptions)
        {
            return IsRecoveryOptionsEmpty(serviceRecoveryOptions);
        }

        /// <summary>
        /// Only the three action types matter; delays and the reset period are ignored, so None,
        /// None, Restart is not empty.
        /// </summary>
        public static bool IsRecoveryOptionsEmpty(FailureActionsDto serviceRecoveryOptions)
        {
            return (serviceRecoveryOptions == null ||
                (serviceRecoveryOptions.FirstFailureActionType == ActionType.None &&
                serviceRecoveryOptions.SecondFailureActionType == ActionType.None &&
                serviceRecoveryOptions.ThirdFailureActionType == ActionType.None));
        }
    }
}
