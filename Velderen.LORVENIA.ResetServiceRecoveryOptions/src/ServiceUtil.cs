using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Velderen.LORVENIA.Common.Utility;

namespace Velderen.LORVENIA.ResetServiceRecoveryOptions
{
    /// <summary>
    /// Reads a service's failure actions from the service control manager. On Windows this is
    /// QueryServiceConfig2W(SERVICE_CONFIG_FAILURE_ACTIONS); elsewhere the sc command named by
    /// ScCommandUtils.GetSCCommandPath is asked with "qfailure".
    /// </summary>
    public static class ServiceUtil
    {
        /// <summary>
        /// Only connect and query-config access are asked for, which is enough to read failure
        /// actions.
        /// </summary>
        private const uint ScManagerConnect = 0x0001;
        private const uint ServiceQueryConfig = 0x0001;
        private const uint ServiceConfigFailureActions = 2;
        private const int ErrorInsufficientBuffer = 122;
        /// <summary>
        /// This code is also matched against the number sc prints after "FAILED".
        /// </summary>
        private const int ErrorServiceDoesNotExist = 1060;

        /// <summary>
        /// These keys must match the alternation in the qfailure regex. Any name the regex captures
        /// is looked up here, and a missing key would throw.
        /// </summary>
        private static readonly Dictionary<string, ActionType> ScActionNames = new Dictionary<string, ActionType>()
        {
            { "NONE", ActionType.None },
            { "RESTART", ActionType.Restart },
            { "REBOOT", ActionType.Reboot },
            { "RUN PROCESS", ActionType.RunCommand }
        };

        /// <summary>
        /// Returns null when the service is not installed; any other failure throws
        /// Win32Exception.
        /// </summary>
        public static FailureActions GetFailureActions(string machineName, string serviceName)
        {
            // machineName is not used on this path, so sc always queries the local machine.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return GetFailureActionsFromScCommand(serviceName);

            IntPtr scManager = NativeMethods.OpenSCManagerW(machineName, null, ScManagerConnect);
            if (scManager == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error(), string.Format("Failed to open the service manager on '{0}'", machineName));
            try
            {
                IntPtr service = NativeMethods.OpenServiceW(scManager, serviceName, ServiceQueryConfig);
                if (service == IntPtr.Zero)
                {
                    // The error is read at once, before another P/Invoke can overwrite it.
                    int error = Marshal.GetLastWin32Error();
                    if (error == ErrorServiceDoesNotExist)
                        return null;
                    throw new Win32Exception(error, string.Format("Failed to open service '{0}'", serviceName));
                }
                try
                {
                    return QueryFailureActions(service, serviceName);
                }
                finally
                {
                    NativeMethods.CloseServiceHandle(service);
                }
            }
            finally
            {
                NativeMethods.CloseServiceHandle(scManager);
            }
        }

        private static FailureActions QueryFailureActions(IntPtr service, string serviceName)
        {
            uint bytesNeeded;
            // This call only learns bytesNeeded. Either success or ERROR_INSUFFICIENT_BUFFER lets
            // it go on, and any other error throws.
            using (SafeMemoryBuffer empty = new SafeMemoryBuffer(IntPtr.Zero))
            {
                if (!NativeMethods.QueryServiceConfig2W(service, ServiceConfigFailureActions, empty, 0, out bytesNeeded)
                    && Marshal.GetLastWin32Error() != ErrorInsufficientBuffer)
                    throw new Win32Exception(Marshal.GetLastWin32Error(), string.Format("Failed to query failure actions of '{0}'", serviceName));
            }

            // The struct and the action array that lpsaActions points to both live in this buffer,
            // so every read must finish before it is disposed.
            using (SafeMemoryBuffer buffer = new SafeMemoryBuffer((int)bytesNeeded))
            {
                if (!NativeMethods.QueryServiceConfig2W(service, ServiceConfigFailureActions, buffer, bytesNeeded, out bytesNeeded))
                    throw new Win32Exception(Marshal.GetLastWin32Error(), string.Format("Failed to query failure actions of '{0}'", serviceName));

                var native = (NativeHelpers.SERVICE_FAILURE_ACTIONSW)Marshal.PtrToStructure(buffer.DangerousGetHandle(), typeof(NativeHelpers.SERVICE_FAILURE_ACTIONSW));
                var failureActions = new FailureActions() { ResetPeriodSeconds = native.dwResetPeriod };
                int actionSize = Marshal.SizeOf(typeof(NativeHelpers.SC_ACTION));
                for (int i = 0; i < native.cActions; i++)
                {
                    // Entries are read at a stride of Marshal.SizeOf. For example, with an 8-byte
                    // SC_ACTION, entry 2 starts 16 bytes after lpsaActions.
                    var action = (NativeHelpers.SC_ACTION)Marshal.PtrToStructure(IntPtr.Add(native.lpsaActions, i * actionSize), typeof(NativeHelpers.SC_ACTION));
                    failureActions.Actions.Add(new FailureAction() { ActionType = action.Type, DelayMilliseconds = action.Delay });
                }
                return failureActions;
            }
        }

        /// <summary>
        /// Parses the "RESET_PERIOD" line and the "ACTION -- Delay = N milliseconds." lines that
        /// "sc qfailure" prints.
        /// </summary>
        private static FailureActions GetFailureActionsFromScCommand(string serviceName)
        {
            // The name is quoted so a service name with spaces stays one argument.
            ProcessStartInfo info = new ProcessStartInfo(ScCommandUtils.GetSCCommandPath(), "qfailure \"" + serviceName + "\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };

            string output;
            int exitCode;
            using (Process process = Process.Start(info))
            {
                // Output is read to the end before WaitForExit, so a full pipe cannot block sc
                // forever.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
            }
            // Off Windows an exit code keeps only its low 8 bits, so the error is read from sc's
            // "FAILED <code>:" line.
            if (exitCode != 0)
            {
                Match failed = Regex.Match(output, @"FAILED (\d+):");
                // When no FAILED line is printed, the raw exit code is used as the error.
                int error = failed.Success ? int.Parse(failed.Groups[1].Value) : exitCode;
                if (error == ErrorServiceDoesNotExist)
                    return null;
                throw new Win32Exception(error, string.Format("Failed to query failure actions of '{0}'", serviceName));
            }

            var failureActions = new FailureActions();
            // Without a RESET_PERIOD line, ResetPeriodSeconds keeps whatever FailureActions starts
            // it at.
            Match reset = Regex.Match(output, @"RESET_PERIOD \(in seconds\)\s*:\s*(\d+)");
            if (reset.Success)
                failureActions.ResetPeriodSeconds = uint.Parse(reset.Groups[1].Value);
            // Actions are added in the order sc prints them, which keeps the
            // first/second/subsequent failure order.
            foreach (Match action in Regex.Matches(output, @"(NONE|RESTART|REBOOT|RUN PROCESS) -- Delay = (\d+) milliseconds"))
                failureActions.Actions.Add(new FailureAction() { ActionType = ScActionNames[action.Groups[1].Value], DelayMilliseconds = uint.Parse(action.Groups[2].Value) });
            return failureActions;
        }
    }
}
