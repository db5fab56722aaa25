/*
 * Sorts files after a send attempt. Files in "FileNames" move to OkFolder, and files in
 * "NotProcessedFileNames" move to KoFolder, followed by a notification listing the KO files. In
 * absolute mode both folders get dynamic-field substitution and are created if missing. When
 * RelativeToSourceFiles is true, each folder is instead a subfolder of the file's own directory.
 * Errors thrown during the moves are logged and swallowed by FireAction.
 */
using Velderen.Common.Logging;
using Velderen.Communications.Helpers;
using Velderen.LORVENIA.Common.Helpers;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Velderen.Common.FileSystem;
using Velderen.LORVENIA.Common.Models;
using Velderen.Communications.Properties;
using Velderen.TaskScheduler.Reflection;

namespace Velderen.LORVENIA.Common.TaskActions
{

    [ActionType(Id = "FeInOutManageSendResultAction",
        Name = "Intraprende azioni in base al risultato dell'invio file (zip) a FeInOut.")]
    public class FeDrarimexManageSendResultAction : IActionHandler
    {

        #region Properties
        public static NodeInfoRegistration NodeInfoRegistration;

        [ActionProperty]
        public bool? RelativeToSourceFiles { get; set; }

        [ActionProperty]
        public String OkFolder { get; set; }

        [ActionProperty]
        public String KoFolder { get; set; }

        /// <summary>
        /// Filled from the context by TryGetContextProperties; either array may be null, and
        /// Process skips a null one.
        /// </summary>
        string[] sentFileNames;
        string[] notSentFileNames;
        /// <summary>
        /// Requires an Out_Notification entry in FoldersOut; without one, reading ClientFolder
        /// throws.
        /// </summary>
        static string OutFolderNotification => NodeInfoRegistration.FoldersOut.FirstOrDefault(f => f.Type == FeFolderType.Out_Notification).ClientFolder;

        bool TryGetContextProperties(ActionContext context)
        {
            sentFileNames = (String[])context.Properties["FileNames"];
            notSentFileNames = (String[])context.Properties["NotProcessedFileNames"];

            SetOkKoFolders(context);

            return true;
        }   // TryGetContextProperties

        public bool SetOkKoFolders(ActionContext context)
        {
            OkFolder = (string)context.Properties["OkFolder"];
            KoFolder = (string)context.Properties["KoFolder"];
            // True only when the property is present, non-empty and converts to true, such as
            // "True". Text such as "abc" makes Convert.ToBoolean throw FormatException. After this
            // line the value is never null.
            RelativeToSourceFiles = context.Properties["RelativeToSourceFiles"] != null &&
                                    !string.IsNullOrEmpty(context.Properties["RelativeToSourceFiles"].ToString()) &&
                                    Convert.ToBoolean(context.Properties["RelativeToSourceFiles"]);

            // Both folder checks run on the raw context values, before any dynamic-field
            // substitution.
            if (string.IsNullOrEmpty(OkFolder))
            {
                Logger.WriteError("OkFolder property is mandatory.");
                return false;
            }

            if (string.IsNullOrEmpty(KoFolder))
            {
                Logger.WriteError("KoFolder property is mandatory.");
                return false;
            }

            // `!null ?? true` is true, so absolute mode is the default. Substitution happens only
            // in absolute mode; relative folder names are used exactly as given.
            if (!RelativeToSourceFiles ?? true)
            {
                OkFolder = NodeHelper.HandleDynamicFields(OkFolder);
                KoFolder = NodeHelper.HandleDynamicFields(KoFolder);
            }

            return true;
        }   //SetOkKoFolders

        #endregion  // Properties

        #region Public Interface
        public void FireAction(ActionContext context)
        {
            if (NodeInfoRegistration == null)
                NodeInfoRegistration = RuntimeService.GetNodeInfoRegistration();

            if (!TryGetContextProperties(context))
            {
                throw new Exception("Stopping processing.");
            }

            // Exceptions from the moves or the notification are logged and not rethrown, so the
            // task does not stop here.
            try
            {
                Process(Settings.Default.NodeName, sentFileNames, notSentFileNames);
            }
            catch (Exception ex)
            {
                Logger.WriteInfo("Errore: " + ex.Message);
                Logger.WriteError(ex);
            }
        }    // FireAction
        #endregion  // Public Interface

        #region Core        
        internal void Process(string nodeName, string[] sentFileNames, string[] notSentFileNames)
        {
            // Target folders are created only in absolute mode; in relative mode nothing here
            // creates them.
            if (!RelativeToSourceFiles ?? true)
            {
                if (!Directory.Exists(OkFolder))
                {
                    Directory.CreateDirectory(OkFolder);
                }
                if (!Directory.Exists(KoFolder))
                {
                    Directory.CreateDirectory(KoFolder);
                }
            }

            string targetPathFile = string.Empty;
            if (sentFileNames != null)
            {
                foreach (string file in sentFileNames)
                {
                    // Example: the file C:\in\a.zip with OkFolder "ok" becomes C:\in\ok\a.zip in
                    // relative mode. With OkFolder D:\ok in absolute mode it becomes D:\ok\a.zip.
                    if (!RelativeToSourceFiles ?? true)
                        targetPathFile = Path.Combine(OkFolder, Path.GetFileName(file));
                    else
                        targetPathFile = Path.Combine(Path.GetDirectoryName(file), OkFolder, Path.GetFileName(file));

                    MoveFileAction.MoveFile(file, targetPathFile, FileAction.Move);
                }
            }

            targetPathFile = string.Empty;
            List<String> filesNotTransferred = new List<string>();
            if (notSentFileNames != null)
            {
                foreach (string file in notSentFileNames)
                {
                    if (!RelativeToSourceFiles ?? true)
                        targetPathFile = Path.Combine(KoFolder, Path.GetFileName(file));
                    else
                        targetPathFile = Path.Combine(Path.GetDirectoryName(file), KoFolder, Path.GetFileName(file));

                    MoveFileAction.MoveFile(file, targetPathFile, FileAction.Move);

                    // The moved destination paths are recorded, not the original paths, so the
                    // notification points at the files' new location.
                    filesNotTransferred.Add(targetPathFile);
                }
            }

            // The notification is raised only when there were not-sent files; it is given the
            // moved files themselves.
            if (notSentFileNames != null && notSentFileNames.Length > 0)
                NotificationMaker.CreateNotificationFromZipFiles(
                    nodeName,
                    filesNotTransferred,
                    OutFolderNotification,
                    "Documenti non trasferiti");

        }   // Process

        #endregion  // Core
    }   // FeDrarimexManageSendResultAction
}   // namespace
