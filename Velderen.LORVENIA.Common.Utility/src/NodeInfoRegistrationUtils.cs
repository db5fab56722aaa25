/*
 * Rewrites the NodeGuid, NodeName and NodeLicense fields of a JSON registration file in place. The
 * whole file is parsed into a JObject, the three keys are set, and the result replaces the file's
 * contents.
 */
using Newtonsoft.Json.Linq;
using System.IO;

namespace Velderen.LORVENIA.Common.Utility
{
    public class NodeInfoRegistrationUtils
    {
        public static void RemoveLicenceReferenceFromNodeInfoRegistration(string nodeInfoRegistrationPath)
        {
            JObject objectRegistration = JObject.Parse(File.ReadAllText(nodeInfoRegistrationPath));
            // The keys are kept with empty string values rather than removed, and any absent key
            // is added.
            objectRegistration["NodeGuid"] = string.Empty;
            objectRegistration["NodeName"] = string.Empty;
            objectRegistration["NodeLicense"] = string.Empty;
            File.WriteAllText(nodeInfoRegistrationPath, objectRegistration.ToString());
        }

        public static void AddLicenceReferenceFromNodeInfoRegistration(string nodeInfoRegistrationPath, string nodGuid, string nodeName, string nodeLicense)
        {
            JObject objectRegistration = JObject.Parse(File.ReadAllText(nodeInfoRegistrationPath));
            objectRegistration["NodeGuid"] = nodGuid;
            objectRegistration["NodeName"] = nodeName;
            objectRegistration["NodeLicense"] = nodeLicense;
            File.WriteAllText(nodeInfoRegistrationPath, objectRegistration.ToString());
        }
    }
}
