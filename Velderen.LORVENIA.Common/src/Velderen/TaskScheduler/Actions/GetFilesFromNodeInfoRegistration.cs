/*
 * Scheduler action that reads a folder path from the node info registration JSON, lists that
 * folder's top-level files whose full path matches a regular expression, and stores the matches in
 * the context under FileNames. Values in the context properties override the configured
 * FolderJsonPath and Filter.
 */
using Velderen.Common.Logging;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Velderen.TaskScheduler.Actions
{
    public class GetFilesFromNodeInfoRegistration : IActionHandler
    {
        [ActionProperty]
        public string FolderJsonPath { get; set; }
        [ActionProperty]
        public string Filter { get; set; }

        /// <summary>
        /// Returns with no output when the JSON path selects nothing. It throws when the path is
        /// null, the folder does not exist or the filter is not a valid pattern.
        /// </summary>
        public void FireAction(ActionContext context)
        {
            if (context != null)
            {
                if (context.Properties.ContainsKey("FolderJsonPath"))
                    FolderJsonPath = context.Properties["FolderJsonPath"].ToString();
                if (context.Properties.ContainsKey("Filter"))
                    Filter = context.Properties["Filter"].ToString();
            }

            if (FolderJsonPath == null)
                throw new Exception("FolderJsonPath non può essere vuoto");

            JObject o = Velderen.LORVENIA.Common.RuntimeService.GetNodeInfoRegistrationJObject();
            // SelectToken takes a JSONPath such as $.paths.inbox and returns null when nothing
            // matches.
            JToken folder = o.SelectToken(FolderJsonPath);
            if (folder == null)
                return;
            string folderPath = folder.ToString();
            if (!Directory.Exists(folderPath))
                throw new Exception(string.Format("La cartella {0} non esiste", folderPath));

            Logger.WriteInfo("GetFiles from: " + folderPath);
            string[] files = Directory.GetFiles(folderPath, "*.*", SearchOption.TopDirectoryOnly);
            List<string> list = new List<string>();
            Regex re;
            try
            {
                re = new Regex(Filter);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Errore nell'espressione regolare: {0}. {1}", Filter, ex.Message));
            }
            foreach (string file in files)
            {
                // IsMatch tests the full path returned by GetFiles, not only the file name, and
                // matches anywhere in it unless the pattern is anchored. Example: the filter
                // \.dcm$ keeps a.dcm.
                if (re.IsMatch(file))
                {
                    list.Add(file);
                }
            }
            Logger.WriteInfo("File trovati: " + String.Join(", ", list.ToArray()));
            // Stored as a string array, which is empty when no file matches.
            context.Properties["FileNames"] = list.ToArray();
        }
    }
}
