/*
 * Offers the entry points that load an agent configuration file, run update steps on the loaded
 * XDocument, and write it back to the same path through ServiceConfig.SaveConfigOnFile.
 * UpdateAgentConfig runs the version steps in a fixed order, and UpdateAgentConfigComProperties
 * runs only the address step. The service account method edits a document the caller already
 * holds.
 */
using System.Xml.Linq;
using Velderen.LORVENIA.CommonConfigUpdater;
using Velderen.LORVENIA.Common.Utility;

namespace Velderen.LORVENIA.AgentConfigUpdater
{
    public static class UpdaterAgent
    {
        public static void UpdateAgentConfig(string agentConfigFilePath)
        {
            XDocument xDoc = XDocument.Load(agentConfigFilePath);

            // Steps run oldest first, so where two steps pass different binding values for one
            // assembly, the later step's call comes last. An exception in any step stops the
            // method before the save, and the file stays as it was.
            Agent_2_4_9 Update_2_4_9 = new Agent_2_4_9();
            xDoc = Update_2_4_9.UpdateConfig(xDoc);

            Agent_2_4_11 Update_2_4_11 = new Agent_2_4_11();
            xDoc = Update_2_4_11.UpdateConfig(xDoc);

            Agent_2_6_3 Update_2_6_3 = new Agent_2_6_3();
            xDoc = Update_2_6_3.UpdateConfig(xDoc);

            Agent_2_6_6 Update_2_6_6 = new Agent_2_6_6();
            xDoc = Update_2_6_6.UpdateConfig(xDoc);

            ServiceConfig.SaveConfigOnFile(xDoc, agentConfigFilePath);
        }

        public static void UpdateAgentConfigComProperties(string agentConfigFilePath, string DirectoryUrl, string DicomServer, string RegisterServerUrl, string AuthorityServerUrl, string WebApiServerUrl, string GenericSetup)
        {
            XDocument xDoc = XDocument.Load(agentConfigFilePath);

            Agent_3_0_2 Update_3_0_2 = new Agent_3_0_2();
            // The address strings and GenericSetup are passed straight through to Agent_3_0_2.
            xDoc = Update_3_0_2.UpdateConfig(xDoc, DirectoryUrl, DicomServer, RegisterServerUrl, AuthorityServerUrl, WebApiServerUrl, GenericSetup);

            ServiceConfig.SaveConfigOnFile(xDoc, agentConfigFilePath);
        }

        /// <summary>
        /// Neither loads nor saves anything, so the caller owns xDoc and must save it.
        /// canBeOverwrite defaults to true and is forwarded unchanged.
        /// </summary>
        public static void CreateOrUpdateServiceAccountInServiceConfig(XDocument xDoc, string userInServiceConfig, string executionUserName, bool canBeOverwrite = true)
        {
            Helper.CreateOrUpdateServiceAccountInServiceConfig(xDoc, userInServiceConfig, executionUserName, canBeOverwrite);
        }
    }
}
