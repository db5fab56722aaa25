using System;
using System.Diagnostics;

namespace Velderen.Tests
{
    /// <summary>
    /// WinForms controls need a display: off Windows, an Xvfb display is started when none is set.
    /// Shared by the window tests.
    /// </summary>
    static class XvfbDisplay
    {
        public static Process StartWhenNoneIsSet()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"))
                || Environment.OSVersion.Platform == PlatformID.Win32NT)
                return null;
            Process xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp -screen 0 1024x768x24")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine().Trim());
            return xvfb;
        }
    }
}
