using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Velderen.Common.Helpers
{
    /// <summary>
    /// Windows file permissions. Other systems keep no ACLs of this kind, so there is nothing to do.
    /// </summary>
    public static class FileSystemAcl
    {
        /// <summary>
        /// Gives the local Users group full control of the file.
        /// </summary>
        public static void GrantAccess(string path)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;
            FileSecurity security = File.GetAccessControl(path);
            security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                FileSystemRights.FullControl, AccessControlType.Allow));
            File.SetAccessControl(path, security);
        }
    }
}
