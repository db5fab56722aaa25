using System;
using System.IO;

namespace Velderen.LORVENIA.Common.Utility
{
    public static class ScCommandUtils
    {
        public static bool IsSystem64Bit()
        {
            return Environment.Is64BitOperatingSystem;
        }


        /// <summary>
        /// On a 64-bit OS the SysWOW64 path is returned without checking the disk. Otherwise
        /// System32 and then System are tried, and the first that exists is used. Off Windows the
        /// path comes from the VELDEREN_SC_PATH environment variable.
        /// </summary>
        public static string GetSCCommandPath()
        {
            string scCommandPath = string.Empty;
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                scCommandPath = Environment.GetEnvironmentVariable("VELDEREN_SC_PATH");
            }
            else if (IsSystem64Bit())
            {
                scCommandPath = @"C:\Windows\SysWOW64\sc.exe";
            }
            else if (File.Exists(@"C:\Windows\System32\sc.exe"))
            {
                scCommandPath = @"C:\Windows\System32\sc.exe";
            }
            else if (File.Exists(@"C:\Windows\System\sc.exe"))
            {
                scCommandPath = @"C:\Windows\System\sc.exe";
            }
            if (!string.IsNullOrEmpty(scCommandPath))
            {
                return scCommandPath;
            }
            // Reached only when no branch chose a path.
            throw new Exception("SC.exe command NotFound");
        }
    }
}
