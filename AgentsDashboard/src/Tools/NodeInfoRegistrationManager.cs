/*
 * Keeps a node's registration settings in one JSON file inside a caller-given config folder. Every
 * save method follows the same path: load the whole record, or a default one if the file is
 * missing or empty, change only its own fields, then write the whole record back indented. Fields
 * set by earlier saves therefore survive. Progress and failures go both to Serilog and, as
 * AddLogMessage objects, to the EventAggregator singleton. Errors are caught inside each save
 * rather than thrown; only SaveInOutFolders reports failure to its caller, by returning false.
 */
using AgentsDashboard.EventAggregator;
using AgentsDashboard.Models;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using ExceptionFormatter = AgentManager.BLL.Tools.ExceptionFormatter;
using TypeFolder = AgentManager.BLL.Tools.TypeFolder;
using TypeMessage = AgentManager.BLL.Tools.TypeMessage;

namespace AgentsDashboard.Tools
{
    public class NodeInfoRegistrationManager
    {
        /// <summary>
        /// Joined to each caller's config folder; every load and save here uses this one name.
        /// </summary>
        private static readonly string _node_info_registration_file = "NodeInfoRegistration.json";

        /// <summary>
        /// Returns a record for the folder's file whether or not the file exists, so the save
        /// methods never receive null. Malformed JSON is not caught here: the Json.NET exception
        /// reaches the caller, and in the save methods it is logged and nothing is written.
        /// </summary>
        public static NodeInfoRegistrationModel LoadNodeInfoRegistration(string configPath)
        {
            string fileName = Path.Combine(configPath, _node_info_registration_file);
            NodeInfoRegistrationModel nodeInfoRegistrationModel = null;

            if (File.Exists(fileName))
            {
                using (StreamReader file = File.OpenText(fileName))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    nodeInfoRegistrationModel = (NodeInfoRegistrationModel)serializer.Deserialize(file, typeof(NodeInfoRegistrationModel));
                }
            }

            // Covers both a missing file and an empty one, for which Json.NET yields null. The
            // result then carries the constructor defaults, such as PartitaIva "0".
            if (nodeInfoRegistrationModel == null) nodeInfoRegistrationModel = new NodeInfoRegistrationModel();
            // FileName is a public property and is therefore written into the JSON too.
            // Overwriting it here means the stored copy is ignored, and saves always target the
            // path just built from configPath.
            nodeInfoRegistrationModel.FileName = fileName;

            return nodeInfoRegistrationModel;
        }

        /// <summary>
        /// Replaces both folder lists with the given tuples, read as (type, client folder, standard
        /// folder). Returns false when anything fails, including a null list, whose foreach throws
        /// inside the try. An empty list is valid and saves an empty array.
        /// </summary>
        public static bool SaveInOutFolders(string configPath, List<(string, string, string)> foldersIn, List<(string, string, string)> foldersOut)
        {
            bool ret = true;
            string sMsg = string.Format(@"SaveInOutFolders ""{0}""", configPath);
            Log.Information(sMsg);
            EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Information, Message = sMsg, Date = DateTime.Now });

            try
            {
                NodeInfoRegistrationModel nodeInfoRegistrationModel = LoadNodeInfoRegistration(configPath);
                // Clearing first makes the call a full replacement, not a merge: folders left out
                // of the arguments disappear from the file.
                nodeInfoRegistrationModel.FoldersIn.Clear();
                // Input folders ignore the tuple's type string and are always stored with
                // TypeFolder.In_Standard (0, the old None).
                foreach (var tuple in foldersIn)
                    nodeInfoRegistrationModel.FoldersIn.Add(new LinkedFolders { Type = TypeFolder.In_Standard, ClientFolder = tuple.Item2, StandardFolder = tuple.Item3 });

                nodeInfoRegistrationModel.FoldersOut.Clear();
                // Here Item1 picks the folder type. For example, ("notification", @"C:\c\out",
                // @"C:\s\out") is stored as Out_Notification, and ("export", ...) as Out_Export.
                foreach (var tuple in foldersOut)
                    nodeInfoRegistrationModel.FoldersOut.Add(new LinkedFolders { Type = ConvertStringToTypeFolder(tuple.Item1), ClientFolder = tuple.Item2, StandardFolder = tuple.Item3 });

                // WriteAllText replaces the whole file, so every other field of the loaded record
                // is written back unchanged.
                File.WriteAllText(nodeInfoRegistrationModel.FileName, JsonConvert.SerializeObject(nodeInfoRegistrationModel, Formatting.Indented));
            }
            catch (Exception ex)
            {
                ret = false;
                sMsg = ExceptionFormatter.LogException(ex, string.Format(@"Impossible Save In/Out Folders ""{0}""", configPath));
                Log.Error(sMsg);
                EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Error, Message = sMsg, Date = DateTime.Now });
            }

            return ret;
        }

        /// <summary>
        /// Matching is exact and case sensitive. "Export" or null fall to the default and become
        /// In_Standard, the same as an empty string.
        /// </summary>
        private static TypeFolder ConvertStringToTypeFolder(string sTypeFolder)
        {
            switch (sTypeFolder)
            {
                case "":
                    return TypeFolder.In_Standard;
                case "export":
                    return TypeFolder.Out_Export;
                case "notification":
                    return TypeFolder.Out_Notification;
                default:
                    return TypeFolder.In_Standard;
            }
        }

        /// <summary>
        /// Sets the GUID and name together on the loaded record and saves it. Failures are only
        /// logged, so callers cannot tell a failed save from a successful one.
        /// </summary>
        public static void SaveNodeGuidName(string configPath, string nodeGuid, string nodeName)
        {
            string sMsg = string.Format(@"SaveNodeGuidName ""{0}""", configPath);
            Log.Information(sMsg);
            EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Information, Message = sMsg, Date = DateTime.Now });

            try
            {
                NodeInfoRegistrationModel nodeInfoRegistrationModel = LoadNodeInfoRegistration(configPath);
                nodeInfoRegistrationModel.NodeGuid = nodeGuid;
                nodeInfoRegistrationModel.NodeName = nodeName;
                File.WriteAllText(nodeInfoRegistrationModel.FileName, JsonConvert.SerializeObject(nodeInfoRegistrationModel, Formatting.Indented));
            }
            catch (Exception ex)
            {
                sMsg = ExceptionFormatter.LogException(ex, string.Format(@"Impossible Save Node Guid / Name ""{0}""", configPath));
                Log.Error(sMsg);
                EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Error, Message = sMsg, Date = DateTime.Now });
            }
        }

        /// <summary>
        /// Same load, change and write path as the other saves, touching only PartitaIva; all other
        /// fields keep their stored values.
        /// </summary>
        public static void SavePartitaIva(string configPath, string pIva)
        {
            string sMsg = string.Format(@"SavePartitaIva ""{0}""", configPath);
            Log.Information(sMsg);
            EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Information, Message = sMsg, Date = DateTime.Now });

            try
            {
                NodeInfoRegistrationModel nodeInfoRegistrationModel = LoadNodeInfoRegistration(configPath);
                nodeInfoRegistrationModel.PartitaIva = pIva;
                File.WriteAllText(nodeInfoRegistrationModel.FileName, JsonConvert.SerializeObject(nodeInfoRegistrationModel, Formatting.Indented));
            }
            catch (Exception ex)
            {
                sMsg = ExceptionFormatter.LogException(ex, string.Format(@"Impossible Save PartitaIva ""{0}""", configPath));
                Log.Error(sMsg);
                EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Error, Message = sMsg, Date = DateTime.Now });
            }
        }

        /// <summary>
        /// Stores the license string. It is the one field without a constructor default, so a
        /// record created before this first runs writes it as null.
        /// </summary>
        public static void SaveNodeLicense(string configPath, string nodeLicense)
        {
            string sMsg = string.Format(@"SaveNodeLicense ""{0}""", configPath);
            Log.Information(sMsg);
            EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Information, Message = sMsg, Date = DateTime.Now });

            try
            {
                NodeInfoRegistrationModel nodeInfoRegistrationModel = LoadNodeInfoRegistration(configPath);
                nodeInfoRegistrationModel.NodeLicense = nodeLicense;
                File.WriteAllText(nodeInfoRegistrationModel.FileName, JsonConvert.SerializeObject(nodeInfoRegistrationModel, Formatting.Indented));
            }
            catch (Exception ex)
            {
                sMsg = ExceptionFormatter.LogException(ex, string.Format(@"Impossible Save NodeLicense ""{0}""", configPath));
                Log.Error(sMsg);
                EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Error, Message = sMsg, Date = DateTime.Now });
            }
        }
    }
}
