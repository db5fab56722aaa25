/*
 * Moves or deletes the files handed on by an earlier action and passes their new paths on.
 * TrashDir is resolved through NodeHelper.HandleDynamicFields, but a relative value is instead
 * joined to each file's own directory, and a null TrashDir deletes the file. The transfer mode
 * comes from MoveAction in the context, and each move goes through FileSystemHelper.MoveFile.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;
using Velderen.Common.FileSystem;
using Velderen.Common.Logging;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "MoveFileAction", Name = "Move file safely")]
    public class MoveFileAction : IActionHandler
    {
        string trashDir;
        string[] files;
        FileAction moveAction;

        [ActionProperty]
        public string TrashDir
        {
            get { return trashDir; }
            set { trashDir = value; }
        }
        [ActionProperty]
        public string[] FileNames
        {
            get { return files; }
            set { files = value; }
        }
        [ActionProperty]
        public FileAction MoveAction 
        {
            get { return moveAction; }
            set { moveAction = value; }
        }

        public void FireAction(ActionContext context)
        {
            List<string> newFileNames = new List<string>();
            this.FileNames = (string[])context.Properties["FileNames"];
            this.TrashDir = (string)context.Properties["TrashDir"];
            // The unresolved value decides absolute versus relative for each file. For relative
            // paths, this unresolved value is what gets joined to the file's directory, replacing
            // the resolved one.
            string originalTrashDir = this.TrashDir;
            // Handle Fileds
            this.TrashDir = Velderen.Communications.Helpers.NodeHelper.HandleDynamicFields(this.TrashDir);

            // Without MoveAction the move is Safe; any other value must be a FileAction member
            // name, since Enum.Parse throws on unknown names.
            if ((string)context.Properties["MoveAction"] == null)
            {
                moveAction = FileAction.Safe;
            }
            else
            {
                moveAction = (FileAction)System.Enum.Parse(typeof(FileAction), (string)context.Properties["MoveAction"]);
            }
            
            string newfilename = "";
            // With no incoming files, FileNames becomes an empty array.
            if (FileNames != null && FileNames.Length > 0)
            {
                foreach (string file in FileNames)
                {
                    // If the "Trash Dir" is a relative path, then concatenate
                    // With the directory of the file...
                    if (!string.IsNullOrEmpty(originalTrashDir))
                    {
                        // A drive colon, UNC prefix or leading slash marks an absolute path, which
                        // is used as resolved by HandleDynamicFields.
                        if (originalTrashDir.Contains(":") || originalTrashDir.StartsWith(@"\\") || originalTrashDir.StartsWith("/"))
                        {
                            // If the path contains Disk S: (File Server) or double \\, then it is a absolute path.
                        }
                        else
                        {
                            // It is a relative path. Concatenate.
                            this.TrashDir = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(file), originalTrashDir);
                        }
                    }

                    // Delete the file...
                    if (this.TrashDir == null) 
                    { 
                        // Deleted files add nothing to the output list.
                        MoveFile(file, string.Empty); 
                    }
                    else
                    {
                        newfilename = System.IO.Path.Combine(this.TrashDir, (new FileInfo(file)).Name);
                        MoveFile(file, newfilename);
                        newFileNames.Add(newfilename);
                    }
                }
            }
            context.Properties["FileNames"] = newFileNames.ToArray();
        }
        /// <summary>
        /// Subclasses can override how one file is moved; the default uses the mode chosen in
        /// FireAction.
        /// </summary>
        protected virtual void MoveFile(string from, string to)
        {
            MoveFile(from, to, moveAction);
        }


        /// <summary>
        /// A null or empty destination means delete; otherwise FileSystemHelper moves the file
        /// using the given mode.
        /// </summary>
        internal static void MoveFile(string from, string to, FileAction moveAction)
        {
            if (string.IsNullOrEmpty(to))
            {
                Logger.WriteInfo(string.Format("Deleting file {0}.", from));
                File.Delete(from);
            }
            else
            {
                Logger.WriteInfo(string.Format("Moving file {0} to {1}", from, to));
                FileSystemHelper.MoveFile(from, to, moveAction);
            }
		}
    }
}
