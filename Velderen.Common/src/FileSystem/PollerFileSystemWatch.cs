/*
 * Detects files that newly appear in a folder by listing it again and again. Start primes a set of
 * known paths with the current listing and launches a background thread. Each pass lists again,
 * calls FireEvent for every path not in the set, then replaces the set with that listing. Stop
 * raises a flag that the thread checks after each sleep, waits for the thread, and empties the
 * set. The set is shared between the caller's thread and the polling thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Velderen.Common.Logging;

namespace Velderen.Common.FileSystem
{
    public class PollerFileSystemWatch : FileSystemWatch
    {
        /// <summary>
        /// Milliseconds slept between polling passes; also used when a zero interval is passed in.
        /// </summary>
        private const int POLLING_INTERVAL_DEFAULT = 50;
        /// <summary>
        /// Milliseconds the polling thread backs off after a failed pass, such as a listing of a
        /// missing folder, before its normal sleep.
        /// </summary>
        private const int POLLING_WAIT_ERROR_DEFAULT = 20000;

        private WatcherChangeTypes eventFilter;
        private int timeout;
        private bool waitsForUnlockedFile;
        private string folder;
        private string filter;
        private bool includeSubdirectories;

        /// <summary>
        /// Keys are the paths from the last listing; values are always null, so only key membership
        /// matters.
        /// </summary>
        private Dictionary<string, FileInfo> cache = null;
        private Thread watchThread;
        private ManualResetEvent endEvent;
        private bool stopListening;
        private int pollInterval = POLLING_INTERVAL_DEFAULT;

        internal PollerFileSystemWatch(string folder, string filter, bool includeSubdirectories, WatcherChangeTypes eventFilter, bool waitsForUnlockedFile, int timeout)
            : this(folder, filter, includeSubdirectories, eventFilter, waitsForUnlockedFile, timeout, POLLING_INTERVAL_DEFAULT)
        {
        }

        internal PollerFileSystemWatch(string folder, string filter, bool includeSubdirectories, WatcherChangeTypes eventFilter, bool waitsForUnlockedFile, int timeout, int pollInterval)
        {
            this.folder = folder;
            this.filter = filter;
            // A zero interval falls back to the 50 ms default; any other value is used as given.
            this.pollInterval = pollInterval != 0 ? pollInterval : POLLING_INTERVAL_DEFAULT;
            this.includeSubdirectories = includeSubdirectories;
            this.cache = new Dictionary<string, FileInfo>();
            this.eventFilter = eventFilter;
            this.waitsForUnlockedFile = waitsForUnlockedFile;
            this.timeout = timeout;
        }

        public override string Folder
        {
            get { return this.folder; }
        }

        public override string Filter
        {
            get { return this.filter; }
        }

        private void WaitThread()
        {
            do
            {
                try
                {
                    // Subdirectories are scanned only when includeSubdirectories is set.
                    string[] files = Directory.GetFiles(this.Folder, this.Filter, this.includeSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);

                    foreach (string file in files)
                    {
                        // A path absent from the previous listing counts as new; paths that
                        // disappear raise nothing and simply drop out of the set.
                        if (!this.cache.ContainsKey(file))
                        {
                            this.FireEvent(file);
                        }
                    }

                    // Rebuilt from this same listing after each pass.
                    InitializeCache(files);
                }
                catch (Exception)
                {
                    // The set is not rebuilt after a failure, so a new file found on this pass can
                    // still fire on the next one.
                    Thread.Sleep(POLLING_WAIT_ERROR_DEFAULT);
                }

                // The stop flag is read only after this sleep, so the loop always makes at least
                // one pass. Stopping can lag by the interval, or by 20 s after an error.
                Thread.Sleep(this.pollInterval);
            } while (this.stopListening == false);
        }

        protected override void Start()
        {
            if (!string.IsNullOrEmpty(this.folder))
            {
                StartRaisingEvents();
            }
        }

        protected override void Stop()
        {
            if (!string.IsNullOrEmpty(this.folder))
            {
                StopRaisingEvents();
            }
        }

        protected override void Dispose(bool disposing)
        {
        }

        private void StartRaisingEvents()
        {
            // Priming with the current listing keeps files already present from firing once the
            // thread starts.
            InitializeCache(Directory.GetFiles(this.Folder, this.Filter, this.includeSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));

            this.stopListening = false;
            this.watchThread = new Thread(WaitThread);

            //explicitly making background thread here
            this.watchThread.IsBackground = true;
            this.watchThread.Priority = ThreadPriority.BelowNormal;

            this.watchThread.Start();
        }

        private void StopRaisingEvents()
        {
            //end thread

            this.stopListening = true;

            //wait till it is ended
            if (this.watchThread.Join(10000))
            {
                // Join gives up after 10 s, so a thread still in its 20 s error back-off is logged
                // as timed out.
                Logger.WriteInfo("WaitThread terminated");
            }
            else
            {
                //writer to log
                Logger.WriteInfo("WaitThread timed out");
            }

            this.enabled = false;
            this.cache.Clear();
        }

        private void Restart()
        {
            if (!string.IsNullOrEmpty(this.folder))
            {
                // Stop empties the set and Start then reprimes it, so files added while stopped
                // raise no event.
                StopRaisingEvents();
                StartRaisingEvents();
            }
        }

        /// <summary>
        /// Synchronized locks on this instance, so a rebuild and ClearCache cannot interleave.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void InitializeCache(string[] files)
        {
            this.cache.Clear();

            foreach (string file in files)
            {
                this.cache.Add(file, null);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void ClearCache()
        {
            this.cache.Clear();
        }

    }
}
