using System.Collections.Generic;
using System.IO;
using System.Threading;
using Velderen.Common.FileSystem;

namespace Velderen.Monitor.Common.Configuration
{
    /// <summary>
    /// Called with the state's file name to apply a configuration.
    /// </summary>
    public delegate void ConfigureHandler(object obj);

    /// <summary>
    /// What a watcher hands to its callback: the file and the handler that applies it.
    /// </summary>
    public class StateConfig
    {
        public string FileName;
        public ConfigureHandler ConfigureHandler;
    }

    /// <summary>
    /// Watches configuration files. When a watched file changes, every live handler's callback
    /// runs once, with its state, after the changes have settled (a burst of writes gives one
    /// call). ClearFilesMonitored ends both the watches and the handlers.
    /// </summary>
    public sealed class ConfigWatcherHandler
    {
        /// <summary>
        /// Quiet time after the last change before the callback runs.
        /// </summary>
        private const int SettleMillis = 500;

        private static readonly object sync = new object();
        private static readonly List<FileSystemWatch> watches = new List<FileSystemWatch>();
        private static readonly List<ConfigWatcherHandler> handlers = new List<ConfigWatcherHandler>();

        private readonly Timer timer;

        public ConfigWatcherHandler(TimerCallback callback, object state)
        {
            timer = new Timer(callback, state, Timeout.Infinite, Timeout.Infinite);
            lock (sync)
            {
                handlers.Add(this);
            }
        }

        public static void AddFileToWatch(FileInfo configFile)
        {
            FileSystemWatch watch = FileWatchFactory.CreateFileSystemWatch(configFile.DirectoryName, configFile.Name, false,
                WatcherChangeTypes.Created | WatcherChangeTypes.Changed | WatcherChangeTypes.Renamed, false, 0, false);
            watch.EventFired += OnFileChanged;
            lock (sync)
            {
                watches.Add(watch);
            }
            watch.Enabled = true;
            Velderen.Common.Logging.Logger.WriteInfo("File [" + configFile.Name + "] added to list of watched files.");
        }

        public static void ClearFilesMonitored()
        {
            lock (sync)
            {
                foreach (FileSystemWatch watch in watches)
                {
                    watch.Enabled = false;
                    watch.Dispose();
                }
                watches.Clear();

                foreach (ConfigWatcherHandler handler in handlers)
                    handler.timer.Dispose();
                handlers.Clear();
            }
        }

        private static void OnFileChanged(object sender, FileEventArgs args)
        {
            lock (sync)
            {
                foreach (ConfigWatcherHandler handler in handlers)
                    handler.timer.Change(SettleMillis, Timeout.Infinite);
            }
        }
    }
}
