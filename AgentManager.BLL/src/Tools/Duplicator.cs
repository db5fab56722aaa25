/*
 * Creates and refreshes agent installations from a root agent folder. NewAgent checks that the
 * root exists and clones it into a sibling folder named after the root plus a free two-digit
 * index. It then rewrites the clone's config files, using a remoting port derived from that index,
 * and returns an AgentInfo. UpdateAgent copies non-config files from the root, updates
 * Agent.exe.config, and copies the root's service recovery options into the agent's service.config
 * when the agent's current ones call for a reset.
 */
using System;
using System.IO;
using AgentManager.BLL.EventAggregator;
using System.Xml.Linq;
using Velderen.LORVENIA.ResetServiceRecoveryOptions.Dtos;
using Velderen.LORVENIA.ResetServiceRecoveryOptions;
using Velderen.LORVENIA.AgentConfigUpdater;

namespace AgentManager.BLL.Tools
{
    public class Duplicator
    {
        public static AgentInfo NewAgent(string pathRootAgent)
        {
            // check if root agent is present
            if (!IsExistRootAgent(pathRootAgent))
            {
                // Throws a plain Exception, so callers can't tell this case apart from other
                // failures by type.
                throw new Exception("Root Agent is Not present");
            }

            return CopyRootAgent(pathRootAgent);
        }

        /// <summary>
        /// A root counts as present only if the folder exists and holds Agent.exe.
        /// </summary>
        public static Boolean IsExistRootAgent(string pathRootAgent)
        {
            Boolean isExist = false;
            if (Directory.Exists(pathRootAgent)
                && File.Exists(Path.Combine(pathRootAgent, "Agent.exe")))
                isExist = true;

            return isExist;
        }

        static AgentInfo CopyRootAgent(string pathRootAgent)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(pathRootAgent);
            string rootName = dirInfo.Name;
            DirectoryInfo dirInfoParent = dirInfo.Parent;

            string searchPattern = string.Format("{0}*", rootName);
            // Lists every sibling whose name starts with the root name; these are the candidates
            // checked for a clash.
            DirectoryInfo[] dirInfoAgents = dirInfoParent.GetDirectories(searchPattern);

            // evaluetate new agent name
            int indexAgentWithZero = 0;

            Boolean isNameNew = false;
            // Finds the smallest index from 1 upward for which neither the padded nor the plain
            // name is taken. For example, with Agent01 and Agent2 present, indexes 1 and 2 clash
            // and 3 gives Agent03. Paths are compared case-sensitively against pathRootAgent as
            // passed.
            while (!isNameNew)
            {
                indexAgentWithZero++;
                Boolean isExistName = false;
                // evaluete if name exist
                foreach (DirectoryInfo dirInfoAgent in dirInfoAgents)
                {
                    // existing directory ? (ex: Agent01 or Agent1)
                    if (dirInfoAgent.FullName == string.Format("{0}{1}", pathRootAgent, GetAgentNumeration(indexAgentWithZero)) ||
                        dirInfoAgent.FullName == string.Format("{0}{1}", pathRootAgent, indexAgentWithZero))
                    {
                        isExistName = true;
                        break;
                    }
                }

                if (!isExistName)
                    isNameNew = true;
            }

            string destPath = string.Format("{0}{1}", pathRootAgent, GetAgentNumeration(indexAgentWithZero));

            DirectoryInfo diSource = new DirectoryInfo(pathRootAgent);
            DirectoryInfo diTarget = new DirectoryInfo(destPath);

            // A full copy, so the root's config files arrive first and are then partly overwritten
            // below.
            CopyDir.CopyAll(diSource, diTarget);

            // update port
            int remotingPort = 1971 + indexAgentWithZero;
            // Called with newly built models, so the four settings and the web server port get
            // whatever those models hold by default. The remoting port is 1971 plus the index, for
            // example 1974 for index 3.
            ConfigurationInfoManager.UpdateNodeConfigurationFile(destPath, new AgentsDashboard.Models.NodeConfigurationFileModel() { });
            ConfigurationInfoManager.UpdateNodeServiceFile(destPath, new Models.NodeServiceFileModel() {  });
            ConfigurationInfoManager.UpdateNodeRemotingFile(destPath, new AgentsDashboard.Models.NodeRemotingFileModel() { Port = remotingPort });

            // save file json
            NodeInfoRegistrationManager.SaveNodeGuidName(destPath, "", "");

            // create new agent
            AgentInfo agentInfo = new AgentInfo()
            {
                Header = Path.GetFileName(destPath),
                PathInstallation = destPath,
                Index = indexAgentWithZero
            };

            // Header is the new folder name, for example "Agent03".
            return agentInfo;
        }

        static string GetAgentNumeration(int index)
        {
            // Pads to at least two digits: 7 gives "07", while 12 and 100 stay as they are.
            return index.ToString().PadLeft(2, '0');
        }

        /// <summary>
        /// The order matters: files are refreshed first, then Agent.exe.config is updated, then
        /// recovery options are handled. UpdateAll doesn't copy service.config, so the file edited
        /// here is still the agent's own.
        /// </summary>
        public static void UpdateAgent(string pathRootAgent, string pathAgent)
        {
            UpdateFromRootAgent(pathRootAgent, pathAgent);

            // update Agent.exe.config
            UpdaterAgent.UpdateAgentConfig(Path.Combine(pathAgent, "Agent.exe.config"));

            // update serviceRecoveryOptions
            FailureActionsDto rootRecoveryOptions = Velderen.LORVENIA.ResetServiceRecoveryOptions.Utility.GetRecoveryOptionsFromFile(Path.Combine(pathRootAgent, "service.config"), "DATUMAgent");
            FailureActionsDto currentRecoveryOptions = Velderen.LORVENIA.ResetServiceRecoveryOptions.Utility.GetRecoveryOptionsFromFile(Path.Combine(pathAgent, "service.config"), "DATUMAgent");
            XDocument xDoc = XDocument.Load(Path.Combine(pathAgent, "service.config"));
            // The root's options replace the agent's only when the agent's current ones are judged
            // due for a reset; otherwise they stay as they are.
            if (Velderen.LORVENIA.ResetServiceRecoveryOptions.Utility.IsRecoveryOptionToReset(currentRecoveryOptions))
                Velderen.LORVENIA.ResetServiceRecoveryOptions.Utility.AddOrUpdateRecoveryOptionsInXDoc(xDoc, "DATUMAgent", rootRecoveryOptions);

            // Saved even when nothing changed, which rewrites the file's formatting.
            xDoc.Save(Path.Combine(pathAgent, "service.config"));
        }

        public static void UpdateFromRootAgent(string pathRootAgent, string pathAgent)
        {
            DirectoryInfo diSource = new DirectoryInfo(pathRootAgent);
            DirectoryInfo diTarget = new DirectoryInfo(pathAgent);

            CopyDir.UpdateAll(diSource, diTarget);
        }
    }
}
