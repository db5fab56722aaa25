using System.Collections.Generic;
using System.IO;

using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;
using Velderen.Communications;
using Velderen.Common.FileSystem;

namespace Velderen.LORVENIA.Common.TaskActions
{
    /// <summary>
    /// Copies every incoming file to the node name with the extension .000, .001, ... in order, inside CurrentDir.
    /// </summary>
    [ActionType(Id = "RenameWithNodeNameAction", Name = "Rename files with local node name.")]
    public class RenameWithNodeNameAction : IActionHandler
    {
        string currentDir;
        string[] files;
        
        [ActionProperty]
        public string CurrentDir
        {
            get { return currentDir; }
            set { currentDir = value; }
        }
        [ActionProperty]
        public string[] FileNames
        {
            get { return files; }
            set { files = value; }
        }

        public void FireAction(ActionContext context)
        {
            List<string> newFileNames = new List<string>();
            // Every file gets the node name with its own numbered extension, starting at .000.
            string newFileName = Velderen.Communications.Directory.Directory.NodeName;
            this.FileNames = (string[])context.Properties["FileNames"];
            this.CurrentDir = (string)context.Properties["CurrentDir"];

			// A null FileNames throws here; nothing guards against it.
			foreach (string fileName in FileNames)
			{
				string targetFileName = Path.Combine(CurrentDir, newFileName + "." + newFileNames.Count.ToString("000"));
				this.RenameFile(fileName, targetFileName);
				newFileNames.Add(targetFileName);
			} 
            context.Properties["FileNames"] = newFileNames.ToArray();
        }

        /// <summary>
        /// This is extracted to be overriden. It may be useful to rename a file by
        /// adding a tag to the filename, not the destination.
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        protected virtual void RenameFile(string from, string to)
        {
            if (!string.IsNullOrEmpty(to))
            {
                // The original files are left in place; only a copy is made under the new name.
                FileSystemHelper.CopyFile(from, to, FileAction.None, false);
            }
        }
    }
}
