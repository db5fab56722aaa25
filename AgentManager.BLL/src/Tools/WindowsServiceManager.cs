/*
 * Manages Windows services in two ways: it creates, deletes, reconfigures and queries them by
 * launching the service control tool at the path ScCommandUtils returns, and it starts, stops,
 * pauses, resumes and reads status through ServiceController, with WMI used only to read the start
 * mode. Most public methods follow one pattern: log the request to Serilog, post an AddLogMessage
 * through the EventAggregator singleton, run the operation, and turn a non-zero exit code or a
 * caught exception into a false, null or empty result. Errors go through NotifyServiceError, which
 * posts them to both channels unless they wrap native error 1060. RunSCProcessAsync returns only
 * an exit code, while RunSCProcess also captures standard output for the text-parsing queries.
 */
using AgentManager.BLL.EventAggregator;
using AgentsDashboard.EventAggregator;
using Velderen.LORVENIA.Common.Utility;
using RunProcessAsTask;
using Serilog;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Management;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;


namespace AgentManager.BLL.Tools
{
    /// <summary>
    /// Stateless: every member is static and the class has no fields, so calls can be made in any
    /// order, and each ServiceController is created inside the call that uses it.
    /// </summary>
    public static class WindowsServiceManager
    {
        /// <summary>
        /// Returns true only when the create command exits with 0; the description and recovery
        /// steps that follow can fail without changing the result. Account name and password are
        /// handled together: when both are empty, the service is created without obj= and
        /// password=, and otherwise both are included even if one of them is empty.
        /// </summary>
        public static async Task<bool> RegisterService(string serviceName, string executablePath,
                                                        string displayName, string description,
                                                        string accountName, string password,
                                                        string RecOpt_FirstFailureActionType,
                                                        string RecOpt_SecondFailureActionType,
                                                        string RecOpt_ThirdFailureActionType,
                                                        int RecOpt_ResetCountAfterDays,
                                                        int RecOpt_RestartAfterMinutes)
        {
            var msg = string.Format("Register service \"{0}\"", serviceName);
            Log.Information(msg);
            EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage()
            { Type = TypeMessage.Information, Message = msg, Date = DateTime.Now });
            bool result = true;

            try
            {
                string cmd;
                if (String.IsNullOrEmpty(accountName) && String.IsNullOrEmpty(password))
                    cmd = String.Format("create {0} binPath= \"{1}\" DisplayName= \"{2}\"", serviceName, EscapeQuotes(executablePath), EscapeQuotes(displayName));
                else
                    cmd = String.Format("create {0} binPath= \"{1}\" DisplayName= \"{2}\" obj= \"{3}\" password= \"{4}\"", serviceName, EscapeQuotes(executablePath), EscapeQuotes(displayName), EscapeQuotes(accountName), EscapeQuotes(password));
                // Three-second limit; a timeout comes back as -1, which is non-zero and so counts
                // as a failed registration.
                int exitCode = await RunSCProcessAsync(cmd, TimeSpan.FromSeconds(3));
                if (exitCode != 0)
                {
                    NotifyServiceError(ExceptionFormatter.LogSystemError(exitCode, String.Format("Impossible RegisterService \"{0}\"", serviceName)), new Exception());
                    if (exitCode == 1057) Log.Information("User: " + accountName);
                    result = false;
                }
                else
                {
                    // The exit code of the description step is not checked.
                    await RunSCProcessAsync(String.Format("description {0} \"{1}\"", serviceName, EscapeQuotes(description)), TimeSpan.FromSeconds(3));

                    // reset= is in seconds and each action delay is in milliseconds, so days are
                    // multiplied by 86400 and minutes by 60000. Example: actions restart, restart,
                    // none with 1 day and 2 minutes gives "failure Svc reset= 86400 actions=
                    // restart/120000/restart/120000/none/0", and the third action gets a zero
                    // delay.
                    string command = "failure " + serviceName + " " +
                                    String.Format("reset= {0} ", (86400 * RecOpt_ResetCountAfterDays)) +
                                    String.Format("actions= {0}/{1}/{2}/{1}/{3}/0", RecOpt_FirstFailureActionType,
                                                                                 (60000 * RecOpt_RestartAfterMinutes),
                                                                                 RecOpt_SecondFailureActionType,
                                                                                 RecOpt_ThirdFailureActionType);

                    exitCode = await RunSCProcessAsync(command, TimeSpan.FromSeconds(3));
                    // A failure to set recovery options is logged, but result stays true because
                    // the service has already been created.
                    if (exitCode != 0)
                        NotifyServiceError(String.Format("Unable set recovery options for service \"{0}\"", serviceName), new Exception());
                }
            }
            catch (Exception ex)
            {
                NotifyServiceError(ExceptionFormatter.LogException(ex, String.Format("Unable register service \"{0}\"", serviceName)), ex);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Backslash-escapes double quotes so a value cannot close the quoted argument it is placed
        /// in; null passes through, and String.Format renders it as an empty string.
        /// </summary>
        static string EscapeQuotes(string value)
        {
            return value == null ? null : value.Replace("\"", "\\\"");
        }

        /// <summary>
        /// Returns false when delete exits non-zero, including the -1 from a timeout; this error is
        /// logged directly instead of through NotifyServiceError.
        /// </summary>
        public static async Task<bool> UnRegisterService(string serviceName)
        {
            var msg = string.Format("UnRegisterService \"{0}\"", serviceName);
            Log.Information(msg);
            EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage()
            { Type = TypeMessage.Information, Message = msg, Date = DateTime.Now });
            bool result = true;

            try
            {
                int exitCode = await RunSCProcessAsync(String.Format("delete {0}", serviceName), TimeSpan.FromSeconds(3));
                if (exitCode != 0)
                {
                    msg = ExceptionFormatter.LogSystemError(exitCode, String.Format("Unable unregister service \"{0}\"", serviceName));
                    Log.Error(msg);
                    EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage()
                    { Type = TypeMessage.Error, Message = msg, Date = DateTime.Now });
                    result = false;
                }
            }
            catch (Exception ex)
            {
                NotifyServiceError(ExceptionFormatter.LogException(ex, String.Format("Unable unregister service \"{0}\"", serviceName)), ex);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Starts the tool with redirected output, sleeps the calling thread for the whole timeout,
        /// then reads stdout to the end and waits for exit, so the timeout is a fixed delay and not
        /// a limit, and zero skips the delay. It contains no await, so the whole run happens on the
        /// caller's thread before the task is returned.
        /// </summary>
        public static async Task<ResultProcess> RunSCProcess(string arguments, TimeSpan timeout)
        {
            string scPath = ScCommandUtils.GetSCCommandPath();

            ProcessStartInfo info = new ProcessStartInfo(scPath);
            info.Arguments = arguments;
            info.WindowStyle = ProcessWindowStyle.Hidden;
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardOutput = true;

            Process processResult = Process.Start(info);
            System.Threading.Thread.Sleep(timeout);

            // Reading the stream to the end before WaitForExit keeps the child process from
            // blocking on a full output pipe.
            string output = processResult.StandardOutput.ReadToEnd();
            processResult.WaitForExit();

            // ExitCode is read once the tool has exited; a closed output stream alone does not mean that.
            return new ResultProcess(processResult.ExitCode, output);
        }

        /// <summary>
        /// Returns the tool's exit code, or -1 when the timeout cancels the run; output is not
        /// redirected, so nothing is captured. Other exceptions from starting the process propagate
        /// to the caller, whose own catch reports them.
        /// </summary>
        public static async Task<int> RunSCProcessAsync(string arguments, TimeSpan timeout)
        {
            string scPath = ScCommandUtils.GetSCCommandPath();

            var processStartInfo = new ProcessStartInfo()
            {
                FileName = scPath,
                Arguments = arguments
            };

            processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            processStartInfo.UseShellExecute = false;
            processStartInfo.CreateNoWindow = true;

            try
            {
                // The token source cancels itself once the timeout has passed, and disposing it in
                // the using stops its timer after the run completes.
                using (var cancellationTokenSource
                    = new CancellationTokenSource(timeout))
                {
                    var processResults = await RunProcessAsTask.ProcessEx.RunAsync(processStartInfo, cancellationTokenSource.Token);
                    return processResults.ExitCode;
                }
            }
            catch (OperationCanceledException)
            {
                // The timeout is written only to the console, not to Serilog or the event
                // aggregator, so callers see nothing but the -1.
                Console.WriteLine(
                    "Timeout of {0} hit while trying to run {1}", timeout, scPath);
                return -1;
            }
        }

        /// <summary>
        /// Converts "Automatic" to auto and "Manual" to demand for sc config; any other value
        /// converts to an empty string, leaving "start= " with no value.
        /// </summary>
        public static async Task<bool> UpdateStartType(string serviceName, string startType)
        {
            var msg = string.Format("Update start type service \"{0}\"", serviceName);
            Log.Information(msg);
            EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage()
            { Type = TypeMessage.Information, Message = msg, Date = DateTime.Now });
            bool result = true;

            try
            {
                int exitCode = await RunSCProcessAsync(String.Format("config {0} start= {1}", serviceName, ConvertStartTypeServiceString(startType)), TimeSpan.FromSeconds(3));
                // A missing service counts as success here, so updating a service that is not
                // installed returns true.
                if (exitCode != 0 && exitCode != 1060){ // 1060 -> il serivizio deos non esiste
                    msg = ExceptionFormatter.LogSystemError(exitCode, String.Format("Unable update start type \"{0}\"", serviceName));
                    Log.Error(msg);
                    EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage()
                    { Type = TypeMessage.Error, Message = msg, Date = DateTime.Now });
                    result = false;
                }
            }
            catch (Exception ex)
            {
                NotifyServiceError(ExceptionFormatter.LogException(ex, String.Format("Unable update start type \"{0}\"", serviceName)), ex);
                result = false;
            }

            return result;
        }

        static private string ConvertStartTypeServiceString(string startType)
        {
            switch (startType)
            {
                case "Automatic": return "auto";
                case "Manual": return "demand";
                default: return "";
            }
        }

        /// <summary>
        /// Returns null when the status cannot be read; a new controller queries the status on
        /// first access, so the value reflects the moment of the call.
        /// </summary>
        public static ServiceControllerStatus? CheckService(string serviceName)
        {
            ServiceControllerStatus? result = null;
            ServiceController sc = new ServiceController(serviceName);

            try
            {
                result = sc.Status;
            }
            catch (Exception ex)
            {
                // For a service that does not exist, the exception wraps error 1060, which
                // NotifyServiceError drops, so a missing service yields null with no log entry.
                NotifyServiceError(ExceptionFormatter.LogException(ex, String.Format("(Unable check status service \"{0}\"", serviceName)), ex);
            }

            return result;
        }

        /// <summary>
        /// Reads the start mode through WMI and parses it into ServiceStartMode by name. An unknown
        /// service gives an empty string and therefore null, and a text with no matching enum
        /// member throws inside the try and also gives null.
        /// </summary>
        public static ServiceStartMode? CheckStartTypeService(string serviceName)
        {
            ServiceStartMode? result = null;

            try
            {
                string startType = GetStartType(serviceName);

                if (String.IsNullOrEmpty(startType)) return result;

                result = (ServiceStartMode)Enum.Parse(typeof(ServiceStartMode), startType);
            }
            catch (Exception ex)
            {
                NotifyServiceError(ExceptionFormatter.LogException(ex, String.Format("(Unable check status service \"{0}\"", serviceName)), ex);
            }

            return result;
        }

        /// <summary>
        /// A zero timeout makes RunSCProcess skip its sleep, though reading to the end still waits
        /// for output. Exit code 1060 is not thrown, so that output is still parsed, and when no
        /// line matches the result is empty.
        /// </summary>
        public static async Task<string> GetDisplayName(string serviceName)
        {
            var msg = string.Format("GetDisplayName \"{0}\"", serviceName);
            Log.Information(msg);

            string result = String.Empty;

            try
            {
                ResultProcess processResult = await RunSCProcess(String.Format("getdisplayname {0}", serviceName), TimeSpan.FromSeconds(0));
                if ((processResult.exitCode != 0) && (processResult.exitCode != 1060)){
                    throw new Exception(String.Format("Error code: {0}", processResult.exitCode));
                }

                // Matches either the English or the Italian label; group 2 is everything after "=
                // " on the first matching line, because . does not cross newlines.
                var reg = new Regex(".*(Name|Nome) = +(.*)");
                var match = reg.Match(processResult.StandardOutput);
                result = match.Groups[2].Value.Trim();
            }
            catch (Exception ex)
            {
                NotifyServiceError(ExceptionFormatter.LogException(ex, String.Format("Unable get display name \"{0}\"", serviceName)), ex);
                result = String.Empty;
            }

            return result;
        }

        public static async Task<string> GetDescription(string serviceName)
        {
            var msg = string.Format("GetDescription \"{0}\"", serviceName);
            Log.Information(msg);

            string result = String.Empty;

            try
            {
                // Unlike GetDisplayName, a failing exit code is reported here directly and the
                // result stays empty instead of an exception being thrown.
                ResultProcess processResult = await RunSCProcess(String.Format("qdescription {0}", serviceName), TimeSpan.FromSeconds(1));
                if ((processResult.exitCode != 0) && (processResult.exitCode != 1060))
                {
                    msg = ExceptionFormatter.LogSystemError(processResult.exitCode, String.Format("Unable get description \"{0}\"", serviceName));
                    Log.Error(msg);
                    EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage()
                    { Type = TypeMessage.Error, Message = msg, Date = DateTime.Now });
                }
                else
                {
                    // The label is followed by a colon, and only the first line of a multi-line
                    // description is captured.
                    var reg = new Regex(".*(DESCRIPTION|DESCRIZIONE): +(.*)");
                    var match = reg.Match(processResult.StandardOutput);
                    result = match.Groups[2].Value.Trim();
                }
            }
            catch (Exception ex)
            {
                NotifyServiceError(ExceptionFormatter.LogException(ex, String.Format("Unable get description \"{0}\"", serviceName)), ex);
                result = String.Empty;
            }

            return result;
        }

        /// <summary>
        /// Returns the StartMode of the Win32_Service whose Name equals serviceName, or empty when
        /// no row matches; if several rows match, the last one wins. WMI errors propagate to the
        /// caller.
        /// </summary>
        static string GetStartType(string serviceName)
        {
            string startType = string.Empty;
            try
            {
                // Escapes backslashes and single quotes so the name stays inside the WQL string
                // literal; null is searched as an empty name.
                string safeServiceName = (serviceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                string query = string.Format("SELECT StartMode FROM Win32_Service WHERE Name = '{0}'", safeServiceName);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
                ManagementObjectCollection coll = searcher.Get();
                foreach (ManagementObject service in coll)
                {
                    startType = service["StartMode"].ToString();
                }
            }
            catch
            {
                throw;
            }
            // The rename lets Enum.Parse in CheckStartTypeService find the Automatic member; other
            // WMI values pass through unchanged.
            if (startType == "Auto") // Li chiama Auto ma sono per il servizio Automatico!
                startType = "Automatic";
            return startType;
        }

        /// <summary>
        /// Returns false if Start throws, for example when the service is already running, or if
        /// Running is not reached within the timeout, because WaitForStatus then throws. Start
        /// waits 5 seconds by default, while stop, pause and continue wait 1 second.
        /// </summary>
        public static bool StartService(string serviceName, int timeoutMilliseconds = 5000)
        {
            bool result = true;

            using (ServiceController sc = new ServiceController(serviceName))
            {
                try
                {
                    TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running, timeout);

                    var msg = string.Format("Service started \"{0}\"", serviceName);
                    Log.Information(msg);
                    EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage()
                    { Type = TypeMessage.Information, Message = msg, Date = DateTime.Now });
                }
                catch (Exception ex)
                {
                    NotifyServiceError(ExceptionFormatter.LogException(ex, String.Format("Unable start service \"{0}\"", serviceName)), ex);
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// The success message is sent only after Stopped is observed; a stop that takes longer
        /// than the timeout is reported as a failure even though it may still finish.
        /// </summary>
        public static bool StopService(string serviceName, int timeoutMilliseconds = 1000)
        {
            bool result = true;

            using (ServiceController sc = new ServiceController(serviceName))
            {
                try
                {
                    TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                    sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                    var msg = string.Format("Service stopped \"{0}\"", serviceName);
                    Log.Information(msg);
                    EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage()
                    { Type = TypeMessage.Information, Message = msg, Date = DateTime.Now });
                }
                catch (Exception ex)
                {
                    NotifyServiceError(ExceptionFormatter.LogException(ex, String.Format("Unable stop service \"{0}\"", serviceName)), ex);
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Pause and continue post no success message, only failures.
        /// </summary>
        public static bool PauseService(string serviceName, int timeoutMilliseconds = 1000)
        {
            bool result = true;

            using (ServiceController sc = new ServiceController(serviceName))
            {
                try
                {
                    TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                    sc.Pause();
                    sc.WaitForStatus(ServiceControllerStatus.Paused, timeout);
                }
                catch (Exception ex)
                {
                    NotifyServiceError(ExceptionFormatter.LogException(ex, String.Format("Unable pause service \"{0}\"", serviceName)), ex);
                    result = false;
                }
            }

            return result;
        }

        public static bool ContinueService(string serviceName, int timeoutMilliseconds = 1000)
        {
            bool result = true;

            using (ServiceController sc = new ServiceController(serviceName))
            {
                try
                {
                    TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                    sc.Continue();
                    sc.WaitForStatus(ServiceControllerStatus.Running, timeout);
                }
                catch (Exception ex)
                {
                    NotifyServiceError(ExceptionFormatter.LogException(ex, String.Format("Unable continue service \"{0}\"", serviceName)), ex);
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Success only means that Refresh did not throw on the new controller; no status is read
        /// or returned.
        /// </summary>
        public static bool RefreshService(string serviceName)
        {
            bool result = true;

            using (ServiceController sc = new ServiceController(serviceName))
            {
                try
                {
                    sc.Refresh();
                }
                catch (Exception ex)
                {
                    NotifyServiceError(ExceptionFormatter.LogException(ex, String.Format("Unable refresh service \"{0}\"", serviceName)), ex);
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Any error that does not wrap error 1060 goes to both Serilog and the event aggregator.
        /// Callers that pass new Exception() have no inner exception, so their messages are always
        /// posted.
        /// </summary>
        static void NotifyServiceError(string msg, Exception ex)
        {
            if (ex.InnerException != null)
            {
                var win32Exception = ex.InnerException as Win32Exception;
                if (win32Exception != null && win32Exception.NativeErrorCode == 1060) return;
            }
            Log.Error(msg);
            EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage()
            { Type = TypeMessage.Error, Message = msg, Date = DateTime.Now });
        }

    }

    /// <summary>
    /// Pairs an sc exit code with its captured standard output; RunSCProcess creates it, and the
    /// display-name and description parsers read it.
    /// </summary>
    public class ResultProcess
    {
        public ResultProcess(int exitCode, string StandardOutput)
        {
            this.exitCode = exitCode;
            this.StandardOutput = StandardOutput;
        }
        public int exitCode { get; set; }
        public string StandardOutput { get; set; }
    }

}
