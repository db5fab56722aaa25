/*
 * Turns System.IO.FileSystemWatcher notifications into FireEvent calls, filtered by the requested
 * change types and, optionally, by whether the file is still locked. A dictionary from full path
 * to FileInfo snapshot remembers the size and last write time last reported, so repeated Changed
 * notifications for an unchanged file are dropped. Start enables the underlying watcher and then
 * lists existing files into the cache with no snapshot; Stop disables it and empties the cache.
 * Every handler and cache method is synchronized on the instance, so the watcher's thread-pool
 * callbacks run one at a time against the cache.
 */
namespace Velderen.Common.FileSystem
{
    using System.Collections.Generic;
    using System.IO;

    public class NTFSFileSystemWatch : FileSystemWatch
    {
        private readonly System.IO.FileSystemWatcher fsw;
        private System.IO.WatcherChangeTypes eventFilter;
        private int timeout;
        private bool waitsForUnlockedFile;
        /// <summary>
        /// Maps each full path to its last reported snapshot. A null value marks a file listed by
        /// InitializeCache whose first change has not yet been seen.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, System.IO.FileInfo> cache = null;

        internal NTFSFileSystemWatch(string folder, string filter, bool includeSubdirectories, System.IO.WatcherChangeTypes eventFilter,
            bool waitsForUnlockedFile, int timeout)
        {
            fsw = new System.IO.FileSystemWatcher(folder, filter);

            fsw.IncludeSubdirectories = includeSubdirectories;
            fsw.Created += new System.IO.FileSystemEventHandler(this.OnFileCreated);
            fsw.Changed += new System.IO.FileSystemEventHandler(this.OnFileChanged);
            fsw.Renamed += new System.IO.RenamedEventHandler(this.OnFileRenamed);
            fsw.Deleted += new System.IO.FileSystemEventHandler(this.OnFileDeleted);

            cache = new System.Collections.Generic.Dictionary<string, System.IO.FileInfo>();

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
            if (fsw != null)
            {
                fsw.EnableRaisingEvents = true;
                // The scan runs after events are enabled; because the scan and the handlers share
                // the instance lock, they never run at the same time.
                InitializeCache();
            }
                
        }

        protected override void Stop()
        {
            if (fsw != null)
            {
                fsw.EnableRaisingEvents = false;
                ClearCache();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (fsw != null)
                fsw.Dispose();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void InitializeCache()
        {
            cache.Clear();
            System.IO.SearchOption recursiveSearchOption = System.IO.SearchOption.TopDirectoryOnly;
            if (fsw.IncludeSubdirectories)
                recursiveSearchOption = System.IO.SearchOption.AllDirectories;

            // Directory.GetFiles lists only files, so directories are never cached here.
            string[] files = System.IO.Directory.GetFiles(fsw.Path, fsw.Filter, recursiveSearchOption);
            foreach (string file in files)
            {
                cache.Add(file, null);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void ClearCache()
        {
            cache.Clear();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void OnFileCreated(object sender, System.IO.FileSystemEventArgs e)
        {
            // Ignores directories, and files that are already gone by the time the handler runs.
            if (!System.IO.File.Exists(e.FullPath))
                return;

            try
            {
                // A path already in the cache fires nothing, so a second Created for the same file
                // is dropped.
                if (!cache.ContainsKey(e.FullPath))
                {
                    FileInfo fileInfo = new FileInfo(e.FullPath);
                    // Reading Length makes FileInfo load its state now. The snapshot therefore
                    // keeps this size and time for later comparison in OnFileChanged, rather than
                    // loading them when first compared.
                    long filesize = fileInfo.Length;
                    this.cache.Add(e.FullPath, fileInfo);
                    // The event fires only if Created is in the filter and, when
                    // waitsForUnlockedFile is set, IsFileLocked(path, timeout) returns false. The
                    // cache entry is kept either way.
                    if (((this.eventFilter & System.IO.WatcherChangeTypes.Created) == System.IO.WatcherChangeTypes.Created) &&
                        (!this.waitsForUnlockedFile || !FileSystemHelper.IsFileLocked(e.FullPath, timeout)))
                    {
                        Logging.Logger.Write("Firing event [FileCreated] for {0}", e.FullPath);
                        this.FireEvent(e.FullPath);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logging.Logger.WriteError("Cannot fire [FileCreated] event for {0}. An exception was caught: {1} {2}",
                    e.FullPath, ex.Message, ex.StackTrace);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void OnFileRenamed(object sender, System.IO.RenamedEventArgs e)
        {
            try
            {
                // The old entry is removed only if the old name matched the filter. The new name
                // is cached and reported only if it matches and the file exists.
                if(MatchPattern(fsw.Filter, e.OldFullPath))
                {
                    this.cache.Remove(e.OldFullPath);
                }
                if(MatchPattern(fsw.Filter, e.FullPath) && File.Exists(e.FullPath))
                {
                    FileInfo fileInfo = new FileInfo(e.FullPath);
                    long filesize = fileInfo.Length;
                    // A file renamed over a cached one (an editor's save) replaces its entry.
                    this.cache[e.FullPath] = fileInfo;
                    if (((this.eventFilter & System.IO.WatcherChangeTypes.Renamed) == System.IO.WatcherChangeTypes.Renamed) &&
                        (!this.waitsForUnlockedFile || !FileSystemHelper.IsFileLocked(e.FullPath, timeout)))
                    {
                        Logging.Logger.Write("Firing event [FileRenamed] for {0}", e.FullPath);
                        this.FireEvent(e.FullPath);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logging.Logger.WriteError("Cannot fire [FileRenamed] event for {0}. An exception was caught: {1} {2}",
                    e.FullPath, ex.Message, ex.StackTrace);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void OnFileChanged(object sender, System.IO.FileSystemEventArgs e)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(e.FullPath);
                if (fileInfo.Exists)
                {
                    long filesize = fileInfo.Length;
                    // For example, a file cached at 100 bytes that still has 100 bytes and the
                    // same last write time is skipped. A null snapshot from the start-up scan
                    // always falls through and fires once. A path not in the cache makes this
                    // indexer throw KeyNotFoundException, which the catch below logs.
                    if(cache[e.FullPath] != null &&
                        cache[e.FullPath].Length == fileInfo.Length && cache[e.FullPath].LastWriteTime == fileInfo.LastWriteTime)
                    {
                        return;
                    }
                    // The new snapshot is stored before filtering, so a change suppressed by the
                    // filter or a lock is not reported later for the same size and time.
                    cache[e.FullPath] = fileInfo;
                    if (((this.eventFilter & System.IO.WatcherChangeTypes.Changed) == System.IO.WatcherChangeTypes.Changed) &&
                            (!this.waitsForUnlockedFile || !FileSystemHelper.IsFileLocked(e.FullPath, timeout)))
                    {
                        Logging.Logger.Write("Firing event [FileChanged] for {0}", e.FullPath);
                        this.FireEvent(e.FullPath);
                    }
                }
                else if(cache.ContainsKey(e.FullPath))
                {
                    // A Changed notification for a path that no longer exists only drops it from
                    // the cache, without firing.
                    cache.Remove(e.FullPath);
                }
            }
            catch (System.Exception ex)
            {
                Logging.Logger.WriteError("Cannot fire [FileChanged] event for {0}. An exception was caught: {1} {2}", 
                    e.FullPath, ex.Message, ex.StackTrace);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void OnFileDeleted(object sender, System.IO.FileSystemEventArgs e)
        {
            try
            {
                // Deletion needs no existence or lock check, and the path is removed whether or
                // not it was cached.
                this.cache.Remove(e.FullPath);
                if ((this.eventFilter & System.IO.WatcherChangeTypes.Deleted) == System.IO.WatcherChangeTypes.Deleted)
                {
                    Logging.Logger.Write("Firing event [FileDeleted] for {0}", e.FullPath);
                    this.FireEvent(e.FullPath);
                }
            }
            catch (System.Exception ex)
            {
                Logging.Logger.WriteError("Cannot fire [FileDeleted] event for {0}. An exception was caught: {1} {2}",
                    e.FullPath, ex.Message, ex.StackTrace);
            }
        }
    }
}
