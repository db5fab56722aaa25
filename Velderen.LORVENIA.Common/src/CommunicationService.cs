/*
 * Keeps one process-wide instance that opens a MessagingManager for each remoting binding of the
 * local node, falls back to the default manager when no such binding exists, and passes every
 * received message to one IDicomListener found by reflection in the entry assembly. StartService,
 * RestartService and StopService are synchronized on the instance and rebuild or empty the shared
 * messaging list. InterceptReceivedMessage looks up the manager by endpoint name under the same
 * lock and wraps the listener call in start, error and finish instrumentation. The Web API
 * download service is started and stopped with them when the setting enables it and its node is
 * registered.
 */
using Velderen.Communications;
using Velderen.Common.Instrumentation;
using Velderen.Common.Logging;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Threading;

namespace Velderen.LORVENIA.Common
{
    /// <summary>
    /// Singleton: the private constructor runs once, so listener discovery and reading the settings
    /// happen before Instance is first returned.
    /// </summary>
    public class CommunicationService
    {
        private static readonly CommunicationService instance = new CommunicationService();
        /// <summary>
        /// Managers currently listening: one per remoting binding, or only the default manager.
        /// RegisterEndpoints adds to it, and RestartService and StopService clear it.
        /// </summary>
        private IList<MessagingManager> messaging = null;
        /// <summary>
        /// Listener used for delivery. The first RegisterEndpoints call with a non-null node copies
        /// discoveredListener into it, and later calls keep that value.
        /// </summary>
        private IDicomListener listener = null;
        /// <summary>
        /// Found once in the constructor; it is null when no type in the entry assembly implements
        /// IDicomListener.
        /// </summary>
        private IDicomListener discoveredListener = null;
        private string nodeName = string.Empty;
        /// <summary>
        /// InitializeConfiguration overwrites this with the WebApiProtocolEnabled setting; true is
        /// only the value before that runs.
        /// </summary>
        private bool _isEnabledWebApiDownloadService = true;

        /// <summary>
        /// An explicit static constructor keeps the type from being marked beforefieldinit, so the
        /// instance is created when the class is first accessed.
        /// </summary>
        static CommunicationService() { }
        private CommunicationService() {
            messaging = new List<MessagingManager>();
            discoveredListener = DiscoverListener();
            InitializeConfiguration();
        }

        public static CommunicationService Instance
        {
            get { return instance; }
        }

        private void InitializeConfiguration()
        {
            // WebService protocol
            _isEnabledWebApiDownloadService = Velderen.Communications.Properties.Settings.Default.WebApiProtocolEnabled;
        }

        public string NodeName
        {
            get { return nodeName; }
        }

        /// <summary>
        /// Synchronized locks the instance, so this cannot overlap RestartService, StopService,
        /// GetEndpoints or the lookup in GetCurrentMessageHandler, which locks the same object.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void StartService()
        {
            // dynamically start the communication service, based on
            // the xml configuration. 
            Node node = MessagingManager.GetLocalNode();
            // Fills the messaging list and, on the first run, selects the listener. A null node
            // leaves both unchanged, so listener stays null.
            RegisterEndpoints(node);

            if (listener != null)
            {
                MessagingManager.ClearHandlers();
                // The event is hooked only when a listener exists, because
                // InterceptReceivedMessage hands every message to it.
                MessagingManager.MessageReceivedEvent += new MessageHandler(InterceptReceivedMessage);
                listener.Refresh();
            }
            else
            {
                Logger.WriteWarning("There is no suitable listener. Any transfer will fail.");
            }

            // WebApiProtocol
            if (_isEnabledWebApiDownloadService && WebApiDownloadService.IsNodeRegistered)
            {
                // The download service is configured with the local node only when it is not
                // configured yet; later starts reuse that configuration.
                if (!WebApiDownloadService.IsConfigured())
                    WebApiDownloadService.Configure(node);
                WebApiDownloadService.Instance.Start();
            }
        }

        /// <summary>
        /// Disposes every manager and rebuilds them from the current node configuration. The
        /// listener stays the one chosen at the first registration.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RestartService()
        {
            // dynamically stop and start the communication service, based on
            // the xml configuration. 
            UnregisterEndpoints();
            // Empties the list so RegisterEndpoints starts from zero managers; otherwise its
            // fallback test on Count would see the disposed ones.
            messaging.Clear();

            Node node = MessagingManager.GetLocalNode();
            RegisterEndpoints(node);

            if (listener != null)
            {
                listener.Refresh();
            }
            else
            {
                Logger.WriteWarning("There is no suitable listener. Any transfer will fail.");
            }

            // Removing before adding leaves one subscription, because the removal matches an equal
            // delegate added earlier. Unlike StartService, this hooks the event even when listener
            // is null.
            MessagingManager.MessageReceivedEvent -= new MessageHandler(InterceptReceivedMessage);
            MessagingManager.MessageReceivedEvent += new MessageHandler(InterceptReceivedMessage);

            // WebApiProtocol
            if (_isEnabledWebApiDownloadService && WebApiDownloadService.IsNodeRegistered)
            {
                if (!WebApiDownloadService.IsConfigured())
                    WebApiDownloadService.Configure(node);
                // The download service is stopped and started again, together with the messaging
                // managers.
                WebApiDownloadService.Instance.Stop();
                WebApiDownloadService.Instance.Start();
            }
        }

        /// <summary>
        /// Creates and starts a manager for each binding whose protocol is "remoting" in any letter
        /// case. Example: an endpoint with bindings "Remoting" and "http" gives one manager.
        /// </summary>
        private void RegisterEndpoints(Node node)
        {
            if (node != null)
            {
                nodeName = node.Name;

                // The default manager is always created, but it is started and kept only when no
                // remoting binding produced a manager.
                MessagingManager mm = MessagingManager.InitializeDefault(node);
                foreach (EndPoint endpoint in node.EndPoints)
                {
                    foreach (Binding binding in endpoint.Bindings)
                    {
                        if (binding.Protocol.ToLower() == "remoting")
                        {
                            MessagingManager current = new MessagingManager(node, endpoint.Name, binding.Protocol);
                            current.Listen();
                            messaging.Add(current);
                        }
                    }
                }

                if (listener == null)
                {
                    listener = discoveredListener;
                }

                // fallback to the default listener if there
                // is no listener from the configuration file 
                if (messaging.Count == 0 && mm != null)
                {
                    mm.Listen();
                    messaging.Add(mm);
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void StopService()
        {
            // Unhooked first, so no message is dispatched while the managers are being disposed.
            MessagingManager.MessageReceivedEvent -= new MessageHandler(InterceptReceivedMessage);

            UnregisterEndpoints();
            messaging.Clear();

            // WebApiProtocol
            if (_isEnabledWebApiDownloadService && WebApiDownloadService.IsNodeRegistered)
            {
                WebApiDownloadService.Instance.Stop();
            }
        }

        /// <summary>
        /// Disposes each non-null manager but does not touch the list; callers clear it afterwards.
        /// </summary>
        private void UnregisterEndpoints()
        {
            foreach (MessagingManager manager in messaging)
            {
                if (manager != null)
                {
                    manager.Dispose();
                    Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// Same as RestartService. This method is not synchronized itself, but the call it makes
        /// is.
        /// </summary>
        public void Refresh()
        {
            RestartService();
        }

        /// <summary>
        /// Builds a new list on each call and skips managers without a local binding, so callers
        /// never hold the shared list.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IList<EndPoint> GetEndpoints()
        {
            List<EndPoint> endPoints = new List<EndPoint>();
            foreach (MessagingManager current in messaging)
            {
                if (current.LocalBinding != null)
                {
                    endPoints.Add(current.LocalBinding.EndPoint);
                }
            }
            return endPoints;
        }

        /// <summary>
        /// Instantiates the first type in the entry assembly that is assignable to IDicomListener,
        /// through its public parameterless constructor. Returns null when no type matches.
        /// </summary>
        private static IDicomListener DiscoverListener()
        {
            IDicomListener listener = null;
            Assembly a = Assembly.GetEntryAssembly();
            foreach (Type type in a.GetTypes())
            {
                if (typeof(IDicomListener).IsAssignableFrom(type))
                {
                    listener = type.GetConstructor(new Type[] { }).Invoke(new object[] { }) as IDicomListener;
                    break;
                }
            }
            return listener;
        }

        internal void InterceptReceivedMessage(string endpointName, IMessage message)
        {
            MessagingManager manager = GetCurrentMessageHandler(endpointName);
            // A message can arrive during a restart while the list is empty. The lookup is retried
            // up to 30 times, 2 seconds apart, about a minute, before the message is refused with
            // a CommunicationException.
            int counter = 30;
            int m = 0;
            while (m < counter && manager == null)
            {
                manager = GetCurrentMessageHandler(endpointName);
                Thread.Sleep(2000);
                ++m;
            }
            if (manager == null)
            {
                string msg = String.Format("Remoting Handler: Received message for Unknown Endpoint {0}. Message discarded.", endpointName);
                throw new CommunicationException(msg);
            }

            bool chunk_start = false;
            bool chunk_end = false;
            // IMPORTANT per perfcounters e altro
            CommunicationEvent eventArgs = PrepareEvent(manager, message);
            eventArgs.CommDirection = CommunicationDirection.In;

            if (message.ChunkInfo.IsChunk)
            {
                // A chunk is first when its offset is zero and last when offset plus body length
                // equals the total size. Example: offset 8192 and body 4096 with total 12288 ends
                // the transfer. A single chunk is both first and last.
                chunk_start = (message.ChunkInfo.ChunkOffset == 0);
                chunk_end = (message.ChunkInfo.ChunkOffset + ((byte[])message.Body).Length == message.ChunkInfo.TotalSize);
            }
            else
            {
                // A message that is not chunked counts as a whole file: only the finish event
                // fires, and no start event is raised for it.
                chunk_end = true;
            }

            if (chunk_start)
            {
                InstrumentationUtils.FireManagementInstrumentation(new CommunicationStartEvent(eventArgs));
                // The format placeholders start at {1}, so the direction passed as argument {0}
                // does not appear in the text.
                Logger.Write("Begin receiving file [{1}] from [{2}]", eventArgs.CommDirection, eventArgs.Filename, eventArgs.Sender);
            }

            try
            {
                listener.OnMessageReceived(manager, new MessageReceivedEventArgs(message));
            }
            catch (Exception e)
            {
                // On failure the finish event is suppressed and an error event with the inner
                // exception is raised instead, then the exception goes on to the caller.
                chunk_end = false;
                InstrumentationUtils.FireManagementInstrumentation(new CommunicationErrorEvent(eventArgs, e.Message, e.InnerException == null ? "<none>" : e.InnerException.ToString()));
                Logger.WriteError(e.InnerException == null ? e : e.InnerException, "Error receiving file [{1}] from [{2}]", eventArgs.CommDirection, eventArgs.Filename, eventArgs.Sender);
                throw e;
            }

            if (chunk_end)
            {
                InstrumentationUtils.FireManagementInstrumentation(new CommunicationFinishEvent(eventArgs));
                Logger.Write("Finished receiving file [{1}] from [{2}]", eventArgs.CommDirection, eventArgs.Filename, eventArgs.Sender);
            }
        }

        /// <summary>
        /// Locks the instance like the synchronized methods, so it waits for a running restart and
        /// never sees a half-built list. Returns the first manager whose local endpoint name
        /// matches exactly, or null.
        /// </summary>
        private MessagingManager GetCurrentMessageHandler(string endpointName)
        {
            MessagingManager m = null;
            lock (this)
            {
                foreach (MessagingManager mm in messaging)
                {
                    if (mm.LocalBinding.EndPoint.Name == endpointName)
                    {
                        m = mm;
                        break;
                    }
                }
            }
            return m;
        }

        /// <summary>
        /// Sender falls back to the receiving manager's node name. The recipient, endpoint and
        /// protocol fields become empty strings when the message has no recipient. CorrelatedId is
        /// set only when it is present and not Guid.Empty.
        /// </summary>
        private CommunicationEvent PrepareEvent(MessagingManager manager, IMessage message)
        {
            CommunicationEvent eventArgs = new CommunicationEvent();
            eventArgs.CommDirection = CommunicationDirection.In;
            eventArgs.Sender = message.Sender == null ? manager.NodeName : message.Sender;
            eventArgs.Recipient = message.Recipient == null ? string.Empty : message.Recipient.NodeName;
            eventArgs.Endpoint = message.Recipient == null ? string.Empty : message.Recipient.EndPoint;
            eventArgs.Protocol = message.Recipient == null ? string.Empty : message.Recipient.Protocol;
            eventArgs.Filename = message.FileName;
            // se non è stato fatto in AppServer per questo flow, lo facciamo qui
            if (message.CorrelatedId != null && message.CorrelatedId != Guid.Empty)
            {
                eventArgs.CorrelatedId = message.CorrelatedId.ToString();
            }
            return eventArgs;
        }

    }
}
