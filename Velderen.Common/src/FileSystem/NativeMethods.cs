using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace Velderen.Common.FileSystem
{
    /// <summary>
    /// .Net FileSystemWatcher can not monitor network drives, so this is a customized implementation of a native FileSystemWatcher 
    /// that can be used to monitor network drives. 
    /// A bug was reported in http://support.microsoft.com/default.aspx?scid=kb;en-us;Q317336: main thread only monitors 
    /// the first event and never receives any events after that, while child thread can always wait, properly receive and call 
    /// the right event handlers. Looks like you need to create a seperate thread to monitor the directory, otherwise it won't 
    /// pick up events after the first one. In contrast, MSDN forum declared that it's by design.
    /// http://www.codeproject.com/Articles/1775/An-Async-FileSystemWatcher-for-use-with-NET-1-0
    /// </summary>

    [HostProtection(MayLeakOnAbort=true)]
    internal static class NativeMethods
    {
        private const string Kernel32 = "kernel32.dll";

        [DllImport(Kernel32, SetLastError = true)]
        public static extern bool CloseHandle(SafeWaitHandle handle);

        /// <summary>
        /// Returns a handle that becomes signaled when a matching change occurs under the path. The
        /// NotifyFilters values are passed as the native filter flags.
        /// </summary>
        [DllImport(Kernel32, SetLastError = true)]
        public static extern SafeWaitHandle FindFirstChangeNotification(
             string lpPathName, bool bWatchSubtree, NotifyFilters dwNotifyFilter);


        /// <summary>
        /// Must be called after each signal to re-arm the handle; otherwise no later changes are
        /// reported.
        /// </summary>
        [DllImport(Kernel32, SetLastError = true)]
        public static extern bool FindNextChangeNotification(SafeWaitHandle hChangeHandle);


        /// <summary>
        /// Handles from FindFirstChangeNotification are released through this call once watching
        /// stops.
        /// </summary>
        [DllImport(Kernel32, SetLastError = true)]
        public static extern bool FindCloseChangeNotification(SafeWaitHandle hChangeHandle);
    }

}
