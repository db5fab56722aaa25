/*
 * Reads this node's registration file and starts tasks on remote nodes through .NET Remoting. Each
 * Node-based entry point builds a TCP proxy to IDicomService through GetNodeProxy, calls the
 * matching StartTask or StartTaskSynch overload, and logs the outcome to both Logger and
 * management instrumentation. When the remote call fails with a SocketException, the node's Port
 * is set to 1971 and the call is repeated once with a fresh proxy. Every Node-based method except
 * RunTaskSynch with a Hashtable logs exceptions from the remote call and does not rethrow them.
 */
using AgentManager.BLL.Tools;
using Velderen.Common.Instrumentation;
using Velderen.Common.Logging;
using Velderen.LORVENIA.Common.Models;
using Velderen.Communications;
using Velderen.TaskScheduler.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Text;

namespace Velderen.LORVENIA.Common
{
    public static class RuntimeService
    {
        /// <summary>
        /// Finds the registration file from the directory of the running executable (the first
        /// command-line argument) and deserializes it into a NodeInfoRegistration. A missing file
        /// or malformed JSON throws to the caller.
        /// </summary>
        public static NodeInfoRegistration GetNodeInfoRegistration()
        {
            string strPathAndApplication = Environment.GetCommandLineArgs()[0];
            string filePath = NodeInfoRegistrationManager.GetNodeInfoRegistrationPath(Path.GetDirectoryName(strPathAndApplication));
            NodeInfoRegistration nodeInfoRegistration = JsonConvert.DeserializeObject<NodeInfoRegistration>(File.ReadAllText(filePath));
            return nodeInfoRegistration;
        }
        /// <summary>
        /// Does the same file lookup as GetNodeInfoRegistration, but parses the text into an
        /// untyped JObject instead of the model class.
        /// </summary>
        public static JObject GetNodeInfoRegistrationJObject()
        {
            string strPathAndApplication = Environment.GetCommandLineArgs()[0];
            string filePath = NodeInfoRegistrationManager.GetNodeInfoRegistrationPath(Path.GetDirectoryName(strPathAndApplication));
            var json = JObject.Parse(File.ReadAllText(filePath));
            return json;
        }
        public static IDicomService GetNodeProxy(Node node)
        {
            return GetNodeProxy(node.HostName, node.IPAddress, node.Port);
        }
        /// <summary>
        /// Builds a proxy from a full remoting URI instead of from a Node. new Uri throws
        /// UriFormatException on a malformed string, and AbsoluteUri hands Activator the normalized
        /// form.
        /// </summary>
        public static IDicomService GetStorageByUri(string storageUri)
        {
            var url = new Uri(storageUri);
            return Activator.GetObject(typeof(IDicomService), url.AbsoluteUri) as IDicomService;
        }
        /// <summary>
        /// Starts the task without waiting for it to finish. Activator.GetObject does not contact
        /// the server, so an unreachable host first shows up as a SocketException from StartTask,
        /// which triggers the single retry on port 1971. A failed retry, or any other exception, is
        /// only logged.
        /// </summary>
        public static void RunTask(Node node, string taskName)
        {
            try
            {
                RunTask(GetNodeProxy(node), taskName);
                LogRuntimeRunTask(node, taskName);
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                LogRuntimeServiceError(ex, node, taskName);
                // Try change port to 1971 because is possible that port of the node was read from another configuration file.
                try
                {
                    // Sets Port on the Node passed in, then builds a new proxy, because the
                    // earlier proxy's URI still carries the old port.
                    node.Port = 1971;
                    RunTask(GetNodeProxy(node), taskName);
                }
                catch (Exception ex2)
                {
                    LogRuntimeServiceError(ex2, node, taskName);
                }
            }
            catch (Exception ex)
            {
                LogRuntimeServiceError(ex, node, taskName);
            }
        }
        /// <summary>
        /// Waits for the task to finish. The timeout argument goes to StartTaskSynch, while the
        /// remoting channel itself is given 600000 ms. Errors are logged and not rethrown.
        /// </summary>
        public static void RunTaskSynch(Node node, string taskName, int timeout)
        {
            try
            {
                RunTaskSynch(GetNodeProxy(node), taskName, timeout);
                LogRuntimeRunTask(node, taskName);
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                LogRuntimeServiceError(ex, node, taskName);
                // Try change port to 1971 because is possible that port of the node was read from another configuration file.
                try
                {
                    node.Port = 1971;
                    RunTaskSynch(GetNodeProxy(node), taskName, timeout);
                }
                catch (Exception ex2)
                {
                    LogRuntimeServiceError(ex2, node, taskName);
                }
            }
            catch (Exception ex)
            {
                LogRuntimeServiceError(ex, node, taskName);
            }
        }
        public static void RunTask(Node node, string taskName, Hashtable props)
        {
            try
            {
                RunTask(GetNodeProxy(node), taskName, props);
                LogRuntimeRunTask(node, taskName);
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                LogRuntimeServiceError(ex, node, taskName);
                // Try change port to 1971 because is possible that port of the node was read from another configuration file.
                try
                {
                    node.Port = 1971;
                    RunTask(GetNodeProxy(node), taskName, props);
                }
                catch (Exception ex2)
                {
                    LogRuntimeServiceError(ex2, node, taskName);
                }
            }
            catch (Exception ex)
            {
                LogRuntimeServiceError(ex, node, taskName);
            }
        }
        /// <summary>
        /// This is the only Node overload that surfaces failures. A non-socket exception is logged
        /// and rethrown unchanged. If the port-1971 retry also fails, its exception is logged, but
        /// the first SocketException is the one thrown. It returns the Hashtable from the remote
        /// task, or null when the proxy cast yields null.
        /// </summary>
        public static Hashtable RunTaskSynch(Node node, string taskName, Hashtable props, int timeout)
        {
            Hashtable response = null;
            try
            {
                response = RunTaskSynch(GetNodeProxy(node), taskName, props, timeout);
                LogRuntimeRunTaskSynch(node, taskName);
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                LogRuntimeServiceError(ex, node, taskName);
                // Try change port to 1971 because is possible that port of the node was read from another configuration file.
                try
                {
                    node.Port = 1971;
                    response = RunTaskSynch(GetNodeProxy(node), taskName, props, timeout);
                }
                catch (Exception ex2)
                {
                    LogRuntimeServiceError(ex2, node, taskName);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                LogRuntimeServiceError(ex, node, taskName);
                throw;
            }
            return response;
        }
        /// <summary>
        /// One proxy is built before the loop and reused for every task. So each task first tries
        /// the original port, even after an earlier task has fallen back to 1971 with its own new
        /// proxy. GetNodeProxy runs outside the try, so a host value that forms an invalid URI
        /// throws out of the method before any task runs. Per-task failures are logged and the loop
        /// moves on.
        /// </summary>
        public static void RunTasks(Node node, List<Task> tasks)
        {
            IDicomService service = GetNodeProxy(node);
            foreach (Task task in tasks)
            {
                try
                {
                    RunTask(service, task);
                    LogRuntimeRunTask(node, task);
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    LogRuntimeServiceError(ex, node, task);
                    // Try change port to 1971 because is possible that port of the node was read from another configuration file.
                    try
                    {
                        node.Port = 1971;
                        RunTask(GetNodeProxy(node), task);
                        LogRuntimeRunTask(node, task);
                    }
                    catch (Exception ex2)
                    {
                        LogRuntimeServiceError(ex2, node, task);
                    }
                }
                catch (Exception ex)
                {
                    LogRuntimeServiceError(ex, node, task);
                }
            }
        }
        /// <summary>
        /// Synchronous counterpart of RunTasks with the same shared proxy and per-task fallback.
        /// Each StartTaskSynch call returns before the next task in the list is started.
        /// </summary>
        public static void RunTasksSynch(Node node, List<Task> tasks, int timeout)
        {
            IDicomService service = GetNodeProxy(node);
            foreach (Task task in tasks)
            {
                try
                {
                    RunTaskSynch(service, task, timeout);
                    LogRuntimeRunTaskSynch(node, task);
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    LogRuntimeServiceError(ex, node, task);
                    // Try change port to 1971 because is possible that port of the node was read from another configuration file.
                    try
                    {
                        node.Port = 1971;
                        RunTaskSynch(GetNodeProxy(node), task, timeout);
                        LogRuntimeRunTaskSynch(node, task);
                    }
                    catch (Exception ex2)
                    {
                        LogRuntimeServiceError(ex2, node, task);
                    }
                }
                catch (Exception ex)
                {
                    LogRuntimeServiceError(ex, node, task);
                }
            }
        }
        /// <summary>
        /// The Task overloads forward only the registered task name. The Task object itself is
        /// never sent to the remote service.
        /// </summary>
        internal static void RunTask(IDicomService service, Task task)
        {
            RunTask(service, task.RegistrationInfo.Name);
        }
        internal static void RunTaskSynch(IDicomService service, Task task, int timeout)
        {
            RunTaskSynch(service, task.RegistrationInfo.Name, timeout);
        }
        /// <summary>
        /// A null service, which results when the as-cast in GetNodeProxy yields null, makes this a
        /// silent no-op. The sink timeout is set before StartTask so that it applies to this remote
        /// call.
        /// </summary>
        internal static void RunTask(IDicomService service, string taskName)
        {
            if (service == null)
                return;
            IDictionary props = ChannelServices.GetChannelSinkProperties(service);
            try { props["timeout"] = 60 * 1000; } catch (NotSupportedException) { } // 1 min; Mono's sink properties are read-only

            service.StartTask(taskName);
        }
        /// <summary>
        /// The channel timeout set here is separate from the timeout argument, which is handed on
        /// to StartTaskSynch unchanged. For example, passing 30000 still leaves the channel
        /// allowing 600000 ms.
        /// </summary>
        internal static void RunTaskSynch(IDicomService service, string taskName, int timeout)
        {
            if (service == null)
                return;
            IDictionary props = ChannelServices.GetChannelSinkProperties(service);
            try { props["timeout"] = 600 * 1000; } catch (NotSupportedException) { } // 10 min; Mono's sink properties are read-only

            service.StartTaskSynch(taskName, timeout);
        }
        /// <summary>
        /// Works like the name-only overload, but also forwards props to the remote task. It writes
        /// its own local log line after StartTask returns.
        /// </summary>
        public static void RunTask(IDicomService service, string taskName, Hashtable props)
        {
            if (service == null)
                return;
            IDictionary channelProps = ChannelServices.GetChannelSinkProperties(service);
            try { channelProps["timeout"] = 60 * 1000; } catch (NotSupportedException) { } // 1 min; Mono's sink properties are read-only

            service.StartTask(taskName, props);
            Logger.WriteInfo("Task [{0}] started remotely.", taskName);
        }
        /// <summary>
        /// Returns null without logging when there is no service. Otherwise it returns whatever
        /// Hashtable the remote StartTaskSynch produces.
        /// </summary>
        public static Hashtable RunTaskSynch(IDicomService service, string taskName, Hashtable props, int timeout)
        {
            if (service == null)
                return null;
            IDictionary channelProps = ChannelServices.GetChannelSinkProperties(service);
            try { channelProps["timeout"] = 600 * 1000; } catch (NotSupportedException) { } // 10 min; Mono's sink properties are read-only

            Hashtable response = service.StartTaskSynch(taskName, props, timeout); 
            Logger.WriteInfo("Task [{0}] executed remotely.", taskName);
            return response;
        }

        private static IDicomService GetNodeProxy(string hostNode, string ipAddress, int port)
        {
            // if no remote explicitaded remote address is given we use the linked host address
            var uriString = string.Format("tcp://{0}:{1}/ServiceInterface", ipAddress ?? hostNode, port);
            Uri url = new Uri(uriString);
            return Activator.GetObject(typeof(IDicomService), url.AbsoluteUri) as IDicomService;
        }
       

        public static object GetProxy(string uriString)
        {
            Uri url = new Uri(uriString);
            return null;
        }
        private static void LogRuntimeRunTask(Node node, Task task)
        {
            // Log Runtime Run Task 
            LogRuntimeRunTask(node, task.RegistrationInfo.Name);
        }
        private static void LogRuntimeRunTaskSynch(Node node, Task task)
        {
            // Log Runtime Run Task 
            LogRuntimeRunTaskSynch(node, task.RegistrationInfo.Name);
        }
        /// <summary>
        /// Builds one message and sends it to two sinks: the text log at info level, and a
        /// management ServiceEvent marked Information.
        /// </summary>
        private static void LogRuntimeRunTask(Node node, string taskName)
        {
            // Log Runtime Run Task 
            ServiceEvent serviceEvent = new ServiceEvent();
            serviceEvent.TraceEventType = System.Diagnostics.TraceEventType.Information;

            StringBuilder message = new StringBuilder();
            message.AppendFormat("Running task [{0}] on node [{1}]", taskName, node.Name);
            serviceEvent.Message = message.ToString();
            Logger.WriteInfo(message.ToString());
            InstrumentationUtils.FireManagementInstrumentation(serviceEvent);
        }
        /// <summary>
        /// Identical to LogRuntimeRunTask except for the wording. It is called after synchronous
        /// runs have returned.
        /// </summary>
        private static void LogRuntimeRunTaskSynch(Node node, string taskName)
        {
            // Log Runtime Run Task 
            ServiceEvent serviceEvent = new ServiceEvent();
            serviceEvent.TraceEventType = System.Diagnostics.TraceEventType.Information;

            StringBuilder message = new StringBuilder();
            message.AppendFormat("Runned task [{0}] on node [{1}]", taskName, node.Name);
            serviceEvent.Message = message.ToString();
            Logger.WriteInfo(message.ToString());
            InstrumentationUtils.FireManagementInstrumentation(serviceEvent);
        }
        private static void LogRuntimeServiceError(Exception ex, Node node, Task task)
        {
            LogRuntimeServiceError(ex, node, task.RegistrationInfo.Name);
        }
        /// <summary>
        /// Appending ex writes its ToString(), so the message carries the exception type, text and
        /// stack trace on the line after the task and node header. The text log records it as a
        /// warning, while the ServiceEvent is marked Error.
        /// </summary>
        private static void LogRuntimeServiceError(Exception ex, Node node, string taskName)
        {
            // Log Service Errors and Runtime Errors
            ServiceEvent serviceEvent = new ServiceEvent();
            serviceEvent.TraceEventType = System.Diagnostics.TraceEventType.Error;

            StringBuilder message = new StringBuilder();
            message.AppendFormat("Cannot run task [{0}] on node [{1}]", taskName, node.Name);
            message.AppendLine();
            message.Append(ex);
            serviceEvent.Message = message.ToString();
            Logger.WriteWarning(message.ToString());
            InstrumentationUtils.FireManagementInstrumentation(serviceEvent);
        }
    }
}
