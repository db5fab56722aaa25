/*
 * Starts a program through the Windows Task Scheduler, either by running a scheduled task that
 * already exists or by replacing it with a newly defined one. FireAction reads the settings from
 * the context and hands the delay and two flags to ExecuteScheduler, which works with the
 * TaskScheduler library's Scheduler and Task types. When a new task is built, TSManager enumerates
 * the machine's terminal sessions through wtsapi32 to pick the account the task runs under. The
 * new task either gets a one-shot trigger after the delay or is saved and then run at once.
 */
using Velderen.Common.Logging;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Runtime.CompilerServices;
using global::TaskScheduler;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [Velderen.TaskScheduler.Reflection.ActionType(Id = "ExecuteProcessWithSchedulerAction", Name = "Execute Process With Scheduler Action")]
    public class ExecuteProcessWithSchedulerAction : Velderen.TaskScheduler.Interfaces.IActionHandler
    {
        [Velderen.TaskScheduler.Reflection.ActionProperty]
        public String ProcessName { get; set; }

        [Velderen.TaskScheduler.Reflection.ActionProperty]
        public String Arguments { get; set; }

        [Velderen.TaskScheduler.Reflection.ActionProperty]
        public String RunningPath { get; set; }

        [Velderen.TaskScheduler.Reflection.ActionProperty]
        public String ScheduledTaskName { get; set; }

        [Velderen.TaskScheduler.Reflection.ActionProperty]
        public int DelayInMinutes { get; set; }

        /// <summary>
        /// It indicates that the windows task with same name is deleted and created again
        /// </summary>
        [Velderen.TaskScheduler.Reflection.ActionProperty]
        public bool DeleteAndCreate { get; set; }

        /// <summary>
        /// It indicates that the windows task is executed after creation. If the flag is false, the windows task is executed
        /// at the specified date and time.
        /// </summary>
        [Velderen.TaskScheduler.Reflection.ActionProperty]
        public bool ExecuteImmediate { get; set; }

        public void FireAction(ActionContext context)
        {
            // ProcessName and ScheduledTaskName keep their current values when absent, while
            // Arguments and RunningPath fall back to empty strings.
            if (context.Properties.ContainsKey("ProcessName") && context.Properties["ProcessName"] != null)
                ProcessName = context.Properties["ProcessName"].ToString();

            if (context.Properties.ContainsKey("Arguments") && context.Properties["Arguments"] != null)
                Arguments = context.Properties["Arguments"].ToString();
            else
                Arguments = "";

            if (context.Properties.ContainsKey("RunningPath") && context.Properties["RunningPath"] != null)
                RunningPath = context.Properties["RunningPath"].ToString();
            else
                RunningPath = "";

            if (context.Properties.ContainsKey("ScheduledTaskName") && context.Properties["ScheduledTaskName"] != null)
                ScheduledTaskName = context.Properties["ScheduledTaskName"].ToString();

            // The delay is 1 minute when the key is absent; a present value is parsed as a double
            // in the current culture, so 2.5 means two and a half minutes, and text that fails to
            // parse leaves 0.
            double out_delay = 1;
            if (context.Properties.ContainsKey("DelayInMinutes"))
                double.TryParse((String)context.Properties["DelayInMinutes"], out out_delay);

            // Both flags default to false, and a missing key or text other than true or false
            // keeps them false; the values are cast to string, so they must be stored as text.
            bool bDeleteAndCreate = false;
            if (context.Properties.ContainsKey("DeleteAndCreate"))
                bool.TryParse((String)context.Properties["DeleteAndCreate"], out bDeleteAndCreate);

            bool bExecuteImmediate = false;
            if (context.Properties.ContainsKey("ExecuteImmediate"))
                bool.TryParse((String)context.Properties["ExecuteImmediate"], out bExecuteImmediate);

            ExecuteScheduler(out_delay, bDeleteAndCreate, bExecuteImmediate);
        }

        private void ExecuteScheduler(double delay, bool bDeleteAndCreate, bool bExecuteImmediate)
        {
            try
            {
                // Without DeleteAndCreate the task must already exist: it runs as already defined,
                // and a missing name is only logged.
                if (!bDeleteAndCreate)
                {
                    Scheduler st = new Scheduler();
                    Task t = st.Tasks[ScheduledTaskName];

                    if (t != null)
                    {
                        t.Run();
                    }
                    else
                    {
                        Logger.WriteError("ExecuteProcessWithSchedulerAction error: Non esiste il task schedulato di nome ", ScheduledTaskName);
                    }
                }
                else
                {
                    Scheduler st = new Scheduler();
                    Task t = st.Tasks[ScheduledTaskName];

                    // A task with the same name is removed first so that NewTask can create it
                    // afresh with the settings below.
                    if (t != null)
                    {
                        st.Tasks.Delete(ScheduledTaskName);
                    }

                    Task newTask = st.Tasks.NewTask(ScheduledTaskName);

                    newTask.ApplicationName = ProcessName;
                    newTask.Comment = "Scheduled Task created by Datum";
                    newTask.Creator = "Datum";
                    // With RunOnlyIfLoggedOn the task runs only while the account chosen below is
                    // logged on; MaxRunTime caps each run at one hour.
                    newTask.Flags = TaskFlags.RunOnlyIfLoggedOn | TaskFlags.Interactive;
                    newTask.Hidden = false;
                    newTask.IdleWaitDeadlineMinutes = 20;
                    newTask.IdleWaitMinutes = 10;
                    newTask.MaxRunTime = new TimeSpan(1, 0, 0); //1 ora
                    newTask.Parameters = Arguments;
                    newTask.Priority = System.Diagnostics.ProcessPriorityClass.High;
                    newTask.WorkingDirectory = RunningPath;

                    // Only a delayed task gets a trigger, a RunOnceTrigger at now plus the delay,
                    // e.g. 2.5 fires two and a half minutes after this point; an immediate task
                    // has no trigger and is run explicitly after saving.
                    if (!bExecuteImmediate)
                        newTask.Triggers.Add(new RunOnceTrigger(DateTime.Now + TimeSpan.FromMinutes(delay)));

                    // The account starts as the current process user and is replaced by the first
                    // session entry that is not a bare backslash (a session with no user) and does
                    // not contain system or administrator in lower case; e.g. from \,
                    // HOST\Administrator and HOST\operator, the choice is HOST\operator.
                    string user = Environment.UserName;
                    List<string> lst_users = TSManager.ListUsers(Environment.MachineName);
                    if (lst_users.Count > 0)
                    {
                        foreach (string s_user in lst_users)
                        {
                            if (s_user.Trim().ToLower().CompareTo(@"\") != 0 & !s_user.Trim().ToLower().Contains("system") & !s_user.Trim().ToLower().Contains("administrator"))
                            {
                                user = s_user;
                                break;
                            }
                        }
                    }

                    string password = null;
                    newTask.SetAccountInformation(user, password);
                    newTask.Save();

                    Logger.Write("Aggiunto WindowsTask: " + ScheduledTaskName);

                    if (bExecuteImmediate)
                    {
                        // The saved task is looked up again by name through a new Scheduler and
                        // run; if that lookup finds nothing, nothing runs and nothing is logged.
                        st = new Scheduler();
                        Task tExecute = st.Tasks[ScheduledTaskName];

                        if (tExecute != null)
                        {
                            tExecute.Run();
                            Logger.Write("Eseguito WindowsTask: " + ScheduledTaskName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged here and then rethrown to the caller of FireAction.
                Logger.WriteError("ExecuteProcessWithSchedulerAction error: ", ex);
                throw ex;
            }
        }
    }

    internal class TSManager
    {
        #region Enumerators

        /// <summary>
        /// Member order matters, because the implicit values 0, 1, 2 and so on must line up with
        /// the native enumeration values read back from wtsapi32.
        /// </summary>
        public enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit
        }

        /// <summary>
        /// As with the state enum, the implicit numbering must match the native info class values;
        /// ListUsers passes WTSUserName and WTSDomainName.
        /// </summary>
        public enum WTS_INFO_CLASS
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType
        }

        #endregion Enumerators

        #region Structs

        //WTS_SESSION_INFO 
        //this stuct contains session information, used by WTSEnumerateSessions API call
        [StructLayout(LayoutKind.Sequential)]
        private struct WTS_SESSION_INFO
        {
            /// <summary>
            /// The sequential layout and field order mirror the native record, so Marshal.SizeOf
            /// gives the stride ListUsers uses to step through the returned array.
            /// </summary>
            public Int32 SessionID;

            [MarshalAs(UnmanagedType.LPStr)]
            public String pWinStationName;

            public WTS_CONNECTSTATE_CLASS State;
        }

        #endregion Structs

        #region DllImports

        [DllImport("wtsapi32.dll")]
        private static extern IntPtr WTSOpenServer([MarshalAs(UnmanagedType.LPStr)] String pServerName);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSCloseServer(IntPtr hServer);

        /// <summary>
        /// Returns nonzero on success; Reserved must be 0 and Version 1, and the array written to
        /// ppSessionInfo is released with WTSFreeMemory.
        /// </summary>
        [DllImport("wtsapi32.dll")]
        private static extern Int32 WTSEnumerateSessions(
            IntPtr hServer,
            [MarshalAs(UnmanagedType.U4)] Int32 Reserved,
            [MarshalAs(UnmanagedType.U4)] Int32 Version,
            ref IntPtr ppSessionInfo,
            [MarshalAs(UnmanagedType.U4)] ref Int32 pCount);

        [DllImport("wtsapi32.dll")]
        static extern void WTSFreeMemory(IntPtr pMemory);

        /// <summary>
        /// Without a CharSet the ANSI entry point is used, which is why ListUsers reads the
        /// returned buffers with PtrToStringAnsi.
        /// </summary>
        [DllImport("Wtsapi32.dll")]
        static extern bool WTSQuerySessionInformation(System.IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass, out System.IntPtr ppBuffer, out uint pBytesReturned);

        #endregion DllImports

        public static IntPtr OpenServer(String Name)
        {
            IntPtr server = WTSOpenServer(Name);
            return server;
        }

        public static void CloseServer(IntPtr ServerHandle)
        {
            WTSCloseServer(ServerHandle);
        }

        public static List<string> ListUsers(string ServerName)
        {
            IntPtr server = IntPtr.Zero;

            List<string> ret = new List<string>();
            // Terminal sessions (wtsapi32) exist only on Windows; elsewhere the list stays empty.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return ret;

            server = OpenServer(ServerName);

            try
            {
                IntPtr ppSessionInfo = IntPtr.Zero;
                IntPtr ppUser = IntPtr.Zero;
                IntPtr ppDomain = IntPtr.Zero;
                Int32 count = 0;
                Int32 retval = WTSEnumerateSessions(server, 0, 1, ref ppSessionInfo, ref count);
                Int32 dataSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
                // current walks the native array as a raw address and advances by the struct size
                // per session, so with a size of S bytes, entry i starts at i times S.
                long current = ppSessionInfo.ToInt64();
                uint bytes = 0;

                if (retval != 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        WTS_SESSION_INFO si = (WTS_SESSION_INFO)Marshal.PtrToStructure(new IntPtr(current), typeof(WTS_SESSION_INFO));
                        current += dataSize;

                        WTSQuerySessionInformation(server, si.SessionID, WTS_INFO_CLASS.WTSUserName, out ppUser, out bytes);
                        WTSQuerySessionInformation(server, si.SessionID, WTS_INFO_CLASS.WTSDomainName, out ppDomain, out bytes);

                        ret.Add(Marshal.PtrToStringAnsi(ppDomain) + @"\" + Marshal.PtrToStringAnsi(ppUser));
                    }

                    WTSFreeMemory(ppSessionInfo);
                }
            }
            finally
            {
                TSManager.CloseServer(server);
            }

            return ret;
        }
    }
}
