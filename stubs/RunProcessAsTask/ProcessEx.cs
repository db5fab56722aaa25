// Stand-in for the RunProcessAsTask package (not served): only what 001 AgentManager.BLL calls.
// RunAsync starts the real process and completes with its exit code when it exits; when the token
// is cancelled first, the process is killed and the task ends as cancelled.
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace RunProcessAsTask
{
    public sealed class ProcessResults
    {
        public ProcessResults(int exitCode)
        {
            ExitCode = exitCode;
        }

        public int ExitCode { get; }
    }

    public static class ProcessEx
    {
        public static Task<ProcessResults> RunAsync(ProcessStartInfo processStartInfo, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<ProcessResults>(TaskCreationOptions.RunContinuationsAsynchronously);
            var process = new Process { StartInfo = processStartInfo, EnableRaisingEvents = true };

            process.Exited += (sender, args) =>
            {
                // WaitForExit lets the process finish its exit before ExitCode is read.
                process.WaitForExit();
                tcs.TrySetResult(new ProcessResults(process.ExitCode));
            };

            process.Start();

            cancellationToken.Register(() =>
            {
                if (!tcs.TrySetCanceled(cancellationToken))
                    return;
                try
                {
                    if (!process.HasExited)
                        process.Kill();
                }
                catch (InvalidOperationException)
                {
                    // already exited
                }
            });

            return tcs.Task;
        }
    }
}
