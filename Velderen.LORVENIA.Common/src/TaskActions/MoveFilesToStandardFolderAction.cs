/*
 * Moves every file from the ClientFolder of a FoldersIn entry into that entry's StandardFolder,
 * under a subfolder named after the node. The entry type comes from the context "FeFolderType" and
 * defaults to In_Standard. With Recurse, the relative subfolder structure under the source is
 * reproduced at the target. The original source paths are stored in the context as
 * "ClientFolderFileNames", and any error is logged and swallowed, leaving that key unset.
 */
using Velderen.Common.Logging;
using Velderen.Communications.Helpers;
using Velderen.Communications.Properties;
using Velderen.LORVENIA.Common.Models;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using System;
using System.IO;
using System.Linq;
using Velderen.Common.FileSystem;
using Velderen.TaskScheduler.Reflection;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "MoveFilesToStandardFolderAction",
        Name = "Muove file da ClientFolder a StandardFolder di FoldersIn in NodeInfoRegistration.")]
    public class MoveFilesToStandardFolderAction : IActionHandler
    {
        /// <summary>
        /// Private static cache, loaded on the first FireAction and shared by every instance.
        /// </summary>
        private static NodeInfoRegistration NodeInfoRegistration { get; set; }

        #region Properties

        [ActionProperty]
        public bool Recurse { get => recurse; set => recurse = value; }

        [ActionProperty]
        public FeFolderType FeFolderType { get => feFolderType; set => feFolderType = value; }
        bool recurse;
        FeFolderType feFolderType;
        #endregion  // Properties

        #region Public Interface

        public void FireAction(ActionContext context)
        {
            try
            {
                if (NodeInfoRegistration == null)
                    NodeInfoRegistration = RuntimeService.GetNodeInfoRegistration();

                // A missing or unparseable value leaves recurse false, so only the top folder is
                // scanned.
                Boolean.TryParse((String) context.Properties["Recurse"], out recurse);
                // Enum.Parse accepts a member name or a number; an unknown name throws and is
                // logged by the catch below.
                if (context.Properties.ContainsKey("FeFolderType"))
                    FeFolderType = (FeFolderType) Enum.Parse(typeof(FeFolderType), context.Properties["FeFolderType"].ToString());
                else
                    FeFolderType = FeFolderType.In_Standard;

                var files = Process(NodeInfoRegistration, FeFolderType, Settings.Default.NodeName, recurse);
                // These are the pre-move source paths, which no longer exist once the files have
                // been moved.
                context.Properties["ClientFolderFileNames"] = files;
            }
            catch (Exception ex)
            {
                Logger.WriteInfo("Errore: " + ex.Message);
                Logger.WriteError(ex);
            }
        }   // FireAction

        #endregion  // Public Interface

        #region Core

        internal string[] Process(NodeInfoRegistration nodeInfoRegistration, FeFolderType feFolderType, string nodeName, bool recurse)
        {
            // Single throws when FoldersIn has no entry of this type or more than one.
            string sourceFolder = nodeInfoRegistration.FoldersIn.Single(f => f.Type == feFolderType).ClientFolder;

            string destinationFolder = nodeInfoRegistration.FoldersIn.Single(f => f.Type == feFolderType).StandardFolder;
            // Example: StandardFolder D:\std and node "N1" give D:\std\N1.
            destinationFolder = Path.Combine(destinationFolder, nodeName);

            if (!Directory.Exists(sourceFolder))
            {
                throw new Exception("Folder does not exists: " + sourceFolder);
            }

            if (!Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder);
            }

            // Files in nested folders are moved only when recurse is true.
            var searchOption = recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

            string[] files = Directory.GetFiles(sourceFolder, "*.*", searchOption);
            Logger.WriteInfo("Files found: " + string.Join(", ", files));

            if (files != null && files.Length > 0)
            {
                foreach (string file in files)
                {
                    // Example: source C:\in and file C:\in\x\y\f.xml give "\x\y", then "x\y" after
                    // trimming, so the target is destination\x\y\f.xml. A top-level file gives "".
                    // Replace strips every occurrence of the source path, not only the leading
                    // one.
                    string subFolder = Path.GetDirectoryName(file).Replace(sourceFolder, "");
                    if (subFolder.StartsWith(@"\") || subFolder.StartsWith("/"))
                        subFolder = subFolder.Substring(1);

                    string targetFolder = Path.Combine(destinationFolder, subFolder);

                    string targetPathFile = Path.Combine(targetFolder, Path.GetFileName(file));

                    DoFileAction(file, targetPathFile);
                }
            }

            return files;
        }   // Process

        /// <summary>
        /// Virtual, so a derived class can replace the move with another file operation.
        /// </summary>
        protected virtual void DoFileAction(string from, string to)
        {
            MoveFileAction.MoveFile(from, to, FileAction.Move);
        }
        #endregion  // Core
    }   // MoveFilesToStandardFolderAction
}   // namespace
