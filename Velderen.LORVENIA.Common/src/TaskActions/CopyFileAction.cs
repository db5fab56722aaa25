/*
 * Copy variant of MoveFileAction: it keeps the base class's handling and replaces only its
 * MoveFile step with FileSystemHelper.CopyFile, skipping the step when the destination is null or
 * empty.
 */
using System.Linq;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Reflection;
using Velderen.TaskScheduler.Interfaces;
using Velderen.Communications.Helpers;
using Velderen.Common;
using Velderen.Common.FileSystem;


namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "CopyFileAction", Name = "Copy file safely")]
    public class CopyFileAction: MoveFileAction
    {
        protected override void MoveFile(string from, string to)
        {
            if (!string.IsNullOrEmpty(to))
            {
                FileSystemHelper.CopyFile(from, to);
            }
        }
    }
}
