/*
 * Moves every file listed in the context entry named by ContextKeyName into Folder, keeping only
 * each file's name. Missing settings are logged and stop the action by throwing. Errors during the
 * moves are logged and swallowed, so files moved before the error stay moved.
 */
using Velderen.Common.Logging;
using Velderen.Communications.Helpers;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using System;
using System.IO;
using Velderen.TaskScheduler.Reflection;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "MoveContextFilesToFolderAction",
        Name = "Muove file elencati nell'elemento context <ContextKeyName> nella cartella <Folder>.")]

    public class MoveContextFilesToFolderAction : IActionHandler
    {

        #region Properties

        [ActionProperty]
        public String ContextKeyName { get; set; }

        [ActionProperty]
        public string Folder { get; set; }

        /// <summary>
        /// Set by TryGetContextProperties from the context entry; Process decides whether to run by
        /// checking this field.
        /// </summary>
        string[] fileNames;

        bool TryGetContextProperties(ActionContext context)
        {
            // The context value replaces any configured Folder. The empty check runs before
            // dynamic-field substitution.
            Folder = (string)context.Properties["Folder"];

            if (string.IsNullOrEmpty(Folder))
            {
                Logger.WriteError("Folder property is mandatory.");
                return false;
            }

            Folder = NodeHelper.HandleDynamicFields(Folder);

            ContextKeyName = (string)context.Properties["ContextKeyName"];

            if (string.IsNullOrEmpty(ContextKeyName))
            {
                Logger.WriteError("ContextKeyName property is mandatory.");
                return false;
            }

            // The key must exist, but its value may still be null; Process then moves nothing.
            if (!context.Properties.ContainsKey(ContextKeyName))
            {
                Logger.WriteError(ContextKeyName + " not found in context.");
                return false;
            }

            // Runs outside FireAction's try block, so a value that is not a string[] throws out of
            // the action.
            fileNames = (string[])context.Properties[ContextKeyName];

            return true;
        }   // TryGetContextProperties

        #endregion  // Properties

        #region Public Interface

        public void FireAction(ActionContext context)
        {
            if (!TryGetContextProperties(context))
            {
                throw new Exception("Stopping processing.");
            }

            try
            {
                Process(fileNames);
            }
            catch (Exception ex)
            {
                Logger.WriteInfo("Errore: " + ex.Message);
                Logger.WriteError(ex);
            }
        }   // FireAction

        #endregion  // Public Interface

        #region Core

        internal void Process(string[] files)
        {
            // The folder is created even when there is nothing to move.
            if (!Directory.Exists(Folder))
            {
                Directory.CreateDirectory(Folder);
            }

            if (fileNames != null && fileNames.Length > 0)
            {
                foreach (string file in files)
                {
                    // Only the file name is kept, so two sources with the same name in different
                    // folders map to the same target path.
                    string targetPathFile = Path.Combine(Folder, Path.GetFileName(file));
                    MoveFileAction.MoveFile(file, targetPathFile, Velderen.Common.FileSystem.FileAction.Move);
                    Logger.WriteInfo("Moved " + file + " to " + targetPathFile);
                }
            }

        }   // Process

        #endregion  // Core
    }   // MoveContextFilesToFolderAction
}   // namespace
