/*
 * Exposes a remotable process-wide service object that reports uptime and process information,
 * runs and reconfigures scheduled tasks through a TaskService, reads a flow instance id from a
 * stored procedure, and reports the messaging endpoints and URI. Instance creates the object
 * lazily under a lock, then calls InitializeService and InitializeTaskService in that order.
 * StartService and StopService only start or stop that task service. ConfigureTasks merges a new
 * task list into a started TaskService by name and compares definitions by XmlText. It removes
 * tasks that are no longer listed, except three built-in ones.
 */
using Velderen.Common.Configuration;
using Velderen.Communications;
using Velderen.TaskScheduler;
using Velderen.TaskScheduler.Tasks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;

namespace Velderen.LORVENIA.Common
{
    /// <summary>
    /// Derives from MarshalByRefObject, so remoting clients call this object in its own process
    /// instead of receiving a copy.
    /// </summary>
    public class DicomService : MarshalByRefObject, IDicomService
    {
        public const string PROVIDER_LOAD_TASK_NAME = "DicomProviderLoadTasks";
        public const string COMMUNICATION_REFRESH_CONFIG_TASK_NAME = "CommunicationRefreshTask";
        public const string MESSAGING_CHANNEL_NAME = "dicommessaging";
        private static Object criticalSection = new Object();
        private static DicomService dicomService = null;
        /// <summary>
        /// Set once when the type is initialized; PingService and GetServiceInfo measure uptime
        /// from this value.
        /// </summary>
        private static DateTime startTime = DateTime.Now;
        private TaskService taskService = null;

        public static DicomService Instance
        {
            get
            {
                // Checked again inside the lock, so two threads racing on first access create only
                // one instance.
                if (dicomService == null)
                {
                    lock (criticalSection)
                    {
                        if (dicomService == null)
                        {
                            dicomService = new DicomService();
                            dicomService.InitializeService();
                            dicomService.InitializeTaskService();
                        }
                    }
                }
                return dicomService;
            }
        }

        public TaskService TaskService { get { return taskService; } }

        /// <summary>
        /// Returns the time elapsed since startTime. Example: started at 10:00 and called at 10:05,
        /// it returns 00:05:00.
        /// </summary>
        public TimeSpan PingService()
        {
            return (DateTime.Now - startTime);
        }

        public ServiceInfo GetServiceInfo()
        {
            ServiceInfo info = new ServiceInfo();
            info.StartTime = startTime;
            info.Process = Process.GetCurrentProcess();
            return info;
        }

        /// <summary>
        /// Reduces each task to a serializable TaskInfo that carries only the task name.
        /// </summary>
        public List<TaskInfo> GetTasks()
        {
            List<Task> tasks = null;
            if (Instance.TaskService != null)
                tasks = Instance.TaskService.GetTasks();

            List<TaskInfo> list = new List<TaskInfo>();
            foreach (Task task in tasks)
            {
                TaskInfo info = new TaskInfo();
                info.TaskId = task.Name;
                list.Add(info);
            }
            return list;
        }

        /// <summary>
        /// The StartTask and StartTaskSynch overloads do nothing, or return null, when no task
        /// service exists.
        /// </summary>
        public void StartTask(string taskIdOrName)
        {
            if (Instance.TaskService != null)
                Instance.TaskService.RunTask(taskIdOrName);
        }

        public void StartTask(string taskIdOrName, Hashtable props)
        {
            if (Instance.TaskService != null)
                Instance.TaskService.RunTask(taskIdOrName, props);
        }

        public void StartTaskSynch(string taskIdOrName, int timeout)
        {
            if (Instance.TaskService != null)
                Instance.TaskService.RunTaskSynch(taskIdOrName, timeout);
        }

        public Hashtable StartTaskSynch(string taskIdOrName, Hashtable props, int timeout)
        {
            if (Instance.TaskService != null)
                return Instance.TaskService.RunTaskSynch(taskIdOrName, props, timeout);
            return null;
        }

        /// <summary>
        /// FileMode.Open requires an existing file and throws otherwise. The caller owns the
        /// returned stream and must close it.
        /// </summary>
        public Stream GetFile(string path)
        {
            return new FileStream(path, FileMode.Open);
        }

        /// <summary>
        /// Calls the GetFlowInstanceid stored procedure, sending the flow id as input and reading
        /// the instance id back from an input-output parameter. The provider and connection string
        /// come from the DicomServer.Properties.Settings.DicomDB connection string entry.
        /// </summary>
        public Guid? GetFlowInstanceId(string flowId)
        {
            string providerName = ConfigurationManager.ConnectionStrings["DicomServer.Properties.Settings.DicomDB"].ProviderName;
            string connectionString = ConfigurationManager.ConnectionStrings["DicomServer.Properties.Settings.DicomDB"].ConnectionString;
            DbProviderFactory factory = DbProviderFactories.GetFactory(providerName);
            IDbConnection connection = factory.CreateConnection();
            connection.ConnectionString = connectionString;
            IDbCommand cmd = connection.CreateCommand();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "GetFlowInstanceid";

            IDbDataParameter flowIdParameter = cmd.CreateParameter();
            flowIdParameter.ParameterName = "@flowId";
            flowIdParameter.DbType = DbType.Guid;
            // new Guid throws FormatException for a string that is not a valid GUID, before any
            // connection is opened.
            flowIdParameter.Value = new Guid(flowId);
            cmd.Parameters.Add(flowIdParameter);

            IDbDataParameter flowInstanceIdParameter = cmd.CreateParameter();
            flowInstanceIdParameter.ParameterName = "@flowInstanceId";
            flowInstanceIdParameter.DbType = DbType.Guid;
            flowInstanceIdParameter.Value = null;
            flowInstanceIdParameter.Direction = ParameterDirection.InputOutput;
            cmd.Parameters.Add(flowInstanceIdParameter);

            try
            {
                if (connection.State == ConnectionState.Closed) connection.Open();
                cmd.ExecuteNonQuery();
                // A Guid result comes back boxed and converts. DBNull, or any other non-Guid
                // value, becomes null through the as cast.
                if (flowInstanceIdParameter.Value != null)
                    return flowInstanceIdParameter.Value as Guid?;
                else
                    return null;

            }
            catch (DbException ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on every path, so the connection opened above is closed even when the
                // procedure fails.
                connection.Close();
                cmd.Parameters.Clear();
                cmd.CommandType = CommandType.Text;
            }
        }

        /// <summary>
        /// Virtual hook that Instance calls once, before the task service is created; subclasses
        /// can override it.
        /// </summary>
        public virtual void InitializeService()
        {
            // nessuna inizializzazione per il momento
        }

        public virtual void StartService()
        {
            if (taskService != null)
            {
                taskService.Start();
            }
        }

        public virtual void StopService()
        {
            if (taskService != null)
            {
                taskService.Stop();
            }
        }

        /// <summary>
        /// Creates a new TaskService. Instance calls this once, and a later call would replace the
        /// existing service.
        /// </summary>
        public void InitializeTaskService()
        {
            taskService = new TaskService();
        }

        /// <summary>
        /// Does nothing unless a task service exists and is started. A same-named existing task is
        /// replaced only when its XmlText differs; an unknown name is registered. Then any task
        /// whose XmlText matches no entry in the new list is removed, except the provider-load,
        /// communication-refresh and InfrastructureConfigurationTask tasks. A null list skips both
        /// steps but InitializeNewTasks still runs.
        /// </summary>
        public void ConfigureTasks(List<Task> tasks)
        {
            if (taskService == null)
                return;
            if (!taskService.IsStarted)
                return;

            if (tasks != null)
            {
                foreach (Task newTask in tasks)
                {
                    if (newTask == null)
                        continue;
                    // cerca il task da aggiornare
                    Task oldTask = null;
                    foreach (Task current in taskService.GetTasks())
                    {
                        if (current.Name.CompareTo(newTask.Name) == 0)
                        {
                            oldTask = current;
                            break;
                        }
                    }
                    if (oldTask != null)
                    {
                        if (!CompareTasks(oldTask, newTask))
                        {
                            taskService.RemoveTask(oldTask);
                            taskService.RegisterTask(newTask);
                        }
                        else
                        {
                            Velderen.Common.Logging.Logger.WriteInfo("Task [{0}] unchanged, skipping update.", new object[] { newTask.Name });
                        }
                    }
                    else
                    {
                        taskService.RegisterTask(newTask);
                    }
                }
                // rimuove eventuali task extra 
                // (se il task è stato rimosso o modificato, lo cancella)
                foreach (Task oldTask in taskService.GetTasks())
                {
                    if (!(oldTask.Name == PROVIDER_LOAD_TASK_NAME ||
                          oldTask.Name == COMMUNICATION_REFRESH_CONFIG_TASK_NAME ||
                              oldTask.Name == "InfrastructureConfigurationTask"))
                    {
                        // Matches on XmlText, not on name. Example: existing tasks A and B with a
                        // new list holding only A; B finds no equal definition and is removed,
                        // while the replaced A matches itself.
                        Task task = tasks.Find(t => t.XmlText == oldTask.XmlText);
                        if (task == null)
                        {
                            taskService.RemoveTask(oldTask.Name);
                        }
                    }
                }
            }
            taskService.InitializeNewTasks();
        }

        private bool CompareTasks(Task task1, Task task2)
        {
            return task1.XmlText == task2.XmlText;
        }

        /// <summary>
        /// Delegates to the communication singleton, so remoting clients can list the active
        /// endpoints.
        /// </summary>
        public IList<EndPoint> GetEndpoints()
        {
            CommunicationService service = CommunicationService.Instance;
            return service.GetEndpoints();
        }

        /// <summary>
        /// Finds the well-known registration for DicomService and joins the first URI of the
        /// dicommessaging channel with its object URI as "channelUri/objectUri". Returns null when
        /// the registration or a receiving channel is missing.
        /// </summary>
        public string GetMessagingUri()
        {
            WellKnownServiceTypeEntry sste = null;
            foreach (WellKnownServiceTypeEntry entry in RemotingConfiguration.GetRegisteredWellKnownServiceTypes())
            {
                if (entry.ObjectType.Equals(typeof(DicomService)))
                {
                    sste = entry;
                    break;
                }
            }
            if (sste != null)
            {
                IChannel channel = ChannelServices.GetChannel(DicomService.MESSAGING_CHANNEL_NAME);
                if (channel != null && channel is IChannelReceiver)
                {
                    return string.Format("{0}/{1}", ((IChannelDataStore)((IChannelReceiver)channel).ChannelData).ChannelUris[0], sste.ObjectUri);
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Serializable so GetTasks can return it by value across remoting.
    /// </summary>
    [Serializable]
    public class TaskInfo
    {
        private string taskId;

        public string TaskId
        {
            get { return taskId; }
            set { taskId = value; }
        }
    }
}
