/*
 * Deletes, with all their contents, the immediate subdirectories of Folder whose last write time
 * is more than OlderThan days before now, comparing in UTC. Any exception, including a missing or
 * non-numeric OlderThan, is caught and logged, which also stops processing of the remaining
 * directories.
 */
using Velderen.TaskScheduler.Reflection;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using System;
using System.IO;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "DeleteOldDirectorysAction", Name = "Delete old directory action")]
    public class DeleteOldDirectorysAction : IActionHandler
    {
        [ActionProperty]
        public string Folder { get => folder; set => folder = value; }
        [ActionProperty]
        public int OlderThan { get => numOfDays; set => numOfDays = value; }

        int numOfDays;
        string folder;

        public void FireAction(ActionContext context)
        {
            try
            {
                Folder = (string)context.Properties["Folder"];
                // int.Parse throws on a missing or non-numeric value, and the catch below logs
                // that.
                OlderThan =  int.Parse((string)context.Properties["OlderThan"]);

                if (!String.IsNullOrEmpty(Folder))
                {
                    // Only direct children are examined; deeper folders are removed only as part
                    // of a deleted parent.
                    string[] directorys = Directory.GetDirectories(folder, "*",
                                         SearchOption.TopDirectoryOnly);
                    foreach (var dir in directorys)
                    {
                        var info = new DirectoryInfo(dir);
                        var lastWriteTime = info.LastWriteTimeUtc;
                        var refDate = DateTime.UtcNow;
                        refDate = refDate.AddDays(-numOfDays);
                        // Example: OlderThan 10 deletes a folder last written eleven days ago and
                        // keeps one written nine days ago.
                        if ( lastWriteTime < refDate.ToUniversalTime() )
                        {
                            Console.Out.WriteLine("Deleting folder: " + info.FullName);
                            info.Delete(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Velderen.Common.Logging.Logger.WriteError("An exception occurred while executing [Delete old directorys action] action:", ex);
            }
        }
    }
}
