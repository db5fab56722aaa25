using System;

namespace Velderen.Common.FileSystem
{
    /// <summary>
    /// Each call carries one filter value, the same shape as UpdateFileInfos, which handles only
    /// FileName, Size or LastWrite on a single call.
    /// </summary>
    internal delegate void ChangesHandler(System.IO.NotifyFilters filters);

    /// <summary>
    /// Listens to the file system change notifications and raises events when a directory, or file in a directory, changes.
    /// </summary>
    /// <remarks>
    /// 
    /// <para>This is a custom implementation of <see cref="System.IO.FileSystemWatcher"/> since it lacks many features and is 
    /// often not reliable.
    /// To listen to file system events, pass the path and the filter to the constructor and set the
    /// <see cref="EnableRaisingEvents"/> property to true.</para>
    /// 
    /// <para>Depending on the notifications you want to watch, pass a combination of the
    /// <see cref="System.IO.NotifyFilters"></see> values to the constructor; otherwise file name, size and last write
    /// changes are watched.
    /// Pass an appropriate filter if you want to watch files based on filter criteria.
    /// </para>
    /// 
    /// <para>You can watch for changes in files and directories by handling 
    /// the <see cref="Changed"/>, <see cref="Created"/> or <see cref="Deleted"/>
    /// event handlers. The event handler receives an  
    /// instance of <see cref="System.IO.FileSystemEventArgs"/> that contains the type of change  
    /// that occurred ? <see cref="System.IO.FileSystemEventArgs.ChangeType"></see>, the path of the 
    /// directory where the change occurred ? <see cref="System.IO.FileSystemEventArgs.FullPath"></see>, 
    /// and the name of the file or directory that changed ? <see cref="System.IO.FileSystemEventArgs.Name"></see>.</para>
    /// </remarks>
    /// <exception cref="ArgumentNullException">The <see cref="Path"></see> property is set to 
    /// <see langword="null"/> (Nothing in Visual Basic) 
    /// -- or --
    /// The <see cref="Filter"></see> property is set to 
    /// <see langword="null"/> (Nothing in Visual Basic).
    /// </exception>
    /// <exception cref="ArgumentException">The <see cref="Path"></see> property is set to an empty string ("") or does
    /// not exist.</exception>
    /// <exception cref="System.IO.PathTooLongException">The <see cref="Path"></see> property is too long.</exception>
    /// <seealso cref="System.IO.FileSystemWatcher"></seealso>
    public class FileSystemWatcherEx : System.ComponentModel.Component, System.ComponentModel.ISupportInitialize
    {
        private bool enabled = false;
        private bool initializing = false;
        private string directory;
        private bool disposed = false;
        private System.IO.NotifyFilters notifyFilters;
        private const System.IO.NotifyFilters defaultFilters = System.IO.NotifyFilters.Size | System.IO.NotifyFilters.FileName | System.IO.NotifyFilters.LastWrite;
        private string filter;
        private bool includeSubdirectories = false;
        private bool stopListening;
        private System.ComponentModel.ISynchronizeInvoke synchronizingObject;
        private System.Threading.Thread watchThread;
        private System.Threading.ManualResetEvent endEvent;
        internal const int MAX_DIRECTORY_PATH = 248;
        /// <summary>
        /// Maps a full path to a snapshot of that entry. A null value marks a name added by a
        /// FileName scan that has no snapshot yet, so the next Size or LastWrite scan always
        /// reports it as changed.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, System.IO.FileInfo> cacheFile;

        /// <summary>Occurs when a file or directory in the specified <see cref="Path"/> is 
        /// changed.</summary>
        public event System.IO.FileSystemEventHandler Changed;
        /// <summary>Occurs when a new file or directory is detected in specified path.</summary>
        public event System.IO.FileSystemEventHandler Created;
        /// <summary>Occurs when a file or directory in the specified <see cref="Path"/> is 
        /// deleted.</summary>
        public event System.IO.FileSystemEventHandler Deleted;
        /// <summary>Occurs when an error occurs trying to check files and directory. For example, a 
        /// changed file is not found in the cache.</summary>
        public event System.IO.ErrorEventHandler Error;
        /// <summary>Occurs when a file or directory in the specified <see cref="Path"/> is 
        /// renamed.</summary>
        public event System.IO.RenamedEventHandler Renamed;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemWatcherEx"/> class and sets 
        /// the <see cref="Path"></see> property with the parameter.
        /// The <see cref="Filter"/> property is set to "*.*" by default.
        /// </summary>
        /// <param name="path">The directory to watch.</param>
        /// <exception cref="ArgumentNullException">The <see cref="Path"></see> property is set to 
        /// <see langword="null"/> (Nothing in Visual Basic).</exception>
        /// <exception cref="ArgumentException">The <see cref="Path"></see> property is set to an 
        /// empty string ("") -or- specified directory does not exist.</exception>
        /// <exception cref="System.IO.PathTooLongException">The <see cref="Path"></see> property is too long.</exception>
        /// <exception cref="System.Security.SecurityException">The caller does not have the required permission for specified directory.</exception>
        public FileSystemWatcherEx(string path)
            : this(path, "*.*", defaultFilters)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemWatcherEx"/> class, and sets the
        /// <see cref="Path"></see> and <see cref="Filter"></see> properties with the 
        /// parameters.
        /// </summary>
        /// <param name="path">The directory to watch.</param>
        /// <param name="filter">The filter string used to determine what files are monitored.</param>
        /// <exception cref="ArgumentNullException">The <see cref="Path"></see> property is set to 
        /// <see langword="null"/> (Nothing in Visual Basic) 
        /// -- or --
        /// The <see cref="Filter"></see> property is set to 
        /// <see langword="null"/> (Nothing in Visual Basic).</exception>
        /// <exception cref="ArgumentException">The <see cref="Path"></see> property is set to an 
        /// empty string ("") -or- the indicated directory does not exist.
        /// </exception>
        /// <exception cref="System.IO.PathTooLongException">The <see cref="Path"></see> property is too long.</exception>
        /// <exception cref="System.Security.SecurityException">The caller does not have the required permission for specified directory.</exception>
        public FileSystemWatcherEx(string path, string filter)
            : this(path, filter, defaultFilters)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemWatcherEx"/> class, and sets the
        /// <see cref="Path"></see> and <see cref="Filter"></see> properties with the 
        /// parameters.
        /// </summary>
        /// <param name="path">The directory to watch.</param>
        /// <param name="filter">The filter string used to determine what files are monitored.</param>
        /// <param name="notifyFilters">Used to watch the kind of changes in files and directories. "FileName | Size | LastWrite" is the default.</param>
        /// <exception cref="ArgumentNullException">The <see cref="Path"></see> property is set to 
        /// <see langword="null"/> (Nothing in Visual Basic) 
        /// -- or --
        /// The <see cref="Filter"></see> property is set to 
        /// <see langword="null"/> (Nothing in Visual Basic).</exception>
        /// <exception cref="ArgumentException">The <see cref="Path"></see> property is set to an 
        /// empty string ("") -or- the indicated directory does not exist.
        /// </exception>
        /// <exception cref="System.IO.PathTooLongException">The <see cref="Path"></see> property is too long.</exception>
        /// <exception cref="System.Security.SecurityException">The caller does not have the required permission for specified directory.</exception>
        public FileSystemWatcherEx(string path, string filter, System.IO.NotifyFilters notifyFilters)
        {
            // Only the FileName, Size and LastWrite bits are acted on by the watch thread. Any
            // other bits are stored but ignored.
            this.notifyFilters = notifyFilters;
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }
            //We must check MAX_PATH and 8.3 directories convention
            if (path.Length > 260)
            {
                throw new System.IO.PathTooLongException("Path is too long");
            }
            // Existence is checked only here. If the directory disappears later,
            // StartRaisingEvents throws from its listing, and the watch thread's scans only log
            // the error.
            if (path.Length == 0 || !System.IO.Directory.Exists(path))
            {
                throw new ArgumentException(string.Format("InvalidDirName {0}", path));
            }

            directory = path;
            this.filter = filter;
            // The cache stays empty until raising starts. StartRaisingEvents fills it and
            // StopRaisingEvents clears it.
            cacheFile = new System.Collections.Generic.Dictionary<string, System.IO.FileInfo>();
        }


        /// <summary>
        /// Gets or sets the object used to marshal the event handler calls issued as a
        /// result of a directory change.
        /// </summary>
        /// <value>
        /// The <see cref="SynchronizingObject"/> used to marshal event handler calls that are
        /// issued when a directory change is detected.
        /// </value>
        public System.ComponentModel.ISynchronizeInvoke SynchronizingObject
        {
            get
            {
                // In the designer, when no object is set, the root component is adopted if it
                // implements ISynchronizeInvoke, so handlers are marshalled to its thread.
                if ((this.synchronizingObject == null) && DesignMode)
                {
                    System.ComponentModel.Design.IDesignerHost host = (System.ComponentModel.Design.IDesignerHost)GetService(typeof(System.ComponentModel.Design.IDesignerHost));
                    if (host != null)
                    {
                        object baseComponent = host.RootComponent;
                        if ((baseComponent != null) && (baseComponent is System.ComponentModel.ISynchronizeInvoke))
                            this.synchronizingObject = (System.ComponentModel.ISynchronizeInvoke)baseComponent;
                    }
                }
                return this.synchronizingObject;
            }
            set
            {
                this.synchronizingObject = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether subdirectories within the specified path should
        /// be monitored.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if you want to monitor subdirectories; otherwise, 
        /// <see langword="false"/>. The default is <see langword="false"/></value>
        /// <seealso cref="Path"></seealso>
        /// <remarks>Changing this value restarts the monitoring if it is enabled.
        /// </remarks>
        public bool IncludeSubdirectories
        {
            get
            {
                return this.includeSubdirectories;
            }
            set
            {
                // Only a real change of value restarts. A restart rebuilds the cache from a fresh
                // listing, so changes made while stopped are not reported.
                if (this.includeSubdirectories != value)
                {
                    this.includeSubdirectories = value;
                    this.Restart();
                }
            }
        }

        /// <summary>
        /// Gets the path of the directory to watch.
        /// </summary>
        public string Path
        {
            get
            {
                return this.directory;
            }
        }

        /// <summary>
        /// Gets the filter string, used to determine what files are monitored
        /// in a directory.
        /// </summary>
        /// <value>The filter string.</value>
        public string Filter
        {
            get
            {
                return this.filter;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this watcher is enabled.
        /// </summary>
        /// <value>
        /// <para><see langword="true" /> if this instance is enabled; otherwise, <see langword="false" />.</para>
        /// <para>By default is <see langword="false"/></para>
        /// </value>
        /// <remarks>Useful to know if monitoring is occouring.</remarks>
        public bool EnableRaisingEvents
        {
            get
            {
                return this.enabled;
            }
            set
            {
                if (value != this.enabled)
                {
                    this.enabled = value;
                    // During BeginInit/EndInit, or in design mode, only the flag is stored.
                    // EndInit starts the thread if the flag is still set.
                    if (!IsSuspended())
                    {
                        if (this.enabled)
                            StartRaisingEvents();
                        else
                            StopRaisingEvents();
                    }
                }
            }
        }

        /// <summary>Begins the initialization of a watcher used on a form or used by another
        /// component. The initialization occurs at run-time.</summary>
        /// <remarks>Called to begin the initialization of watcher that you're using
        /// on a form or by another component. Prevents the <see cref="FileSystemWatcherEx"/> from handling
        /// events until <see cref="EndInit"/> is called..
        /// </remarks>
        public void BeginInit()
        {
            // StopRaisingEvents always clears the enabled flag. The value is saved and restored
            // here so that EndInit can resume a watcher that was running.
            bool wasEnabled = this.enabled;
            StopRaisingEvents();
            this.enabled = wasEnabled;
            this.initializing = true;
        }

        /// <summary>
        /// Ends the initialization of a watcher used on a form or used by another
        /// component. The initialization occurs at run-time.
        /// </summary>
        public void EndInit()
        {
            this.initializing = false;
            if (this.directory.Length > 0 && this.enabled)
                StartRaisingEvents();
        }

        #region Dispose

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="System.ComponentModel.Component"></see>
        /// and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; 
        /// <see langword="false"/> to release only unmanaged resources.</param>
        /// <seealso cref="System.ComponentModel.Component.Dispose(bool)"></seealso>
        /// <filterpriority>2</filterpriority>
        protected override void Dispose(bool disposing)
        {
            // On the finalizer path the thread is not joined. Only the stop flag is set, and the
            // loop reads it after its next wait returns.
            if (disposing)
            {
                StopRaisingEvents();
            }
            else
            {
                stopListening = true;
            }
            this.disposed = true;
            base.Dispose(disposing);
        }


        #endregion Dispose
        #region Start-Stop events
        /// <summary>
        /// The cache is loaded before the thread starts, so the first notification is compared
        /// against a full snapshot. A missing directory throws here, on the caller's thread.
        /// </summary>
        private void StartRaisingEvents()
        {
            if (this.disposed)
                throw new ObjectDisposedException(this.GetType().Name);

            InitializeCacheFile();

            stopListening = false;
            endEvent = new System.Threading.ManualResetEvent(false);
            watchThread = new System.Threading.Thread(this.WaitThread);
            // As a background thread it does not keep the process alive. It must still be stopped
            // through StopRaisingEvents so its handles are closed.
            watchThread.IsBackground = true;
            watchThread.Priority = System.Threading.ThreadPriority.BelowNormal;
            watchThread.Start();
        }

        /// <summary>
        /// Setting endEvent wakes WaitAny. Join then waits for the thread to leave before the cache
        /// is cleared, so no scan runs against an emptied cache.
        /// </summary>
        private void StopRaisingEvents()
        {
            stopListening = true;
            if (endEvent != null)
                endEvent.Set();
            if (watchThread != null && watchThread != System.Threading.Thread.CurrentThread)
                watchThread.Join();
            this.enabled = false;
            this.cacheFile.Clear();
        }

        private void Restart()
        {
            if (!IsSuspended() && this.enabled)
            {
                StopRaisingEvents();
                StartRaisingEvents();
            }
        }

        /// <summary>
        /// Suspended means inside BeginInit/EndInit or hosted in a designer. While suspended,
        /// enable and restart requests only change flags.
        /// </summary>
        private bool IsSuspended()
        {
            return this.initializing || this.DesignMode;
        }
        #endregion

        /// <summary>
        /// The watch thread waits on one ChangeEvent per watched filter plus the end event.
        /// ArrayList.ToArray(typeof(WaitHandle)) requires each ChangeEvent to be a WaitHandle.
        /// </summary>
        private void WaitThread()
        {
            try
            {
                System.Collections.ArrayList waitHandles = new System.Collections.ArrayList();

                if (System.IO.NotifyFilters.FileName == (this.notifyFilters & System.IO.NotifyFilters.FileName))
                {
                    ChangeEvent c = new ChangeEvent(this.directory, this.includeSubdirectories, System.IO.NotifyFilters.FileName);
                    waitHandles.Add(c);
                }

                if (System.IO.NotifyFilters.Size == (this.notifyFilters & System.IO.NotifyFilters.Size))
                {
                    ChangeEvent c = new ChangeEvent(this.directory, this.includeSubdirectories, System.IO.NotifyFilters.Size);
                    waitHandles.Add(c);
                }

                if (System.IO.NotifyFilters.LastWrite == (this.notifyFilters & System.IO.NotifyFilters.LastWrite))
                {
                    ChangeEvent c = new ChangeEvent(this.directory, this.includeSubdirectories, System.IO.NotifyFilters.LastWrite);
                    waitHandles.Add(c);
                }

                // With none of the three filters set, the end event is not added and the thread
                // returns at once, raising nothing.
                if (waitHandles.Count > 0)
                    waitHandles.Add(endEvent);

                if (waitHandles.Count > 0)
                {
                    System.Threading.WaitHandle[] waitList = (System.Threading.WaitHandle[])waitHandles.ToArray(typeof(System.Threading.WaitHandle));
                    do
                    {
                        // WaitAny returns the lowest signalled index. The order FileName, Size,
                        // LastWrite, end therefore lets pending changes be handled before a stop
                        // request.
                        int index = System.Threading.WaitHandle.WaitAny(waitList);
                        // An out-of-range index is only logged, and the loop waits again.
                        if (waitList.Length <= index)// Workaround problem w/ networked directories
                        {
                            Velderen.Common.Logging.Logger.WriteWarning("Attenzione, index waitHandle {0} > numero waitList.Count {1}.", index, waitList.Length);
                        }
                        else
                        {
                            // waitList and waitHandles hold the same items in the same order, so
                            // the index selects the matching entry. Only the end event is not a
                            // ChangeEvent.
                            if (waitHandles[index] is ChangeEvent)
                                ((ChangeEvent)waitHandles[index]).Next(this.UpdateFileInfos);
                            else
                                break;
                        }
                    }
                    while (!stopListening);

                    // This is reached both on the end event and when stopListening is set.
                    for (int i = 0; i < waitHandles.Count; i++)
                    {
                        if (waitHandles[i] is ChangeEvent)
                            ((ChangeEvent)waitHandles[i]).Close();
                    }

                }
            }
            catch (Exception ex)
            {
                // An exception ends the thread after logging. No Error event is raised, and
                // EnableRaisingEvents stays true.
                Common.Logging.Logger.WriteError(ex);
            }
        }


        /// <summary>
        /// Lists the top level, and every subdirectory when IncludeSubdirectories is set, with
        /// directories that match the filter included. Keys are full paths, the same form the
        /// scans compare against.
        /// </summary>
        private void InitializeCacheFile()
        {
            System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(this.directory);

            System.IO.FileSystemInfo[] files = directoryInfo.GetFileSystemInfos(this.filter, this.includeSubdirectories ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly);
            lock (this.cacheFile)
            {
                this.cacheFile.Clear();
                foreach (System.IO.FileSystemInfo file in files)
                {
                    System.IO.FileInfo snapshot = new System.IO.FileInfo(file.FullName);
                    snapshot.Refresh();
                    this.cacheFile.Add(file.FullName, snapshot);
                }
            }
        }

        #region UpdateFileInfos
        /// <summary>
        /// If a file is overwritten by another one, this function does not deal with it cause the delete method is called
        /// right after a create one, so in this point of the code the delete file (that has already been overwritten)
        /// will be deleted in the cache, even if is there 
        /// </summary>
        /// <param name="filters"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        internal void UpdateFileInfos(System.IO.NotifyFilters filters)
        {
            try
            {
                System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(this.directory);

                //retrieve the original path for the folder in which we are looking for the files
                System.IO.FileSystemInfo[] files = directoryInfo.GetFileSystemInfos(this.filter, this.includeSubdirectories ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly);

                // New names are added with a null snapshot and raised as Created. Cached paths
                // that neither File.Exists nor Directory.Exists confirms are removed and raised
                // as Deleted.
                if (filters == System.IO.NotifyFilters.FileName)
                {
                    //NEW or DELETE
                    foreach (System.IO.FileSystemInfo file in files)
                    {
                        if (!cacheFile.ContainsKey(file.FullName))
                        {
                            System.IO.FileSystemEventArgs e = AddFileInCache(file.FullName);
                            this.OnCreated(e);
                        }
                    }
                    // The keys are copied first, because removing from the dictionary while
                    // enumerating Keys throws InvalidOperationException.
                    string[] cacheFiles = new string[cacheFile.Keys.Count];
                    this.cacheFile.Keys.CopyTo(cacheFiles, 0);
                    foreach (string file in cacheFiles)
                    {
                        if (!System.IO.File.Exists(file) && !System.IO.Directory.Exists(file))
                        {
                            System.IO.FileSystemEventArgs e = this.DeleteFromCache(file);
                            this.OnDeleted(e);
                        }
                    }
                }
                else if (filters == System.IO.NotifyFilters.Size)
                {
                    //FileSize
                    foreach (System.IO.FileSystemInfo file in files)
                    {
                        if (file is System.IO.DirectoryInfo)
                            continue;
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(file.FullName);
                        // A name that no FileName scan has added yet raises Error instead of
                        // Created. This happens when Size is watched without FileName.
                        if (!this.cacheFile.ContainsKey(file.FullName))
                        {
                            System.IO.ErrorEventArgs e = new System.IO.ErrorEventArgs(new System.Collections.Generic.KeyNotFoundException(string.Format("File {0} is not in the cache. Unable to notify.", file.FullName)));
                            this.OnError(e);
                        }
                        else
                        {
                            // A null snapshot always counts as changed. For example, a new 0-byte
                            // file gets null from the FileName scan, and the next Size scan raises
                            // Changed and stores its first snapshot.
                            if (cacheFile[file.FullName] == null
                                || cacheFile[file.FullName].Length != fileInfo.Length)
                            {
                                System.IO.FileSystemEventArgs e = this.UpdateCache(fileInfo.FullName);
                                this.OnChanged(e);
                            }
                        }
                    }
                }
                else if (filters == System.IO.NotifyFilters.LastWrite)
                {
                    // Same rules as the Size branch, comparing LastWriteTime instead of Length.
                    foreach (System.IO.FileSystemInfo file in files)
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(file.FullName);
                        //LastWriteTime
                        if (!this.cacheFile.ContainsKey(file.FullName))
                        {
                            System.IO.ErrorEventArgs e = new System.IO.ErrorEventArgs(new System.Collections.Generic.KeyNotFoundException(string.Format("File {0} is not in the cache. Unable to notify.", file.FullName)));
                            this.OnError(e);
                        }
                        else if (cacheFile[file.FullName] == null
                            || cacheFile[file.FullName].LastWriteTime != fileInfo.LastWriteTime)
                        {
                            System.IO.FileSystemEventArgs e = this.UpdateCache(fileInfo.FullName);
                            this.OnChanged(e);
                        }
                    }
                }
                else
                {
                    // Any other value, including a combination of flags, is reported through Error
                    // rather than thrown.
                    System.IO.ErrorEventArgs e = new System.IO.ErrorEventArgs(new NotSupportedException(string.Format("Filter {0} is not supported!", filters)));
                    this.OnError(e);
                }
            }
            catch (Exception ex)
            {
                // Listing or handler failures are only logged. The Error event is not raised for
                // them.
                Common.Logging.Logger.WriteError(ex);
            }

        }
        #endregion

        #region cache for performance
        private System.IO.FileSystemEventArgs AddFileInCache(string fullFileName)
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(fullFileName);
            // The change type combines Created and Renamed because a scan cannot tell a new file
            // from a rename target. The stored null defers the snapshot.
            System.IO.FileSystemEventArgs e = new System.IO.FileSystemEventArgs(System.IO.WatcherChangeTypes.Created | System.IO.WatcherChangeTypes.Renamed, fileInfo.DirectoryName, fileInfo.Name);
            this.cacheFile.Add(fileInfo.FullName, null);
            return e;
        }

        private System.IO.FileSystemEventArgs UpdateCache(string fullFileName)
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(fullFileName);
            System.IO.FileSystemEventArgs e = new System.IO.FileSystemEventArgs(System.IO.WatcherChangeTypes.Changed, fileInfo.DirectoryName, fileInfo.Name);

            fileInfo.Refresh();
            this.cacheFile[fileInfo.FullName]= fileInfo;
            return e;
        }

        /// <summary>
        /// The FileInfo only splits the path into directory and name for the event; the file is
        /// already gone.
        /// </summary>
        private System.IO.FileSystemEventArgs DeleteFromCache(string fullFileName)
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(fullFileName);
            System.IO.FileSystemEventArgs e = new System.IO.FileSystemEventArgs(System.IO.WatcherChangeTypes.Deleted, fileInfo.DirectoryName, fileInfo.Name);
            this.cacheFile.Remove(fullFileName);
            return e;
        }
        #endregion cache for performance


        #region OnEvent

        /// <summary>
        /// Raises the <see cref="Changed"/> event.
        /// </summary>
        /// <param name="args">The <see cref="System.IO.FileSystemEventArgs"/> instance containing the event data.</param>
        protected void OnChanged(System.IO.FileSystemEventArgs args)
        {
            // Copying the delegate keeps a concurrent unsubscribe from nulling it between the
            // check and the call. BeginInvoke queues the handler without waiting; otherwise it
            // runs on the watch thread. The other On* methods follow the same rules.
            System.IO.FileSystemEventHandler eventHandler = Changed;
            if (eventHandler != null)
            {
                if ((this.SynchronizingObject != null) && this.SynchronizingObject.InvokeRequired)
                    this.SynchronizingObject.BeginInvoke(eventHandler, new object[] { this, args });
                else
                    eventHandler(this, args);
            }
        }

        /// <summary>
        /// Raises the <see cref="Created"/> event.
        /// </summary>
        /// <param name="args">The <see cref="System.IO.FileSystemEventArgs"/> instance containing the event data.</param>
        protected void OnCreated(System.IO.FileSystemEventArgs args)
        {
            System.IO.FileSystemEventHandler eventHandler = Created;
            if (eventHandler != null)
            {
                if ((this.SynchronizingObject != null) && this.SynchronizingObject.InvokeRequired)
                    this.SynchronizingObject.BeginInvoke(eventHandler, new object[] { this, args });
                else
                    eventHandler(this, args);
            }
        }

        /// <summary>
        /// Raises the <see cref="Deleted"/> event.
        /// </summary>
        /// <param name="args">The <see cref="System.IO.FileSystemEventArgs"/> instance containing the event data.</param>
        protected void OnDeleted(System.IO.FileSystemEventArgs args)
        {
            System.IO.FileSystemEventHandler eventHandler = Deleted;
            if (eventHandler != null)
            {
                if ((this.SynchronizingObject != null) && this.SynchronizingObject.InvokeRequired)
                    this.SynchronizingObject.BeginInvoke(eventHandler, new object[] { this, args });
                else
                    eventHandler(this, args);
            }
        }

        /// <summary>
        /// Raises the <see cref="Renamed"/> event.
        /// </summary>
        /// <param name="args">The <see cref="System.IO.RenamedEventArgs"/> instance containing the event data.</param>
        protected void OnRenamed(System.IO.RenamedEventArgs args)
        {
            System.IO.RenamedEventHandler eventHandler = Renamed;
            if (eventHandler != null)
            {
                if ((this.SynchronizingObject != null) && this.SynchronizingObject.InvokeRequired)
                    this.SynchronizingObject.BeginInvoke(eventHandler, new object[] { this, args });
                else
                    eventHandler(this, args);
            }
        }

        /// <summary>
        /// Raises the <see cref="Error"/> event.
        /// </summary>
        /// <param name="args">The <see cref="System.IO.ErrorEventArgs"/> instance containing the event data.</param>
        protected void OnError(System.IO.ErrorEventArgs args)
        {
            System.IO.ErrorEventHandler eventHandler = Error;
            if (eventHandler != null)
            {
                if ((this.SynchronizingObject != null) && this.SynchronizingObject.InvokeRequired)
                    this.SynchronizingObject.BeginInvoke(eventHandler, new object[] { this, args });
                else
                    eventHandler(this, args);
            }
        }
        #endregion
    }
}
