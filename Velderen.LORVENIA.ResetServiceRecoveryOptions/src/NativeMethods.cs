using System;
using System.Runtime.InteropServices;

namespace Velderen.LORVENIA.ResetServiceRecoveryOptions
{
    /// <summary>
    /// advapi32/kernel32 imports for thread privileges (PrivilegeEnabler) and for reading a
    /// service's failure actions (ServiceUtil).
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// PreviousState and ReturnLength are IntPtr so callers can pass IntPtr.Zero when the old
        /// state is not wanted. A true result can still mean not every privilege was set, which
        /// only the last Win32 error shows.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool AdjustTokenPrivileges(SafeTokenHandle TokenHandle, bool DisableAllPrivileges,
            [In] NativeHelpers.TOKEN_PRIVILEGES NewState, UInt32 BufferLength, IntPtr PreviousState, IntPtr ReturnLength);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// This returns a pseudo-handle for the calling thread, which needs no CloseHandle.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetCurrentThread();

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool ImpersonateSelf(NativeHelpers.SecurityImpersonationLevel ImpersonationLevel);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool LookupPrivilegeValueW(string lpSystemName, string lpName, ref NativeHelpers.LUID lpLuid);

        /// <summary>
        /// This fails when the thread is not impersonating, so ImpersonateSelf must run first. The
        /// out SafeTokenHandle owns the token, so it is closed on dispose.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool OpenThreadToken(IntPtr ThreadHandle, UInt32 DesiredAccess, bool OpenAsSelf, out SafeTokenHandle TokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool RevertToSelf();

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr OpenSCManagerW(string lpMachineName, string lpDatabaseName, UInt32 dwDesiredAccess);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr OpenServiceW(IntPtr hSCManager, string lpServiceName, UInt32 dwDesiredAccess);

        /// <summary>
        /// Calling with a zero-size buffer yields the needed size in pcbBytesNeeded.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool QueryServiceConfig2W(IntPtr hService, UInt32 dwInfoLevel, SafeMemoryBuffer lpBuffer,
            UInt32 cbBufSize, out UInt32 pcbBytesNeeded);

        /// <summary>
        /// The SCM and service handles are raw IntPtr and are not closed for the caller, so each
        /// must be passed here in a finally.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CloseServiceHandle(IntPtr hSCObject);
    }
}
