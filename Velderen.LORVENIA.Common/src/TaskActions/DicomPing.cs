/*
 * Checks whether every node under a directory item can be reached and records the result.
 * FireAction reads the item and the check switches from the context, collects the item's
 * descendant nodes and runs PingNode on each. PingNode combines up to three checks into one
 * NodeStatus: an ICMP echo, a remoting call to the node's DICOM service and a TCP connect to
 * CustomPort. The status goes to the directory, and a NetworkStatusChangedEvent is raised and
 * logged only when UpdateNodeStatus returns true. A failure on one node is logged and the loop
 * moves on.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;
using System.Xml.Serialization;
using System.Net.NetworkInformation;
using System.Text;

using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;
using System.Data;
using Velderen.Communications.Directory;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Channels;
using Velderen.Communications;
using Velderen.Common.Instrumentation;
using System.Net;
using Velderen.Common.Logging;
using System.Runtime.Remoting;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "DicomPing", Name = "Dicom Network Ping")]
    public class DicomPing : IActionHandler
    {
        string dicomItem;
        int customPort;
        bool useICMPPing;
        bool useDicomPing;
        bool userCustomPing;

		[ActionProperty]
		public string DicomItem
		{
			get { return dicomItem; }
			set { dicomItem = value; }
		}

		[ActionProperty]
		public int CustomPort
		{
			get { return customPort; }
			set { customPort = value; }
		}

		[ActionProperty]
		public bool UseICMPPing
		{
			get { return useICMPPing; }
			set { useICMPPing = value; }
		}

		[ActionProperty]
		public bool UseDicomPing
		{
			get { return useDicomPing; }
			set { useDicomPing = value; }
		}

		[ActionProperty]
		public bool UseCustomPing
		{
			get { return userCustomPing; }
			set { userCustomPing = value; }
		}

        #region DicomPing Service
        /// <summary>
        /// Matches the signature of IDicomService.PingService so the call can be started with
        /// BeginInvoke and bounded by a wait.
        /// </summary>
        public delegate TimeSpan PingServiceDelegate();
		#endregion

        public void FireAction(ActionContext context)
        {
            DateTime? nextCheck = null;
            // Each setting is overwritten only when the context carries it; otherwise the value
            // from an earlier run or from the property setter stays.
            if (context.Properties["DicomItem"] != null)
                this.DicomItem = Convert.ToString(context.Properties["DicomItem"]);

            if (context.Properties["CustomPort"] != null)
                this.customPort = Convert.ToInt32(context.Properties["CustomPort"]);

            if (context.Properties["UseICMPPing"] != null)
                this.useICMPPing = Convert.ToBoolean(context.Properties["UseICMPPing"]);

            if (context.Properties["UseDicomPing"] != null)
                this.useDicomPing = Convert.ToBoolean(context.Properties["UseDicomPing"]);

            if (context.Properties["UseCustomPing"] != null)
                this.userCustomPing = Convert.ToBoolean(context.Properties["UseCustomPing"]);


            // Kept in UTC so it can be compared with DateTime.UtcNow below.
            if (context.Properties["NextRunningTime"] != null)
                nextCheck = Convert.ToDateTime(context.Properties["NextRunningTime"]).ToUniversalTime();




			List<Node> instances = new List<Node>();
			if (!string.IsNullOrEmpty(this.DicomItem))
			{
				Node[] descendants = Velderen.Communications.Directory.Directory.GetDescendantNodes(this.DicomItem);
				if (descendants != null)
				{
					for (int i = 0; i < descendants.Length; i++)
					{
						// Skips descendants that compare equal to one already listed, so each such
						// node is checked once per run.
						if (!instances.Contains(descendants[i]))
						{
							instances.Add(descendants[i]);
						}
					}
				}
			}

            foreach (Node instance in instances)
            {
				try
				{
                    NodeStatus status = PingNode(instance);
                    // When the next run time is known, CheckDuration is replaced by twice the time
                    // left until that run; for example, five minutes before the next run it
                    // becomes ten minutes in ticks. Without a next run time, the measured duration
                    // of the checks stays.
                    status.NextCheck = nextCheck;
                    if (nextCheck.HasValue)
                    {
                        status.CheckDuration = (nextCheck.Value - DateTime.UtcNow).Ticks;
                        status.CheckDuration *= 2;
                    }

					// Save the node, if the status did change, or if we have to save the event anyway.
					if (Velderen.Communications.Directory.Directory.UpdateNodeStatus(status))
					{
						RaiseWMIEvent(status, instance);
						Logger.WriteInfo("Status of node {0} changed", instance.Name);
					}
				}
				catch (Exception e)
				{
					Logger.WriteError(
						"Unable to check node {0}\r\n{1}",
						instance.Name, e);
				}
            }
        }

        private NodeStatus PingNode(Node node)
        {	
			    DateTime startTime = System.DateTime.Now;
			    NodeStatus status = new NodeStatus();
			    status.Id = node.Id;

			    if (UseICMPPing)
			    {
				    PingReply reply = ICMPPing(node);
				    // A null reply means Send threw; IcmpStatus then stays unset, as do the
				    // statuses of any checks that are switched off.
				    if (reply != null)
				    {
					    status.IcmpStatus = (reply.Status == IPStatus.Success);
					    status.IcmpTime = reply.RoundtripTime;
				    }
			    }

			    if (UseDicomPing)
			    {
				    status.DicomStatus = PingDicomService(node);
			    }

			    // A port of zero or less disables the custom check even when UseCustomPing is on.
			    if (UseCustomPing && CustomPort > 0)
			    {
				    status.CustomPortStatus = TestCustomPort(node);
			    }

			    // Measured as an elapsed span in local time, while LastChecked is stored in UTC.
			    status.CheckDuration = (System.DateTime.Now - startTime).Ticks;
			    status.LastChecked = DateTime.UtcNow;

			    return status;
			}

        private PingReply ICMPPing(Node node)
        {
			    PingReply reply = null;
			    Ping pingSender = new Ping();
			    PingOptions options = new PingOptions();

			    string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
			    byte[] buffer = Encoding.ASCII.GetBytes(data);
			    // Ping.Send waits at most 2000 milliseconds; an exception is logged as a warning
			    // and reported as a null reply.
			    int timeout = 2000;
			    try
			    {
				    // The IP address is preferred, with the host name as the fallback when it is
				    // null.
				    reply = pingSender.Send(node.IPAddress ?? node.HostName, timeout, buffer, options);
			    }
			    catch (Exception ex)
			    {
				    Logger.WriteWarning("Could not ping node {0}.\r\n{1}", node.Name, ex);
			    }
			    finally
			    {
				    if (pingSender != null)
				    {
					    pingSender.Dispose();
				    }
			    }

			    return reply;
		}

        private bool PingDicomService(Node node)
        {
			// Without a proxy the DICOM check fails at once.
			IDicomService dicomService = RuntimeService.GetNodeProxy(node);
			if (dicomService == null)
				return false;

			try
			{
				System.Collections.IDictionary properties =
					System.Runtime.Remoting.Channels.ChannelServices.
						GetChannelSinkProperties(dicomService);
				// Sets the remoting channel timeout to 10 seconds before the call (Mono's sink
				// properties are read-only: the channel's own timeout stays).
				try { properties["timeout"] = 10000; } catch (NotSupportedException) { }

				//it is necessary to call any method on the proxy class because the class is not create unless a method is called on it.
				Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(
					string.Format(
					"Pinging Dicom Service on {0}"
					, node.IPAddress)
					, "network");

				// The round-trip value is not used. The check passes whenever PingService returns
				// within the wait, and any exception, including the timeout, makes it fail.
				TimeSpan pingResult = PingServiceAsynch(dicomService);
				return true;
			}
			catch (Exception e)
			{
				Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(
					string.Format(
					"Pinging Dicom Service on {0} raised an exception\r\n{1}"
					, 
					node.IPAddress,
					e)
					, "network");
				return false;
			}
        }

		/// <summary>
		/// Runs PingService on a thread-pool thread and waits up to 20 seconds on its handle. If
		/// the call completed, EndInvoke returns its result or rethrows its exception; otherwise an
		/// ApplicationException signals the timeout to PingDicomService.
		/// </summary>
		private static TimeSpan PingServiceAsynch(IDicomService service)
		{
			PingServiceDelegate method = new PingServiceDelegate(service.PingService);
			TimeSpan ts = TimeSpan.MinValue;

			AsyncCallback callback = new AsyncCallback(GetPingServiceResult);
			IAsyncResult cookie = method.BeginInvoke(callback, null);
			cookie.AsyncWaitHandle.WaitOne(20000, false);

			if (cookie.IsCompleted)
			{
				ts = method.EndInvoke(cookie);
				cookie.AsyncWaitHandle.Close();
			}
			else
			{
				cookie.AsyncWaitHandle.Close();
				throw new ApplicationException("Ping Service timed out");
			}
				

			return ts;
		}

		// To satisfy the callback required in GetPingServiceResult
		private static void GetPingServiceResult(IAsyncResult ar)
		{
		}

        private bool TestCustomPort(Node node)
        {
			// A successful IPv4 TCP connect means the port is open; any connect error leaves the
			// result false, and the socket is closed either way.
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			bool Connected = false;
			try
			{
				socket.Connect(node.IPAddress ?? node.HostName, CustomPort);
				Connected = true;
			}
			catch
			{
				// Nothing to do. Already false.
			}
			finally 
			{
				if (socket != null)
					socket.Close();
			}
			return Connected;
        }

        /// <summary>
        /// Copies only the statuses that hold a value; checks that did not run leave the event's
        /// defaults.
        /// </summary>
        private void RaiseWMIEvent(NodeStatus nodeStauts, Node node)
        {
			NetworkStatusChangedEvent status = new NetworkStatusChangedEvent();
			status.CustomPort = CustomPort;
			if (nodeStauts.CustomPortStatus.HasValue)
				status.CustomPortStatus = (bool)nodeStauts.CustomPortStatus;

			status.DicomItemId = node.Id.ToString();
			status.DicomItemName = node.Name;

			if (nodeStauts.DicomStatus.HasValue)
				status.DicomStatus = (bool)nodeStauts.DicomStatus;

			status.IpAddress = node.IPAddress;
			status.MachineName = node.HostName;

			if (nodeStauts.IcmpStatus.HasValue)
				status.PingStatus = (bool)nodeStauts.IcmpStatus;

			InstrumentationUtils.FireManagementInstrumentation(status);
        }
    }
}
