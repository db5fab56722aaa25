using System.Xml.Linq;
using Velderen.LORVENIA.ResetServiceRecoveryOptions.Dtos;

namespace Velderen.LORVENIA.ResetServiceRecoveryOptions
{
    static class Helper
    {
        /// <summary>
        /// Text of root/parentName/nodeName, or null when either element is missing.
        /// </summary>
        public static string GetNodeValue(XDocument xDoc, string parentName, string nodeName)
        {
            return xDoc.Root.Element(parentName)?.Element(nodeName)?.Value;
        }

        /// <summary>
        /// Writes the five recovery values under recoveryOptionsEl, adding any child that is
        /// missing. Action types are written by enum name, as GetRecoveryOptionsFromFile parses them.
        /// </summary>
        public static void CreateOrUpdateRecoveryOptions(XElement recoveryOptionsEl, FailureActionsDto fa)
        {
            recoveryOptionsEl.SetElementValue("FirstFailureActionType", fa.FirstFailureActionType.ToString());
            recoveryOptionsEl.SetElementValue("SecondFailureActionType", fa.SecondFailureActionType.ToString());
            recoveryOptionsEl.SetElementValue("ThirdFailureActionType", fa.ThirdFailureActionType.ToString());
            recoveryOptionsEl.SetElementValue("ResetCountAfterDays", fa.ResetCountAfterDays.ToString());
            recoveryOptionsEl.SetElementValue("RestartAfterMinutes", fa.RestartAfterMinutes.ToString());
        }
    }
}
