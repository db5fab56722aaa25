/*
 * Adapts FileSystemWatcherEx, which detects changes on its own background thread, to the
 * FileSystemWatch base by calling FireEvent for existing files whose change type is in the filter.
 * Created, Changed and Deleted notifications share one handler that tests the notification's own
 * change type against the filter. Both handlers hold the instance lock while checking and firing.
 */
namespace Velderen.Common.FileSystem
{
    using System.IO;

    public class Win32FileSystemWatch : FileSystemWatch
    {
        private readonly FileSystemWatcherEx fsw;
        
        private System.IO.WatcherChangeTypes eventFilter;
        private int timeout;
        private bool waitsForUnlockedFile;

        internal Win32FileSystemWatch(string folder, string filter, bool includeSubdirectories, System.IO.WatcherChangeTypes eventFilter,
            bool waitsForUnlockedFile, int timeout)
        {
            fsw = new FileSystemWatcherEx(folder, filter);
            // Set before enabling, so the setter's restart logic finds the watcher disabled and
            // only stores the value.
            fsw.IncludeSubdirectories = includeSubdirectories;
            
            fsw.Changed += new System.IO.FileSystemEventHandler(OnFileChanged);
            fsw.Renamed += new System.IO.RenamedEventHandler(OnFileRenamed);
            fsw.Created += new System.IO.FileSystemEventHandler(OnFileChanged);
            fsw.Deleted += new System.IO.FileSystemEventHandler(OnFileChanged);

            //NOTE: in linux, Renamed event is fired as created and deleted events
            //so, to handle renamed if platform is not nt, we set created filter too
            if (((eventFilter & System.IO.WatcherChangeTypes.Renamed) != 0) && ((eventFilter & System.IO.WatcherChangeTypes.Created) == 0))
            {
                // For example, a filter of Renamed alone becomes Renamed | Created.
                eventFilter |= System.IO.WatcherChangeTypes.Created;
                Logging.Logger.WriteWarning("Platform {0} implements renamed event differently. Added [Created] event to handle [Renamed] correctly.", System.Environment.OSVersion.Platform);
            }

            this.eventFilter = eventFilter;
            this.waitsForUnlockedFile = waitsForUnlockedFile;
            this.timeout = timeout;
        }

        public override string Folder
        {
            get
            {
                if (fsw != null)
                    return fsw.Path;
                else
                    return string.Empty;
            }
        }

        public override string Filter
        {
            get
            {
                if (fsw != null)
                    return fsw.Filter;
                else
                    return string.Empty;
            }
        }

        protected override void Start()
        {
            // Enabling FileSystemWatcherEx snapshots the folder and starts its watch thread;
            // disabling joins that thread and clears the snapshot.
            if (fsw != null)
                fsw.EnableRaisingEvents = true;
        }

        protected override void Stop()
        {
            if (fsw != null)
                fsw.EnableRaisingEvents = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (fsw != null)
                fsw.Dispose();
        }

        private void OnFileRenamed(object sender, System.IO.RenamedEventArgs e)
        {
            Logging.Logger.Write(string.Format("File {0} was renamed to {1}", e.OldFullPath, e.FullPath));
            lock (this)
            {
                // A rename is passed on only for an existing file, with the same unlock wait as
                // the other changes.
                if (File.Exists(e.FullPath) &&
                    ((this.eventFilter & System.IO.WatcherChangeTypes.Renamed) != 0) &&
                    (!this.waitsForUnlockedFile || !FileSystemHelper.IsFileLocked(e.FullPath, timeout)))
                {
                    FireEvent(e.FullPath);
                }
            }
        }

        private void OnFileChanged(object sender, System.IO.FileSystemEventArgs e)
        {
            Logging.Logger.Write(string.Format("File {0} changed: {1}",e.FullPath, e.ChangeType));
            lock (this)
            {
                // FileSystemWatcherEx reports a newly seen file as Created | Renamed, so it passes
                // when either flag is in the filter. File.Exists also drops directories and any
                // path removed before this runs, which includes Deleted notifications.
                if (File.Exists(e.FullPath) &&
                    ((this.eventFilter & e.ChangeType) != 0) &&
                    (!this.waitsForUnlockedFile || !FileSystemHelper.IsFileLocked(e.FullPath, timeout)))
                {
                    FireEvent(e.FullPath);
                }
            }
        }
    }
}
