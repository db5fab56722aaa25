using System;
using System.Runtime.InteropServices;

namespace Velderen.LORVENIA.ResetServiceRecoveryOptions
{
    /// <summary>
    /// Structures and constants of the advapi32 token and service-configuration calls in
    /// NativeMethods.
    /// </summary>
    internal static class NativeHelpers
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct LUID
        {
            public UInt32 LowPart;
            public Int32 HighPart;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct LUID_AND_ATTRIBUTES
        {
            public LUID Luid;
            public TokenPrivilegeAttributes Attributes;
        }

        /// <summary>
        /// A class, so it is passed to AdjustTokenPrivileges as the pointer the API expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class TOKEN_PRIVILEGES
        {
            public UInt32 PrivilegeCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public LUID_AND_ATTRIBUTES[] Privileges;
        }

        [Flags]
        public enum TokenPrivilegeAttributes : uint
        {
            Enabled = 0x00000002
        }

        public enum SecurityImpersonationLevel
        {
            Impersonation = 2
        }

        /// <summary>
        /// SERVICE_FAILURE_ACTIONSW as returned by QueryServiceConfig2W; lpsaActions points to
        /// cActions SC_ACTION entries inside the same buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SERVICE_FAILURE_ACTIONSW
        {
            public UInt32 dwResetPeriod;
            public IntPtr lpRebootMsg;
            public IntPtr lpCommand;
            public UInt32 cActions;
            public IntPtr lpsaActions;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SC_ACTION
        {
            public ActionType Type;
            public UInt32 Delay;
        }
    }
}
