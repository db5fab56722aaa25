using System;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.ServiceProcess;
using Velderen.Common.Logging;
using Velderen.LORVENIA.Common;
using Velderen.LORVENIA.Common.TaskActions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Providers;
using Velderen.TaskScheduler.Tasks;
using Velderen.TaskScheduler.Triggers;

namespace Velderen.LORVENIA.Windows.AgentService
{
    /// <summary>
    /// The DATUM Agent: publishes DicomService over remoting, runs the tasks of the configured task
    /// provider and receives files through the messaging.
    /// </summary>
    public class AgentService : ServiceBase
    {
        public AgentService()
        {
            ServiceName = "DATUMAgent";
        }

        protected override void OnStart(string[] args)
        {
            StartAgent();
        }

        protected override void OnStop()
        {
            StopAgent();
        }

        public void StartAgent()
        {
            // A service starts in the system folder; relative paths (tasks, upload folders) are the agent's.
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            Directory.SetCurrentDirectory(folder);
            RemotingConfiguration.Configure(Path.Combine(folder, "remoting.config"), false);
            TimeSpan refresh = TimeSpan.FromMilliseconds(ServiceConfig.Load(Path.Combine(folder, "service.config")).RefreshInterval);

            DicomService dicom = DicomService.Instance;
            dicom.TaskService.ThreadPoolSize = TaskProviderUtil.Provider.MaxRunningTasks;
            dicom.StartService();
            NewInternalTask(DicomService.PROVIDER_LOAD_TASK_NAME, new TaskDefinitionUpdateAction(), refresh);
            NewInternalTask(DicomService.COMMUNICATION_REFRESH_CONFIG_TASK_NAME, new CommunicationUpdateAction(), refresh);
            dicom.TaskService.InitializeNewTasks();
            // The provider's tasks are in place before the agent reports itself started.
            dicom.StartTaskSynch(DicomService.PROVIDER_LOAD_TASK_NAME, 600);

            try
            {
                CommunicationService.Instance.StartService();
            }
            catch (Exception ex)
            {
                // Without the directory the tasks still run; CommunicationRefreshTask tries again.
                Logger.WriteError(ex, "Messaging not started.");
            }
        }

        public void StopAgent()
        {
            CommunicationService.Instance.StopService();
            DicomService.Instance.StopService();
            foreach (IChannel channel in ChannelServices.RegisteredChannels)
                ChannelServices.UnregisterChannel(channel);
        }

        /// <summary>
        /// A task of the agent's own, first run one interval after the start and then every interval.
        /// </summary>
        private static void NewInternalTask(string name, IActionHandler action, TimeSpan interval)
        {
            Task task = DicomService.Instance.TaskService.NewTask(name);
            task.AddTrigger(new TimeTrigger { StartBoundary = DateTime.Now.Add(interval), Repetition = new RepetitionPattern { Interval = interval } });
            task.AddAction(action);
        }
    }
}
