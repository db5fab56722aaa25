/*
 * Launches an external auto-updater when a source folder holds files. FireAction fills
 * ServiceName, SourceFolder and Timeout from the context or from fixed defaults. It asks
 * ShouldLaunchUpdate whether that folder under the current directory holds any file; if so, it
 * starts the updater in the AgentAutoUpdater subfolder and waits for it.
 */
using System;
using System.Diagnostics;
using System.IO;
using Velderen.Common.Logging;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "UpdateAgentAction", Name = "Update Agent Action")]
    public class UpdateAgentAction : IActionHandler
    {
        private const string UPDATER_APPLICATION_NAME = "Velderen.LORVENIA.DatumAgentAutoUpdater.exe";

        private string _defaultServiceName = "DATUMAgent";
        private string _defaultSourceFolder = "files";
        private int _defaultTimeout = 10;

        [ActionProperty]
        public string ServiceName { get; set; }
        [ActionProperty]
        public string SourceFolder { get; set; }
        [ActionProperty]
        public int Timeout { get; set; }
        public void FireAction(ActionContext context)
        {
            // Use default values
            if (context.Properties.ContainsKey("ServiceName") && context.Properties["ServiceName"] != null)
                ServiceName = context.Properties["ServiceName"].ToString();
            else
                ServiceName = _defaultServiceName;
            if (context.Properties.ContainsKey("SourceFolder") && context.Properties["SourceFolder"] != null)
                SourceFolder = context.Properties["SourceFolder"].ToString();
            else
                SourceFolder = _defaultSourceFolder;
            if (context.Properties.ContainsKey("Timeout") && context.Properties["Timeout"] != null)
                Timeout = Convert.ToInt32(context.Properties["Timeout"].ToString());
            else
                Timeout = _defaultTimeout;

            if (ShouldLaunchUpdate())
            {
                // This path and the source folder are both resolved against the process's current
                // directory, not the executable's folder, so the working directory at start-up
                // decides where they are looked for.
                string updaterPath = string.Format("{0}/AgentAutoUpdater/{1}", Environment.CurrentDirectory, UPDATER_APPLICATION_NAME);

                if (File.Exists(updaterPath))
                {
                    Logger.Write("Launching auto update.");
                    string directoryPath = Environment.CurrentDirectory;
                    // Double quotes are stripped from both values before each is wrapped in
                    // quotes. A value with spaces stays one argument and cannot close the quoting
                    // early.
                    ProcessStartInfo startInfo = new ProcessStartInfo(updaterPath) { WorkingDirectory = directoryPath, Arguments = string.Format("\"{0}\" \"{1}\"", ServiceName.Replace("\"", string.Empty), SourceFolder.Replace("\"", string.Empty)) };
                    var process = Process.Start(startInfo);
                    // Timeout is in minutes: the default 10 gives 600000 milliseconds. The return
                    // value is ignored, so once the wait expires the action returns while the
                    // updater may still be running.
                    process.WaitForExit(Timeout * 60 * 1000);
                }
                else
                    Logger.Write("Auto updater not found.");
            }
        }

        private bool ShouldLaunchUpdate()
        {
            bool result = false;
            string directoryPath = Path.Combine(Environment.CurrentDirectory, SourceFolder);

            if (Directory.Exists(directoryPath))
            {
                DirectoryInfo directory = new DirectoryInfo(directoryPath);
                // Any file in the folder or any subfolder counts; an empty or missing folder means
                // no update.
                FileInfo[] fileInfoCollection = directory.GetFiles("*", SearchOption.AllDirectories);
                if (fileInfoCollection != null && fileInfoCollection.Length > 0)
                    result = true;
            }
            return result;
        }
    }
}
