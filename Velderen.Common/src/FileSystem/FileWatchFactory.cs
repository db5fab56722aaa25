/*
 * Picks a FileSystemWatch implementation for a folder and file filter. The shorter overloads fill
 * in defaults and all forward to the full overload, which checks polling first and then the
 * operating system platform.
 */
namespace Velderen.Common.FileSystem
{
    using System.IO;

    /// <summary>
    /// With pollFolder set, a PollerFileSystemWatch is returned. Otherwise the choice depends on
    /// the platform: System.IO.FileSystemWatcher on Win32NT, Unix and MacOSX, FileSystemWatcherEx elsewhere.
    /// </summary>
    public static class FileWatchFactory
    {
        public static FileSystemWatch CreateFileSystemWatch(string folder, string filter)
        {
            return CreateFileSystemWatch(folder, filter, false);
        }

        public static FileSystemWatch CreateFileSystemWatch(string folder, string filter, bool includeSubdirectories)
        {
            // Defaults are Created, Changed and Renamed notifications, no wait for unlocked files,
            // a zero timeout and no polling.
            return CreateFileSystemWatch(folder, filter, includeSubdirectories, WatcherChangeTypes.Created | WatcherChangeTypes.Changed | WatcherChangeTypes.Renamed, false, 0, false);
        }

        public static FileSystemWatch CreateFileSystemWatch(string folder, string filter, bool includeSubdirectories, WatcherChangeTypes eventFilter,
            bool waitsForUnlockedFile, int timeout, bool pollFolder)
        {
            // A polling interval of 50 is passed whenever the caller does not give one.
            return CreateFileSystemWatch(folder, filter, includeSubdirectories, eventFilter, waitsForUnlockedFile, timeout, pollFolder, 50);
        }

        public static FileSystemWatch CreateFileSystemWatch(string folder, string filter, bool includeSubdirectories, WatcherChangeTypes eventFilter,
            bool waitsForUnlockedFile, int timeout, bool pollFolder, int pollingInterval)
        {
            if (pollFolder)
                return new PollerFileSystemWatch(folder, filter, includeSubdirectories, eventFilter, waitsForUnlockedFile, timeout, 
                    pollingInterval);

            System.PlatformID platform = System.PlatformID.Win32Windows;
            try
            {
                // Reading OSVersion may need environment permission under code access security.
                // The permission is asserted only for this read and revoked in the finally block,
                // even if the read throws.
                new System.Security.Permissions.EnvironmentPermission(System.Security.Permissions.PermissionState.Unrestricted).Assert();
                platform = System.Environment.OSVersion.Platform;
            }
            finally
            {
                System.Security.CodeAccessPermission.RevertAssert();
            }

            FileSystemWatch result = null;
            // Linux and macOS have System.IO.FileSystemWatcher too, but not the Win32 calls.
            if (platform == System.PlatformID.Win32NT || platform == System.PlatformID.Unix || platform == System.PlatformID.MacOSX)
            {
                // Wraps System.IO.FileSystemWatcher and passes on waitsForUnlockedFile and timeout
                // so events can be held back while the file is locked.
                result = new NTFSFileSystemWatch(folder, filter, includeSubdirectories, eventFilter, waitsForUnlockedFile, timeout);
            }
            else
            {
                // Any other platform value, such as Win32Windows or WinCE, gets the thread-based
                // watcher built on FileSystemWatcherEx.
                result = new Win32FileSystemWatch(folder, filter, includeSubdirectories, eventFilter, waitsForUnlockedFile, timeout);
            }
            return result;
        }
    }
}
