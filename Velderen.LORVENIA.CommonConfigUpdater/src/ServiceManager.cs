/*
 * Installs a Windows service by running sc.exe twice: create, with name, path, display name, start
 * mode and credentials, and then description. Each value is quoted and escaped by EscapeArgument
 * before it is placed in the command line. RunSCProcess starts sc.exe hidden with its standard
 * output redirected. It waits a fixed time and then returns the exit code together with the
 * output. ResultProcess carries the exit code plus text, which is raw output from RunSCProcess but
 * an error message from InstallServiceCA.
 */
using Velderen.LORVENIA.Common.Utility;
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Velderen.LORVENIA.CommonConfigUpdater
{
    public class ServiceManager
    {
        public static ResultProcess InstallServiceCA(string serviceName, string exeFullPath, string serviceDisplayName, string serviceDescription, string serviceStartMode, string serviceUsername, string servicePassword)
        {
            string errorMessage = string.Empty;

            // Installa servizio
            string arguments = "create \"" + EscapeArgument(serviceName) + "\" binpath= \"" + EscapeArgument(exeFullPath) + "\" DisplayName= \"" + EscapeArgument(serviceDisplayName) + "\" start= \"" + EscapeArgument(serviceStartMode) + "\" obj= \"" + EscapeArgument(serviceUsername) + "\" password= \"" + EscapeArgument(servicePassword) + "\"";
            // This step's exit code is read after a fixed 3-second wait; a non-zero code is
            // treated as a failure of the create step, including a credentials error.
            ResultProcess resultProcessInstall = RunSCProcess(arguments, TimeSpan.FromSeconds(3));

            // Controllo credenziali
            if (resultProcessInstall.exitCode != 0)
            {
                // On failure, sc output is split on CRLF with empty lines dropped. The second
                // remaining line becomes the message; if there are fewer than two lines, a fixed
                // Italian fallback message is used.
                var outputLines = resultProcessInstall.StandardOutput.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                errorMessage = outputLines.Count() > 1 ? outputLines[1] : "Errore in fase di controllo credenziali";
            }
            else
            {
                // Descrizione servizio
                arguments = "description \"" + EscapeArgument(serviceName) + "\" \"" + EscapeArgument(serviceDescription) + "\"";
                // The result of the description call is not checked, so a failure here still
                // reports the install as successful.
                RunSCProcess(arguments, TimeSpan.FromSeconds(10));

                errorMessage = string.Empty;
            }

            return new ResultProcess(resultProcessInstall.exitCode, errorMessage);
        }

        private static string EscapeArgument(string value)
        {
            // Follows Windows command-line quoting rules. Backslashes directly before a quote are
            // doubled and the quote is escaped: a"b becomes a\"b, and a\"b becomes a\\\"b.
            string escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so the closing quote added by the caller stays a
            // real quote: C:\dir\ becomes C:\dir\\.
            return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        }

        internal static ResultProcess RunSCProcess(string arguments, TimeSpan timeout)
        {
            string sCCommandPath = ScCommandUtils.GetSCCommandPath();

            // Crea un nuovo processo per eseguire il comando sc.exe
            ProcessStartInfo processStartInfo = new ProcessStartInfo(sCCommandPath)
            {
                Arguments = arguments,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };
            Process process = Process.Start(processStartInfo);

            // The sleep always lasts the full timeout. ReadToEnd then blocks until sc.exe closes
            // its output, so the timeout is a minimum wait, not an upper limit.
            Thread.Sleep(timeout);
            string StandardOutput = process.StandardOutput.ReadToEnd();

            return new ResultProcess(process.ExitCode, StandardOutput);
        }

        private static async Task KillProcessAsync(string processName)
        {
            // Kill the windows service
            Process[] processes = Process.GetProcessesByName(processName);
            if (processes.Length > 0)
            {
                // Only the first process with that name is killed, even if several are running.
                Process processToClose = processes[0];
                // Kill the process
                processToClose.Kill();

                // Waits up to 5 seconds for the exit on a thread-pool thread, so the caller's
                // thread is not blocked.
                await Task.Run(() => processToClose.WaitForExit((int)TimeSpan.FromSeconds(5).TotalMilliseconds));
            }
        }

        private static bool IsServiceRunning(string serviceName)
        {
            ServiceController controller = new ServiceController(serviceName);
            return controller.Status == ServiceControllerStatus.Running;
        }

        private static void StartService(string serviceName)
        {
            ServiceController controller = new ServiceController(serviceName);
            controller.Start();
            // Waits up to 30 seconds for the Running state; if the service does not reach it,
            // WaitForStatus throws a TimeoutException.
            controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
        }
    }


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
