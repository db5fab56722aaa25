/*
 * Copies each file to the standard folder instead of moving it, by replacing the per-file step of
 * MoveFilesToStandardFolderAction.
 */
using Velderen.Common.FileSystem;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Reflection;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "CopyFilesToStandardFolderAction", Name = "Copia file da ClientFolder a StandardFolder di FoldersIn in NodeInfoRegistration.")]
    public class CopyFilesToStandardFolderAction : MoveFilesToStandardFolderAction
    {
        /// <summary>
        /// Copia from a to.
        /// </summary>
        /// <param name="from">File di partenza</param>
        /// <param name="to">File di destinazione.</param>
        protected override void DoFileAction(string from, string to)
        {
            // With an empty destination nothing happens and the source file stays where it is.
            if (!string.IsNullOrEmpty(to))
            {
                FileSystemHelper.CopyFile(from, to);
            }
        }
    }
}
