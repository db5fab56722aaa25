/*
 * Keeps one file watcher per configuration file and calls every handler registered for that file
 * when it changes. AddFileToWatch maps the file's full path to an integer key, and that key to a
 * list of handlers. It creates and enables a watcher only for the first registration of a path.
 * Change notifications look the path up under the same lock and pass it to each handler.
 * ClearFilesMonitored empties both maps and disposes all watchers, so later registrations start
 * new watchers.
 */
using System.Collections.Generic;
using System.IO;

using Velderen.Common.FileSystem;

namespace Velderen.Common.Configuration
{
    public delegate void ConfigureHandler(object obj);

    public struct StateConfig
    {
        public string FileName;
        public ConfigureHandler ConfigureHandler;
    }

    /// <summary>
    /// Watches configuration files and notifies the registered handlers when they change.
    /// </summary>
    public sealed class ConfigWatcherHandler
    {
        /// <summary>
        /// Handler lists keyed by the integer computed from directory and file name; filesKeys
        /// holds that integer for each full path.
        /// </summary>
        private static Dictionary<int, List<ConfigureHandler>> filesWatchers = new Dictionary<int, List<ConfigureHandler>>();
        private static Dictionary<string, int> filesKeys = new Dictionary<string, int>();

        private static List<FileSystemWatch> watchers = new List<FileSystemWatch>();

        private static object watcherCriticalSection = new object();

        /// <summary>
        /// Adds a file to the list of files to be monitored for changes
        /// </summary>
        /// <param name="configFile"></param>
        /// <param name="handler"></param>
        public static void AddFileToWatch(FileInfo configFile, ConfigureHandler handler)
        {
            lock (watcherCriticalSection)
            {
                // A path that is already watched only gains the handler, and delegate equality
                // keeps the same method on the same target from being added twice.
                if (filesKeys.ContainsKey(configFile.FullName))
                {
                    int hash = filesKeys[configFile.FullName];
                    List<ConfigureHandler> handlers = filesWatchers[hash];
                    if (!handlers.Contains(handler))
                        handlers.Add(handler);
                }
                else
                {
                    int hash = configFile.DirectoryName.GetHashCode() ^ configFile.Name.GetHashCode();
                    filesKeys.Add(configFile.FullName, hash);

                    // Watches only Changed notifications in the top directory, with no wait for
                    // unlocked files, a zero timeout and no polling.
                    FileSystemWatch watch = FileWatchFactory.CreateFileSystemWatch(configFile.DirectoryName, configFile.Name, false,
                        System.IO.WatcherChangeTypes.Changed, false, 0, false);
                    watch.EventFired += new FileChangedHandler(HandleWatcherEventFire);
                    watchers.Add(watch);

                    List<ConfigureHandler> handlers = new List<ConfigureHandler>();
                    handlers.Add(handler);
                    filesWatchers.Add(hash, handlers);

                    watch.Enabled = true;
                }
            }
            Logging.Logger.WriteInfo("File [" + Path.GetFileName(configFile.FullName) + "] added to list of watched files.");
        }


        private static void HandleWatcherEventFire(object sender, FileEventArgs args)
        {
            lock (watcherCriticalSection)
            {
                // This matches only when args.FileName carries the same full path that
                // AddFileToWatch stored from FileInfo.FullName.
                if(filesKeys.ContainsKey(args.FileName))
                {
                    List<ConfigureHandler> configureHandlers = filesWatchers[filesKeys[args.FileName]];
                    // ToArray iterates a copy, so a handler that registers another handler for the
                    // same file does not break the loop; the lock is reentrant on that thread.
                    foreach (ConfigureHandler configureHandler in configureHandlers.ToArray())
                    {
                        configureHandler(args.FileName);
                    }
                }
            }
        }

        public static void ClearFilesMonitored()
        {
            lock (watcherCriticalSection)
            {
                ConfigWatcherHandler.filesKeys.Clear();
                ConfigWatcherHandler.filesWatchers.Clear();

                for (int i = 0; i < watchers.Count; i++)
                {
                    FileSystemWatch watch = watchers[i];

                    watch.Enabled = false;
                    watch.Dispose();
                }
                watchers.Clear();
            }
        }
    }
}
