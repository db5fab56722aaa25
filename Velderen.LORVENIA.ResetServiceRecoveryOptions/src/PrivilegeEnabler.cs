/*
 * Turns on one named privilege for the current thread only. The constructor makes the thread
 * impersonate its own process token, then enables the privilege in that thread token, so the
 * process token is left unchanged. Dispose ends the impersonation for whichever thread calls it,
 * so dispose on the thread that created the object.
 */
using System;
using System.ComponentModel;
using Velderen.LORVENIA.ResetServiceRecoveryOptions;

namespace Velderen.LORVENIA.ResetServiceRecoveryOptions
{
    class PrivilegeEnabler : IDisposable
    {
        /// <summary>
        /// Token access right that AdjustTokenPrivileges needs.
        /// </summary>
        private const uint TokenAdjustPrivileges = 0x0020;

        public PrivilegeEnabler(string privilegeName)
        {
            // This must come first: a thread that is not impersonating has no token of its own, so
            // OpenThreadToken would fail.
            ImpersonateSelf(NativeHelpers.SecurityImpersonationLevel.Impersonation);

            IntPtr tHandle = NativeMethods.GetCurrentThread();
            SafeTokenHandle threadHandle = null;
            // The true argument makes the access check use the process's security context rather
            // than the impersonated one.
            bool success = NativeMethods.OpenThreadToken(tHandle, TokenAdjustPrivileges, true, out threadHandle);
            if (!success)
                throw new Win32Exception("Failed to open current thread's token with AdjustPrivilege access");

            // The handle is only needed for the adjustment; the privilege stays enabled on the
            // thread after the handle closes.
            using (threadHandle)
            {
                EnablePrivilege(threadHandle, privilegeName);
            }
        }

        private void EnablePrivilege(SafeTokenHandle tHandle, string privilegeName)
        {
            // A null or empty name leaves the thread impersonating with no privilege changed.
            if (string.IsNullOrEmpty(privilegeName))
                return;

            NativeHelpers.LUID luid = new NativeHelpers.LUID();
            bool success = NativeMethods.LookupPrivilegeValueW(null, privilegeName, ref luid);
            if (!success)
                throw new Win32Exception(string.Format("Failed to lookup privilege LUID for '{0}'", privilegeName));

            NativeHelpers.LUID_AND_ATTRIBUTES luidAndAttributes = new NativeHelpers.LUID_AND_ATTRIBUTES();
            luidAndAttributes.Luid = luid;
            luidAndAttributes.Attributes = NativeHelpers.TokenPrivilegeAttributes.Enabled;
            NativeHelpers.TOKEN_PRIVILEGES privilege = new NativeHelpers.TOKEN_PRIVILEGES();
            privilege.PrivilegeCount = 1;
            privilege.Privileges = new NativeHelpers.LUID_AND_ATTRIBUTES[1];
            privilege.Privileges[0] = luidAndAttributes;
            // False keeps the other privileges as they are; zero length and null pointers mean the
            // previous state is not returned.
            success = NativeMethods.AdjustTokenPrivileges(tHandle, false, privilege, 0, IntPtr.Zero, IntPtr.Zero);

            if (!success)
                throw new Win32Exception(string.Format("Failed to enable the privilege '{0}' on the current thread",
                    privilegeName));
        }

        private void ImpersonateSelf(NativeHelpers.SecurityImpersonationLevel level)
        {
            bool success = NativeMethods.ImpersonateSelf(level);
            if (!success)
                throw new Win32Exception("Failed to impersonate self");
        }

        private void RevertToSelf()
        {
            bool success = NativeMethods.RevertToSelf();
            if (!success)
                throw new Win32Exception("Failed to revert thread impersonation");
        }

        public void Dispose()
        {
            RevertToSelf();
        }

        ~PrivilegeEnabler()
        {
            Dispose();
        }
    }
}
