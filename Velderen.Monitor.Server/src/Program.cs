using System;
using System.ServiceProcess;

namespace Velderen.Monitor.Server
{
    public static class Program
    {
        /// <summary>
        /// Runs in the console when started by hand (Windows tells an interactive start; Mono does not, hence
        /// --console there) and through the service manager otherwise (the SCM, or mono-service).
        /// </summary>
        public static void Main(string[] args)
        {
            MonitorServerService server = new MonitorServerService();
            if (Environment.UserInteractive || Array.IndexOf(args, "--console") >= 0)
            {
                server.StartServer();
                Console.WriteLine("DATUM Monitor Server started. Press Enter to stop.");
                Console.ReadLine();
                server.StopServer();
            }
            else
            {
                ServiceBase.Run(server);
            }
        }
    }
}
