/*
 * Writes a JSON index describing the files listed in the context's FileNames property, then adds
 * the index itself to that list. TryGetContextProperties reads and checks the inputs. FireAction
 * throws when that check fails or no files are given. It then hashes each file with SHA-256 and
 * serializes an object holding the sender node, a timestamp and the file entries into Folder.
 * Finally it writes the extended array back to FileNames.
 */
using Velderen.Common.Helpers;
using Velderen.Common.Logging;
using Velderen.Communications.Helpers;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "CreateJsonIndexFile", Name = "Create Json Index File in Folder for files in context")]
    public class CreateJsonIndexFileAction : IActionHandler
    {
        /// <summary>
        /// Set from the context on each run and holding full paths, of which only the file names go
        /// into the index.
        /// </summary>
        private string[] filePaths { get; set; }

        [ActionProperty]
        public string Folder { get; set; }

        [ActionProperty] public string JsonFileNameDateFormat  { get; set; } = "yyyyMMddHHmmss";

        private bool isXmlIntermedio;
        [ActionProperty]
        public bool IsXmlIntermedio { get => isXmlIntermedio; set => isXmlIntermedio = value; }

        /// <summary>
        /// Read from the communications settings when the instance is created; an empty value makes
        /// every run fail validation.
        /// </summary>
        private string senderNode = Velderen.Communications.Properties.Settings.Default.NodeName;
        bool TryGetContextProperties(ActionContext context)
        {
            filePaths = (string[])context.Properties["FileNames"];
            Folder = (string)context.Properties["Folder"];
            // A missing property casts to null, TryParse returns false and the flag becomes false.
            bool.TryParse((string)context.Properties["IsXmlIntermedio"], out isXmlIntermedio);

            if (string.IsNullOrEmpty(senderNode))
            {
                Logger.WriteError("SenderNode property is mandatory.");
                return false;
            }
            else if (string.IsNullOrEmpty(Folder))
            {
                Logger.WriteError("Folder property is mandatory.");
                return false;
            }

            
            // Dynamic fields are expanded only after the empty check, and existence is then
            // checked on the expanded path.
            Folder = NodeHelper.HandleDynamicFields(Folder);

            if (!Directory.Exists(Folder))
            {
                Logger.WriteError("The destination folder path doesn't exists.");
                return false;
            }

            //Optional parameters:
            if (context.Properties.ContainsKey("JsonFileNameDateFormat"))
            {
                JsonFileNameDateFormat = (string)context.Properties["JsonFileNameDateFormat"];
            }

            return true;
        }

        public void FireAction(ActionContext context)
        {
            if (!TryGetContextProperties(context))
            {
                throw new Exception("Stopping processing.");
            }

            if (filePaths == null || filePaths.Length == 0)
                throw new Exception("No input files specified. No Json file produced.");
            
            //Create Json index file:
            var sent = DateTime.Now.ToString(JsonFileNameDateFormat);
            var files = new List<object>();

            // When IsXmlIntermedio is set, each entry also carries OriginalFormat = true;
            // otherwise entries have only FileName and Hash.
            if (isXmlIntermedio)
            {
                foreach (var filepath in filePaths)
                {
                    Logger.WriteInfo("Processing " + filepath);
                    var fileentry = new { FileName = Path.GetFileName(filepath), Hash = new { Algorithm = "SHA-256", FileHash = HashHelper.SHA256CheckSum(filepath) }, OriginalFormat = true };
                    files.Add(fileentry);
                }
            }
            else
            {
                foreach (var filepath in filePaths)
                {
                    Logger.WriteInfo("Processing " + filepath);
                    var fileentry = new { FileName = Path.GetFileName(filepath), Hash = new { Algorithm = "SHA-256", FileHash = HashHelper.SHA256CheckSum(filepath) } };
                    files.Add(fileentry);
                }
            }



            // Serializes as senderId, sent and files, where each file is FileName plus a Hash
            // object with Algorithm and FileHash, and OriginalFormat when flagged.
            var indexentries = new { senderId = senderNode, sent = sent, files = files };

            // The name reuses the timestamp of the sent field; with the default format, two runs
            // in the same second produce the same name, and File.CreateText overwrites the earlier
            // file.
            var jsonfilename = senderNode + "_" + sent + ".json";
            var jsonfilepath = Path.Combine(Folder, jsonfilename);

            using (StreamWriter file = File.CreateText(jsonfilepath))
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Serialize(file, indexentries);
            }

            Logger.WriteInfo("Created JSON index file: " + jsonfilepath);

            // Copies the original paths and appends the index path, so whatever reads FileNames
            // from this context next also gets the JSON file.
            var newFilePaths = new List<string>(filePaths);
            newFilePaths.Add(jsonfilepath);
            context.Properties["FileNames"] = newFilePaths.ToArray();
        }

	}
}
