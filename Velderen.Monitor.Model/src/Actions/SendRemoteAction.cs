/*
 * Forwards monitor events to the remote server over .NET remoting and, when offline events are
 * enabled, keeps events it cannot deliver in a QueueManager shared by every instance. Each send
 * first checks availability with Ping. A failed check arms this instance's timer, whose callback
 * stops the timer, checks again and, if the server answers, drains the queue by passing each
 * stored event back through Execute.
 */
using System;
using Velderen.Monitor.Common;
using System.Net.Sockets;
using System.Net;
using System.Collections.Generic;
using Velderen.Common.Logging;
using Velderen.Monitor.Common.Queue;
using Velderen.Monitor.Common.Remoting;
using System.Collections;
using System.Threading;
using Velderen.Monitor.Model.Provider;

namespace Velderen.Monitor.Model.Actions
{
    public class SendRemoteAction : Action
    {
        /// <summary>
        /// Static, so every instance queues into and drains from the same store. It is created once
        /// by the double-checked lock in the constructor.
        /// </summary>
        private static QueueManager queueManger = null;
        private static object sync = new object();
        private Timer serverTimer;
        /// <summary>
        /// Milliseconds used for both the first delay and the period of the ping timer, so retries
        /// happen every 20 seconds.
        /// </summary>
        private const int timeout = 20000;

        public SendRemoteAction()
        {
            TimerCallback tcb = this.PingServer;
            // Created disarmed (Infinite due time and period); only a failed IsServerAvailable
            // starts it.
            serverTimer =
                new System.Threading.Timer(tcb, null, Timeout.Infinite, Timeout.Infinite);

            if (queueManger == null)
            {
                lock (sync)
                {
                    if (queueManger == null)
                        queueManger = new QueueManager(new Type[] { typeof(MonitorEventEntry) });
                }
            }
        }

        public override bool Execute(MonitorEventEntry args)
        {
            // A null event counts as delivered, so nothing is queued for it.
            if (args == null) return true;

            if (!IsServerAvailable())
            {
                Logger.WriteWarning("Monitor Server not available.");

                // With offline events disabled, an undeliverable event is dropped and only the
                // warning remains.
                if (Monitoring.EnableOfflineEvents)
                {
                    Logger.WriteWarning("Event is stored locally.");
                    queueManger.Send(args);
                }
                return false;
            }
            try
            {
                IRemoteServer remObject = RemotingHelper.GetWellKnownObject<IRemoteServer>();
                System.Collections.IDictionary dictionary =
                    System.Runtime.Remoting.Channels.ChannelServices.GetChannelSinkProperties(remObject);
                try { dictionary["timeout"] = 120000; } catch (NotSupportedException) { } //mseconds; Mono's sink properties are read-only
                // If this throws, the event is queued locally (when enabled), but the ping timer
                // is not armed by this path.
                remObject.EventArrived(args);
                
                Logger.WriteInfo(String.Format("{0} {1} sent to server.", args.EventType, args.Id));
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
                if (Monitoring.EnableOfflineEvents)
                {
                    Logger.WriteWarning("Error while sending event to the server. Event is stored locally.");
                    queueManger.Send(args);
                }
                return false;
            }

            return true;

        }

        private void PingServer(object stateInfo)
        {
            // Stopping the timer first keeps a second callback from running while a long drain is
            // still in progress.
            serverTimer.Change(Timeout.Infinite, Timeout.Infinite);
            if (IsServerAvailable() && Monitoring.EnableOfflineEvents)
            {
                DequeueAll();
            }
        }

        private void DequeueAll()
        {
            QueueItem item = null;

            while ((item = (QueueItem)queueManger.Receive()) != null)
            {
                // Each stored event goes through the full Execute path again. Draining stops at
                // the first failure, which Execute has already queued again; the timer is re-armed
                // only if that failure came from the availability check.
                if (Execute((MonitorEventEntry)item.Value) == false) return;
            }

        }

        /// <summary>
        /// The timer is re-armed to a 20000 ms period only when the ping fails (PingServer stops it
        /// first, a send that works leaves it running), so pinging continues until the server answers.
        /// </summary>
        protected bool IsServerAvailable()
        {
            // Obtained outside the try, so a failure to get the remote object reaches the caller
            // instead of counting as unavailable.
            IRemoteServer remObject = RemotingHelper.GetWellKnownObject<IRemoteServer>();
            bool isAvailable = false;
            try
            {
                System.Collections.IDictionary dictionary =
                    System.Runtime.Remoting.Channels.ChannelServices.GetChannelSinkProperties(remObject);
                try { dictionary["timeout"] = 120000; } catch (NotSupportedException) { } //mseconds; Mono's sink properties are read-only
                // An empty ping reply counts as unavailable. Exceptions other than WebException,
                // SocketException and RemotingException propagate to the caller.
                isAvailable = remObject.Ping().Length > 0;
            }
            catch (WebException)
            {
                isAvailable = false;
            }
            catch (SocketException)
            {
                isAvailable = false;

            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                // Mono's tcp channel reports a server that is down this way.
                isAvailable = false;
            }

            if (!isAvailable)
            {
                // Arms the timer for PingServer with the 20000 ms first delay and period.
                serverTimer.Change(timeout, timeout);
            }

            return isAvailable;
        }
    }
}
