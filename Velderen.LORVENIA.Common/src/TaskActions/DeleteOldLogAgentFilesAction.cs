/*
 * Deletes .log files in the Logs folder under the process's current working directory whose last
 * write time is more than OlderThan days before now, comparing in UTC. A missing Logs folder is
 * logged and ends the run. Any other exception, including a bad OlderThan, is logged and stops the
 * loop at the file where it happened.
 */
using Velderen.Common.Logging;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;
using System;
using System.IO;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "DeleteOldLogAgentFilesAction", Name = "Delete old Log Agent files action")]
    public class DeleteOldLogAgentFilesAction : IActionHandler
    {
        int numOfDays;
        string folder;
        /// <summary>
        /// Only files directly in the folder that match this pattern are considered.
        /// </summary>
        string searchPattern = "*.log";

        [ActionProperty]
        public int OlderThan { get => numOfDays; set => numOfDays = value; }

        public void FireAction(ActionContext context)
        {
            try
            {
                OlderThan = int.Parse((string)context.Properties["OlderThan"]);
                // Resolved against the current working directory, which depends on how the process
                // was started rather than on where the assembly lives.
                folder = Path.Combine(Directory.GetCurrentDirectory(), "Logs");
                Logger.WriteInfo(string.Format("DeleteOldLogAgentFilesAction - Delete file log from {0} older than {1} days ", folder, numOfDays.ToString()));

                if (!string.IsNullOrEmpty(folder))
                {
                    if (!Directory.Exists(folder))
                    {
                        Logger.WriteError(folder + " does not exists.");
                        return;
                    }
                    SearchOption searchOption = SearchOption.TopDirectoryOnly;
                    string[] files = Directory.GetFiles(folder, searchPattern, searchOption);
                    foreach (string sFile in files)
                    {
                        FileInfo fi = new FileInfo(sFile);
                        DateTime lastWriteTime = fi.LastWriteTimeUtc;
                        DateTime refDate = DateTime.UtcNow;
                        // Example: OlderThan 0 sets the cutoff to now, so every log file written
                        // before the check is deleted; OlderThan 7 keeps the last week's files.
                        refDate = refDate.AddDays(-numOfDays);
                        if (lastWriteTime < refDate.ToUniversalTime())
                        {
                            System.IO.File.Delete(sFile);
                            Logger.WriteInfo(string.Format("DeleteOldLogAgentFilesAction - File Deleted {0}", sFile));
                        }
                    }

                    Logger.WriteInfo(string.Format("DeleteOldLogAgentFilesAction - Finish Idle Delete log file Action at {0}", DateTime.Now));
                }
            }
            catch (Exception ex)
            {
                Velderen.Common.Logging.Logger.WriteError("An exception occurred while executing [Delete old Log Agent files action] action:", ex);
            }
        }
    }
}
