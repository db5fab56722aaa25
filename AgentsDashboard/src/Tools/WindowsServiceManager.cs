/*
 * Registers, configures and controls Windows services by two routes. sc.exe handles creating,
 * deleting and reconfiguring services and reading display names and descriptions;
 * ServiceController and WMI handle status, start mode, and start, stop, pause and continue. The
 * sc.exe calls share a pattern: build an argument line from quoted values, start the process, wait
 * a fixed time, then judge success by its exit code. Failures inside each try block are logged to
 * Serilog and turned into false, null or an empty string. Most methods also send an AddLogMessage
 * through the EventAggregator; the status checks, pause, continue and refresh log to Serilog only.
 */
using AgentsDashboard.EventAggregator;
using Serilog;
using System;
using System.Diagnostics;
using System.Management;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using ExceptionFormatter = AgentManager.BLL.Tools.ExceptionFormatter;
using TypeMessage = AgentManager.BLL.Tools.TypeMessage;

namespace AgentsDashboard.Tools
{
    public class WindowsServiceManager
    {
        /// <summary>
        /// Runs sc create with the name, binary path and display name, then, only if that exit code
        /// is 0, a second sc call to set the description. Returns false on a non-zero exit code or
        /// an exception.
        /// </summary>
        public static bool RegisterService(
            string serviceName, string executablePath,
            string displayName, string description)
        {
            string sMsg = string.Format(@"RegisterService ""{0}""", serviceName);
            Log.Information(sMsg);
            EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Information, Message = sMsg, Date = DateTime.Now });

            bool ret = true;
            try
            {
                var p = new ProcessStartInfo(@"C:\Windows\SysWOW64\sc.exe");
                // sc expects each option as "name= value", with a space after the equals sign.
                // Example: name svc and path C:\a b\x.exe produce: create "svc" binPath= "C:\a
                // b\x.exe" DisplayName= "...".
                p.Arguments = $@"create {QuoteArgument(serviceName)} binPath= {QuoteArgument(executablePath)} DisplayName= {QuoteArgument(displayName)}";
                var process = Process.Start(p);
                // ExitCode is read after a fixed three-second pause; if sc has not exited by then,
                // reading it throws and the catch below returns false.
                Thread.Sleep(3000);
                if (process.ExitCode != 0)
                {
                    sMsg = ExceptionFormatter.LogSystemError(process.ExitCode, string.Format(@"Impossible RegisterService ""{0}""", serviceName));
                    Log.Error(sMsg);
                    EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Error, Message = sMsg, Date = DateTime.Now });

                    ret = false;
                }
                else
                {
                    // Reuses the same ProcessStartInfo with new arguments. This call's exit code
                    // is never read, so the method's result depends only on the create call.
                    p.Arguments = $@"description {QuoteArgument(serviceName)} {QuoteArgument(description)}";
                    Process.Start(p);
                }
            }
            catch (Exception ex)
            {
                sMsg = ExceptionFormatter.LogException(ex, string.Format(@"Impossible RegisterService ""{0}""", serviceName));
                Log.Error(sMsg);
                EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Error, Message = sMsg, Date = DateTime.Now });
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Runs sc delete for the quoted name and returns false on a non-zero exit code or an
        /// exception.
        /// </summary>
        public static bool UnRegisterService(string serviceName)
        {
            string sMsg = string.Format(@"UnRegisterService ""{0}""", serviceName);
            Log.Information(sMsg);
            EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Information, Message = sMsg, Date = DateTime.Now });

            bool ret = true;
            try
            {
                var p = new ProcessStartInfo(@"C:\Windows\SysWOW64\sc.exe");
                p.Arguments = $@"delete {QuoteArgument(serviceName)}";
                var process = Process.Start(p);
                Thread.Sleep(3000);
                if (process.ExitCode != 0)
                {
                    sMsg = ExceptionFormatter.LogSystemError(process.ExitCode, string.Format(@"Impossible UnRegisterService ""{0}""", serviceName));
                    Log.Error(sMsg);
                    EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Error, Message = sMsg, Date = DateTime.Now });

                    ret = false;
                }
            }
            catch (Exception ex)
            {
                sMsg = ExceptionFormatter.LogException(ex, string.Format(@"Impossible UnRegisterService ""{0}""", serviceName));
                Log.Error(sMsg);
                EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Error, Message = sMsg, Date = DateTime.Now });
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Changes the start type through sc config, with startType mapped by
        /// ConvertStartTypeServiceString; for example, "Manual" gives: config "svc" start= demand.
        /// </summary>
        public static bool UpdateStartType(string serviceName, string startType)
        {
            string sMsg = string.Format(@"UpdateStartType ""{0}""", serviceName);
            Log.Information(sMsg);
            EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Information, Message = sMsg, Date = DateTime.Now });

            bool ret = true;
            try
            {
                var p = new ProcessStartInfo(@"C:\Windows\SysWOW64\sc.exe");
                p.Arguments = $@"config {QuoteArgument(serviceName)} start= {ConvertStartTypeServiceString(startType)}";
                var process = Process.Start(p);
                Thread.Sleep(3000);
                if (process.ExitCode != 0)
                {
                    sMsg = ExceptionFormatter.LogSystemError(process.ExitCode, string.Format(@"Impossible UpdateStartType ""{0}""", serviceName));
                    Log.Error(sMsg);
                    EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Error, Message = sMsg, Date = DateTime.Now });

                    ret = false;
                }
            }
            catch (Exception ex)
            {
                sMsg = ExceptionFormatter.LogException(ex, string.Format(@"Impossible UpdateStartType ""{0}""", serviceName));
                Log.Error(sMsg);
                EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Error, Message = sMsg, Date = DateTime.Now });
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Maps "Automatic" to sc's auto and "Manual" to demand. Matching is case sensitive, and
        /// any other input, "Disabled" included, yields an empty string.
        /// </summary>
        private static string ConvertStartTypeServiceString(string startType)
        {
            switch (startType)
            {
                case "Automatic":
                    return "auto";
                case "Manual":
                    return "demand";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Wraps a value in double quotes for standard Windows argument parsing. Backslashes right
        /// before a quote are doubled and the quote is escaped; trailing backslashes are doubled so
        /// they cannot escape the closing quote. Examples: a"b gives "a\"b"; x\"y gives "x\\\"y";
        /// C:\dir\ gives "C:\dir\\".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            string escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Returns the current status, or null when reading Status throws, such as for a name with
        /// no installed service. The error goes to Serilog only.
        /// </summary>
        public static ServiceControllerStatus? CheckService(string serviceName)
        {
            ServiceControllerStatus? ret = null;
            ServiceController sc = new ServiceController(serviceName);
            try
            {
                ret = sc.Status;
            }
            catch (Exception ex)
            {
                string sError = ExceptionFormatter.LogException(ex, string.Format(@"Impossible CheckService ""{0}""", serviceName));
                Log.Error(sError);
            }

            return ret;
        }

        /// <summary>
        /// Reads the start mode as text through GetStartType and parses it into ServiceStartMode.
        /// For example, WMI's "Manual" parses to ServiceStartMode.Manual. An unknown service leaves
        /// the text empty, so Enum.Parse throws and the result is null.
        /// </summary>
        public static ServiceStartMode? CheckStartTypeService(string serviceName)
        {
            ServiceStartMode? ret = null;
            ServiceController sc = new ServiceController(serviceName);
            try
            {
                string sStartType = GetStartType(serviceName);
                ret = (ServiceStartMode)Enum.Parse(typeof(ServiceStartMode), sStartType);
            }
            catch (Exception ex)
            {
                string sError = ExceptionFormatter.LogException(ex, string.Format(@"Impossible CheckStartTypeService ""{0}""", serviceName));
                Log.Error(sError);
            }

            return ret;
        }

        /// <summary>
        /// Asks sc getdisplayname for the service and extracts the value from its text output.
        /// Returns an empty string on a non-zero exit code, on an exception, or when the output
        /// does not match the pattern.
        /// </summary>
        public static string GetDisplayName(string serviceName)
        {
            string sMsg = string.Format(@"GetDisplayName ""{0}""", serviceName);
            Log.Information(sMsg);

            string ret = string.Empty;
            try
            {
                var p = new ProcessStartInfo(@"C:\Windows\SysWOW64\sc.exe");
                p.Arguments = $@"getdisplayname {QuoteArgument(serviceName)}";
                // Redirecting standard output requires UseShellExecute to be false; without both
                // lines the output below could not be read.
                p.UseShellExecute = false;
                p.RedirectStandardOutput = true;
                var process = Process.Start(p);
                // Fixed pauses: five seconds before reading the output and one more before reading
                // ExitCode. ReadToEnd itself blocks until sc closes its output.
                Thread.Sleep(5000);
                string sBuffer = process.StandardOutput.ReadToEnd();
                Thread.Sleep(1000);
                if (process.ExitCode != 0)
                {
                    sMsg = ExceptionFormatter.LogSystemError(process.ExitCode, string.Format(@"Impossible GetDisplayName ""{0}""", serviceName));
                    Log.Error(sMsg);
                    EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Error, Message = sMsg, Date = DateTime.Now });

                }
                else
                {
                    // Group 2 takes the rest of the line after "Name = " or "Nome = " (the dot
                    // stops at a newline). For example, a line ending in "Name = My Service" gives
                    // "My Service"; with no match, Groups[2].Value is empty.
                    Regex regex = new Regex(".*(Name|Nome) = +(.*)");
                    var match = regex.Match(sBuffer);
                    ret = match.Groups[2].Value.Trim();
                }
            }
            catch (Exception ex)
            {
                sMsg = ExceptionFormatter.LogException(ex, string.Format(@"Impossible GetDisplayName ""{0}""", serviceName));
                Log.Error(sMsg);
                EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Error, Message = sMsg, Date = DateTime.Now });
                ret = string.Empty;
            }

            return ret;
        }

        /// <summary>
        /// Same pattern as GetDisplayName, using sc qdescription, with a one-second pause before
        /// the output is read.
        /// </summary>
        public static string GetDescription(string serviceName)
        {
            string sMsg = string.Format(@"GetDescription ""{0}""", serviceName);
            Log.Information(sMsg);

            string ret = string.Empty;
            try
            {
                var p = new ProcessStartInfo(@"C:\Windows\SysWOW64\sc.exe");
                p.Arguments = $@"qdescription {QuoteArgument(serviceName)}";
                p.UseShellExecute = false;
                p.RedirectStandardOutput = true;
                var process = Process.Start(p);
                Thread.Sleep(1000);
                string sBuffer = process.StandardOutput.ReadToEnd();
                
                if (process.ExitCode != 0)
                {
                    sMsg = ExceptionFormatter.LogSystemError(process.ExitCode, string.Format(@"Impossible GetDescription ""{0}""", serviceName));
                    Log.Error(sMsg);
                    EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Error, Message = sMsg, Date = DateTime.Now });

                }
                else
                {
                    // Takes the rest of the line after "DESCRIPTION:" or "DESCRIZIONE:" and one or
                    // more spaces. For example, "DESCRIPTION:  Runs jobs" gives "Runs jobs"; no
                    // match gives an empty string.
                    Regex regex = new Regex(".*(DESCRIPTION|DESCRIZIONE): +(.*)");
                    var match = regex.Match(sBuffer);
                    ret = match.Groups[2].Value.Trim();
                }
            }
            catch (Exception ex)
            {
                sMsg = ExceptionFormatter.LogException(ex, string.Format(@"Impossible GetDescription ""{0}""", serviceName));
                Log.Error(sMsg);
                EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Error, Message = sMsg, Date = DateTime.Now });
                ret = string.Empty;
            }

            return ret;
        }

        /// <summary>
        /// Looks up the service's StartMode with a WQL query on Win32_Service and returns it as
        /// text. Errors propagate to CheckStartTypeService, which logs them and returns null.
        /// </summary>
        private static string GetStartType(string serviceName)
        {
            string ret = string.Empty;

            try
            {
                // Backslashes and single quotes are escaped for the quoted WQL literal, so that
                // a'b becomes a\'b and the name cannot close the string early.
                string escapedName = (serviceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                string serviceQuery = string.Format("SELECT StartMode FROM Win32_Service WHERE Name = '{0}'", escapedName);
                ManagementObjectSearcher serviceQueryWMI = new ManagementObjectSearcher(serviceQuery);

                ManagementObjectCollection serviceList = serviceQueryWMI.Get();

                // With no matching service the loop never runs and ret stays empty, which later
                // makes Enum.Parse throw. If several rows came back, the last one's value would be
                // kept.
                foreach (ManagementObject service in serviceList)
                {
                    ret = service["StartMode"].ToString();
                }
            }
            catch (Exception)
            {
                throw;
            }

            // WMI reports "Auto" where ServiceStartMode's member is named Automatic. Renaming it
            // lets Enum.Parse succeed; "Manual", "Disabled", "Boot" and "System" already match
            // member names.
            if (ret == "Auto") ret = "Automatic";
            return ret;
        }

        /// <summary>
        /// Starts the service and waits up to timeoutMilliseconds (1000 by default) for Running. A
        /// failed Start, or a wait that times out (which WaitForStatus reports by throwing),
        /// returns false. The success message is sent only once Running is reached.
        /// </summary>
        public static bool StartService(string serviceName, int timeoutMilliseconds = 1000)
        {
            bool ret = true;
            ServiceController sc = new ServiceController(serviceName);

            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                sc.Start();
                sc.WaitForStatus(ServiceControllerStatus.Running, timeout);
                string sMsg = string.Format(@"Service started ""{0}""", serviceName);
                Log.Information(sMsg);
                EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Information, Message = sMsg, Date = DateTime.Now });
            }
            catch (Exception ex)
            {
                string sError = ExceptionFormatter.LogException(ex, string.Format(@"Impossible StartService ""{0}""", serviceName));
                Log.Error(sError);
                EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Error, Message = sError, Date = DateTime.Now });
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Counterpart of StartService: stops the service, waits up to the timeout for Stopped, and
        /// returns false on any exception.
        /// </summary>
        public static bool StopService(string serviceName, int timeoutMilliseconds = 1000)
        {
            bool ret = true;
            ServiceController sc = new ServiceController(serviceName);

            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                string sMsg = string.Format(@"Service stopped ""{0}""", serviceName);
                Log.Information(sMsg);
                EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Information, Message = sMsg, Date = DateTime.Now });
            }
            catch (Exception ex)
            {
                string sError = ExceptionFormatter.LogException(ex, string.Format(@"Impossible StopService ""{0}""", serviceName));
                Log.Error(sError);
                EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage { Type = TypeMessage.Error, Message = sError, Date = DateTime.Now });
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Pauses the service and waits for Paused. Failures return false and are written to
        /// Serilog alone, without an EventAggregator message.
        /// </summary>
        public static bool PauseService(string serviceName, int timeoutMilliseconds = 1000)
        {
            bool ret = true;
            ServiceController sc = new ServiceController(serviceName);

            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                sc.Pause();
                sc.WaitForStatus(ServiceControllerStatus.Paused, timeout);
            }
            catch (Exception ex)
            {
                string sError = ExceptionFormatter.LogException(ex, string.Format(@"Impossible PauseService ""{0}""", serviceName));
                Log.Error(sError);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Resumes a paused service and waits for Running, with the same false-on-exception,
        /// Serilog-only handling as PauseService.
        /// </summary>
        public static bool ContinueService(string serviceName, int timeoutMilliseconds = 1000)
        {
            bool ret = true;
            ServiceController sc = new ServiceController(serviceName);

            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                sc.Continue();
                sc.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch (Exception ex)
            {
                string sError = ExceptionFormatter.LogException(ex, string.Format(@"Impossible ContinueService ""{0}""", serviceName));
                Log.Error(sError);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Calls Refresh on a new controller for the name; it returns false only if Refresh throws.
        /// </summary>
        public static bool RefreshService(string serviceName)
        {
            bool ret = true;
            ServiceController sc = new ServiceController(serviceName);

            try
            {
                sc.Refresh();
            }
            catch (Exception ex)
            {
                string sError = ExceptionFormatter.LogException(ex, string.Format(@"Impossible RefreshService ""{0}""", serviceName));
                Log.Error(sError);
                ret = false;
            }

            return ret;
        }
    }
}
