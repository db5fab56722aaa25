using System;
using System.ServiceProcess;

namespace Velderen.Monitor.Agent
{
    public static class Program
    {
        /// <summary>
        /// Runs in the console when started by hand (Windows tells an interactive start; Mono does not, hence
        /// --console there) and through the service manager otherwise (the SCM, or mono-service).
        /// </summary>
        public static void Main(string[] args)
        {
            MonitorAgentService agent = new MonitorAgentService();
            if (Environment.UserInteractive || Array.IndexOf(args, "--console") >= 0)
            {
                agent.StartAgent();
                Console.WriteLine("DATUM Monitor Agent started. Press Enter to stop.");
                Console.ReadLine();
                agent.StopAgent();
            }
            else
            {
                ServiceBase.Run(agent);
            }
        }
    }
}
