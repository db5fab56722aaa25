using System;
using System.ServiceProcess;

namespace Velderen.LORVENIA.Windows.AgentService
{
    public static class Program
    {
        /// <summary>
        /// Runs in the console when started by hand (Windows tells an interactive start; Mono does not, hence
        /// --console there) and through the service manager otherwise (the SCM, or mono-service).
        /// </summary>
        public static void Main(string[] args)
        {
            AgentService agent = new AgentService();
            if (Environment.UserInteractive || Array.IndexOf(args, "--console") >= 0)
            {
                agent.StartAgent();
                Console.WriteLine("DATUM Agent started. Press Enter to stop.");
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
