/*
 * Contract for reading a service's recovery options and writing them into an XML service
 * configuration document.
 */
using System.Xml.Linq;
using Velderen.LORVENIA.ResetServiceRecoveryOptions.Dtos;

namespace Velderen.LORVENIA.ResetServiceRecoveryOptions.Interface
{
    internal interface IUtility
    {
        FailureActionsDto GetServiceRecoveryOptions(string serviceName);
        void WriteRecoveryOptionsInXDoc(XDocument xDoc, string serviceName, FailureActionsDto fa);
    }
}
