/*
 * Deletes files in a configured folder, and optionally its subfolders, whose last write time is
 * older than a number of days. FireAction reads its settings from the context properties.
 * GetOlderThanParameter may replace the day count with an app setting when the override flag is
 * on. The folder is passed through NodeHelper.HandleDynamicFields before matching files are
 * deleted. Any exception is logged and ends the run.
 */
using System;
using System.Configuration;
using System.IO;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Reflection;
using Velderen.TaskScheduler.Interfaces;
using Velderen.Common;
using Velderen.Common.Logging;
using Velderen.Communications.Helpers;
using Velderen.Common.FileSystem;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "DeleteOldFilesAction", Name = "Delete old files action")]
    public class DeleteOldFilesAction: IActionHandler
    {
        /// <summary>
        /// App-settings key consulted only when EnableOverrideOlderThan is true.
        /// </summary>
        private const string DELETE_OLD_FILES_ACTION_OVERRIDE_OLDERTHAN_INDAYS_KEY_NAME = "DeleteOldFilesAction_Override_OlderThan_InDays";
      
        private int numOfDays;
        private string folder;
        private bool recurse;
        private bool _enableOverrideOlderThan;

        [ActionProperty]
        public string Folder
        {
            get { return folder; }
            set { folder = value; }
        }

        [ActionProperty]
        public bool Recurse
        {
            get { return recurse; }
            set { recurse = value; }
        }

        [ActionProperty]
        public int OlderThan
        {
            get { return numOfDays; }
            set { numOfDays = value; }
        }

        [ActionProperty]
        public bool EnableOverrideOlderThan
        {
            get { return _enableOverrideOlderThan; }
            set { _enableOverrideOlderThan = value; }
        }
        
        /// <summary>
        /// Returns the configured override when it is enabled and parses, otherwise
        /// defaultOlderThan. Example: OlderThan 30 with setting "7" gives 7; setting "seven" logs a
        /// warning and keeps 30; with the flag off the setting is ignored.
        /// </summary>
        private int GetOlderThanParameter(int defaultOlderThan,bool enableOverrideOlderThan)
        {
            int retVal = defaultOlderThan;

            if(enableOverrideOlderThan && !string.IsNullOrEmpty(ConfigurationManager.AppSettings[DELETE_OLD_FILES_ACTION_OVERRIDE_OLDERTHAN_INDAYS_KEY_NAME]))
            {
                bool conversionSuccessed = false;
                int valueToSet;
                conversionSuccessed=int.TryParse(ConfigurationManager.AppSettings[DELETE_OLD_FILES_ACTION_OVERRIDE_OLDERTHAN_INDAYS_KEY_NAME], out valueToSet);
                if(conversionSuccessed)
                {
                    retVal = valueToSet;
                    Logger.WriteInfo(string.Format("OlderThan parameter ({0}days) has been overided by value in configuration file ({1}days)", defaultOlderThan, retVal));
                }
                else
                {
                    Logger.WriteWarning(string.Format("Not correct parameter {0}=\"{1}\" in configuration file. It will be used default value ({2}days)", DELETE_OLD_FILES_ACTION_OVERRIDE_OLDERTHAN_INDAYS_KEY_NAME, defaultOlderThan,retVal));
                }
            }

            return retVal;
        }

        public void FireAction(ActionContext context)
        {
            try
            {
                Folder = (string)context.Properties["Folder"];

                bool tmpEnableOverrideOlderThan = false;
                // A missing or unparseable flag leaves the override off, since TryParse yields
                // false.
                bool.TryParse((string)context.Properties["EnableOverrideOlderThan"],out tmpEnableOverrideOlderThan);
                EnableOverrideOlderThan = tmpEnableOverrideOlderThan;


                // int.Parse throws when OlderThan is missing or not numeric; the outer catch logs
                // it and nothing is deleted.
                OlderThan = GetOlderThanParameter(int.Parse((string)context.Properties["OlderThan"]),EnableOverrideOlderThan);

                bool tmpRecurse = false;

                Folder = NodeHelper.HandleDynamicFields(Folder);

                // An empty resolved folder ends the action without any log entry.
                if (!string.IsNullOrEmpty(Folder))
                {
                    if (!Directory.Exists(Folder))
                    {
                        Logger.WriteError(Folder + " does not exists.");
                        return;
                    }

                    // Recurse is parsed only once the folder exists; anything other than a
                    // parseable true searches the top folder only.
                    bool.TryParse((string)context.Properties["Recurse"], out tmpRecurse);
                    Recurse = tmpRecurse;
                    var option = Recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

                    string[] filelist = Directory.GetFiles(folder, "*", option);

                    for (var i = 0; i < filelist.Length; ++i)
                    {
                        var fileInfo = new FileInfo(filelist[i]);
                        // Both times are UTC, so the ToUniversalTime call below leaves the cutoff
                        // unchanged. Example: OlderThan 0 deletes every file last written before
                        // now.
                        var fileTime = fileInfo.LastWriteTimeUtc;
                        var currentTime = DateTime.UtcNow;
                        currentTime = currentTime.AddDays(-numOfDays);

                        if (fileTime < currentTime.ToUniversalTime())
                        {
                            // An exception here leaves the loop, so later files in the list are
                            // not tried in this run.
                            File.Delete(filelist[i]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError("An exception occurred while executing [Delete old files action] action:", ex);

            }
        }
    }
}
